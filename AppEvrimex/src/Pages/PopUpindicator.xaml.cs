/*
 * Shows a busy popup with an indicator and optional text, where the label's visibility follows the
 * flag and one failure message hides the indicator.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpindicator : PopupPage
    {
        public PopUpindicator (string texto_indicator, bool visible_text = true)
		{
			InitializeComponent ();
            Label_indicator.IsVisible = visible_text;
            Label_indicator.Text = texto_indicator;
            // The indicator is hidden only when the text matches this string exactly (an ordinal,
            // case-sensitive match), so any other text leaves it showing.
            if (texto_indicator.Equals("Falha ao salvar os eventos!"))
            {
                indicator.IsVisible = false;
            }
		}
	}
}
