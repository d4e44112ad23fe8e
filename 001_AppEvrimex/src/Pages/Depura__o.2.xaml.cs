using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AppEvrimex.Classes;
using AppEvrimex.Resx;
using AppEvrimex.ModelosView;
using AppEvrimex.Localization;

namespace AppEvrimex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Depuração : ContentPage
	{		
	}
}
