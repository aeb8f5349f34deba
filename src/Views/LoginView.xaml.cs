/*
 * Shows the login page, notifies the view-model locator with its binding context on appear and
 * disappear, and while visible listens for LoginViewModel "showmessage" messages to flash
 * ErrorLabel.
 */
using CyreRo.Languages;
using CyreRo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModelLocator.OnAppearing(BindingContext);

            // Subscribing here and unsubscribing in OnDisappearing keeps each appearance to one
            // handler.
            MessagingCenter.Subscribe<LoginViewModel, string>(this, "showmessage", async (msg, args) =>
            {
                // A 1 ms fade shows the label almost at once, then it fades out after five
                // seconds, about 5.6 seconds in all.
                await ErrorLabel.FadeTo(1, 1, Easing.Linear);
                await Task.Delay(5000);
                await ErrorLabel.FadeTo(0, 600, Easing.Linear);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModelLocator.OnDisappearing(BindingContext);

            MessagingCenter.Unsubscribe<LoginViewModel, string>(this, "showmessage");
        }
    }
}
