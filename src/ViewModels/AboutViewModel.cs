/*
 * Backs the about screen with a list of item labels, a logs flag copied from App.EnableLogs, and a
 * command that maps a tapped label to a fixed resource key. That key becomes the title of a shared
 * navigation-data object passed to NavigationService when DetailsViewModel is opened, and a
 * language-toggle message keeps the page title current.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyreRo.Languages;
using CyreRo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyreRo.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// One instance is created in the constructor and overwritten on each click, so every
        /// navigation receives the same object.
        /// </summary>
        AboutNavigationDataModel navigationData;
        List<string> _items = new List<string>();
        public List<string> Items
        {
            get{ return _items; }
            set
            {
                _items = value;
                // Bindings refresh only when the whole list is replaced; adding to or removing
                // from it raises no notification.
                RaisePropertyChanged(() => Items);
            }
        }

        private bool _showLogs;
        public bool ShowLogs
        {
            get { return _showLogs; }
            set
            {
                _showLogs = value;
                RaisePropertyChanged(() => ShowLogs);
            }
        }

        public ICommand ItemCommand { get; set; }

        public AboutViewModel()
        {
            Title = AppResources.AboutPageTitle;
            IsBackButtonVisible = false;
            navigationData = new AboutNavigationDataModel();
            ItemCommand = new Command<string>(ItemClicked);
            ShowLogs = App.EnableLogs;
            IsDataSyncPending = false;
            // The title follows the Language tab; AboutView has no OnAppearing to set it again.
            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (_) => Title = AppResources.AboutPageTitle);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Both sides are lowercased, so a tap matches the current language's resource text
        /// whatever its case; a null item throws at the first ToLower.
        /// </summary>
        private async void ItemClicked(string item)
        {
            WebViewSource src = string.Empty;
            string navigationDataTitle = string.Empty;

            if (item.ToLower().Equals(LocalizationResourceManager.Instance["ImprintItem"].ToLower()))
            {
                navigationDataTitle = "ImprintItem";
            }
            else if(item.ToLower().Equals(LocalizationResourceManager.Instance["EULAItem"].ToLower()))
            {
                navigationDataTitle = "EULAItem";
            }

            // This chain runs after the first one, not instead of it; a label matched above keeps
            // its key unless it also equals one of these resources.
            if (item.ToLower().Equals(LocalizationResourceManager.Instance["PrivacyPolicyItem"].ToLower()))
            {
                navigationDataTitle = "PrivacyPolicyItem";
            }
            else if (item.ToLower().Equals(LocalizationResourceManager.Instance["DocumentationItem"].ToLower()))
            {
                navigationDataTitle = "DocumentationItem";
            }
            else if (item.ToLower().Equals(LocalizationResourceManager.Instance["SecurityItem"].ToLower()))
            {
                navigationDataTitle = "SecurityItem";
            }
            else if (item.ToLower().Equals(LocalizationResourceManager.Instance["AppVersionItem"].ToLower()))
            {
                navigationDataTitle = "AppVersionItem";
            }
            else if (item.ToLower().Equals("logs"))
            {
                navigationDataTitle = "Logs";
            }

            // A label that matches nothing leaves the title empty, and the source is empty on
            // every path.
            navigationData.Title = navigationDataTitle;
            navigationData.Source = src;
            await NavigationService.NavigateToAsync<DetailsViewModel>(navigationData);

        }

    }
}
