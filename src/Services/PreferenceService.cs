/*
 * Keeps demo mode, language, server settings and user details in Xamarin.Essentials Preferences.
 * Strings are stored as they are. Objects pass through Newtonsoft JSON in the private Get and Save
 * helpers, so a missing key reads back as null. The async members wrap the synchronous ones in
 * already completed tasks. Saving an object reports success or a localized exception as an
 * EnMPROServiceResponse instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.ServiceModels;

namespace CyreRo.Services
{
    /// <summary>
    /// Settings kept in the device preferences; objects are stored as JSON under their key.
    /// </summary>
    public class PreferenceService : IPreferenceService
    {
        public void SetDemomode(string value)
        {
            Preferences.Set(PreferenceKeyConstant.DemomodeKeyName, value);
        }

        public string GetDemomode()
        {
            // Reads "0" when demo mode was never set; DataPointEntryViewModel treats only "1" as
            // demo mode.
            return Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0");
        }

        public ServerSettings GetServerSettings()
        {
            return Get<ServerSettings>(PreferenceKeyConstant.ServerSettingsKeyName);
        }

        public EnMPROServiceResponse SaveServerSettings(ServerSettings serverSettings)
        {
            return Save(PreferenceKeyConstant.ServerSettingsKeyName, serverSettings);
        }

        public EnMPROServiceResponse SaveUserDetails(LoginModel loginModel)
        {
            return Save(PreferenceKeyConstant.UserDetailsKeyName, loginModel);
        }

        public LoginModel GetUserDetails()
        {
            return Get<LoginModel>(PreferenceKeyConstant.UserDetailsKeyName);
        }

        public string GetLangauge()
        {
            // Falls back to Constants.DefaultLanguage until SetLangaugeAsync stores a language.
            return Preferences.Get(PreferenceKeyConstant.LangaugeKeyName, Constants.DefaultLanguage);
        }

        public Task<ServerSettings> GetServerSettingsAsync()
        {
            // Returns an already completed task; the read runs synchronously on the calling
            // thread.
            return Task.FromResult(GetServerSettings());
        }

        public Task<EnMPROServiceResponse> SaveServerSettingsAsync(ServerSettings serverSettings)
        {
            return Task.FromResult(SaveServerSettings(serverSettings));
        }

        public Task<EnMPROServiceResponse> SaveUserDetailsAsync(LoginModel loginModel)
        {
            return Task.FromResult(SaveUserDetails(loginModel));
        }

        public Task<LoginModel> GetUserDetailsAsync()
        {
            return Task.FromResult(GetUserDetails());
        }

        public Task<string> GetLangaugeAsync()
        {
            return Task.FromResult(GetLangauge());
        }

        public Task<bool> SetLangaugeAsync(string language)
        {
            Preferences.Set(PreferenceKeyConstant.LangaugeKeyName, language);
            // Reports true unconditionally, because Preferences.Set returns no result to check.
            return Task.FromResult(true);
        }

        private static T Get<T>(string key) where T : class
        {
            // An absent key gives null, so callers get null rather than a default object.
            var json = Preferences.Get(key, null);
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        private static EnMPROServiceResponse Save(string key, object value)
        {
            try
            {
                // Any serialization or storage exception becomes a response coded Exception, whose
                // message is the "Exception" text in the current language.
                Preferences.Set(key, JsonConvert.SerializeObject(value));
                return new EnMPROServiceResponse { Code = ServiceResponseCode.Success };
            }
            catch (Exception)
            {
                return new EnMPROServiceResponse { Code = ServiceResponseCode.Exception, Message = LocalizationResourceManager.Instance["Exception"] };
            }
        }
    }
}
