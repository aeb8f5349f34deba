/*
 * Builds one row of a trend table in code: a three-column grid with a date label, a counter value
 * label and a consumption label, plus a thin separator line below them. Its bindings resolve
 * against whatever binding context the returned grid receives. Tapping the row runs a command
 * taken from TrendView's binding context and passes the row's own context as the parameter. Styles
 * and colors come from GetStaticResource, which looks in this view's resources first and then in
 * the application's.
 */
using CyreRo.Languages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    public partial class DataPointTrendView : ContentView
    {
        private View CreateTrendItemView()
        {
            var grid = new Grid
            {
                Padding = new Thickness(0, 4, 0, 4)
            };
            // Star widths are proportional, so with 25:39:39 the date column gets about 24% of the
            // width (25/103) and each value column about 38%.
            grid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("25*,39*,39*");

            var rowConverter = new RowDefinitionCollectionTypeConverter();
            // The first row holds the labels and the second holds the separator. On idioms other
            // than tablet or phone no row definitions are set, and the grid uses its default row
            // sizing.
            if (Device.Idiom == TargetIdiom.Tablet)
                grid.RowDefinitions = (RowDefinitionCollection)rowConverter.ConvertFromInvariantString("40,1");
            else if (Device.Idiom == TargetIdiom.Phone)
                grid.RowDefinitions = (RowDefinitionCollection)rowConverter.ConvertFromInvariantString("25,2");

            var visualStates = new VisualStateGroup { Name = "TrendVisualStates" };
            visualStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            // The Selected state sets a transparent background, so a selected row shows no
            // highlight color.
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            visualStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(grid).Add(visualStates);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The row's own context is the item, so the command is taken from TrendView's context
            // instead. The path "." then passes the item itself as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TableCellCommand", source: TrendView));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGesture);

            var dateLabel = new Label
            {
                Style = (Style)GetStaticResource("Style_TableValues"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            // "{0:d}" formats the date with the current culture's short date pattern.
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:d}"));
            Grid.SetRow(dateLabel, 0);
            Grid.SetColumn(dateLabel, 0);
            grid.Children.Add(dateLabel);

            var counterLabel = new Label
            {
                Style = (Style)GetStaticResource("Style_TableValues"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            counterLabel.SetBinding(Label.TextProperty, new Binding("CounterValueString"));
            Grid.SetRow(counterLabel, 0);
            Grid.SetColumn(counterLabel, 1);
            grid.Children.Add(counterLabel);

            var consumptionLabel = new Label
            {
                Style = (Style)GetStaticResource("Style_TableValues"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            consumptionLabel.SetBinding(Label.TextProperty, new Binding("ConsumptionValueString"));
            Grid.SetRow(consumptionLabel, 0);
            Grid.SetColumn(consumptionLabel, 2);
            grid.Children.Add(consumptionLabel);

            var separator = new BoxView
            {
                BackgroundColor = (Color)GetStaticResource("col_listItemSeparator")
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            // The separator spans all three columns, so the line runs across the full row width.
            Grid.SetColumnSpan(separator, 3);
            grid.Children.Add(separator);

            return grid;
        }

        private object GetStaticResource(string key)
        {
            // Callers cast the result directly, so a key that is missing from both dictionaries,
            // or a value of the wrong type, makes the call fail.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
