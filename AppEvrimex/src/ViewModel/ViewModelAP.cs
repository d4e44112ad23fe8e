/*
 * Gets the phone onto the heater's own Wi-Fi access point and then opens the next page. The
 * constructor clears stop flags shared with other screens and starts Request_con without awaiting
 * it. It also builds two commands and starts a 500 ms timer. Request_con either loops on a user
 * popup (Android version "10") or makes up to three join attempts. It then opens the platform
 * intent or calls Fecha_PopUp, which sets the static aux_IsEnabled_btnAP on the main thread. The
 * timer picks that flag up, updates the bound properties and stops by returning StopAp as false.
 * Most state is static, so every instance shares it.
 */
using AppEvrimex.Model;
using AppEvrimex.Pages;
using AppEvrimex.Pages.Service;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppEvrimex.ViewModel
{
    public class ViewModelAP : ViewModelBase
    {
        /// <summary>
        /// Attempt counter for Request_con, reset to 0 at the start of each call; the final check
        /// there treats 3 or more, off Android "10", as a failed join.
        /// </summary>
        public static int count = 0;
        public bool flag = false;
        public static bool flag_tem = false;
        /// <summary>
        /// Set once the user confirms in the Android "10" popup; while it is true, the body of that
        /// loop in Request_con is skipped on every pass.
        /// </summary>
        public static bool flag_panel_connection_android_q = false;
        /// <summary>
        /// True while the "Conectando..." indicator pushed by Request_con is taken to be open; it
        /// stops retries from pushing a second one and makes the final step pop it.
        /// </summary>
        public static bool POPUP_close = false;
        /// <summary>
        /// True only while the Android "10" loop runs; the commands clear it, and the end of
        /// Request_con reads it to choose the Fecha_PopUp path.
        /// </summary>
        public static bool conectio_ap = false;
        public static bool alert = false;
        /// <summary>
        /// Matched with Contains, so any SSID that includes this text counts as the heater's
        /// network.
        /// </summary>
        public static string AquecedorSSID = "ESP-Evrimex";
        public static string AquecedorPASS = "12345678";
        // The heater's own access-point address; the start and the tests point it at the stand-in.
        public static string AquecedorIP = Environment.GetEnvironmentVariable("EVRIMEX_AQUECEDOR_IP") ?? "192.168.4.1";
        /// <summary>
        /// Uses the as operator, so it is null whenever the main page is not a Detail.
        /// </summary>
        private AppEvrimex.Pages.Detail Navigate_ { get => Application.Current.MainPage as AppEvrimex.Pages.Detail; }
        private bool _Visible_con = true;
        /// <summary>
        /// Static backing field, so the value is shared by all instances, while only the instance
        /// that sets it raises the change event.
        /// </summary>
        private static bool _IsEnabled_btnAP = false;
        private bool _VisibleAP = false;
        public ICommand ChamaAutenticacao
        {
            get;
            set;
        }
        public ICommand ChamaAutenticacao_direct
        {
            get;
            set;
        }
        private string _conectado = "Ative o sinal Wi-Fi de seu celular e conecte-o à rede identificada como";
        public string Conectado
        {
            get
            {
                return _conectado;
            }

            set
            {
                _conectado = value;
                OnPropertyChanged("Conectado");
            }
        }
        private static string Ssidconected = null;
        /// <summary>
        /// Doubles as the 500 ms timer's return value: Device.StartTimer repeats only while the
        /// callback returns true, so setting this false ends polling.
        /// </summary>
        private static bool _StopAp = true;
        public static bool StopAp
        {
            get
            {
                return _StopAp;
            }

            set
            {
                _StopAp = value;

            }
        }
        public bool IsEnabled_btnAP
        {
            get
            {
                return _IsEnabled_btnAP;
            }

            set
            {

                _IsEnabled_btnAP = value;
                OnPropertyChanged("IsEnabled_btnAP");
            }
        }
        public static string NetworkAP;
        private string _APselected;
        /// <summary>
        /// Hand-off from the static Fecha_PopUp to the instance timer, since static code cannot
        /// raise this instance's property changes.
        /// </summary>
        private static bool aux_IsEnabled_btnAP = false;
        public string APselected
        {
            get
            {
                return _APselected;
            }
            set
            {
                _APselected = value;
                OnPropertyChanged("APselected");
            }
        }
        public bool VisibleAP
        {
            get
            {
                return _VisibleAP;
            }

            set
            {
                _VisibleAP = value;
                OnPropertyChanged("VisibleAP");
            }
        }
        public bool Visible_con
        {
            get
            {
                return _Visible_con;
            }

            set
            {
                _Visible_con = value;
                OnPropertyChanged("Visible_con");
            }
        }
        /// <summary>
        /// LastPageAp picks the target page, "PlugPage" or "MasterPageToAp"; any other value still
        /// sets StopAp false on a matched SSID but navigates nowhere.
        /// </summary>
        public ViewModelAP(string LastPageAp)
        {
            Task.Delay(1000);

            // Resolved once and captured by both command lambdas.
            var _iplataform = DependencyService.Get<iPlataform>();
            StopAp = true;
            IsEnabled_btnAP = true;
            aux_IsEnabled_btnAP = false;
            alert = false;

            ViewModelDepuração.Stopdep = false;
            ViewModelControle.Stopbusc = false;
            AutoTestePage.StopAuto = false;
            Autenticacao.StopAuth = false;
            // Together with the earlier true assignment, this leaves the button disabled until the
            // timer enables it.
            IsEnabled_btnAP = false;
            ViewModelRoteador.StopRot = false;
            // Request_con is async void, so the constructor goes on at once and cannot observe its
            // result or exceptions.
            Request_con();
            // Direct mode stores AquecedorIP under "IP" and, on the heater network, sets "Direct"
            // true and saves the SSID wrapped in literal double quotes.
            ChamaAutenticacao_direct = new Command(async () =>
            {
                ViewModelControle.pre_heat = false;
                Preferences.Set("IP", AquecedorIP);
                conectio_ap = false;
                flag_tem = false;
                flag = false;
                Ssidconected = _iplataform.SSIDConnected();

                if (Ssidconected.Contains(AquecedorSSID))
                {
                    Preferences.Set("SSID", "\"" + AquecedorSSID + "\"");
                    Preferences.Set("Direct", true);
                    if (LastPageAp == "PlugPage")
                    {
                        // Sends the network name, credentials and the current model position to
                        // the heater as one GET path ending in ":FIM".
                        await ClientESP.Current._GetConnectEsp("http://" + AquecedorIP + "/SSID:ESP-EVRIMEX:PASSWORD:12345678:MODELO:" + ModelosSalvos.Posicao_Modelo_atual + ":FIM");
                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.Service.Autenticacao("WifiDirect"));
                        await ClientESP.Current._getESP("monitor_user");
                        StopAp = false;
                        Autenticacao.StopAuth = true;
                        ViewModelDepuração.Stopdep = false;
                        ViewModelControle.Stopbusc = false;
                        AutoTestePage.StopAuto = false;
                        POPUP_close = false;
                        string ip_cell = _iplataform.GetIp();
                        // The phone's address is sent to the heater only when the "bus" reply is
                        // non-null and its element at index 17 contains "null"; this relies on the
                        // reply having at least 18 elements.
                        string[] cmd = await ClientESP.Current._getESP("bus");
                        if (cmd != null && cmd[17].Contains("null"))
                        {
                            await ClientESP.Current._GetConnectEsp("http://" + AquecedorIP + "/ip:" + ip_cell + ":pri");
                        }
                    }
                    else if (LastPageAp == "MasterPageToAp")
                    {
                        await ClientESP.Current._GetConnectEsp("http://" + AquecedorIP + "/SSID:ESP-EVRIMEX:PASSWORD:12345678:MODELO:" + ModelosSalvos.Posicao_Modelo_atual + ":FIM");
                        // Replaces the whole main page, so there is no back navigation to this
                        // screen; only this branch sets Stopbusc true.
                        Application.Current.MainPage = new Detail();
                        POPUP_close = false;
                        StopAp = false;
                        ViewModelDepuração.Stopdep = false;
                        ViewModelControle.Stopbusc = true;
                        AutoTestePage.StopAuto = false;
                        Autenticacao.StopAuth=false;
                    }
                    // Ends the timer at its next tick; the else branch setting it true does not
                    // restart a timer that has already stopped.
                    StopAp = false;

                }
                else
                {
                    StopAp = true;
                }
            });
            // Non-direct mode sets "Direct" false and sends no setup string to the heater. It goes
            // to Autenticacao("Wifi") or Roteador("ApToROT").
            ChamaAutenticacao = new Command(async () =>
            {
                conectio_ap = false;
                flag = false;
                flag_tem = false;
                Ssidconected = _iplataform.SSIDConnected();
                if (Ssidconected.Contains(AquecedorSSID))
                {
                    Preferences.Set("Direct", false);
                    if (LastPageAp == "PlugPage")
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.Service.Autenticacao("Wifi"));
                        await ClientESP.Current._getESP("monitor_user");
                        StopAp = false;
                        Autenticacao.StopAuth = true;
                        ViewModelDepuração.Stopdep = false;
                        ViewModelControle.Stopbusc = false;
                        AutoTestePage.StopAuto = false;
                        POPUP_close = false;
                        aux_IsEnabled_btnAP = false;
                    }
                    else if(LastPageAp== "MasterPageToAp")
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new Roteador("ApToROT"));
                        POPUP_close = false;
                        StopAp = false;
                        ViewModelDepuração.Stopdep = false;
                        ViewModelControle.Stopbusc = false;
                        AutoTestePage.StopAuto = false;
                        Autenticacao.StopAuth = false;
                    }
                    StopAp = false;

                }
                else
                {

                    StopAp = true;
                }

            });
            // Each tick starts a background task that checks the flag and returns StopAp as read
            // at that moment. The task may not have run yet, so stopping can trail by one tick.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {


                Task.Factory.StartNew(() =>
                {

                    if (aux_IsEnabled_btnAP)
                    {
                        // Runs once per hand-off: it shows the connected text, enables the button,
                        // swaps which panel is visible, stops the timer and consumes the flag.
                        Conectado = "Conectado em: ";
                        IsEnabled_btnAP = aux_IsEnabled_btnAP;
                        VisibleAP = true;
                        Visible_con = false;
                        StopAp = false;
                        aux_IsEnabled_btnAP = false;
                    }

                });

                return StopAp;
            });
        }
        /// <summary>
        /// Paces attempts with deadlines rather than delays: loops spin and act only once the
        /// current time passes millis_temp. Example: a failure at time t sets millis_temp to
        /// t+2000, so the next try comes about 2 s later, and three failures leave count at 3.
        /// </summary>
        public static async void Request_con()
        {
            long millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            long millis_temp = 0;
            var _iplataform = DependencyService.Get<iPlataform>();
            bool connected = false;

            count = 0;

            Ssidconected = _iplataform.SSIDConnected();

            // Already on the heater network: no attempt is made, count stays 0 and only the final
            // checks run.
            if (!Ssidconected.Contains(AquecedorSSID))
            {
                conectio_ap = false;
                await Task.Run(async () =>
                {
                    // Only when VersionString is exactly "10" on Android. The user is prompted up
                    // to 50 times, 500 ms apart, and the loop breaks as soon as the SSID matches.
                    if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.VersionString.Equals("10"))
                    {
                        conectio_ap = true;
                        while (count < 50)
                        {
                            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                            if (millis > millis_temp && flag_panel_connection_android_q == false)
                            {
                                Ssidconected = _iplataform.SSIDConnected();
                                if (Ssidconected.Contains(AquecedorSSID))
                                {
                                    break;
                                }
                                var auxPopUpAlert = new PopUpAlert("Atenção", $"Conecte-se em \"{AquecedorSSID}\", senha: \"{AquecedorPASS}\"", "Cancelar", "Conectar", false);
                                await PopupNavigation.Instance.PushAsync(auxPopUpAlert, true);
                                // Connected is called only when PopupClosedTask yields true.
                                if (await auxPopUpAlert.PopupClosedTask)
                                {
                                    connected = await _iplataform.Connected(AquecedorSSID, AquecedorPASS);
                                    flag_panel_connection_android_q = true;
                                }
                                millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                millis_temp = millis + 500;
                                count++;
                            }
                        }
                        conectio_ap = false;
                    }
                    else
                    {

                        // On every other platform or version: up to three Connected calls, 2000 ms
                        // apart. The indicator popup is pushed at most once because of
                        // POPUP_close.
                        while (count < 3)
                        {
                            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                            if (millis > millis_temp)
                            {
                                if (POPUP_close == false)
                                {
                                    var auxPopUpData = new PopUpindicator("Conectando...          Isso pode demorar alguns minutos.", true);
                                    await PopupNavigation.Instance.PushAsync(auxPopUpData, true);
                                    POPUP_close = true;
                                }
                                connected = await _iplataform.Connected(AquecedorSSID, AquecedorPASS);
                                if (connected)
                                {
                                    millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                    millis_temp = millis + 1000;
                                    // After Connected reports success, re-reads the SSID every
                                    // 1000 ms and waits with no time limit until it matches.
                                    while (!Ssidconected.Contains(AquecedorSSID))
                                    {
                                        millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                        if (millis > millis_temp)
                                        {
                                            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                            millis_temp = millis + 1000;
                                            Ssidconected = _iplataform.SSIDConnected();
                                        }
                                    }
                                    break;
                                }
                                millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                millis_temp = millis + 2000;
                                count++;
                            }
                        }
                    }
                });
            }

            // Attempts that end without the heater's network close the "Conectando..." indicator.
            if (POPUP_close && !Ssidconected.Contains(AquecedorSSID))
            {
                // Cleared before popping so that a later call can push a new indicator.
                POPUP_close = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                });
            }

            // Three failed attempts on Android other than "10" set App.conection_network_ios and
            // call _Intent on the main thread. The Android "10" loop can also push count past 3,
            // but this check excludes it.
            if (count >= 3 && !DeviceInfo.VersionString.Equals("10") && DeviceInfo.Platform == DevicePlatform.Android)
            {
                App.conection_network_ios = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    _iplataform._Intent();

                });
            }
            else if (Ssidconected.Contains(AquecedorSSID))
            {
                // If the indicator is still marked open, Fecha_PopUp(false) pops it. POPUP_close
                // itself is not reset on this path.
                if (conectio_ap || POPUP_close)
                {
                    Fecha_PopUp(false);
                }
                else
                {
                    Fecha_PopUp(true);
                }

            }

        }
        /// <summary>
        /// Both paths set aux_IsEnabled_btnAP on the main thread for the timer to pick up. False
        /// first pops the topmost popup, whichever it is, when the stack is not empty.
        /// </summary>
        public static void Fecha_PopUp(bool Conexao_ok)
        {

            if (!Conexao_ok)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);

                    }
                    aux_IsEnabled_btnAP = true;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    aux_IsEnabled_btnAP = true;
                });
            }
        }
    }
}
