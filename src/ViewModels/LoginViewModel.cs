/*
 * Drives the login screen. It holds the entered username, password and remember-me flag, and
 * mirrors each of them into a LoginModel. The login command either validates the fields and calls
 * the mobile service, or, in demo mode, goes straight to the home page. While a request is
 * pending, the same button acts as Cancel, and a per-attempt counter lets a late response be
 * ignored. Saved details prefill the fields at construction, and the language-toggle subscription
 * lasts only from OnAppearing to OnDisappearing.
 */
#region namespaces

using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using CyreRo.Services;
using CyreRo.ServiceModels;
using CyreRo.Views;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace CyreRo.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Image names chosen by the IsRememberMe setter; CheckboxImage starts unchecked to match
        /// the default false of _isRememberMe.
        /// </summary>
        private const string CheckboxChecked = "checkbox_checked";
        private const string CheckboxUnChecked = "checkbox_unchecked";

        #endregion

        #region Data members

        private LoginModel _loginModel;
        private string _checkboxImage = CheckboxUnChecked;
        private bool _showError;
        private bool _isLoginInProgress;
        /// <summary>
        /// Incremented once per login request; compared after the await so that a response from a
        /// cancelled or superseded attempt is dropped.
        /// </summary>
        private int _loginAttempt;
        private string _errorMessage;
        private string _buttonText;
        private string _username;
        private string _password;
        private bool _isRememberMe;

        #endregion

        #region Public Properties

        /// <summary>
        /// defines the image of checkbox
        /// </summary>
        public string CheckboxImage
        {
            get => _checkboxImage;
            set
            {
                _checkboxImage = value;
                RaisePropertyChanged(() => CheckboxImage);
            }
        }

        /// <summary>
        /// defines the username
        /// </summary>
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                // Writes through to LoginDetails, so LoginDetails must already be set before
                // Username is assigned; PopulateUserDetails sets it first.
                LoginDetails.Username = _username;
                RaisePropertyChanged(() => Username);
            }
        }

        /// <summary>
        /// defines the password
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                LoginDetails.Password = _password;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// defines whether the remember me check box is selected or not
        /// </summary>
        public bool IsRememberMe
        {
            get => _isRememberMe;
            set
            {
                _isRememberMe = value;
                // Assigning CheckboxImage raises its own change notification, so the shown image
                // follows the flag.
                CheckboxImage = _isRememberMe ? CheckboxChecked : CheckboxUnChecked;
                LoginDetails.RememberMe = _isRememberMe;
                RaisePropertyChanged(() => IsRememberMe);
            }
        }

        /// <summary>
        /// defines properties of service model
        /// </summary>
        public LoginModel LoginDetails
        {
            get => _loginModel;
            set
            {
                _loginModel = value;
                OnPropertyChanged(nameof(LoginDetails));
            }
        }

        /// <summary>
        /// defines the error message
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                // Every new error message clears both credentials unless remember-me is on. The
                // chained assignment sets Password first, then Username, and each setter writes
                // through to LoginDetails.
                if (!IsRememberMe)
                {
                    Username = Password = string.Empty;
                }
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// defines whether to show error message or not
        /// </summary>
        public bool ShowError
        {
            get => _showError;
            set
            {
                _showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

        /// <summary>
        /// changes the text in the Login / Cancel button
        /// </summary>
        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// defines the login command
        /// </summary>
        public Command LoginCommand { get; }

        /// <summary>
        /// defines the checkbox command
        /// </summary>
        public Command CheckboxCommand { get; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Setting this recomputes ButtonText, and OnLoginClicked reads that label to decide
        /// between starting a login and cancelling one.
        /// </summary>
        private bool IsLoginInProgress
        {
            get => _isLoginInProgress;
            set
            {
                _isLoginInProgress = value;
                SetLoginButtonText();
            }
        }

        #endregion

        #region Private services

        private readonly IPreferenceService preferenceService;
        private readonly IMobileService mobileService;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of <see cref="LoginViewModel"/>
        /// </summary>
        /// <param name="mobileService">Class instance of <see cref="IMobileService"/></param>
        /// <param name="preferenceService">Class instance of <see cref="IPreferenceService"/></param>
        public LoginViewModel(IMobileService mobileService, IPreferenceService preferenceService)
        {
            this.mobileService = mobileService;
            this.preferenceService = preferenceService;
            // No CanExecute is given, so both commands stay enabled; cancelling is routed through
            // the label check inside OnLoginClicked.
            LoginCommand = new Command(OnLoginClicked);
            CheckboxCommand = new Command(OnCheckboxClicked);
            Title = AppResources.LoginPageTitle;
            IsBackButtonVisible = false;
            ButtonText = LocalizationResourceManager.Instance["Login"];
            // Goes through the setter so the button label is derived from the in-progress flag.
            IsLoginInProgress = false;
            // Must run after preferenceService is assigned, since it reads the saved details from
            // it.
            PopulateUserDetails();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Overriden OnAppearing method
        /// </summary>
        public override void OnAppearing()
        {
            App.IsDataSynced = true;
            IsDataSyncPending = false;
            SetLoginButtonText();
            base.OnAppearing();
            // Paired with the Unsubscribe in OnDisappearing; a language toggle while the page is
            // shown refreshes the title and button text.
            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (sender) => OnLanguageChange(), null);
        }

        /// <summary>
        /// Overriden OnDisappearing method
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<LocalizationResourceManager>(this, "toggle_lang");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Change the text in Login / Cancel button
        /// </summary>
        private void SetLoginButtonText()
        {
            if (_isLoginInProgress)
            {
                ButtonText = LocalizationResourceManager.Instance["Cancel"];
                return;
            }
            ButtonText = LocalizationResourceManager.Instance["Login"];
        }

        /// <summary>
        /// Triggers on clicking the login button
        /// </summary>
        private async void OnLoginClicked()
        {
            // Any label other than the localized Login text is treated as Cancel.
            if (ButtonText == LocalizationResourceManager.Instance["Login"])
            {
                // A missing key defaults to "0", meaning normal mode; any other stored value skips
                // validation and the service call.
                if(Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0") == "0")
                {
                    bool isUsernameEmpty = string.IsNullOrEmpty(Username);
                    bool isPasswordEmpty = string.IsNullOrEmpty(Password);
                    // Example: username "a" and password "" make only isPasswordEmpty true, which
                    // selects the PasswordEmpty message.
                    if (isUsernameEmpty || isPasswordEmpty)
                    {
                        ShowError = true;
                        if (isUsernameEmpty && isPasswordEmpty)
                        {
                            ErrorMessage = LocalizationResourceManager.Instance["UsernameAndPasswordEmpty"];
                        }
                        else
                        {
                            ErrorMessage = isUsernameEmpty ? LocalizationResourceManager.Instance["UsernameEmpty"] : LocalizationResourceManager.Instance["PasswordEmpty"];
                        }
                        MessagingCenter.Send<LoginViewModel, string>(this, "showmessage", null);
                        return;
                    }
                    IsLoginInProgress = true;
                    // Pre-increment: the first attempt captures 1; if it is cancelled and the user
                    // logs in again, _loginAttempt becomes 2, so the first await's check 1 == 2
                    // fails.
                    var loginAttempt = ++_loginAttempt;
                    // Copies the bound fields into LoginDetails right before the model is sent.
                    PrepareAPIData();
                    IsBusy = true;
                    // LoginDetails is the request; only Code on the result is read below to pick a
                    // branch.
                    var loginResult = await mobileService.LoginAsync(LoginDetails);
                    // False here, or a later attempt, means the user cancelled during the await;
                    // the result is then dropped and any page change is skipped.
                    if (IsLoginInProgress && loginAttempt == _loginAttempt)
                    {
                        IsBusy = false;
                        if (loginResult.Code == Services.ServiceResponseCode.Success)
                        {
                            App.IsSessionLive = true;
                            // Saved before the page switch, and read back by PopulateUserDetails
                            // the next time this view model is built.
                            await preferenceService.SaveUserDetailsAsync(LoginDetails);
                            ShowError = false;
                            // Replaces the root page; IsLoginInProgress is not reset on this path.
                            Application.Current.MainPage = new HomeContainer();
                        }
                        else
                        {
                            ShowError = true;
                            // Resets the label to Login so that the next tap starts a new attempt.
                            IsLoginInProgress = false;
                            // Failure means invalid credentials; any other non-Success code is
                            // reported as the server being unavailable.
                            ErrorMessage = loginResult.Code == Services.ServiceResponseCode.Failure ? LocalizationResourceManager.Instance["LoginCredentialsInvalid"] : LocalizationResourceManager.Instance["ServerNotAvailable"];
                            MessagingCenter.Send<LoginViewModel, string>(this, "showmessage", null);
                        }

                    }
                }
                else
                {
                    // Demo mode marks the session live without checking any credentials.
                    App.IsSessionLive = true;
                    Application.Current.MainPage = new HomeContainer();
                }
            }
            else
            {
                OnCancelClicked();
            }
        }

        /// <summary>
        /// Sets properties when cancel is clicked
        /// </summary>
        private void OnCancelClicked()
        {
            // Making this false causes the pending await's check to fail, so the request still
            // completes but its result is discarded.
            IsLoginInProgress = false;
            App.IsSessionLive = false;
            IsBusy = false;
        }

        /// <summary>
        /// Sets the Login properties with device saved preferences
        /// </summary>
        private void PopulateUserDetails()
        {
            if(Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0") == "0")
            {
                // A null result means nothing was saved; a fresh model is used and the fields stay
                // null.
                LoginDetails = preferenceService.GetUserDetails();
                if (LoginDetails == null)
                {
                    LoginDetails = new LoginModel();
                    return;
                }
                // Routing through the setters updates the checkbox image and writes the same
                // values back into LoginDetails.
                Username = LoginDetails.Username;
                Password = LoginDetails.Password;
                IsRememberMe = LoginDetails.RememberMe;
            }
            else
            {
                // Demo mode ignores any saved details.
                LoginDetails = new LoginModel();
            }
        }

        /// <summary>
        /// Prepares the login request properties
        /// </summary>
        private void PrepareAPIData()
        {
            LoginDetails.Username = Username;
            LoginDetails.Password = Password;
            LoginDetails.RememberMe = IsRememberMe;
        }

        /// <summary>
        /// Triggers on clicking the Remember me checkbox checkbox
        /// </summary>
        private void OnCheckboxClicked()
        {
            // Toggling through the property also updates the image and LoginDetails.RememberMe.
            IsRememberMe = !IsRememberMe;
        }

        /// <summary>
        /// Method triggered on language change
        /// </summary>
        private void OnLanguageChange()
        {
            // The title is re-read from AppResources and the button label recomputed from the
            // in-progress flag.
            Title = AppResources.LoginPageTitle;
            SetLoginButtonText();
        }
        #endregion
    }
}
