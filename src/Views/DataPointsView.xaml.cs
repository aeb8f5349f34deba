/*
 * Shows a list of data points on a Xamarin.Forms page and builds each row of that list in code. On
 * appearing and disappearing, the page hands its BindingContext to ViewModelLocator after running
 * the base handler. Each row shows a meter icon, the item's Name and Unit, an icon for its sync
 * state, a current and a past value, and a separator. A transparent button covers the whole row
 * and sends the row's item to the page-level DatapointItemCommand. GetMeterIconMargin picks the
 * meter icon's margin for each platform and device type.
 */
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPointsView : ContentPage
    {
        public DataPointsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model reloads its data (e.g. a reading saved on the data entry page) and
        /// subscribes to its messages while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModelLocator.OnAppearing(BindingContext);
        }

        /// <summary>
        /// Mirrors OnAppearing, so the locator gets the same BindingContext when the page leaves as
        /// it got when the page appeared.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModelLocator.OnDisappearing(BindingContext);
        }

        private DataTemplate CreateDataPointTemplate()
        {
            // The DataTemplate calls LoadDataPointItem each time the list needs a row view, so
            // each row gets its own new control tree.
            return new DataTemplate(LoadDataPointItem);
        }

        private object LoadDataPointItem()
        {
            // Content and button are both added to the Grid's single default cell, and the later
            // child is drawn on top, so the button overlays the whole row and takes its taps.
            var root = new Grid();

            var content = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 0)
            };

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var meterIcon = new Image
            {
                Source = ImageSource.FromFile("energymeter_black"),
                Margin = GetMeterIconMargin(),
                BackgroundColor = Color.Transparent,
                Style = (Style)FindStaticResource("Style_Image_Icon_Base"),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            header.Children.Add(meterIcon);

            var nameLabel = new Label
            {
                AutomationId = "DatapointName",
                Style = (Style)FindStaticResource("Style_Label_ListItemHeaderBold"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            // Binding paths resolve against the row's BindingContext, the data point item, so each
            // row shows its own Name and Unit.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            header.Children.Add(nameLabel);

            var unitLabel = new Label
            {
                AutomationId = "UnitLbl",
                Style = (Style)FindStaticResource("Style_Label_ListItemHeaderBold"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                MinimumWidthRequest = 100
            };
            unitLabel.SetBinding(Label.TextProperty, "Unit");
            header.Children.Add(unitLabel);

            content.Children.Add(header);

            var syncIcon = new Image
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Style = (Style)FindStaticResource("Style_Image_Icon_Base"),
                HorizontalOptions = LayoutOptions.Start
            };

            // The image is given no Source directly, so its icon comes only from these two
            // triggers on IsSynced: sync_black for "true" and upload_black for "false". If neither
            // value matches, no icon is shown.
            var syncedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsSynced"),
                Value = "true"
            };
            syncedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("sync_black") });
            syncIcon.Triggers.Add(syncedTrigger);

            var notSyncedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsSynced"),
                Value = "false"
            };
            notSyncedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("upload_black") });
            syncIcon.Triggers.Add(notSyncedTrigger);

            content.Children.Add(syncIcon);

            // The left margin of 50 indents both value rows under the header, and zero spacing
            // puts each caption right next to its value.
            var currentRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(50, 0, 0, 0),
                Spacing = 0
            };

            var currentLabel = new Label
            {
                AutomationId = "CurrentLbl",
                Style = (Style)FindStaticResource("Style_Label_Gray_ControlName")
            };
            currentLabel.SetBinding(Label.TextProperty, "CurrentValueLabel");
            currentRow.Children.Add(currentLabel);

            var currentValue = new Label
            {
                AutomationId = "CurrentValue",
                Style = (Style)FindStaticResource("Style_Label_Medium_ControlValue")
            };
            currentValue.SetBinding(Label.TextProperty, "CurrentValue");
            currentRow.Children.Add(currentValue);

            content.Children.Add(currentRow);

            var pastRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(50, 0, 0, 0),
                Spacing = 0
            };

            var pastLabel = new Label
            {
                AutomationId = "PastLbl",
                Style = (Style)FindStaticResource("Style_Label_Gray_ControlName")
            };
            pastLabel.SetBinding(Label.TextProperty, "PastValueLabel");
            pastRow.Children.Add(pastLabel);

            var pastValue = new Label
            {
                AutomationId = "PastValue",
                Style = (Style)FindStaticResource("Style_Label_Medium_ControlValue")
            };
            pastValue.SetBinding(Label.TextProperty, "PastValue");
            pastRow.Children.Add(pastValue);

            content.Children.Add(pastRow);

            // The -15 side margins cancel the content's 15 padding on the left and right, so the
            // 2-high line spans the full width of the row.
            var separator = new BoxView
            {
                HeightRequest = 2,
                Margin = new Thickness(-15, 0, -15, 0),
                BackgroundColor = (Color)FindStaticResource("col_listItemSeparator")
            };
            content.Children.Add(separator);

            root.Children.Add(content);

            // The transparent background keeps the tap target invisible above the row's content.
            var itemButton = new Button
            {
                BackgroundColor = Color.Transparent
            };
            // The command is read from the BindingContext of the element named DataPointInterface
            // on this page, not from the row item, so every row uses the same page-level command.
            itemButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DatapointItemCommand", source: this.FindByName<object>("DataPointInterface")));
            // The "." path passes the row's own item to the command as its parameter.
            itemButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            root.Children.Add(itemButton);

            return root;
        }

        private static Thickness GetMeterIconMargin()
        {
            // Android tablets get 5 top and 10 right, and Android phones get 3 top and 10 right.
            // Other Android idioms get default(Thickness), which is all zeros. iOS gets only 10
            // right, and any other platform gets zeros.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                    return new Thickness(0, 5, 10, 0);
                if (Device.Idiom == TargetIdiom.Phone)
                    return new Thickness(0, 3, 10, 0);
                return default(Thickness);
            }

            if (Device.RuntimePlatform == Device.iOS)
                return new Thickness(0, 0, 10, 0);

            return default(Thickness);
        }
    }
}
