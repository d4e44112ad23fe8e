/*
 * A popup page whose OK handler closes the topmost popup and whose checkbox handler saves the
 * checked state as the persistent IgnoraManutencao preference.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopManutencao : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopManutencao()
        {
            InitializeComponent();
        }

        public async void btn_ok(Object sender, EventArgs e)
        {
            // With an empty popup stack the tap does nothing.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }

        public void check_manutenca(Object sender, CheckedChangedEventArgs e)
        {
            bool valor = e.Value;
            // Unchecking writes false rather than removing the key.
            Preferences.Set("IgnoraManutencao", valor);
        }
    }
}
