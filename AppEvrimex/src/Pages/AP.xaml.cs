/*
 * Page code-behind that binds a ViewModelAP built from the caller's tag and resets a shared
 * view-model flag on each appearance.
 */
using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AP : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is static, so clearing it here resets it for every ViewModelAP instance.
            ViewModelAP.flag_panel_connection_android_q = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public AP(string _LastPageAp)
        {
            InitializeComponent();
            BindingContext = new ViewModelAP(_LastPageAp);

            // Only this tag overrides the label; any other value, null included, keeps the XAML
            // text.
            if (_LastPageAp == "MasterPageToAp")
            {
                label_etapa_ap.Text = "ETAPA 2/3";
            }
        }
    }
}
