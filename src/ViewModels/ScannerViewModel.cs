/*
 * Drives a camera barcode scanner page through bound flags and commands. IsScanning and
 * IsAnalyzing are set back to true whenever the page appears. The first decoded result is stored
 * in the scanner helper and searched; a match navigates to the data point entry page, and a miss
 * shows a no-result message in the searching view. Results are ignored once IsScanning is false,
 * which the handler checks both on entry and again on the main thread. The remaining commands flip
 * analysis, switch the torch flag together with its image name, and close the page.
 */
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace CyreRo.ViewModels
{
    public class ScannerViewModel : ViewModelBase
    {
        #region Properties

        private bool _isScanning;
        private bool _isAnalyzing;
        private bool _isFlashLightOn;

        private string _torchImage;

        private bool _displaySearchingView;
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

        public bool DisplaySearchingView
        {
            get => _displaySearchingView;
            set
            {
                _displaySearchingView = value;
                RaisePropertyChanged(() => DisplaySearchingView);
            }
        }

        public string TorchImage
        {
            get => _torchImage;
            set
            {
                _torchImage = value;
                RaisePropertyChanged(() => TorchImage);
            }
        }

        public bool IsFlashLightOn
        {
            get => _isFlashLightOn;
            set
            {
                _isFlashLightOn = value;
                RaisePropertyChanged(() => IsFlashLightOn);
            }
        }

        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set
            {
                _isAnalyzing = value;
                RaisePropertyChanged(() => IsAnalyzing);
            }
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                RaisePropertyChanged(() => IsScanning);
            }
        }

        /// <summary>
        /// The handler takes a ZXing Result, the type of decoded barcode this command carries.
        /// </summary>
        public ICommand ScanResultCommand { get; set; }

        public ICommand ScanCommand { get; set; }
        public ICommand ToggleFlashLightCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        #endregion

        public override void OnAppearing()
        {
            DisplaySearchingView = false;
            // The page builds a fresh scanner on every appearance; it scans again after a return.
            IsScanning = true;
            IsAnalyzing = true;
            IsDataSyncPending = false;
            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only scanning is stopped here; IsAnalyzing keeps its value until the next appearance
            // resets it.
            IsScanning = false;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ScannerViewModel()
        {
            IsScanning = true;
            IsAnalyzing = true;
            IsFlashLightOn = false;
            IsBackButtonVisible = true;

            Title = AppResources.ScanTitle;

            // The flag is still false at this point, so the image starts as "torch_off".
            // ToggleFlashLight keeps the flag and the image name in step.
            TorchImage = IsFlashLightOn ? "torch_on" : "torch_off";
            ScanResultCommand = new Command<Result>(OnScanResult);
            ScanCommand = new Command(OnScanClicked);
            ToggleFlashLightCommand = new Command(ToggleFlashLight);
            CloseCommand = new Command(OnCloseClicked);
        }

        void OnScanResult(ZXing.Result result)
        {
            // This runs once for each reported result, and its work is posted to the main thread.
            // This early check drops results without posting anything once a scan has been taken.
            if (!IsScanning)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Frames reported before this runs were queued too; only the first one is taken.
                if (!IsScanning)
                    return;

                // Both flags are cleared before the search, so the repeated check above rejects
                // any results already queued.
                IsAnalyzing = false;
                IsScanning = false;

                // The scanned text is kept in the helper's static ScannedResult; the search call
                // below is passed only the two services.
                ScannerHelper.ScannedResult = result.Text;

                Message = LocalizationResourceManager.Instance["ScanSearchingMsg"];
                DisplaySearchingView = true;
                IsBusy = true;

                // On a match, IsBusy and DisplaySearchingView stay set here. OnAppearing later
                // resets the view and scanning flags, but not IsBusy.
                if (ScannerHelper.SearchAndPopulateDataForNavigation(MobileService, PreferenceService, out var navigationData))
                {
                    await NavigationService.NavigateToAsync<DataPointEntryViewModel>(navigationData);
                }
                else
                {
                    // IsScanning stays false, so no further result is accepted until the page
                    // appears again and OnAppearing sets it back to true.
                    Message = LocalizationResourceManager.Instance["ScanNoResultMsg"];
                    DisplaySearchingView = true;
                    IsBusy = false;
                }
            });
        }

        void OnScanClicked()
        {
            // Only analysis is toggled; IsScanning is left unchanged.
            IsAnalyzing = !IsAnalyzing;
        }

        private async void OnCloseClicked()
        {
            // Both flags are cleared before going back, so the result handler returns early for
            // any result reported while the page leaves.
            IsScanning = false;
            IsAnalyzing = false;
            await NavigationService.GoBackAsync();
        }

        void ToggleFlashLight()
        {
            IsFlashLightOn = !IsFlashLightOn;

            if (IsFlashLightOn)
                TorchImage = "torch_on";
            else
                TorchImage = "torch_off";
        }
    }
}
