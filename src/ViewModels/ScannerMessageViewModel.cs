using CyreRo.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppResources = CyreRo.Languages.LocalizationResourceManager;
using ScannerHelpers = CyreRo.Helpers.ScannerHelper;

namespace CyreRo.ViewModels
{
    /// <summary>
    /// Shows the search message for the last scanned result and either opens data entry or reports
    /// no match.
    /// </summary>
    public class ScannerMessageViewModel : ViewModelBase
    {
        private bool isInitialised;

        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                RaisePropertyChanged(() => IsRunning);
            }
        }

        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            IsDataSyncPending = false;
            // isInitialised is true only on the first appearance after construction, and it is
            // cleared at the end of this method, so every later appearance goes back to the live
            // scanner.
            if (!isInitialised)
            {
                _ = Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                  {
                      Title = AppResources.Instance["ScanTitle"];
                      Message = AppResources.Instance["ScanSearchingMsg"];
                      IsBusy = true;
                  }));

                // The search runs after a 500 ms delay on the main thread, which lets the
                // searching message show first.
                _ = Task.Delay(500).ContinueWith(t2 => Device.BeginInvokeOnMainThread(async () =>
                  {
                      if (ScannerHelpers.SearchAndPopulateDataForNavigation(MobileService, PreferenceService, out var popupModel))
                      {
                          await NavigationService.NavigateToAsync<DataPointEntryViewModel>(popupModel);
                      }
                      else
                      {
                          Message = AppResources.Instance["ScanNoResultMsg"];
                      }
                      IsBusy = false;
                  }));
            }
            else
            {
                IsVisible = false;
                await NavigationService.NavigateToAsync<ScannerViewModel>();
            }

            isInitialised = false;
        }

        public ScannerMessageViewModel()
        {
            isInitialised = true;
            IsBackButtonVisible = true;
        }
    }
}
