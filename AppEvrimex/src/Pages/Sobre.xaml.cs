/*
 * Shows the installed app's version and opens the maker's site when asked; a failure to open the
 * site is ignored.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// Contact page: the app's version and the maker's site.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sobre : ContentPage
    {
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public Sobre()
        {
            InitializeComponent();
            labelVersao.Text = "Versão do aplicativo: " + AppInfo.VersionString;
        }

        private async void Site_Clicked(object sender, EventArgs e)
        {
            try
            {
                // SystemPreferred opens the page in a browser view inside the app where the
                // platform offers one, and otherwise in the default browser.
                await Browser.OpenAsync("https://www.manufacturer.example", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                // No browser may be installed on the device.
            }
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            // Back always leads to the control page.
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
