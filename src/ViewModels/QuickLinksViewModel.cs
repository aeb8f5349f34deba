/*
 * Loads the quick links from the mobile service when the page appears during a live session, wraps
 * each in a bindable model, and opens the data points page for whichever link is selected. While
 * the page is shown it listens for three messages: a language toggle that resets the title, a sync
 * notice that marks every loaded link and its data rows as synced, and a session-expired notice
 * that navigates to the expiry page. All three subscriptions are dropped on disappearing. In demo
 * mode each link's matrix details are also cached in App.DemoData, keyed by their QuickLinkId.
 */
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using CyreRo.ServiceModels;
using CyreRo.Services;
using CyreRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyreRo.ViewModels
{
    public class QuickLinksViewModel : ViewModelBase
    {
        private List<QuickLinkModel> _quickLinks;
        public List<QuickLinkModel> QuickLinks
        {
            get => _quickLinks;
            set
            {
                _quickLinks = value;
                RaisePropertyChanged(() => QuickLinks);
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private bool _showError;

        public bool ShowError
        {
            get => _showError;
            set
            {
                _showError = value;
                RaisePropertyChanged(() => ShowError);
            }
        }

        private QuickLinkModel _selectedQuickLink;
        /// <summary>
        /// The setter navigates at once, passing the selected model as the navigation parameter. A
        /// null value, as set in OnDisappearing, clears the selection without navigating.
        /// </summary>
        public QuickLinkModel SelectedQuickLink
        {
            get => _selectedQuickLink;
            set
            {
                _selectedQuickLink = value;

                if (_selectedQuickLink != null)
                {
                    NavigationService.NavigateToAsync<DataPointsViewModel>(_selectedQuickLink);
                }
            }
        }

        public QuickLinksViewModel()
        {
            Title = AppResources.MobileAcquisition;
            IsBackButtonVisible = false;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsSessionLive)
            {
                // The language subscription is made before the await, so a toggle during loading
                // still resets the title. The two service subscriptions are made only after
                // loading finishes, so a sync or expiry notice sent during the load is not handled
                // here.
                MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (_) =>
                {
                    SetTitle();
                });

                await GetQuickLinks();

                MessagingCenter.Subscribe<MobileService>(this, "update_sync_status", (_) =>
                {
                    OnUpdateSyncStatus();
                });

                MessagingCenter.Subscribe<MobileService>(this, "show_session_expired", (_) =>
                {
                    ShowSessionExpired();
                });
            }
            else
            {
                // Application on the session expired case.
                Application.Current.MainPage = new ShellContainer();
            }
        }

        public override void OnDisappearing()
        {
            // Each unsubscribe must match a subscription in OnAppearing by sender type and message
            // name, so the next appearance does not add a second handler.
            base.OnDisappearing();
            SelectedQuickLink = null;
            MessagingCenter.Unsubscribe<LocalizationResourceManager>(this, "toggle_lang");
            MessagingCenter.Unsubscribe<MobileService>(this, "update_sync_status");
            MessagingCenter.Unsubscribe<MobileService>(this, "show_session_expired");
        }

        private async Task GetQuickLinks()
        {
            Title = AppResources.MobileAcquisition;
            IsBusy = true;
            // IsDataSyncPending is cleared before loading, and App.IsDataSynced is recomputed
            // below only when links are returned.
            IsDataSyncPending = false;

            List<QuickLink> quickLinks = await MobileService.GetQuickLinksAsync();

            // Demo mode is on only when the stored value is exactly "1"; a missing key falls back
            // to "0".
            bool isDemoMode = Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0") == "1" ;

            // The demo cache is created once and reused by later loads. The ContainsKey check
            // below keeps the first details stored for each id, because Dictionary.Add throws on a
            // duplicate key.
            if (isDemoMode && App.DemoData == null)
            {
                App.DemoData = new Dictionary<long, object>();
            }

            if (quickLinks != null && quickLinks.Any())
            {
                // QuickLinks is first set to an empty list and then replaced by the filled list,
                // so bound views are notified twice.
                QuickLinks = new List<QuickLinkModel>();
                ShowError = false;
                List<QuickLinkModel> quickLinkModels = new List<QuickLinkModel>();

                foreach (var entry in quickLinks)
                {
                    quickLinkModels.Add(new QuickLinkModel()
                    {
                        Id = entry.Id,
                        Name = entry.Name,
                        IsSynced = entry.IsSynced,
                        MatrixInfo = entry.MatrixDetails
                    });

                    if (isDemoMode && !App.DemoData.ContainsKey(entry.MatrixDetails.QuickLinkId))
                    {
                        App.DemoData.Add(entry.MatrixDetails.QuickLinkId, entry.MatrixDetails);
                    }
                }

                QuickLinks = quickLinkModels;

                // For example, three links with two synced and one not give false; all three
                // synced give true.
                App.IsDataSynced = !QuickLinks.Any(x => !x.IsSynced);

                IsBusy = false;
            }
            else
            {
                // A null list and an empty list are handled the same way: the error message is
                // shown, and QuickLinks keeps whatever an earlier load set.
                IsBusy = false;
                ShowError = true;
                ErrorMessage = AppResources.NoQuickLinksErrorMsg;
            }
        }

        private void SetTitle()
        {
            Title = AppResources.MobileAcquisition;
        }

        private void OnUpdateSyncStatus()
        {
            // Links and their matrix data rows are marked synced in place, with no reload from the
            // service. A null QuickLinks, MatrixInfo or Data is skipped by the null-conditional
            // calls.
            Console.WriteLine("OnUpdateSyncStatus Started");

            QuickLinks?.ForEach(x => x.IsSynced = true);
            QuickLinks?.ForEach(x => x.MatrixInfo?.Data?.ForEach(y => y.IsSynced = true));

            App.IsDataSynced = true;
            IsDataSyncPending = false;
            Console.WriteLine("OnUpdateSyncStatus Completed");
        }

        private async void ShowSessionExpired()
        {
            // The live flag is cleared first, so the next OnAppearing on this page takes the
            // shell-container branch instead of reloading.
            App.IsSessionLive = false;
            await NavigationService.NavigateToAsync<SessionExpiredViewModel>();
        }
    }
}
