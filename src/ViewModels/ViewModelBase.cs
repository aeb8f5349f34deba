/*
 * Base class for the app's view models, holding the page state that views bind to: title, busy
 * flag, button visibility and sync indicator. Each setter raises a change notification through
 * RaisePropertyChanged. The constructor pulls shared services from ViewModelLocator's container
 * and wires BackButtonCommand to a virtual handler. Subclasses override InitializeAsync,
 * OnAppearing, OnDisappearing and OnBackButtonClicked, and ViewModelLocator calls the appearing
 * hooks by reflection.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CyreRo.Services;

namespace CyreRo.ViewModels
{
    public class ViewModelBase : ExtendedBindableObject
    {
        #region MEMBER VARIABLES
        string _title;
        bool _isBusy;
        bool _isBackButtonVisible;
        bool _isDataSyncPending;
        bool _isSearchButtonVisible;
        #endregion

        #region PROPETIES
        /// <summary>
        /// Every setter in this class notifies on each assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsSearchButtonVisible
        {
            get
            {
                return _isSearchButtonVisible;
            }
            set
            {
                _isSearchButtonVisible = value;
                RaisePropertyChanged(() => IsSearchButtonVisible);
            }
        }

        public ICommand BackButtonCommand { get; set; }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsBackButtonVisible
        {
            get
            {
                return _isBackButtonVisible;
            }
            set
            {
                _isBackButtonVisible = value;
                RaisePropertyChanged(() => IsBackButtonVisible);
            }
        }

        public bool IsDataSyncPending
        {
            get
            {
                return _isDataSyncPending;
            }
            set
            {
                _isDataSyncPending = value;
                RaisePropertyChanged(() => IsDataSyncPending);
            }
        }

        public INavigationService NavigationService { get; set; }
        public IMobileService MobileService { get; set; }
        public IPreferenceService PreferenceService { get; set; }
        public ILoggerService LoggerService { get; set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// ViewModelLocator.RegisterDependencies must have run first, or Resolve fails on a null
        /// container. PreferenceService is registered without SingleInstance, so each view model
        /// gets its own instance, while the other three services are shared.
        /// </summary>
        public ViewModelBase()
        {
            NavigationService = ViewModelLocator.Resolve<INavigationService>();

            LoggerService = ViewModelLocator.Resolve<ILoggerService>();

            MobileService = ViewModelLocator.Resolve<IMobileService>();
            PreferenceService = ViewModelLocator.Resolve<IPreferenceService>();

            // The command calls the virtual method, so a subclass override takes effect without
            // any rebinding.
            BackButtonCommand = new Command(OnBackButtonClicked);
        }
        #endregion

        #region METHODS
        public virtual Task InitializeAsync(object navigationData)
        {
            // Returns an already completed task, so awaiting the base call finishes at once.
            return Task.FromResult(false);
        }

        public virtual void OnDisappearing()
        {
        }

        public virtual void OnAppearing()
        {
            // Refreshes the sync indicator from the app-wide App.IsDataSynced flag each time the
            // page appears.
            IsDataSyncPending = !App.IsDataSynced;
        }
        #endregion

        #region EVENT HANDLERS
        public virtual void OnBackButtonClicked()
        {
        }
        #endregion
    }
}
