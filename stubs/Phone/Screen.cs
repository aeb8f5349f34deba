// Stand-in for the phone's display (the Android renderers draw nothing here): the shown page's
// visible elements as lines of text, in tree order, indented by depth, and the realization of
// CollectionView/ListView rows through their item templates, as the renderer realizes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    // One element met on the screen.
    sealed class Node
    {
        public Element Element;
        public int Depth;
        public string Line;          // null when not printed (layout-only, or not seen)
        public bool Seen;            // false for elements a person cannot see (opacity 0)
        public string Text;          // what a person reads on it, for matching
        public Element ItemsOwner;   // set on an item's root: its CollectionView/ListView
        public object Item;
        public int ItemIndex = -1;
    }

    sealed class Screen
    {
        static readonly ConditionalWeakTable<Element, Dictionary<object, (DataTemplate template, View view)>> realized =
            new ConditionalWeakTable<Element, Dictionary<object, (DataTemplate, View)>>();

        readonly Action<VisualElement> meet;
        public readonly List<Node> Nodes = new List<Node>();
        public readonly List<string> Lines = new List<string>();
        public readonly Dictionary<Element, Node> ItemRoots = new Dictionary<Element, Node>();

        // meet: told of every element shown (the phone listens to focus requests on them).
        public Screen(Page page, Action<VisualElement> meet)
        {
            this.meet = meet;
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, 1, true);
            else if (page != null)
                foreach (var child in ((IElementController)page).LogicalChildren)
                    Walk(child, 1, true);
        }

        // prefix: put before the element's line ("#2" for a list row), or on a line of its own
        // when the element is not printed.
        void Walk(Element element, int depth, bool seen, string prefix = null)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                if (visual.Opacity <= 0)
                    seen = false;
                meet(visual);
            }
            else if (!(element is Span))
                return;

            var node = new Node { Element = element, Depth = depth, Seen = seen, Text = TextOf(element) };
            Nodes.Add(node);
            var at = Lines.Count;
            var printed = seen && Printed(element);
            if (printed || (seen && prefix != null))
            {
                node.Line = printed ? Describe(element) : null;
                Lines.Add(new string(' ', depth * 2) + (prefix == null ? node.Line : printed ? prefix + " " + node.Line : prefix));
                depth++;
            }
            WalkInside(element, depth, seen);
            // A custom container in which nothing shows is left out too.
            if (printed && prefix == null && Lines.Count == at + 1 && element is Layout && !HasId(element) && !Gestures(element).Any())
            {
                Lines.RemoveAt(at);
                node.Line = null;
            }
        }

        void WalkInside(Element element, int depth, bool seen)
        {

            switch (element)
            {
                case Label label:
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        if (span.GestureRecognizers.Count > 0)
                            Walk(span, depth, seen);
                    return;
                case ItemsView items:
                    WalkItems(items, depth, seen);
                    return;
                case ListView list:
                    WalkCells(list, depth, seen);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, depth, seen);
        }

        void WalkItems(ItemsView view, int depth, bool seen)
        {
            var cache = realized.GetOrCreateValue(view);
            var current = new Dictionary<object, (DataTemplate, View)>();
            var selected = (view as SelectableItemsView)?.SelectionMode == SelectionMode.Multiple
                ? ((SelectableItemsView)view).SelectedItems?.ToList() ?? new List<object>()
                : new List<object> { (view as SelectableItemsView)?.SelectedItem };
            var index = 0;
            // Every item gets a row here, while Android's RecyclerView realizes only the rows
            // scrolled into view.
            foreach (var item in Items(view.ItemsSource))
            {
                var template = view.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, view);
                var key = item ?? DBNull.Value;
                // One row view is kept per item and reused while its template stays the same,
                // whereas the Android renderer recycles row views from one item to another as they
                // scroll.
                if (!cache.TryGetValue(key, out var entry) || entry.template != template)
                    entry = (template, Realize(view, template, item));
                current[key] = entry;
                AddItem(view, entry.view, item, index, selected.Contains(item), depth, seen);
                index++;
            }
            cache.Clear();
            foreach (var pair in current)
                cache[pair.Key] = pair.Value;
            if (index == 0 && seen && view.EmptyView != null)
            {
                if (view.EmptyView is View empty)
                    Walk(empty, depth, seen);
                else
                    Lines.Add(new string(' ', depth * 2) + "(empty) " + Quote(view.EmptyView.ToString()));
            }
        }

        static IEnumerable<object> Items(IEnumerable source)
        {
            if (source == null)
                yield break;
            // Any item that is itself a non-string sequence is flattened, whether or not IsGrouped
            // is set, and no group headers or footers are shown. The CollectionView renderer
            // groups only when IsGrouped is true, and then shows them.
            foreach (var item in source)
            {
                // Grouped sources list their groups' items in turn.
                if (item is IEnumerable group && !(item is string))
                    foreach (var inner in group)
                        yield return inner;
                else
                    yield return item;
            }
        }

        // As the renderer does for each row: the template's content, bound to the item and
        // parented to the list so resources and names resolve.
        static View Realize(ItemsView view, DataTemplate template, object item)
        {
            object content = template?.CreateContent();
            var row = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            row.BindingContext = item;
            row.Parent = view;
            return row;
        }

        void WalkCells(ListView list, int depth, bool seen)
        {
            var cells = ((Xamarin.Forms.ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var index = 0; index < cells.Count; index++)
            {
                var cell = cells[index];
                View row = (cell as ViewCell)?.View;
                // Only ViewCell and TextCell rows appear (ImageCell included, as a TextCell), with
                // text and detail joined on one line. Android also shows SwitchCell and EntryCell
                // rows, and puts a TextCell's detail on a second line.
                if (row == null && cell is TextCell text)
                    row = new Label { Text = text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail), Parent = list };
                if (row != null)
                    AddItem(list, row, cell.BindingContext, index, Equals(list.SelectedItem, cell.BindingContext), depth, seen);
            }
        }

        void AddItem(Element owner, View row, object item, int index, bool selected, int depth, bool seen)
        {
            var count = Nodes.Count;
            Walk(row, depth, seen, "#" + index + (selected ? " (selected)" : ""));
            if (Nodes.Count > count)
            {
                var node = Nodes[count];
                node.ItemsOwner = owner;
                node.Item = item;
                node.ItemIndex = index;
                ItemRoots[row] = node;
            }
        }

        // Layouts that only arrange others are not printed; their children take their place.
        static bool Printed(Element element)
        {
            if (element is Span)
                return true;
            if (HasId(element) || Gestures(element).Any())
                return true;
            switch (element)
            {
                case BoxView _:
                    return false;
                // An empty button laid over others (a row's tap area) shows nothing.
                case Button button when string.IsNullOrEmpty(button.Text) && button.ImageSource == null:
                    return false;
                case Layout _:
                    return element.GetType().Namespace != "Xamarin.Forms";
            }
            return true;
        }

        public static bool HasId(Element element) => !string.IsNullOrEmpty(Id(element));

        public static string Id(Element element) =>
            !string.IsNullOrEmpty(element.AutomationId) ? element.AutomationId : element.StyleId;

        public static IEnumerable<IGestureRecognizer> Gestures(Element element) =>
            (element as View)?.GestureRecognizers ?? (element as GestureElement)?.GestureRecognizers ?? Enumerable.Empty<IGestureRecognizer>();

        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return LabelText(label);
                case Span span: return span.Text;
                case Button button: return button.Text;
                case SearchBar search: return string.IsNullOrEmpty(search.Text) ? search.Placeholder : search.Text;
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.IsPassword ? null : entry.Text;
                case Editor editor: return string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                default: return null;
            }
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string Describe(Element element)
        {
            var text = new StringBuilder();
            if (HasId(element))
                text.Append(Id(element)).Append(' ');
            text.Append(element.GetType().Name);
            var what = What(element);
            if (!string.IsNullOrEmpty(what))
                text.Append(' ').Append(what);
            if (element is VisualElement visual)
            {
                if (!visual.IsEnabled)
                    text.Append(" (disabled)");
                if (visual.IsFocused)
                    text.Append(" (focused)");
            }
            if (Gestures(element).OfType<TapGestureRecognizer>().Any())
                text.Append(" (tap)");
            var swipes = Gestures(element).OfType<SwipeGestureRecognizer>().Select(s => s.Direction.ToString().ToLowerInvariant()).ToList();
            if (swipes.Count > 0)
                text.Append(" (swipe ").Append(string.Join(",", swipes)).Append(')');
            return text.ToString();
        }

        static string What(Element element)
        {
            switch (element)
            {
                case Label label: return Quote(LabelText(label));
                case Span span: return Quote(span.Text);
                case Button button: return string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : Quote(button.Text);
                case ImageButton imageButton: return Source(imageButton.Source);
                case Image image: return Source(image.Source);
                case SearchBar search: return Quote(search.Text) + Placeholder(search.Text, search.Placeholder);
                case Entry entry: return Quote(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text) + Placeholder(entry.Text, entry.Placeholder);
                case Editor editor: return Quote(editor.Text) + Placeholder(editor.Text, editor.Placeholder);
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case CheckBox check: return check.IsChecked ? "checked" : "unchecked";
                case DatePicker date: return date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case TimePicker time: return time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                case Picker picker: return Quote(picker.SelectedItem?.ToString());
                case ActivityIndicator busy: return busy.IsRunning ? "running" : "stopped";
                case ProgressBar progress: return progress.Progress.ToString("0.##", CultureInfo.InvariantCulture);
                case Slider slider: return slider.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper stepper: return stepper.Value.ToString(CultureInfo.InvariantCulture);
                case WebView web:
                    switch (web.Source)
                    {
                        case UrlWebViewSource url: return url.Url;
                        case HtmlWebViewSource html: return "html " + Quote(html.Html);
                        default: return null;
                    }
                case ZXingScannerView scanner:
                    return "scanning " + (scanner.IsScanning ? "on" : "off") + ", torch " + (scanner.IsTorchOn ? "on" : "off");
            }
            // A chart view (Microcharts): its chart's kind and entry count.
            var chart = element.GetType().GetProperty("Chart")?.GetValue(element);
            if (element.GetType().GetProperty("Chart") != null)
            {
                if (chart == null)
                    return "no chart";
                var entries = chart.GetType().GetProperty("Entries")?.GetValue(chart) as IEnumerable;
                return chart.GetType().Name + " " + (entries?.Cast<object>().Count() ?? 0) + " entries";
            }
            return null;
        }

        static string Placeholder(string text, string placeholder) =>
            string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder) ? " placeholder " + Quote(placeholder) : "";

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(no image)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return "glyph " + Quote(font.Glyph);
                default: return source.GetType().Name;
            }
        }

        public static string Quote(string text) =>
            "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";
    }
}
