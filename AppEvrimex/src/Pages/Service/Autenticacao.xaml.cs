/*
 * Checks a heater's reply before the app moves on to router setup or the main screen. The
 * constructor starts a two-second timer whose ticks poll ClientESP's "bus" reading on a background
 * task. The button handler runs the same check once and also compares a typed serial number. Both
 * read the reply as a string array by fixed index, and when the reported IP is "null" or the
 * phone's own, they store the firmware and call ChamaTela. The static StopAuth flag and the first
 * field are shared by both paths to end the polling and keep the poll from navigating twice.
 */
#pragma warning disable CS0809
using System;
using System.Threading.Tasks;
using AppEvrimex.Model;
using AppEvrimex.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages.Service
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Autenticacao : ContentPage
    {
        private Detail Navigate_ => Application.Current.MainPage as Detail;
        private string[] ip_direct;

        /// <summary>
        /// Static, so every instance of the page shares this flag; the timer keeps firing only
        /// while it is true.
        /// </summary>
        private static bool _StopAuth = true;

        private string serialNumber;
        private string L_auth;
        private string[] autenticacao_return;
        /// <summary>
        /// Set once a ready reply has been handled, by either the timer or the button, so the poll
        /// ignores later replies.
        /// </summary>
        bool first;

        public static bool StopAuth
        {
            get => _StopAuth;
            set => _StopAuth = value;
        }

        public Autenticacao(string Last_auth)
        {
            InitializeComponent();

            L_auth = Last_auth;

            var auth = DependencyService.Get<iPlataform>();

            // Reset to true because an earlier page may have left the shared flag false, which
            // would stop this timer after its first tick.
            StopAuth = true;
            Preferences.Set("IP", ViewModel.ViewModelAP.AquecedorIP);
            // The tick returns StopAuth before its background task finishes, so a success ends the
            // timer on a later tick rather than this one.
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    var pings = await ClientESP.Current._getESP("bus");


                    autenticacao_return = pings;

                    // Index 21 equal to "1" marks a ready reply; a null reply is skipped and
                    // polled again on the next tick.
                    if (autenticacao_return != null && autenticacao_return[21].Equals("1") && !first)
                    {
                        first = true;
                        StopAuth = false; 

                        ModelosSalvos.Mac_atual = autenticacao_return[25];

                        if(autenticacao_return[17] != null)
                            ip_direct = autenticacao_return[17].Split('.');

                        string ip_myself = auth.GetIp();
                        // Index 17 is compared with the phone's IP: "null" or a match lets this
                        // device continue, while an address in 192.168.4. shows a popup instead.
                        if (autenticacao_return[17].Contains("null") || autenticacao_return[17].Contains(ip_myself))
                        {

                            Preferences.Set("Firmware", autenticacao_return[22]);

                            // ChamaTela navigates, so it is sent to the UI thread rather than run
                            // on the background task.
                            Device.BeginInvokeOnMainThread(() => {
                                ChamaTela();
                            });
                        }
                        else if (autenticacao_return[17].Contains("192.168.4."))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpWiFi("Outro dispositivo está em modo WiFi Direct."), true);
                        }
                    }

                });

                return StopAuth;
            });

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving the page ends its poll of the heater.
            StopAuth = false;
        }

        /// <summary>
        /// Picks the next page from the mode given to the constructor: "Wifi" pushes the router
        /// page, and "WifiDirect" clears pre_heat and replaces the whole main page with Detail. Any
        /// other value does nothing.
        /// </summary>
        public async void ChamaTela()
        {
            if (L_auth == "Wifi")
            {
                await Navigation.PushAsync(new Roteador("AuthToROT"));
            }
            else if (L_auth == "WifiDirect")
            {
                ViewModel.ViewModelControle.pre_heat = false;
                Application.Current.MainPage = new Detail();
            }

        }

        /// <summary>
        /// Runs the timer's check once on demand, and additionally requires index 19 of the reply
        /// to equal the serial the user typed.
        /// </summary>
        async void _ChamaRoteador(object sender, System.EventArgs e)
        {
            var auth = DependencyService.Get<iPlataform>();
#pragma warning disable CS0618 // Type or member is obsolete
            Preferences.Set("IP", ViewModel.ViewModelAP.AquecedorIP);

            serialNumber = serialText.Text;

            autenticacao_return = await ClientESP.Current._getESP("bus");

            if (serialNumber != null)
            {
                if (autenticacao_return != null)
                {
                    ModelosSalvos.Mac_atual = autenticacao_return[25];

                    string ip_myself = auth.GetIp();
                    if (autenticacao_return[17].Contains("null") || autenticacao_return[17].Contains(ip_myself))
                    {


                        if (autenticacao_return[19].Equals(serialNumber))
                        {
                            Preferences.Set("Firmware", autenticacao_return[22]);
                            // Keeps the poll from opening the next page a second time.
                            first = true;
                            ChamaTela();
                            StopAuth = false;
                        }
                        else
                        {
                            auth.AlertShow("Os números não coincidem");
                        }
                    }
                    else if (autenticacao_return[17].Contains("192.168.4."))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpWiFi("Outro dispositivo está em modo WiFi Direct."), true);
                    }
                }
                else
                {
                    auth.AlertShow("Número Serial do Aquecedor não encontrado");
                }
            }
            else
            {
                auth.AlertShow("Digite o número Serial do aquecedor");
            }
        }
        public void Salvar()
        {
            string SSID = null;

            SSID = DependencyService.Get<iPlataform>().SSIDConnected();

            Preferences.Set("SSID", SSID);

            ModelosSalvos.Modelos_Salvos();

            // Length counts every cell of the two-column array, so this bounds the scan. The loop
            // stops at the first row whose cells are both null, and that row becomes the slot for
            // the current model.
            int SizeOfArray = ModelosSalvos.Mac_salvo.Length - 51;
            for (int i = 0; i <= SizeOfArray; i++)
            {
                if (ModelosSalvos.Mac_salvo[i, 0] == null && ModelosSalvos.Mac_salvo[i, 1] == null)
                {
                    SizeOfArray = i;
                    break;
                }

            }

            ConverteModelos.IndexEmString(ModelosSalvos.Posicao_Modelo_atual);

            // Example: rows 0 and 1 filled and row 2 empty give SizeOfArray 2, so the position and
            // MAC are written into row 2.
            ModelosSalvos.Mac_salvo[SizeOfArray, 0] = ModelosSalvos.Posicao_Modelo_atual.ToString();
            ModelosSalvos.Mac_salvo[SizeOfArray, 1] = ModelosSalvos.Mac_atual;

            // All_Mac is rebuilt from scratch as a comma-separated list. The rows above give
            // "p0,m0,p1,m1,p2,m2," with a trailing comma, which is saved under "MAC".
            ModelosSalvos.All_Mac.Clear();

            for (int i = 0; i <= SizeOfArray; i++)
            {
                if (ModelosSalvos.Mac_salvo[i, 0] != null)
                {
                    ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[i, 0]).Append(",");
                }
                if (ModelosSalvos.Mac_salvo[i, 1] != null)
                {
                    ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[i, 1]).Append(",");
                }
            }

            Preferences.Set("Modelos_salvos_new", ModelosSalvos.Modelo_atual);
            Preferences.Set("MAC", ModelosSalvos.All_Mac.ToString());
        }

        private void AbreTela()
        {
            ChamaTela();
        }
    }
}
