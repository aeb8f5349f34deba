/*
 * Collects the string keys used to look up application resources. These cover page titles, login
 * and server settings text, error and status messages, scan messages, settings items, and the
 * colour entries that the chart helper reads.
 */
using System;

namespace CyreRo.Helpers
{
    public class ResourceKeyConstant
    {
        /// <summary>
        /// Each text key uses its member name as its value. A constant can be renamed only if its
        /// value is kept, because lookups compare this string against the resource key.
        /// </summary>
        public const string AboutPageTitle = "AboutPageTitle";
        public const string AdvancedSettings = "AdvancedSettings";
        public const string DemoModePageTitle = "DemoModePageTitle";
        public const string EnglishToGermanTitle = "EnglishToGermanTitle";
        public const string GermanToEnglishTitle = "GermanToEnglishTitle";
        public const string Login = "Login";
        public const string Cancel = "Cancel";
        public const string LoginException = "LoginException";
        public const string LoginInvalidServiceContent = "LoginInvalidServiceContent";
        public const string LoginInvalidServiceResponse = "LoginInvalidServiceResponse";
        public const string LoginPageTitle = "LoginPageTitle";
        public const string Password = "Password";
        public const string RememberMe = "RememberMe";
        public const string ServerPageException = "ServerPageException";
        public const string ServerPageTitle = "ServerPageTitle";
        public const string ServerSettings = "ServerSettings";
        public const string ServerSettingsInstruction = "ServerSettingsInstruction";
        public const string Username = "Username";
        public const string UsernameAndPasswordEmpty = "UsernameAndPasswordEmpty";
        public const string UsernameEmpty = "UsernameEmpty";
        public const string PasswordEmpty = "PasswordEmpty";
        public const string WrongUsernamePasswordMsg = "WrongUsernamePasswordMsg";
        public const string LogoutException = "LogoutException";
        public const string LogoutInvalidServiceResponse = "LogoutInvalidServiceResponse";
        public const string ConnectedStatus = "ConnectedStatus";
        public const string NotConnectedStatus = "NotConnectedStatus";
        public const string ConnectingStatus = "ConnectingStatus";
        public const string Exception = "Exception";
        public const string InvalidServiceContent = "InvalidServiceContent";
        public const string InvalidServiceResponse = "InvalidServiceResponse";
        public const string NoQuickLinksErrorMsg = "NoQuickLinksErrorMsg";
        public const string CurrentLabel = "CurrentLabel";
        public const string PastLabel = "PastLabel";
        public const string InstallationDateError = "InstallationDateError";
        public const string LowerLimitMsg = "LowerLimitMsg";
        public const string UpperLimitMsg = "UpperLimitMsg";
        public const string ScanTitle = "ScanTitle";
        public const string ScanNoResultMsg = "ScanNoResultMsg";
        public const string ScanSearchingMsg = "ScanSearchingMsg";

        //Settings
        public const string ImprintItem = "ImprintItem";
        /// <summary>
        /// These settings keys follow the same name-equals-value pattern; the group also includes
        /// login and server error keys.
        /// </summary>
        public const string EULAItem = "EULAItem";
        public const string PrivacyPolicyItem = "PrivacyPolicyItem";
        public const string DocumentationItem = "DocumentationItem";
        public const string SecurityItem = "SecurityItem";
        public const string AppVersionItem = "AppVersionItem";
        public const string LoginCredentialsInvalid = "LoginCredentialsInvalid";
        public const string ServerNotAvailable = "ServerNotAvailable";
        public const string UserManual = "UserManual";

        //Color
        public const string ConsumptionColor = "col_ConsumtionTrend";
        /// <summary>
        /// Colour keys hold col_-prefixed resource names, which ChartHelper resolves through the
        /// resource dictionary and converts to hex. A value missing from the resources makes that
        /// lookup throw.
        /// </summary>
        public const string CounterColor = "col_CounterTrend";
        public const string LowerLimitColor = "col_LowerLimit";
        public const string UpperLimitColor = "col_UpperLimit";
        public const string PlaceholderColor = "col_PlaceholderTrend";
        /// <summary>
        /// ChartHelper uses this colour for point markers inside the limits and for missing
        /// readings, which hides them while keeping their slot.
        /// </summary>
        public const string TransparentColor = "col_transparent";
    }
}
