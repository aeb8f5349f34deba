using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyreRo.Models;
using CyreRo.ViewModels.QuickLinks;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\QuickLinks\\DataPointsView.xaml")]
    public partial class DataPointsView : ContentPage
    {
        /// <summary>
        /// Parameterless constructor so the page can be created from XAML or navigation without
        /// arguments.
        /// </summary>
        public DataPointsView()
        {
            // Must run first; it builds the page from the compiled XAML before any named element
            // exists.
            InitializeComponent();
        }
    }
}
