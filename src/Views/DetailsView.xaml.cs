/*
 * A compiled XAML page that reports each appearance and disappearance to ViewModelLocator, passing
 * whatever view model is currently its BindingContext.
 */
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsView : ContentPage
    {
        public DetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base call; the same BindingContext is handed back on disappearing, so
            // the two calls stay paired.
            ViewModelLocator.OnAppearing(BindingContext);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Hands the view model back to the locator, which drops its "toggle_lang" subscription.
            ViewModelLocator.OnDisappearing(BindingContext);
        }
    }
}
