// Stand-in for an Android phone running a Xamarin.Forms app (no device and no platform renderer
// here): Init does what Forms.Init does, Run shows the app's MainPage as the renderer would
// (realizing Shell content, sending appearing and disappearing, following pushed pages and MainPage
// replacements), and the commands are a person's hands on it. After each command the main thread
// settles and the screen is printed as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public partial class Phone
    {
        static PhoneRadio radio;

        // Quiet time that ends settling, and the longest settling may take.
        public static TimeSpan Idle { get; set; } = TimeSpan.FromMilliseconds(300);
        public static TimeSpan Cap { get; set; } = TimeSpan.FromSeconds(15);

        public static Phone Current { get; private set; }

        readonly List<string> notes = new List<string>();
        readonly HashSet<VisualElement> listened = new HashSet<VisualElement>();
        Page shownRoot;
        Screen screen;
        VisualElement focused;
        VisualElement dialog;   // a date or time picker whose dialog is open

        public Application App { get; private set; }

        // The app's unhandled exceptions (a phone would have closed the app).
        public List<Exception> Crashes { get; } = new List<Exception>();

        // What the last command said besides the screen (unknown names, crashes, ...).
        public IReadOnlyList<string> Notes => notes;

        // What Forms.Init does on an Android phone.
        // (Again for a new start: the network is on and the earlier start's queued work is gone.)
        public static void Init()
        {
            if (radio == null)
            {
                radio = new PhoneRadio();
                System.Net.Http.HttpClient.DefaultProxy = radio;
            }
            SetNetwork(true);
            // The earlier start ends as its process would: its page leaves, its handlers go.
            if (Current?.shownRoot != null)
                using (PhoneThread.Enter())
                    Current.shownRoot.SendDisappearing();
            Xamarin.Essentials.Connectivity.Reset();
            PhoneThread.Reset();
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
        }

        public Phone()
        {
            Current = this;
            PhoneThread.Crashed = Crash;
        }

        // The platform head's LoadApplication(create()), on the phone's main thread.
        public void Run(Func<Application> create)
        {
            Application app;
            using (PhoneThread.Enter())
                app = create();
            Run(app);
        }

        // The platform head's LoadApplication: the app starts and its MainPage shows.
        public void Run(Application app)
        {
            using (PhoneThread.Enter())
            {
                App = app;
                Application.Current = app;
                Realize();
                app.SendStart();
            }
            Settle();
        }

        // The page on the screen: the top of the modal stack, else the shown page of the root.
        public Page Page
        {
            get
            {
                var root = App?.MainPage;
                if (root == null)
                    return null;
                var modal = root.Navigation.ModalStack.LastOrDefault();
                return Leaf(modal ?? root);
            }
        }

        static Page Leaf(Page page)
        {
            switch (page)
            {
                case Shell shell: return shell.CurrentPage;
                case NavigationPage navigation: return navigation.CurrentPage == null ? page : Leaf(navigation.CurrentPage);
                case TabbedPage tabbed: return tabbed.CurrentPage == null ? page : Leaf(tabbed.CurrentPage);
                case FlyoutPage flyout: return flyout.Detail == null ? page : Leaf(flyout.Detail);
                default: return page;
            }
        }

        // The renderer's part: the shown root gets appearing (the replaced one disappearing), and
        // the Shell's current content is created.
        void Realize()
        {
            try
            {
                var root = App?.MainPage;
                if (root != shownRoot)
                {
                    var old = shownRoot;
                    shownRoot = root;
                    focused = null;
                    dialog = null;
                    if (old != null)
                        old.SendDisappearing();
                    if (root != null)
                        root.SendAppearing();
                }
                if (root is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    content.GetOrCreateContent();
            }
            catch (Exception ex)
            {
                Crash(ex);
            }
        }

        // Runs the main thread until it has had no work for Idle (and no server request is under
        // way), at most Cap.
        public void Settle()
        {
            using (PhoneThread.Enter())
            {
                Realize();
                if (!PhoneThread.Settle(Idle, Cap, Realize))
                    Note("still busy after " + Cap.TotalSeconds + " s");
                Realize();
                screen = null;
            }
        }

        public string Screen
        {
            get
            {
                using (PhoneThread.Enter())
                {
                    Realize();
                    return Render();
                }
            }
        }

        string Render()
        {
            var text = new StringBuilder();
            var page = Page;
            try
            {
                screen = new Screen(page, Listen);
            }
            catch (Exception ex)
            {
                Crash(ex);
                screen = new Screen(null, Listen);
            }
            text.Append(page?.GetType().Name ?? "(no page)");
            if (!string.IsNullOrEmpty(page?.Title))
                text.Append(' ').Append(global::Phone.Screen.Quote(page.Title));
            var root = App?.MainPage;
            if (root != null && root != page)
                text.Append(" in ").Append(root.GetType().Name);
            text.AppendLine();
            var tabs = Tabs();
            if (tabs.Count > 0)
            {
                var current = ((Shell)root).CurrentItem.CurrentItem;
                text.Append("tabs:");
                foreach (var tab in tabs)
                    text.Append(' ').Append(tab == current ? "[" + TabTitle(tab) + "]" : TabTitle(tab));
                text.AppendLine();
            }
            foreach (var line in screen.Lines)
                text.AppendLine(line);
            if (dialog != null)
                text.AppendLine("dialog: " + dialog.GetType().Name + " " + (dialog is DatePicker date
                    ? date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : ((TimePicker)dialog).Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture)) + " open");
            return text.ToString();
        }

        // The Shell's tab bar, when it shows.
        List<ShellSection> Tabs()
        {
            if (!(App?.MainPage is Shell shell) || shell.CurrentItem == null || shell.Navigation.ModalStack.Count > 0)
                return new List<ShellSection>();
            var item = shell.CurrentItem;
            if (!((IShellItemController)item).ShowTabs || !TabBarVisible(Page))
                return new List<ShellSection>();
            return ((IShellItemController)item).GetItems().ToList();
        }

        static bool TabBarVisible(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.IsSet(Shell.TabBarIsVisibleProperty))
                    return Shell.GetTabBarIsVisible(e);
            return true;
        }

        static string TabTitle(ShellSection section) =>
            !string.IsNullOrEmpty(section.Title) ? section.Title : section.CurrentItem?.Title ?? section.Route;

        // The phone follows focus requests (Focus()/Unfocus()) as the renderer does; a picker
        // that gets focus opens its dialog.
        void Listen(VisualElement element)
        {
            if (!(element is InputView || element is DatePicker || element is TimePicker || element is Picker) || !listened.Add(element))
                return;
            ((IVisualElementController)element).FocusChangeRequested += (sender, args) =>
            {
                args.Result = true;
                if (args.Focus)
                    Focus(element);
                else
                    Unfocus(element);
                if (args.Focus && (element is DatePicker || element is TimePicker))
                    dialog = element;
            };
        }

        void Focus(VisualElement element)
        {
            if (focused != null && focused != element)
                Unfocus(focused);
            focused = element;
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        void Unfocus(VisualElement element)
        {
            if (focused == element)
                focused = null;
            if (dialog == element)
                dialog = null;
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        internal void Note(string text) => notes.Add(text);

        void Crash(Exception ex)
        {
            Crashes.Add(ex);
            Note("!! the app crashed: " + ex);
        }

        // The network switch: Essentials' Connectivity hears it, and with it off no request leaves
        // the phone.
        static void SetNetwork(bool on)
        {
            radio.On = on;
            Xamarin.Essentials.Connectivity.SetNetworkAccess(on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
        }

        // With the network off every request goes to a closed port, so it fails at once.
        sealed class PhoneRadio : IWebProxy
        {
            readonly Uri nowhere;

            public PhoneRadio()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                nowhere = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
                listener.Stop();
            }

            public bool On { get; set; } = true;

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination) => On ? destination : nowhere;

            public bool IsBypassed(Uri host) => On;
        }
    }
}
