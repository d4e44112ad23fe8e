/*
 * Chooses the app's first page and reacts to the start, sleep and resume lifecycle events. The
 * constructor picks the page from the stored "Login" preference. OnStart and OnResume read that
 * preference again and check connectivity. Depending on that result and on static flags in
 * ViewModelControle, ViewModelRoteador and ViewModelAP, they request Wi-Fi, ask for location
 * permission or run Utils.Validation_Module. OnSleep clears popups on Android, updates those flags
 * and saves All_Mac. Static fields such as conection_network_ios carry state from OnSleep into the
 * next OnResume.
 */
using System;
using AppEvrimex.Model;
using AppEvrimex.Pages;
using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace AppEvrimex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application
    {
        public static bool init = false;
        const int WiFi_con = 4;
        public static string IP_varr;
        private readonly Utils utils;
        public string IP_ping_salvo;
        public static bool request_OK;
        /// <summary>
        /// Holds the last result of ViewModelControle.Connected(), refreshed in OnStart and in
        /// OnResume.
        /// </summary>
        public static bool wifi;
        public bool _loginEfetuado;
        public static bool location;
        /// <summary>
        /// Set in OnSleep on iOS when ViewModelAP.StopAp is true; if the next OnResume reaches its
        /// last fallback branch, it clears this flag and returns without checking Wi-Fi.
        /// </summary>
        public static bool conection_network_ios;
        static MasterDetailPage masterDetail;
        /// <summary>
        /// The "as" cast yields null whenever the main page is not a Detail.
        /// </summary>
        Detail Navigate_ => Current.MainPage as Detail;
        public static MasterDetailPage MasterDetail
        {
            get => masterDetail;
            set => masterDetail = value;
        }
        public App()
        {
            utils = new Utils();
            InitializeComponent();
            Pages.Controle.flag = false;

            // With no stored login (the default is false), the terms page opens first; otherwise
            // the saved models are loaded before the Detail page is built.
            if(Preferences.Get("Login", false) == false)
            {
                Termo termos = new Termo(null);
                termos.BackgroundColor = Color.White;
                MainPage = termos;
            }
            else
            {
                ModelosSalvos.Modelos_Salvos();
                MainPage = new Detail();
            }
        }
        protected async override void OnStart()
        {
            // The service is used without a null check, so each platform needs a registered
            // iPlataform implementation.
            iPlataform _service = DependencyService.Get<iPlataform>();

            ModelosSalvos.Modelos_Salvos();
            // These flags are reset on every launch, so priority and automatic update from a
            // previous session never carry over.
            ViewModelControle.Direct_priority = false;
            ViewModelControle.atualização_automatica = false;
            ModelosSalvos.SSID_user = _service.SSIDConnected();

            _loginEfetuado = Preferences.Get("Login", false);          //LOGIN COMO USUARIO!
            _service.GetIp();
            wifi = ViewModelControle.Connected();
            // Without Wi-Fi, the platform is asked for Wi-Fi unless ViewModelRoteador.StopRot is
            // set, and the location and validation steps are skipped.
            if (!wifi)
            {
                if (!ViewModelRoteador.StopRot)
                {
                    _service.request_wifi();
                }
            }
            else
            {
                if (_loginEfetuado == false)
                {
                    // On a first run, location permission is required; if it is refused, the app
                    // shows an alert, finishes and returns before request_location is called.
                    var location_permission = await utils.CheckAndRequestLocationPermission();
                    if (location_permission != PermissionStatus.Granted)
                    {
                        _service.AlertShow("Permissão não concedida, o aplicativo será encerrado.");
                        _service.finish();
                        return;
                    }
                    location = await _service.request_location(1);
                }
                else
                {
                    Utils.Validation_Module();

                }
            }
        }

        protected async override void OnSleep()
        {
            // Handle when your app sleeps
            if (Device.RuntimePlatform == Device.Android && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Open popups are closed only on Android.
                await PopupNavigation.Instance.PopAllAsync();
            }
            if (ViewModelAP.StopAp && Device.RuntimePlatform == Device.iOS)
            {
                conection_network_ios = true;
            }
            // Set to 2 while sleeping and back to 0 in OnResume.
            ViewModelControle.flag_preHeat_ativo = 2;
            // Direct_priority is set before the "ip:null:pri" request is sent, and Priority_ON is
            // cleared only after that await finishes.
            if (ViewModelControle.Priority_ON == true)
            {
                ViewModelControle.Direct_priority = true;
                await ClientESP.Current._getESP("ip:null:pri");
                ViewModelControle.Priority_ON = false;
            }
            Preferences.Set("MAC", ModelosSalvos.All_Mac.ToString());
        }

        protected async override void OnResume()
        {
            // Handle when your app resumes
            iPlataform service_onresume = DependencyService.Get<iPlataform>();
            // Login is read again on each resume instead of reusing the value from OnStart.
            _loginEfetuado = Preferences.Get("Login", false);
            if (_loginEfetuado == false)
            {
                // Same permission gate as OnStart, but here it runs before any connectivity or
                // SSID check.
                var location_permission = await utils.CheckAndRequestLocationPermission();
                if (location_permission != PermissionStatus.Granted)
                {
                    service_onresume.AlertShow("Permissão não concedida, o aplicativo será encerrado.");
                    service_onresume.finish();
                    return;
                }
                await service_onresume.request_location(1);
            }
            ViewModelControle.flag_preHeat_ativo = 0;
            string SSID_salvo = Preferences.Get("SSID", null);
            ViewModelControle.Direct_priority = false;

            string result = service_onresume.SSIDConnected();
            // Priority order: a pending AP connection first, then a manual router connection, then
            // the ESP search, then the iOS flag, then the general Wi-Fi check.
            if (ViewModelAP.conectio_ap)
            {
                ViewModelAP.alert = false;
                ViewModelAP.count = 0;
                ViewModelAP.Request_con();
            }
            else
            {
                if (ViewModelRoteador.con_manual)
                {
                    // Cleared first so that the manual-connection follow-up runs only once.
                    ViewModelRoteador.con_manual = false;
                    // If the current SSID contains the saved one, control opens automatically;
                    // otherwise the router connection is tried again.
                    if (result.Contains(SSID_salvo))
                    {
                        ViewModelRoteador.ChamaControleAutomaticamente();
                    }
                    else
                    {
                        ViewModelRoteador.Connection();
                    }
                }
                else
                {
                    if (ViewModelRoteador.finding_esp)
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }

                        // During the ESP search, any existing popups are replaced by a single
                        // waiting notice.
                        await PopupNavigation.Instance.PushAsync(new PopUpAviso("Procurando...", "Isso poderá demorar alguns minutos. Por favor aguarde.", false), true);
                    }
                    else
                    {
                        if (conection_network_ios)
                        {
                            conection_network_ios = false;
                            return;
                        }
                        if (_loginEfetuado == false)
                        {
                            wifi = ViewModelControle.Connected();
                            if (!wifi)
                            {
                                if (!ViewModelRoteador.StopRot)
                                {
                                    service_onresume.request_wifi();
                                }
                            }
                        }
                        else
                        {
                            // Both login states request Wi-Fi when disconnected; only a logged-in
                            // user goes on to validation, and only when Master.request_location is
                            // false.
                            wifi = ViewModelControle.Connected();
                            if (!wifi)
                            {
                                if (!ViewModelRoteador.StopRot)
                                {
                                    service_onresume.request_wifi();
                                }

                            }
                            else
                            {
                                if (Master.request_location == false)
                                {
                                    Utils.Validation_Module();
                                }
                            }
                        }

                    }
                }
            }


        }

    }

}
