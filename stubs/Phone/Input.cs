// Stand-in for a person's hands on an Android phone (touch screen, keyboard, back button, network
// switch, camera) for a Xamarin.Forms app: each command acts as the platform renderer passes the
// touch or key on, then the phone settles. Also the text loop: one command a line, the screen after
// each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public partial class Phone
    {
        // Settles and returns the screen.
        public string Show()
        {
            Settle();
            return Screen;
        }

        // tap X: a button, image button, switch, anything with a TapGestureRecognizer (or under
        // one), a list item #n, or a Shell tab.
        public bool Tap(string x) => Command(() =>
        {
            if (!Find(x, out var node, out var tab, tapping: true))
                return false;
            if (tab != null)
                return TapTab(tab);
            return TapNode(node, x);
        });

        // tab X: a Shell tab by title or route, even where a visible text has the same words.
        public bool TapTab(string x) => Command(() =>
        {
            var tab = FindTab(x);
            if (tab == null)
            {
                Note("no tab " + Quote(x) + " on the screen");
                return false;
            }
            return TapTab(tab);
        });

        // type X TEXT: the field gets focus, is cleared, takes TEXT key by key, and loses focus.
        public bool Type(string x, string text) => Command(() =>
        {
            if (!Find(x, out var node, out _))
                return false;
            var field = (node.Element as InputView) ?? Next<InputView>(node);
            if (field == null || !field.IsEnabled)
            {
                Note(Quote(x) + " takes no text");
                return false;
            }
            Focus(field);
            PhoneThread.Drain(Realize);
            if (!string.IsNullOrEmpty(field.Text))
            {
                field.SetValueFromRenderer(InputView.TextProperty, "");
                PhoneThread.Drain(Realize);
            }
            foreach (var key in text ?? "")
            {
                var before = field.Text ?? "";
                if (before.Length >= field.MaxLength)
                    break;
                field.SetValueFromRenderer(InputView.TextProperty, before + key);
                PhoneThread.Drain(Realize);
            }
            Unfocus(field);
            return true;
        });

        // toggle X: a switch or check box (or what taps like one).
        public bool Toggle(string x) => Command(() =>
        {
            if (!Find(x, out var node, out _))
                return false;
            var element = node.Element is Switch || node.Element is CheckBox ? (VisualElement)node.Element
                : (VisualElement)Next<Switch>(node) ?? Next<CheckBox>(node);
            if (element == null)
                return TapNode(node, x);
            if (!element.IsEnabled)
            {
                Note(Quote(x) + " is disabled");
                return false;
            }
            if (element is Switch toggle)
                toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
            else
                element.SetValueFromRenderer(CheckBox.IsCheckedProperty, !((CheckBox)element).IsChecked);
            return true;
        });

        // date X yyyy-MM-dd: X is a date picker, or what opens one (then the dialog picks).
        public bool Date(string x, string date) => Command(() =>
        {
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
            {
                Note("not a date (yyyy-MM-dd): " + date);
                return false;
            }
            var picker = OpenPicker<DatePicker>(x);
            if (picker == null)
                return false;
            if (value < picker.MinimumDate || value > picker.MaximumDate)
            {
                Note("the date picker offers " + picker.MinimumDate.ToString("yyyy-MM-dd") + " to " + picker.MaximumDate.ToString("yyyy-MM-dd") + " only");
                Unfocus(picker);
                return false;
            }
            picker.SetValueFromRenderer(DatePicker.DateProperty, value);
            Unfocus(picker);
            return true;
        });

        // time X HH:mm: X is a time picker, or what opens one.
        public bool Time(string x, string time) => Command(() =>
        {
            if (!TimeSpan.TryParseExact(time, @"hh\:mm", CultureInfo.InvariantCulture, out var value))
            {
                Note("not a time (HH:mm): " + time);
                return false;
            }
            var picker = OpenPicker<TimePicker>(x);
            if (picker == null)
                return false;
            picker.SetValueFromRenderer(TimePicker.TimeProperty, value);
            Unfocus(picker);
            return true;
        });

        // swipe X up|down|left|right: the swipe gesture on X or around it, or a pull to refresh.
        public bool Swipe(string x, string direction) => Command(() =>
        {
            if (!Enum.TryParse<SwipeDirection>(direction, true, out var way))
            {
                Note("swipe up, down, left or right");
                return false;
            }
            if (!Find(x, out var node, out _))
                return false;
            for (var e = node.Element; e != null && !(e is Page); e = e.Parent)
            {
                var swipe = global::Phone.Screen.Gestures(e).OfType<SwipeGestureRecognizer>().FirstOrDefault(g => (g.Direction & way) != 0);
                if (swipe != null && e is View view)
                {
                    swipe.SendSwiped(view, way);
                    return true;
                }
                if (way == SwipeDirection.Down && e is RefreshView refresh && refresh.IsEnabled)
                {
                    refresh.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                    return true;
                }
                if (way == SwipeDirection.Down && e is ListView list && list.IsPullToRefreshEnabled)
                {
                    ((IListViewController)list).SendRefreshing();
                    return true;
                }
            }
            Note("nothing moves when " + Quote(x) + " is swiped " + direction);
            return false;
        });

        // The back button: closes an open picker dialog, else the page and Shell handle it.
        public bool Back() => Command(() =>
        {
            if (dialog != null)
            {
                Unfocus(dialog);
                return true;
            }
            var root = App?.MainPage;
            if (root == null)
                return false;
            if (root.SendBackButtonPressed())
                return true;
            if (root.Navigation.ModalStack.Count > 0)
            {
                root.Navigation.PopModalAsync();
                return true;
            }
            if (root is Shell shell && shell.CurrentItem?.CurrentItem?.Stack.Count > 1)
            {
                shell.Navigation.PopAsync();
                return true;
            }
            Note("back: nothing to go back to (a phone would close the app)");
            return false;
        });

        // network on|off
        public bool Network(bool on) => Command(() =>
        {
            SetNetwork(on);
            return true;
        });

        // scan TEXT: the camera of the scanner on the screen sees a barcode with TEXT.
        public bool Scan(string text) => Command(() =>
        {
            var scanner = screen.Nodes.Select(n => n.Element).OfType<ZXingScannerView>().FirstOrDefault();
            if (scanner == null)
            {
                Note("no camera view on the screen");
                return false;
            }
            scanner.ShowToCamera(text);
            return true;
        });

        // camera allow|deny: how the owner answers the app's camera permission request.
        public bool Camera(bool allow) => Command(() =>
        {
            Xamarin.Essentials.Permissions.OwnerAnswer = allow
                ? Xamarin.Essentials.PermissionStatus.Granted
                : Xamarin.Essentials.PermissionStatus.Denied;
            return true;
        });

        // The element X names on the screen (for tests), or null.
        public Element Find(string x)
        {
            using (PhoneThread.Enter())
            {
                Realize();
                Render();
                return Find(x, out var node, out _, quiet: true) ? node?.Element : null;
            }
        }

        // One command line; returns what the phone says and then shows.
        public string Do(string line)
        {
            var output = new StringBuilder();
            var words = Split(line);
            var command = words.Count > 0 ? words[0].ToLowerInvariant() : "";
            string Rest(int from) => string.Join(" ", words.Skip(from));
            var ok = true;
            switch (command)
            {
                case "show":
                    notes.Clear();
                    Settle();
                    break;
                case "tap" when words.Count > 1:
                    ok = Tap(Rest(1));
                    break;
                case "tab" when words.Count > 1:
                    ok = TapTab(Rest(1));
                    break;
                case "type" when words.Count > 1:
                    ok = Type(words[1], Rest(2));
                    break;
                case "toggle" when words.Count > 1:
                    ok = Toggle(Rest(1));
                    break;
                case "date" when words.Count > 2:
                    ok = Date(string.Join(" ", words.Skip(1).Take(words.Count - 2)), words.Last());
                    break;
                case "time" when words.Count > 2:
                    ok = Time(string.Join(" ", words.Skip(1).Take(words.Count - 2)), words.Last());
                    break;
                case "swipe" when words.Count > 2:
                    ok = Swipe(string.Join(" ", words.Skip(1).Take(words.Count - 2)), words.Last());
                    break;
                case "back":
                    ok = Back();
                    break;
                case "network" when words.Count == 2 && (words[1] == "on" || words[1] == "off"):
                    ok = Network(words[1] == "on");
                    break;
                case "scan" when words.Count > 1:
                    ok = Scan(Rest(1));
                    break;
                case "camera" when words.Count == 2 && (words[1] == "allow" || words[1] == "deny"):
                    ok = Camera(words[1] == "allow");
                    break;
                default:
                    notes.Clear();
                    Note("commands: tap X | tab X | type X TEXT | toggle X | date X yyyy-MM-dd | time X HH:mm | swipe X up|down|left|right | back | network on|off | scan TEXT | camera allow|deny | show | quit");
                    ok = false;
                    break;
            }
            foreach (var note in notes)
                output.AppendLine(note);
            output.Append(Screen);
            return output.ToString();
        }

        // The text loop: the screen, then for each line read, the line and what follows it.
        public void Loop(TextReader input, TextWriter output)
        {
            output.Write(Show());
            output.Flush();
            // The phone goes on running while it waits for the next line.
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            var reader = new System.Threading.Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            while (true)
            {
                string line;
                using (PhoneThread.Enter())
                {
                    notes.Clear();
                    while (!lines.TryTake(out line, 0) && !lines.IsCompleted)
                        PhoneThread.RunFor(TimeSpan.FromMilliseconds(50), Realize);
                }
                // What happened meanwhile (a crash).
                foreach (var note in notes)
                    output.WriteLine(note);
                if (line == null)
                    break;
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                output.WriteLine();
                output.WriteLine("> " + line);
                if (line == "quit")
                    break;
                output.Write(Do(line));
                output.Flush();
            }
        }

        // Words; "double quoted" words may hold spaces.
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            var any = false;
            foreach (var c in line ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (any)
                        words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
                words.Add(word.ToString());
            return words;
        }

        bool Command(Func<bool> action)
        {
            notes.Clear();
            bool done;
            using (PhoneThread.Enter())
            {
                Realize();
                Render();
                try
                {
                    done = action();
                }
                catch (Exception ex)
                {
                    Crash(ex);
                    done = false;
                }
            }
            Settle();
            return done;
        }

        static string Quote(string text) => global::Phone.Screen.Quote(text);

        // X: AutomationId, else x:Name, else the visible text, else a tab's title or route, else #n.
        // tapping: of the texts, one that takes taps comes first (the Login button before the
        // Login title).
        bool Find(string x, out Node node, out ShellSection tab, bool quiet = false, bool tapping = false)
        {
            var nodes = screen.Nodes;
            tab = null;
            var texts = nodes.Where(n => n.Seen && n.Text == x).ToList();
            if (texts.Count == 0)
                texts = nodes.Where(n => n.Seen && string.Equals(n.Text, x, StringComparison.OrdinalIgnoreCase)).ToList();
            node = nodes.FirstOrDefault(n => n.Element.AutomationId == x)
                ?? nodes.FirstOrDefault(n => n.Element.StyleId == x)
                ?? (tapping ? texts.FirstOrDefault(n => Takes(n.Element)) : null)
                ?? texts.FirstOrDefault();
            if (node != null)
                return true;
            tab = FindTab(x);
            if (tab != null)
                return true;
            if (x.StartsWith("#") && int.TryParse(x.Substring(1), out var index))
            {
                var owner = nodes.FirstOrDefault(n => n.ItemsOwner != null)?.ItemsOwner;
                node = nodes.FirstOrDefault(n => n.ItemsOwner == owner && owner != null && n.ItemIndex == index);
                if (node != null)
                    return true;
            }
            if (!quiet)
                Note("no " + Quote(x) + " on the screen");
            return false;
        }

        ShellSection FindTab(string x) =>
            Tabs().FirstOrDefault(t => string.Equals(TabTitle(t), x, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.Route, x, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.CurrentItem?.Route, x, StringComparison.OrdinalIgnoreCase));

        // As the tab bar does: the Shell is asked (OnNavigating may cancel), then the renderer
        // shows the new section's content.
        bool TapTab(ShellSection tab)
        {
            var item = ((Shell)App.MainPage).CurrentItem;
            if (item.CurrentItem == tab)
            {
                // Tapping the current tab again goes back to its first page.
                if (tab.Stack.Count > 1)
                    tab.Navigation.PopToRootAsync();
                return true;
            }
            var done = ((IShellItemController)item).ProposeSection(tab, true);
            Realize();
            return done;
        }

        // The field right after a label on the screen (layouts between them aside), if of kind T.
        T Next<T>(Node node) where T : Element =>
            node.Element is Label
                ? screen.Nodes.SkipWhile(n => n != node).Skip(1).Select(n => n.Element).FirstOrDefault(e => !(e is Layout)) as T
                : null;

        T OpenPicker<T>(string x) where T : VisualElement
        {
            if (!Find(x, out var node, out var tab))
                return null;
            if (node?.Element is T picker)
            {
                if (!picker.IsEnabled)
                {
                    Note(Quote(x) + " is disabled");
                    return null;
                }
                Focus(picker);
                PhoneThread.Drain(Realize);
                return picker;
            }
            // What X opens: tapped, it focuses a picker whose dialog then shows.
            dialog = null;
            TapNode(node, x);
            PhoneThread.Drain(Realize);
            if (dialog is T opened)
                return opened;
            Note(Quote(x) + " opens no " + typeof(T).Name);
            return null;
        }

        // A touch on the element: the element, else what lies over it in a Grid, else its
        // ancestors' gestures, else the list item it is in.
        bool TapNode(Node node, string x)
        {
            if (node.ItemsOwner != null && node.Element is Layout && TapOverlay(node.Element))
                return true;
            if (TapOwn(node.Element, x, out var consumed))
                return true;
            if (consumed)
                return false;
            var child = node.Element;
            for (var parent = child.Parent; parent != null && !(parent is Page); child = parent, parent = parent.Parent)
            {
                if (parent is Grid grid && child is View view)
                {
                    foreach (var over in grid.Children.SkipWhile(c => c != view).Skip(1).Reverse())
                        if (over.IsVisible && Overlaps(view, over) && TapOwn(over, x, out consumed))
                            return true;
                }
                if (screen.ItemRoots.TryGetValue(child, out var item))
                    return Select(item);
                if (TapOwn(parent, x, out consumed))
                    return true;
                if (consumed)
                    return false;
            }
            Note(node.Element is VisualElement visual && !visual.IsEnabled
                ? Quote(x) + " is disabled"
                : "nothing happens when " + Quote(x) + " is tapped");
            return false;
        }

        // An item's row tapped in its middle: the last child that covers the row and takes taps.
        bool TapOverlay(Element row)
        {
            if (!(row is Grid grid))
                return false;
            var columns = Math.Max(1, grid.ColumnDefinitions.Count);
            foreach (var child in grid.Children.Reverse())
                if (child.IsVisible && Grid.GetColumnSpan(child) >= columns && Takes(child) && TapOwn(child, null, out _))
                    return true;
            return false;
        }

        static bool Takes(Element element) =>
            (element is Button || element is ImageButton) && ((VisualElement)element).IsEnabled
            || global::Phone.Screen.Gestures(element).OfType<TapGestureRecognizer>().Any();

        static bool Overlaps(View a, View b) =>
            Grid.GetRow(a) < Grid.GetRow(b) + Grid.GetRowSpan(b) && Grid.GetRow(b) < Grid.GetRow(a) + Grid.GetRowSpan(a)
            && Grid.GetColumn(a) < Grid.GetColumn(b) + Grid.GetColumnSpan(b) && Grid.GetColumn(b) < Grid.GetColumn(a) + Grid.GetColumnSpan(a);

        // The element's own response to a touch. consumed: it took the touch without acting.
        bool TapOwn(Element element, string x, out bool consumed)
        {
            consumed = false;
            switch (element)
            {
                case Button button when button.IsEnabled:
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    ((IButtonController)button).SendClicked();
                    return true;
                case ImageButton imageButton when imageButton.IsEnabled:
                    ((IButtonController)imageButton).SendPressed();
                    ((IButtonController)imageButton).SendReleased();
                    ((IButtonController)imageButton).SendClicked();
                    return true;
                case Switch toggle when toggle.IsEnabled:
                    toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return true;
                case CheckBox check when check.IsEnabled:
                    check.SetValueFromRenderer(CheckBox.IsCheckedProperty, !check.IsChecked);
                    return true;
                case InputView input when input.IsEnabled:
                    Focus(input);
                    return true;
                case DatePicker _:
                case TimePicker _:
                    if (((VisualElement)element).IsEnabled)
                    {
                        Focus((VisualElement)element);
                        dialog = (VisualElement)element;
                        return true;
                    }
                    break;
            }
            var taps = global::Phone.Screen.Gestures(element).OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                return false;
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                consumed = true;
                if (x != null)
                    Note(Quote(x) + " is disabled");
                return false;
            }
            var sender = element as View ?? element.Parent as View;
            foreach (var tap in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0]))
                tap.SendTapped(sender);
            return true;
        }

        // A list item tapped where nothing in it takes the touch: the list selects it.
        bool Select(Node item)
        {
            switch (item.ItemsOwner)
            {
                case SelectableItemsView items when items.SelectionMode == SelectionMode.Single:
                    items.SelectedItem = item.Item;
                    return true;
                case SelectableItemsView items when items.SelectionMode == SelectionMode.Multiple:
                    var selected = items.SelectedItems.ToList();
                    if (!selected.Remove(item.Item))
                        selected.Add(item.Item);
                    items.UpdateSelectedItems(selected);
                    return true;
                case ListView list:
                    var cell = ((Xamarin.Forms.ITemplatedItemsView<Cell>)list).TemplatedItems[item.ItemIndex];
                    ((IListViewController)list).NotifyRowTapped(item.ItemIndex, cell);
                    return true;
            }
            Note("#" + item.ItemIndex + " takes no taps");
            return false;
        }
    }
}
