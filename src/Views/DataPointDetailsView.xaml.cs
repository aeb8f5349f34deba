/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPointDetailsView : ContentView
    {
        public DataPointDetailsView()
        {
            // Named XAML elements are null until this call builds the layout.
            InitializeComponent();
        }
    }
}
