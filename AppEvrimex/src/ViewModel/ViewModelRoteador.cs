/*
 * Sends home Wi-Fi credentials to the heater, then moves the phone onto that same network and
 * records the heater's model position and MAC. The Btn command, or the constructor right after a
 * new model is registered, fills the static networkSSID and networkPass and calls the static
 * Connection. Connection posts the credentials to the heater's access-point address and then polls
 * the phone's current SSID until it matches or a deadline passes. On success it calls
 * ChamaControleAutomaticamente, which stores the heater in the saved MAC table and persists that
 * table to Preferences. On timeout it falls back to the platform service's _Intent_Rot.
 */
using AppEvrimex.Model;
using AppEvrimex.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppEvrimex.ViewModel
{
    public class ViewModelRoteador : ViewModelBase
    {
        
        string SSID_S;
        string PASS;
        /// <summary>
        /// Cleared at the start of ChamaControleAutomaticamente and set true by Connection five
        /// seconds after a successful join.
        /// </summary>
        public static bool trava_controle = false;
        /// <summary>
        /// These are static because Connection is static and reads them, so they must be set before
        /// it is called. The SSID is held here without quotes, while Preferences stores it wrapped
        /// in quotes.
        /// </summary>
        public static string networkSSID = "";
        public static string networkPass = "";
        static string Ssidconected = null;
        public static bool finding_esp = false;
        public static bool con_manual = false;
        private static bool _StopRot = false;
        static int Second = 0;
        private   ObservableCollection<LevelWiFi> _list;
        private string _txt;
        private string _SelectedItem;        
        public static string Network;
        private string _entryaPass;
        private string _Text_btnRo = "Procurar Aquecedor";
        private bool _BtnRo_enabled = true;
        private bool _Visible = true;
        private bool _StopRotning;
        private bool _viewpass = true;
        private bool senhav;
        private List<string> lstLocal_Roteador = new List<string>();
        private string _SSID_level;
        /// <summary>
        /// Set true only when Connection's polling loop leaves through the deadline break. Every
        /// other pass resets it to false, so after the loop it tells timeout apart from success.
        /// </summary>
        private static bool flag_tempo_limite=false;

        public ICommand btnBack { get; set; }
        public ICommand Btn { get; set; }
        public ICommand btncon { get; set; }
        public ICommand ChamaControle { get; set; }             
        public ICommand TappedList { get; set; }

        
        public static void ChamaControleAutomaticamente()
        {
            iPlataform service = DependencyService.Get<iPlataform>();
                        
            trava_controle = false;

            ViewModelControle.pre_heat = false;

            service.Find_ESP();                  
            
            ModelosSalvos.Modelos_Salvos();

            // The scan covers rows 0 to Length - 51 of the two-column table and stops at the first
            // row whose two cells are both null. If no such row exists, indicemac stays at the
            // last scanned row, and that row is overwritten.
            int indicemac = ModelosSalvos.Mac_salvo.Length - 51;
           
            for(int i = 0; i <= indicemac; i++)
            {               
                if (ModelosSalvos.Mac_salvo[i, 0] == null && ModelosSalvos.Mac_salvo[i, 1] == null)
                {
                    indicemac = i;
                    break;
                }
            }

            
                // Column 0 holds the model position as text and column 1 holds the MAC.
                ModelosSalvos.Mac_salvo[indicemac, 0] = ModelosSalvos.Posicao_Modelo_atual.ToString();
                ModelosSalvos.Mac_salvo[indicemac, 1] = ModelosSalvos.Mac_atual;

               
            // All_Mac is rebuilt from scratch on each call from every non-null cell up to
            // indicemac, each followed by a comma. For example, if row 0 holds ("0","A") and row 1
            // was free, writing ("1","B") saves "0,A,1,B,". Rows after indicemac are left out.
            ModelosSalvos.All_Mac.Clear();            
            
            for (int i = 0; i <= indicemac; i++)
            {                
                if (ModelosSalvos.Mac_salvo[i, 0] != null)
                {                    
                ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[i, 0]).Append(",");                
                }
                if(ModelosSalvos.Mac_salvo[i, 1] != null)
                {                   
                    ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[i, 1]).Append(",");
                }
            }       
            
            Preferences.Set("MAC", ModelosSalvos.All_Mac.ToString());           
        }
        
        public bool BtnRo_enabled
        {
            get { return _BtnRo_enabled; }
            set
            {
                _BtnRo_enabled = value;
                OnPropertyChanged("BtnRo_enabled");
            }
        }
        
        public static bool StopRot
        {
            get { return _StopRot; }
            set
            {
                _StopRot = value;                
            }
        }
        public string Text_btnRo
        {
            get { return _Text_btnRo; }
            set
            {
                _Text_btnRo = value;
                OnPropertyChanged("Text_btnRo");                
            }
        }
        public bool viewpass
        {
            get { return _viewpass; }
            set
            {
                _viewpass = value;
                OnPropertyChanged("viewpass");                
            }
        }
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                OnPropertyChanged("Visible");                
            }
        }        
        public bool Running
        {
            get { return _StopRotning; }
            set
            {
                _StopRotning = value;
                OnPropertyChanged("Running");
            }
        }
        public ObservableCollection<LevelWiFi> Lista
        {
            get { return _list; }
            set
            {
                _list = value;
                OnPropertyChanged("Lista");
            }
        }
        public string txt
        {
            get { return _txt; }
            set
            {
                _txt = value;
                OnPropertyChanged("txt");
            }
        }
        public string SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        public string entryPass 
        {
            get { return _entryaPass; }
            set
            {
                _entryaPass = value;
                OnPropertyChanged("entryPass");                
            }
        }
        public string SSID_level {
            get { return _SSID_level; }
            set
            {
                _SSID_level = value;
                OnPropertyChanged("SSID_level");
            }
        }
        public ViewModelRoteador()
        {
            
            iPlataform service = DependencyService.Get<iPlataform>();

            SSID_level = ModelosSalvos.SSID_user.Replace("\"", "");


            // After a new model is registered, the credentials come from Preferences instead of
            // the entry. The stored SSID has its quotes stripped, and the flag is cleared so a
            // later instance does not connect again.
            if (CadastrarModelos.new_model)
            {
                Controle.flag = false;
                SSID_S = Preferences.Get("SSID", null);
                PASS = Preferences.Get("PASS", null);
                // The visibility and running properties are changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Visible = false;
                    Running = false;
                });                
                networkSSID = SSID_S.Replace("\"", "");
                networkPass = PASS;                
                CadastrarModelos.new_model = false;              
                Connection();
            }

            // Each press flips senhav and sets viewpass to its opposite, so viewpass alternates on
            // every tap.
            btnBack = new Command(() =>
            {                                                                
                if (!senhav)
                {
                    senhav = true;
                                       
                    viewpass = false;
                }
                else
                {
                    senhav = false;                      
                    viewpass = true;
                }
            });

            // The SSID is saved to Preferences wrapped in quotes, which is the form the new-model
            // path later strips. The heater is contacted only when ViewModelControle.Connected()
            // is true. Otherwise any open popup is closed and _Intent_Rot is called instead.
            Btn = new Command(() =>
            {
                networkSSID = (ModelosSalvos.SSID_user.Replace("\"", ""));
                networkPass = entryPass;
                Preferences.Set("SSID", "\"" + networkSSID + "\"");
                Preferences.Set("PASS", networkPass);
                
                if (ViewModelControle.Connected())
                {
                    Connection();
                }
                else
                {
                    finding_esp = false;
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {                                                
                        PopupNavigation.Instance.PopAsync(true);
                    }                                       
                    service._Intent_Rot();
                }               
            });            
        }
        /// <summary>
        /// This method is static and async void, so callers cannot await it, and it works only on
        /// the static networkSSID and networkPass. Nothing happens unless both are non-null.
        /// </summary>
        public static async void Connection()
        {
            ViewModelControle.pre_heat = false;

            // This quoted form is used only by the Android 10 check, which tests whether the
            // quoted target contains the SSID the platform reports.
            string SSID_formated = "\"" + networkSSID + "\"";

            iPlataform dependencyService = DependencyService.Get<iPlataform>();           
            
            var millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var millis_temp = 0L;
            var max_temp = 0L;

           bool response_connection = false;           
             

            if (networkSSID != null && networkPass != null )
            {
                 await PopupNavigation.Instance.PushAsync(new PopUpindicator("Conectando...          Isso pode demorar alguns minutos."), true);
                // The credentials and model position go to the heater's access-point address as
                // one colon-separated path ending in FIM. The deadline below is measured from when
                // this call returns, not from when it started.
                await ClientESP.Current._GetConnectEsp($"http://{ViewModelAP.AquecedorIP}/SSID:{networkSSID}:PASSWORD:{networkPass}:MODELO:{ModelosSalvos.Posicao_Modelo_atual}:FIM");                
                millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();               
                // Android 10, where the person joins by hand, gets 50 s.
                max_temp = millis + ((DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.VersionString.Equals("10")) ? 50000 : 30000);
                // For example, if the request returns at t = 1000 ms, other platforms give up once
                // millis passes 31000.
                flag_tempo_limite = false;
                await Task.Run(async () =>
                {                    
                    do
                    {                        
                        millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                        
                        if (millis > max_temp)
                        {
                            flag_tempo_limite = true;
                            break;
                        }
                        
                        // On Android 10 the phone is not switched directly. If it is on another
                        // network, an alert asks the user to connect, and a true result from that
                        // alert calls Connected and sets flag_panel_connection_android_q. That
                        // flag stops further checks in this branch, so the loop then ends only
                        // through its condition or the deadline.
                        if ((DeviceInfo.Platform == DevicePlatform.Android)&&(DeviceInfo.VersionString.Equals("10")))
                        {
                            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                            if (millis > millis_temp && !ViewModelAP.flag_panel_connection_android_q)
                            {
                                Ssidconected = dependencyService.SSIDConnected();
                                if (!SSID_formated.Contains(Ssidconected))
                                {

                                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }                                                                        
                                    var PopUpAlert = new PopUpAlert("Atenção", "Conecte-se em \"" + networkSSID + "\"", "Cancelar", "Conectar", false);
                                    await PopupNavigation.Instance.PushAsync(PopUpAlert, true);
                                    
                                        if (await PopUpAlert.PopupClosedTask)
                                        {
                                            await dependencyService.Connected(networkSSID, networkPass);
                                            ViewModelAP.flag_panel_connection_android_q = true;
                                        }                                        
                                    await PopupNavigation.Instance.PushAsync(new PopUpindicator("Conectando..."), true);
                                         millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                        // This sets a 500 ms pause before the next check, and the
                                        // loop condition keeps polling at least until that time
                                        // has passed.
                                        millis_temp = millis + 500;
                                    }
                                else
                                {
                                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }                                   
                                    await PopupNavigation.Instance.PushAsync(new PopUpindicator("Conectando..."), true);
                                    // Breaking here skips the reset at the end of the pass, which
                                    // is harmless because flag_tempo_limite is already false.
                                    break;
                                    
                                }
                            }
                            
                        }
                        else
                        {
                            Ssidconected = dependencyService.SSIDConnected();
                            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                            // Other platforms call Connected at most once every 6 seconds while
                            // the SSID does not match. Between attempts, the loop only rereads the
                            // SSID on every pass.
                            if ((millis > millis_temp) && (!Ssidconected.Contains(networkSSID)))
                            {
                                response_connection = await dependencyService.Connected(networkSSID, networkPass);
                                millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                millis_temp = millis + 6000;
                            }

                        }                         
                     
                        flag_tempo_limite = false;
                        
                        Ssidconected = dependencyService.SSIDConnected();
                       
                        millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    } while ( !Ssidconected.Contains(networkSSID) || millis < millis_temp);
                });               

                // On success it shows a confirmation, waits 5 seconds, closes the popup and checks
                // the SSID again before recording the heater. If the SSID no longer matches at
                // that point, the method ends with no message.
                if (!flag_tempo_limite)
                {
                    Device.BeginInvokeOnMainThread(() => dependencyService.AlertShow("Conectado em: "+networkSSID));
                    await Task.Delay(5000);
                    trava_controle = true;
                    if (PopupNavigation.Instance.PopupStack.Count > 0)//parando o popup -> se há, pare.
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    Ssidconected = dependencyService.SSIDConnected();
                    if (Ssidconected.Contains(networkSSID))
                    {
                        if (ViewModelControle.Connected())
                        {
                            ChamaControleAutomaticamente();
                           
                        }
                        else
                        {
                              Device.BeginInvokeOnMainThread(() => dependencyService.AlertShow("Dispositivo desconectado!"));
                        }
                    }
                }
                else 
                {
                    // On timeout the progress popup is closed and _Intent_Rot is called, the same
                    // fallback the Btn command uses when ViewModelControle.Connected() is false.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)//parando o popup -> se há, pare.
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                     dependencyService._Intent_Rot();                    
                }
            }
        }                                                   
    }
}
