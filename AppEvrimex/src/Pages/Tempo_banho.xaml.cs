/*
 * Popup that, on confirm, closes itself, saves the checkbox state under "Toggled_Um" and sends the
 * stored timer, toggle and price settings to the device as slash-separated segments of one URL
 * passed to ClientESP. Checkbox changes are also saved as they happen.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using AppEvrimex.Model;
using System.Net.Security;
using System.Net.Http.Headers;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tempo_banho : PopupPage
    {
        public Tempo_banho()
        {
            InitializeComponent();
        }

        public async void btn_ok(Object sender, EventArgs e)
        {
            // Pops only when a popup is on the stack; the save and send below run either way.
            if (PopupNavigation.Instance.PopupStack.Count > 0)//Fechando tela
                await PopupNavigation.Instance.PopAsync(true);//Fechando tela

            //CHECK
            bool ativo = check_um.IsChecked;
            Preferences.Set("Toggled_Um", ativo);

            string _ip = Preferences.Get("IP", null);
            string _min = Preferences.Get("min", "0");
            string _seg = Preferences.Get("Seg_decre", "0");
            // Bools are written into the URL as True or False.
            bool toggled_todos = Preferences.Get("Toggled_Todos", false);

            // Prices are kept in whole cents (Perfil rounds them), so the cast loses nothing.
            float _preco_agua = Preferences.Get("Preco_agua", 0f);
            float _preco_gas = Preferences.Get("Preco_gas", 0f);

            //CHAMANDO COMANDOS DO ESP
            await ClientESP.Current._GetConnectEsp("http://" + _ip + "/" + "tempo_banho" +
                    "/" + _min + "/" + toggled_todos + "/" + ativo + "/" + _seg + "/" + (int)_preco_agua + "/" + (int)_preco_gas);
        }
        /// <summary>
        /// Saves each change at once, so the stored value follows the box even when the popup
        /// closes without OK.
        /// </summary>
        public void check_ativo(object sender, CheckedChangedEventArgs e)
        {
            bool ativo = e.Value;
            Preferences.Set("Toggled_Um", ativo);
        }
    }
}
