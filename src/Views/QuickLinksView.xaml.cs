/*
 * Xamarin.Forms page that forwards appearing and disappearing events for its binding context to
 * ViewModelLocator, leaving the page when no session is live.
 */
using Xamarin.Forms;

using CyreRo.ViewModels;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickLinksView : ContentPage
    {
        public QuickLinksView()
        {
            InitializeComponent();
            // Maps the route name "QuickLinksView" to this page type for Shell navigation.
            Routing.RegisterRoute("QuickLinksView", typeof(QuickLinksView));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsSessionLive)
            {
                ViewModelLocator.OnAppearing(BindingContext);
            }
            else
            {
                // Without a live session, the whole main page is replaced, so the view model is
                // not notified.
                Application.Current.MainPage = new ShellContainer();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs regardless of session state.
            ViewModelLocator.OnDisappearing(BindingContext);
        }
    }
}
