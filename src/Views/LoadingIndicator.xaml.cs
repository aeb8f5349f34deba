/*
 * Code-behind for a content view whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicator : ContentView
    {
        public LoadingIndicator()
        {
            // Builds the children declared in XAML; they don't exist before this call.
            InitializeComponent();
        }
    }
}
