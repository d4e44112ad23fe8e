/*
 * Page code-behind whose go_ap handler sets static flags on several view models and pages, stores
 * the platform-reported connected SSID in ModelosSalvos, then pushes an AP page.
 */
using System;
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedeConectar : ContentPage
    {
        public RedeConectar()
        {
            InitializeComponent();
        }

        public void go_ap(object sender, EventArgs e)
        {
            ViewModelAP.StopAp = true;
            ViewModelDepuração.Stopdep = false;
            ViewModelControle.Stopbusc = false;
            AutoTestePage.StopAuto = false;
            ViewModelAP.POPUP_close = false;
            ViewModelAP.conectio_ap = false;
            ModelosSalvos.SSID_user = DependencyService.Get<iPlataform>().SSIDConnected();
            // PushAsync is not awaited, so go_ap returns before the navigation finishes.
            Navigation.PushAsync(new AP("MasterPageToAp"));
        }
    }
}
