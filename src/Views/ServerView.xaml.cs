/*
 * Xamarin.Forms page that passes its BindingContext to ViewModelLocator each time it appears or
 * disappears, after the base page has handled the event.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyreRo.ViewModels;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerView : ContentPage
    {
        public ServerView()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext is read when each event fires, so if it is replaced after
            // construction, the current object is the one passed on.
            ViewModelLocator.OnAppearing(BindingContext);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModelLocator.OnDisappearing(BindingContext);
        }
    }
}
