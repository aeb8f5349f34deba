/*
 * Acts as a holding page around the live scanner. On its first appearance it opens the scanner
 * page. On each later appearance it shows a searching message, calls the scanner helper's search,
 * and then either moves to the data point entry page or shows a no-result message.
 */
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyreRo.ViewModels
{
    public class ScannerMessageViewModel : ViewModelBase
    {
        private bool isFirstAppearance;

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
            // isFirstAppearance is true only on the first appearance after construction, which
            // opens the live scanner; it is cleared at the end of this method, so every later
            // appearance, on the return from the scanner, searches the scanned result.
            if (!isFirstAppearance)
            {
                // Task.Run here only posts these label and busy updates to the main thread. The
                // search below is queued 500 ms later, so these values are set before it starts.
                _ = Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                  {
                      Title = LocalizationResourceManager.Instance["ScanTitle"];
                      Message = LocalizationResourceManager.Instance["ScanSearchingMsg"];
                      IsBusy = true;
                  }));

                // The search runs on the main thread. On a miss, IsBusy is cleared straight away;
                // on a match, it is cleared only after navigation to the entry page has been
                // awaited.
                _ = Task.Delay(500).ContinueWith(t2 => Device.BeginInvokeOnMainThread(async () =>
                  {
                      if (ScannerHelper.SearchAndPopulateDataForNavigation(MobileService, PreferenceService, out var navigationData))
                      {
                          await NavigationService.NavigateToAsync<DataPointEntryViewModel>(navigationData);
                      }
                      else
                      {
                          Message = LocalizationResourceManager.Instance["ScanNoResultMsg"];
                      }
                      IsBusy = false;
                  }));
            }
            else
            {
                IsVisible = false;
                await NavigationService.NavigateToAsync<ScannerViewModel>();
            }

            // In the first-appearance branch this runs only after the awaited navigation to the
            // scanner has completed.
            isFirstAppearance = false;
        }

        public ScannerMessageViewModel()
        {
            isFirstAppearance = true;
            IsBackButtonVisible = true;
        }
    }
}
