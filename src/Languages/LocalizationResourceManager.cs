using System.ComponentModel;
using System.Globalization;
using System.Threading;

using Xamarin.Forms;

namespace CyreRo.Languages
{
    /// <summary>
    /// Gives the texts of AppResources in the current language and tells every Translate binding
    /// and "toggle_lang" subscriber when the language changes.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        #region MEMBER VARIABLES
        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region CONSTRUCTORS
        private LocalizationResourceManager()
        {
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The text of the key in AppResources.Culture; null for an unknown key.
        /// </summary>
        public string this[string key]
        {
            get { return AppResources.ResourceManager.GetString(key, AppResources.Culture); }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Switches the language of the texts only; number and date formats keep following the
        /// device region (CurrentCulture is left alone).
        /// </summary>
        public void SetCulture(CultureInfo language)
        {
            AppResources.Culture = language;
            Thread.CurrentThread.CurrentUICulture = language;

            // A null property name refreshes every binding on this object, so each "[key]" path.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            MessagingCenter.Send(this, "toggle_lang");
        }
        #endregion
    }
}
