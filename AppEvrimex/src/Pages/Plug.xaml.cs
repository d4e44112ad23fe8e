/*
 * Page whose handler sets static flags on several view models and pages, then pushes an AP page
 * built with "PlugPage".
 */
using System;
using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Plug : ContentPage
    {
        public Plug()
        {
            InitializeComponent();
        }
        private void ChamaAP(object sender, EventArgs args)
        {
            // These static flags are set before the AP page is constructed, so it already sees the
            // new values.
            ViewModelAP.StopAp = true;
            ViewModelDepuração.Stopdep = false;
            ViewModelControle.Stopbusc = false;
            AutoTestePage.StopAuto = false;
            ViewModelAP.POPUP_close = false;
            ViewModelAP.conectio_ap = false;
            Navigation.PushAsync(new AP("PlugPage"));
        }
    }
}
