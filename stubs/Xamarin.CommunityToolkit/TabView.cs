// Stand-in for Xamarin.CommunityToolkit's TabView (the library is not served): a header row with
// one Button per TabViewItem (tapping it sets SelectedIndex), then the items' contents, of which
// only the selected one is visible.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Unlike the toolkit's TabView, which is a ContentView, this one is a StackLayout: the header
    /// grid and every item's content are its direct children.
    /// </summary>
    public class TabView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((TabView)bindable).UpdateSelection());

        readonly Grid header = new Grid { ColumnSpacing = 0 };

        public TabView()
        {
            Spacing = 0;
            TabItems.CollectionChanged += (sender, e) => Rebuild();
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The items are not in the visual tree; their own bindings see the same context.
            foreach (var item in TabItems)
                SetInheritedBindingContext(item, BindingContext);
        }

        void Rebuild()
        {
            Children.Clear();
            header.Children.Clear();
            header.ColumnDefinitions.Clear();
            Children.Add(header);
            for (var i = 0; i < TabItems.Count; i++)
            {
                var item = TabItems[i];
                var index = i;
                SetInheritedBindingContext(item, BindingContext);
                item.PropertyChanged -= OnItemPropertyChanged;
                item.PropertyChanged += OnItemPropertyChanged;

                var button = new Button { Command = new Command(() => SelectedIndex = index) };
                if (item.AutomationId != null)
                    button.AutomationId = item.AutomationId;
                button.SetBinding(Button.TextProperty, new Binding(nameof(TabViewItem.Text), source: item));
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                header.Children.Add(button, i, 0);

                if (item.Content != null)
                    Children.Add(item.Content);
            }
            UpdateSelection();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TabViewItem.Content))
                Rebuild();
        }

        void UpdateSelection()
        {
            for (var i = 0; i < TabItems.Count; i++)
            {
                if (TabItems[i].Content != null)
                    TabItems[i].Content.IsVisible = i == SelectedIndex;
            }
        }
    }

    /// <summary>
    /// The toolkit's TabViewItem is a TemplatedView; this one is a plain VisualElement outside the
    /// visual tree.
    /// </summary>
    public class TabViewItem : VisualElement
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), string.Empty);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}
