/*
 * Holds the fixed key strings for the language, server settings, user details and demo-mode flag
 * entries.
 */
namespace CyreRo.Helpers
{
    public class PreferenceKeyConstant
    {
        public const string LangaugeKeyName = "EnMPROLanguage";
        public const string ServerSettingsKeyName = "EnMPROServerSettings";
        public const string UserDetailsKeyName = "EnMPROUserDetails";
        public const string DemomodeKeyName = "IsDemomode";
    }
}
