/*
 * Backs the session-expired screen by setting its title and marking no data sync pending. It
 * exposes a command that replaces the application's root page with a new ShellContainer.
 */
using System.Runtime.CompilerServices;
using CyreRo.Models;
using CyreRo.Services;
using CyreRo.Views;
using Xamarin.Forms;
using CyreRo.Languages;


namespace CyreRo.ViewModels
{
    public class SessionExpiredViewModel : ViewModelBase
    {
        public Command SessionExpiryCommand { get; }
        public SessionExpiredViewModel()
        {
            Title = AppResources.MobileAcquisition;
            IsDataSyncPending = false;
            SessionExpiryCommand = new Command(OnSessionExpiryCommand);
        }
        void OnSessionExpiryCommand()
        {
            Application.Current.MainPage = new ShellContainer();
        }
    }
}
