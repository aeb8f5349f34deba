/*
 * Provides a compiled Xamarin.Forms resource dictionary whose entries come from the paired XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
namespace CyreRo.Styles
{
    /// <summary>
    /// Interaction logic for SEMStyle.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SEMStyle : ResourceDictionary
    { 
        public SEMStyle()
        {
            // Loads the XAML-defined resources into this dictionary; skipping it leaves the
            // dictionary empty.
            InitializeComponent();           
        }
    }
}
