/*
 * Shows a popup message by filling two labels and setting whether a tap on the background closes
 * it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAviso : PopupPage
    {
       public PopUpAviso (string x, string t, bool a)
		{
			InitializeComponent ();
            // The second argument goes to Label_aviso and the first to Label_t.
            Label_aviso.Text = t;
            Label_t.Text = x;
            Pop.CloseWhenBackgroundIsClicked = a;
        }
	}
}
