using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;


namespace CyreRo.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SEMStyle : ResourceDictionary
	{
	}
}
