namespace CyreRo.Models
{
    using Xamarin.Forms;

    /// <summary>
    /// About navigation data model.
    /// </summary>
    public class AboutNavigationDataModel
    {
        /// <summary>
        /// Gets or sets the title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public WebViewSource Source { get; set; }
    }
}
