/*
 * Xamarin.Forms page with compiled XAML; when it leaves the screen, it passes its binding context
 * to the view model locator.
 */
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionExpiredView : ContentPage
    {
        public SessionExpiredView()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs after the base handling, with whatever binding context the page holds.
            ViewModelLocator.OnDisappearing(BindingContext);
        }
    }
}
