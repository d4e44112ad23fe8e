/*
 * A popup with two choices: one button only dismisses it, and the other dismisses it and then asks
 * the app's main Detail page to open its update page.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_atualizacao : PopupPage
    {
        private Detail Navigate_
        {
            get
            {
                return Application.Current.MainPage as Detail;
            }
        }

        public PopUp_atualizacao()
        {
            InitializeComponent ();
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Checking the stack count means PopAsync is only called while a popup is open.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            // This runs after the pop finishes, so the update page opens with no popup over it.
            await Navigate_.NavigateFromMenu((int)Detail.paginas.atualizacao);
        }
    }
}
