/*
 * A Xamarin.Forms page that loads its compiled XAML on construction and hands its binding context
 * to the view-model locator whenever it disappears.
 */
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentPage
    {
        public AboutView()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The current BindingContext is passed as is, with no type or null check here.
            ViewModels.ViewModelLocator.OnDisappearing(BindingContext);
        }
    }
}
