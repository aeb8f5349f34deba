/*
 * Provides a reusable title bar whose back button runs a bindable command with an optional
 * parameter. When no command is bound, it pops the current Shell navigation stack instead.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitlebarView : ContentView
    {
        /// <summary>
        /// Registered as an attached property that defaults to TwoWay binding. A null default means
        /// the back button falls back to Shell navigation.
        /// </summary>
        public static BindableProperty BackButtonCommandProperty =
            BindableProperty.CreateAttached(
                "BackButtonCommand",
                typeof(ICommand),
                typeof(TitlebarView),
                default(ICommand),
                BindingMode.TwoWay);

        /// <summary>
        /// Holds whatever value is passed to the command's Execute call; it may stay null.
        /// </summary>
        public static BindableProperty BackButtonCommandParameterProperty =
            BindableProperty.CreateAttached(
                "BackButtonCommandParameter",
                typeof(object),
                typeof(TitlebarView),
                null,
                BindingMode.TwoWay);

        public ICommand BackButtonCommand
        {
            get => (ICommand)GetValue(BackButtonCommandProperty);
            set => SetValue(BackButtonCommandProperty, value);
        }

        public object BackButtonCommandParameter
        {
            get => GetValue(BackButtonCommandParameterProperty);
            set => SetValue(BackButtonCommandParameterProperty, value);
        }

        public TitlebarView()
        {
            InitializeComponent();
        }

        private void BackButton_Tapped(object sender, System.EventArgs e)
        {
            // A bound command takes precedence over the default back navigation.
            if (BackButtonCommand != null)
            {
                BackButtonCommand.Execute(BackButtonCommandParameter);
            }
            else
            {
                // The returned task is discarded, so the handler returns before the pop completes.
                _ = Shell.Current.Navigation.PopAsync();
            }
        }
    }
}
