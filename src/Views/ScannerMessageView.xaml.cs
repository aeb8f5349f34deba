/*
 * Xamarin.Forms page built from compiled XAML that, each time it appears, passes its current
 * BindingContext to ViewModelLocator.OnAppearing.
 */
using CyreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerMessageView : ContentPage
    {
        public ScannerMessageView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called after the base handler, with whatever BindingContext is set at that moment.
            ViewModelLocator.OnAppearing(BindingContext);
        }
    }
}
