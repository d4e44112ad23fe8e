/*
 * Polls a water heater controller every two seconds through ClientESP and turns the returned field
 * array into bound display state: temperature, flame, a priority lock icon, per-model menu
 * visibility and the pre-heat schedule state. Some reply fields are also written to Preferences.
 * The commands for temperature up and down, power, priority, schedule and single cycle are local
 * functions declared in the constructor, so they share its captured locals (millis, millis_temp,
 * millis_temp_ciclo_unico, temperatura_temp) with the timer callback. Most commands move
 * millis_temp five seconds ahead, which makes the poll skip ticks so their reply is not
 * overwritten at once. The static Ocupado flag is set before most requests, and the poll and most
 * commands start nothing while it is true. Priority belongs to whichever phone's IP appears in
 * field 17 of the reply.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using AppEvrimex.Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using AppEvrimex.Pages;

namespace AppEvrimex.ViewModel
{
    #region classe
    /// <summary>
    /// View model for the heater control screen. Its constructor starts a two-second polling timer
    /// and wires every command, and the command bodies share the constructor's local state
    /// (millis_temp, temperatura_temp, time_out_ocupado) through closures.
    /// </summary>
    public class ViewModelControle : ViewModelBase
    {
        #region variaveis
        /// <summary>
        /// Result of Connected() on the latest poll; false makes the poll show the "Sem Conexão"
        /// popup.
        /// </summary>
        private bool status = true;
        /// <summary>
        /// True from a single-cycle press until the poll pops the loading popup, either after the
        /// seven-second deadline or when the reply first reports pre-heat state "1".
        /// </summary>
        public bool flag_ciclo_unico = false;
        /// <summary>
        /// Set when the maintenance popup is pushed, so each instance shows it at most once.
        /// </summary>
        public bool manutencao = false;
        /// <summary>
        /// True while reply field 36 is "2". While it is set, Ciclo_unico refuses to start a single
        /// cycle.
        /// </summary>
        bool flag_preHeat_execucao_agendamento = false;
        /// <summary>
        /// Static, so the update of the shared ModelosSalvos.Mac_salvo table is serialized across
        /// every instance of this view model.
        /// </summary>
        private static object thisLock = new object();
        /// <summary>
        /// While true, the poll skips its whole body. Agendamento sets it before fetching the
        /// schedule parameters and clears it only when that fetch returns null.
        /// </summary>
        public static bool flag_preHeat = false;
        /// <summary>
        /// Whether this phone believes it holds priority. It is static, so every instance shares
        /// it. A positive-to-zero flow transition clears it, and so does a release in Prioridade.
        /// </summary>
        public static bool Priority_ON = false;
        /// <summary>
        /// When true, the poll neither claims priority in direct mode nor shows LOCK2 for a holder
        /// field containing this phone's IP.
        /// </summary>
        public static bool Direct_priority = false;
        /// <summary>
        /// Raw schedule parameters from "pre_heat_get_params". Null means the fetch failed, and
        /// Agendamento then does not open the PreHeat page.
        /// </summary>
        public static string Eventos_pre_heat = null;
        /// <summary>
        /// Latest reply array, shared by the poll and all commands. The commands read it as the
        /// heater state before acting and then overwrite it with their own reply. It stays null
        /// until a request succeeds.
        /// </summary>
        public static string[] result_return = null;
        /// <summary>
        /// 1 while a single cycle is reported active (state "1"), otherwise 0. The check for 0
        /// makes the "Ativar" message go out once per activation, not on every tick.
        /// </summary>
        public static int flag_preHeat_ativo = 0;
        /// <summary>
        /// Last temperature parsed from field 18, starting at 40. Ciclo_unico derives its set point
        /// from it.
        /// </summary>
        public static int Temp_aquecedor_ = 40;
        /// <summary>
        /// Target for the ramp that follows a priority claim. It is loaded from the "Temperatura"
        /// preference, falling back to 40.
        /// </summary>
        public static int temperatura_favorita = 0;
        /// <summary>
        /// Counts ramp steps in which the temperature did not change. It is reset when a claim
        /// succeeds and when the limit ends the ramp.
        /// </summary>
        private static int temperatura_count = 0;
        /// <summary>
        /// Temperature seen on the previous ramp step, used to notice that a "dec" or "inc" had no
        /// effect.
        /// </summary>
        private static int temperatura_anterior = 0;
        /// <summary>
        /// Tokens of reply field 12 split at spaces. Only the first token is parsed, as a float.
        /// </summary>
        public string[] vazao_;
        /// <summary>
        /// Last non-zero flow value. When a later reading is zero while this is positive, priority
        /// is released once and this is reset to 0, so further zero readings do nothing.
        /// </summary>
        private static float vazao = 0;
        /// <summary>
        /// Flow value from the most recent parse, written by both the poll and the commands.
        /// </summary>
        private static float vazao_atual = 0;
        /// <summary>
        /// Set when the different-network popup is shown, so it appears once. Nothing in this class
        /// clears it.
        /// </summary>
        private static bool flag_different_network = false;
        /// <summary>
        /// Set when the no-connection popup is shown so it is not pushed again. The constructor
        /// resets it.
        /// </summary>
        private static bool flag_connection = false;
        /// <summary>
        /// Returned by the timer callback on every tick; once it is false the timer stops.
        /// </summary>
        private static bool _Stopbusc = true;
        /// <summary>
        /// Busy flag behind Ocupado. It is set before controller requests so that the poll and most
        /// commands hold back.
        /// </summary>
        private static bool _ocupado = false;
        /// <summary>
        /// When true, the firmware check on the eighth good reply is skipped.
        /// </summary>
        internal static bool atualização_automatica = false;
        /// <summary>
        /// Static latch. Once set, the pre-heat tab visibility is read from a reply only the first
        /// time within this class.
        /// </summary>
        public static bool pre_heat = false;
        /// <summary>
        /// Loaded from the "Direct" preference. In direct mode the poll claims priority whenever
        /// nobody holds it, and the priority button only sets the icon locally. The poll turns it
        /// off when the saved SSID contains the heater's access point name.
        /// </summary>
        private bool wifi_direct = false;
        private bool login_efetuado;
        /// <summary>
        /// Last non-null IP reported by the platform. It is matched as a substring against the
        /// priority holder field and is sent when priority is claimed.
        /// </summary>
        private string ip_cell;
        public const int Horas_de_uso_limite = 12000; // horas de uso
        public const int Combustao_limite = 3000; // combustão máxima
        /// <summary>
        /// Counts polls that got a non-null reply. The value gates several steps: 0 closes a
        /// leftover popup, 5 or more enables the network warnings, 8 runs the firmware check and 15
        /// runs the maintenance check.
        /// </summary>
        private int count_temp = 0;
        private const int WiFi_con = 4;
        /// <summary>
        /// Favourite temperature used when the "Temperatura" preference was never written.
        /// </summary>
        private const int Temperature_Favorite_Defaut = 40;
        #endregion

        #region propriedades
        /// <summary>
        /// Static, so it is shared with every instance. It raises no change notification.
        /// </summary>
        public static bool Stopbusc
        {
            get => _Stopbusc;
            set { _Stopbusc = value; }
        }
        /// <summary>
        /// Static and shared by the timer task and every command task. It is public, so code
        /// outside this class can also set or clear it.
        /// </summary>
        public static bool Ocupado
        {
            get => _ocupado;
            set { _ocupado = value; }
        }
        private double _rote_ciclo;
        /// <summary>
        /// The poll resets it to 0 on pre-heat states "0", "2" and "99".
        /// </summary>
        public double rote_ciclo
        {
            get => _rote_ciclo;
            set { _rote_ciclo = value; OnPropertyChanged(nameof(rote_ciclo)); }
        }
        /// <summary>
        /// In state "2" the poll swaps this between the plain and the "_ativo" image on every tick,
        /// so the icon alternates every two seconds.
        /// </summary>
        private string _Image_agendamento = "preheat_agendamento.png";
        public string Image_agendamento
        {
            get => _Image_agendamento;
            set { _Image_agendamento = value; OnPropertyChanged(nameof(Image_agendamento)); }
        }
        /// <summary>
        /// Holds LOCK2.png when this phone holds priority, LOCK3.png when nobody does and Lock.png
        /// when another device does.
        /// </summary>
        private string _priority = "LOCK3.png";
        public string Priority
        {
            get => _priority;
            set { _priority = value; OnPropertyChanged(nameof(Priority)); }
        }
        /// <summary>
        /// Raw text of reply field 18. Several paths run int.Parse on it, so text that is not an
        /// integer throws there and is caught.
        /// </summary>
        private string temperatura = "";
        public string Temperatura
        {
            get => temperatura;
            set { temperatura = value; OnPropertyChanged(nameof(Temperatura)); }

        }
        /// <summary>
        /// True only when reply field 2 equals "1".
        /// </summary>
        private bool _chama;
        public bool Chama
        {
            get => _chama;
            set { _chama = value; OnPropertyChanged(nameof(Chama)); }
        }

        private string _modelo;
        public string ModeloSelecionado
        {
            get => _modelo;
            set { _modelo = value; OnPropertyChanged(nameof(ModeloSelecionado)); }
        }

        /// <summary>
        /// Within each model case of the poll's switch, exactly one of these eight flags is true. A
        /// model name that matches no case leaves all of them as they were.
        /// </summary>
        private bool _E17_visible;
        public bool E17_visible {
            get => _E17_visible;
            set { _E17_visible = value; OnPropertyChanged(nameof(E17_visible)); }
        }
        private bool _E21_visible;
        public bool E21_visible
        {
            get => _E21_visible;
            set { _E21_visible = value; OnPropertyChanged(nameof(E21_visible)); }
        }
        private bool _E27_visible;
        public bool E27_visible
        {
            get => _E27_visible;
            set { _E27_visible = value; OnPropertyChanged(nameof(E27_visible)); }
        }
        private bool _E33_visible;
        public bool E33_visible
        {
            get => _E33_visible;
            set { _E33_visible = value; OnPropertyChanged(nameof(E33_visible)); }
        }
        private bool _E171_visible;
        public bool E171_visible
        {
            get => _E171_visible;
            set { _E171_visible = value; OnPropertyChanged(nameof(E171_visible)); }
        }
        private bool _E211_visible;
        public bool E211_visible
        {
            get => _E211_visible;
            set { _E211_visible = value; OnPropertyChanged(nameof(E211_visible)); }
        }
        private bool _E271_visible;
        public bool E271_visible
        {
            get => _E271_visible;
            set { _E271_visible = value; OnPropertyChanged(nameof(E271_visible)); }
        }
        private bool _E331_visible;
        public bool E331_visible
        {
            get => _E331_visible;
            set { _E331_visible = value; OnPropertyChanged(nameof(E331_visible)); }
        }
        private bool _Visible_preHeat;
        public bool Visible_preHeat
        {
            get => _Visible_preHeat;
            set { _Visible_preHeat = value; OnPropertyChanged(nameof(Visible_preHeat)); }
        }

        /// <summary>
        /// The constructor assigns each of these commands to one of its local functions.
        /// </summary>
        public ICommand tempUP { get; set; }
        public ICommand tempDOWN { get; set; }
        public ICommand btnPOWER { get; set; }
        public ICommand btnPRIO { get; set; }
        public ICommand Btn_Prog { set; get; }
        public ICommand Btn_ciclo_unico { set; get; }
        #endregion
        #region construtor
        /// <summary>
        /// All state set up here lives on as captured locals shared by the timer and the command
        /// functions declared further down. Calls made before the first tick are therefore seeing
        /// the initial values of those locals.
        /// </summary>
        public ViewModelControle()
        {
            App.init = false;
            // Used on the fifteenth good reply to decide whether the maintenance popup appears.
            Verifica_manutencao aviso_manutencao = new Verifica_manutencao();
            ViewModelControle.flag_connection = false;
            // Platform service used by the command functions to show alerts.
            iPlataform dependency = DependencyService.Get<iPlataform>(); //verifica plataforma
            // Read once here. After that, only the poll's network check and nothing else changes
            // it.
            wifi_direct = Preferences.Get("Direct", false);
            // Must be true for the timer to keep rescheduling.
            Stopbusc = true;
            ViewModelAP.StopAp = false;
            login_efetuado = true;
            // Persists the value just set, which is always true here.
            Preferences.Set("Login", login_efetuado);
            // Counter advanced by the poll while Ocupado is true. Above 4 it clears Ocupado and
            // restarts from 0.
            int time_out_ocupado = 0; //timer
            long millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Deadline before which the poll body is skipped. At 0 the first tick polls at once,
            // and each command moves it five seconds into the future.
            long millis_temp = 0;
            // Deadline after which the poll may pop the single-cycle loading popup. Ciclo_unico
            // sets it seven seconds ahead.
            long millis_temp_ciclo_unico = 0;
            // Field 18 as it stood before an "inc" or "dec", compared with the new reply to accept
            // only a change in the requested direction.
            string temperatura_temp = string.Empty;
            int return_fir = 0;

            Perfil perfil_ = new Perfil();
            Verifica_Atualizacao F_up = new Verifica_Atualizacao();
            Stopwatch stopwatch = new Stopwatch();
            // The timer callback only starts a task and returns Stopbusc right away, so a slow
            // request does not delay the next tick. Two ticks can overlap unless Ocupado holds
            // the second one back.
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
            Task.Factory.StartNew(async () =>  //task para n haver conflito com a busca de dados
            {
            // Refreshed at the start of each tick and also written by the commands. Both deadline
            // checks below read it.
            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Example: a single-cycle press at time t sets the deadline to t + 7000, so the first
            // tick after that pops the top popup, whatever it is, as long as flag_ciclo_unico is
            // still set.
            if (millis > millis_temp_ciclo_unico)
            {
                if (flag_ciclo_unico == true)
                {
                    // The flag is cleared only after a pop, so an empty popup stack leaves the
                    // check to run again on later ticks.
                    if(PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                        flag_ciclo_unico = false;

                    }
                }
            }
            //verifica se tem conexão
            if (millis > millis_temp && ViewModelControle.Ocupado == false && flag_preHeat == false)
            {
                // Set before the request so that other ticks and commands stay out until
                // time_out_ocupado releases it. A tick paused by flag_preHeat takes no lock.
                ViewModelControle.Ocupado = true;
                        try
                        {
                            // Repeats the outer check because flag_preHeat may have changed
                            // between the outer test and this point.
                            if (flag_preHeat == false)
                            {
                                iPlataform dependency_busca = DependencyService.Get<iPlataform>(); //verifica plataforma

                                // Saved SSID, checked below by substring containment against the
                                // SSID the device currently reports.
                                string SSID_SAVE = Preferences.Get("SSID", null);
                                string SSID_READ = dependency_busca.SSIDConnected();

                                // Connected() reports only whether a WiFi profile is active. It
                                // sends no request to the heater.
                                status = Connected(); //vericifica a internet e esp
                                // Master.trocar_wifi suppresses these warnings. They wait for five
                                // good replies, except a lost connection, which is told at once;
                                // each is shown once.
                                if(Master.trocar_wifi == false && (count_temp >= 5 || status == false))
                                {
                                    if (status == false)
                                    {
                                        if (flag_connection == false)
                                        {
                                            flag_connection = true;
                                            await PopupNavigation.Instance.PushAsync(new PopUpWiFi("Sem Conexão!"), true);
                                        }

                                    }
                                    else if (SSID_SAVE != null && SSID_READ != null && SSID_READ.Equals("<unknown ssid>") != true
                                    && SSID_SAVE.Contains(SSID_READ) != true && flag_different_network == false) //verifica se a rede para
                                                                                                                 //operar é a mesma
                                                                                                                 //do dispositivo
                                    {
                                        // When the saved SSID contains the heater's own access
                                        // point name, direct mode is turned off, both in the
                                        // preference and in memory, before the popup is pushed.
                                        flag_different_network = true;
                                        if (SSID_SAVE.Contains(ViewModelAP.AquecedorSSID))
                                        {
                                            Preferences.Set("Direct", false); //verificação para wifi para trocar para ip controller
                                            wifi_direct = false;
                                        }
                                        await PopupNavigation.Instance.PushAsync(new PopUpWiFi("O dispositivo está em uma rede WiFi diferente do Aquecedor."), true);
                                    }
                                }
                                // Ocupado is always true at this point, so the counter grows
                                // every tick the poll reaches. After five such ticks (about 10 s)
                                // the lock is cleared, even if a command still holds it.
                                if (Ocupado)
                                {
                                    time_out_ocupado++;
                                    if (time_out_ocupado > 4)
                                    {
                                        Ocupado = false;
                                        time_out_ocupado = 0;
                                    }
                            }

                            // A null IP keeps the previous ip_cell, so priority matching still
                            // works while the platform has no address.
                            string ip_atual = dependency_busca.GetIp();
                                if (ip_atual != null)
                                {
                                    ip_cell = ip_atual;
                                }

                                // A null reply skips all the parsing below, including the
                                // count_temp increment.
                                result_return = await ClientESP.Current._getESP("bus");

                                if (result_return != null)
                                {
                                    // Assigned before the null test, so a null field blanks the
                                    // display while Temp_aquecedor_ keeps its last value.
                                    Temperatura = result_return[18];

                                    if (result_return[18] != null)
                                        Temp_aquecedor_ = int.Parse(result_return[18]);

                                    // int.Parse throws on a missing or non-numeric field. The
                                    // catch then logs it and the rest of the tick is lost.
                                    int id_modelo_esp = int.Parse(result_return[23]);
                                    ModelosSalvos.Posicao_Modelo_atual = id_modelo_esp;
                                    ModelosSalvos.Mac_atual = result_return[25];
                                    // Stored as "index;mac", for example "3;" followed by the MAC
                                    // string from field 25.
                                    Preferences.Set("Modelos_salvos", ModelosSalvos.Posicao_Modelo_atual + ";" + result_return[25]);

                                    // The switch below reads ModelosSalvos.Modelo_atual after this
                                    // call.
                                    ConverteModelos.IndexEmString       //faz a conversão de index para string do modelo
                                    (ModelosSalvos.Posicao_Modelo_atual);

                                    // Each case sets all eight flags, so switching between known
                                    // models never leaves two flags true.
                                    switch (ModelosSalvos.Modelo_atual) //seleciona a visibilidade dos modelos no menu flyout
                                    {
                                        case "REU-E170":
                                            {
                                                E17_visible = true;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E171":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = true;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E210":
                                            {
                                                E17_visible = false;
                                                E21_visible = true;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E211":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = true;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E271":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = true;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E270":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = true;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E330":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = true;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = false;
                                                break;
                                            }
                                        case "REU-E331":
                                            {
                                                E17_visible = false;
                                                E21_visible = false;
                                                E27_visible = false;
                                                E33_visible = false;
                                                E171_visible = false;
                                                E211_visible = false;
                                                E271_visible = false;
                                                E331_visible = true;
                                                break;
                                            }
                                    }
                                    //envia comando para prioridade saber que não é a prioridade principal
                                    if (wifi_direct == true && ((result_return[17].Contains("null")) || (result_return[17].Equals(":pri")) != false)
                                        && Direct_priority == false)
                                    {
                                       // Priority is bound to the view, so it is set on the main
                                       // thread.
                                       Device.BeginInvokeOnMainThread(() =>
                                         {
                                             Priority = "LOCK2.png";
                                         });

                                        Priority_ON = true;
                                        if (ip_cell != "" && ip_cell != null)
                                        {
                                            await ClientESP.Current._getESP("ip:" + ip_cell + ":pri");
                                        }
                                    }
                                    // Priority is detected by searching the holder field for this
                                    // phone's IP as a substring. With no IP known it is not this
                                    // phone's.
                                    if (ip_cell != null && result_return[17].Contains(ip_cell) && Direct_priority != true)   //mostra que é a prioridade
                                    {                                                      //principal
                                        Device.BeginInvokeOnMainThread(() =>
                                         {
                                             Priority = "LOCK2.png";
                                         });
                                        Priority_ON = true;
                                    }
                                    else if ((result_return[17].Contains("null")) || (result_return[17].Equals(":pri")) != false) //mostra não é
                                                                                                               //a prioridade
                                                                                                               //principal
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                         {
                                             Priority = "LOCK3.png";
                                         });
                                    }
                                    else     //mostra prioridade ligada em outro controller
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Priority = "Lock.png";
                                        });
                                    }

                                    // The first good reply closes a popup left open from before,
                                    // such as a loading indicator or the no-connection warning.
                                    if (count_temp == 0)               //tem que executar a cada 2s para evitar erro no operate
                                    {                           //essa variavel incrementa 1 a cada 2s, para não ser chamada 
                                                                       //sempre que clica no btn power

                                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                                        {
                                            await PopupNavigation.Instance.PopAsync(true);
                                        }
                                    }

                                    #region pre Heat
                                    // Shorter replies skip the whole pre-heat block and clear
                                    // Controle.flag.
                                    if (result_return.Length > 35)
                                    {
                                        #region pre_heat aba

                                        // pre_heat is static and set only here, so within this
                                        // class the tab state comes from the first long reply
                                        // alone.
                                        if (!pre_heat)
                                        {
                                            pre_heat = true;
                                            // Only "1" and "0" change Controle.flag and send
                                            // "Visible". Any other value still persists the
                                            // existing flag to "Pre_Heat".
                                            if (result_return[35] == "1")
                                            {
                                                Controle.flag = true;
                                                MessagingCenter.Send(this, "Visible");

                                            }
                                            else if (result_return[35] == "0")
                                            {
                                                Controle.flag = false;
                                                MessagingCenter.Send(this, "Visible");
                                            }
                                            Preferences.Set("Pre_Heat", Controle.flag);
                                        }
                                        #endregion
                                        //result_return[36] - se 0 está desativado, 1 está ativado para ciclo único, 2 para ativado para evento
                                        //agendado
                                        if (result_return.Length > 36)
                                        {
                                            // States "0" and "99" reset the pre-heat fields in the
                                            // same way.
                                            if (result_return[36] == "0")
                                            {
                                                flag_preHeat_execucao_agendamento = false;
                                                flag_preHeat_ativo = 0;
                                                rote_ciclo = 0;
                                                Image_agendamento = "preheat_agendamento.png";
                                            }
                                            else if (result_return[36] == "1" && flag_preHeat_ativo == 0)
                                            {
                                                flag_preHeat_ativo = 1;
                                                MessagingCenter.Send(this, "Ativar");
                                                Image_agendamento = "preheat_agendamento.png";

                                                if (PopupNavigation.Instance.PopupStack.Count > 0)
                                                {
                                                    await PopupNavigation.Instance.PopAsync(true);
                                                    flag_ciclo_unico = false;
                                                }

                                            }
                                            else if (result_return[36] == "2")
                                            {
                                                flag_preHeat_ativo = 0;
                                                rote_ciclo = 0;
                                                flag_preHeat_execucao_agendamento = true;

                                                switch (Image_agendamento)
                                                {
                                                    case "preheat_agendamento.png":
                                                        {
                                                            Image_agendamento = "preheat_agendamento_ativo.png";
                                                            break;
                                                        }
                                                    case "preheat_agendamento_ativo.png":
                                                        {
                                                            Image_agendamento = "preheat_agendamento.png";
                                                            break;
                                                        }
                                                }

                                            }
                                            else if (result_return[36] == "99")
                                            {
                                                flag_preHeat_execucao_agendamento = false;
                                                flag_preHeat_ativo = 0;
                                                rote_ciclo = 0;
                                                Image_agendamento = "preheat_agendamento.png";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Controle.flag = false;
                                    }
                                    #endregion

                                    // Firmware (field 22) and "min" (field 29) are persisted on
                                    // every good reply.
                                    Preferences.Set("Firmware", result_return[22]);
                                    Preferences.Set("min", result_return[29]);

                                    // Each row of Mac_salvo pairs a model index (column 0) with a
                                    // MAC (column 1). The first loop finds the first row whose two
                                    // cells are both null, scanning up to its fixed bound.
                                    lock (thisLock)
                                    {
                                        int i;
                                        for (i = 0; i <= (ModelosSalvos.Mac_salvo.Length - 51); i++)
                                        {
                                            if (ModelosSalvos.Mac_salvo[i, 1] == null && ModelosSalvos.Mac_salvo[i, 0] == null)
                                            {
                                                break;
                                            }
                                        }
                                        int j;
                                        // If the current MAC already appears in a row before i,
                                        // that row becomes the one to update. Otherwise i stays
                                        // the first empty row, and only its model column is filled
                                        // here.
                                        for (j = 0; j < i; j++)
                                        {
                                            if (ModelosSalvos.Mac_atual == null) { break; }
                                            if (ModelosSalvos.Mac_salvo[j, 1] == ModelosSalvos.Mac_atual)
                                            {
                                                i = j;
                                                break;
                                            }
                                        }
                                        ModelosSalvos.Mac_salvo[i, 0] = id_modelo_esp.ToString();
                                        ModelosSalvos.New_modelo = ModelosSalvos.Modelo_atual;

                                        // Rebuilt from rows 0 to i with a trailing comma after
                                        // each non-null cell. Example: rows ("3","AA") and ("5",
                                        // null), with i = 1, give "3,AA,5,".
                                        ModelosSalvos.All_Mac.Clear();
                                        for (int z = 0; z <= i; z++)
                                        {
                                            if (ModelosSalvos.Mac_salvo[z, 0] != null)
                                            {
                                                ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[z, 0]).Append(",");      //converte em string
                                            }
                                            if (ModelosSalvos.Mac_salvo[z, 1] != null)
                                            {
                                                ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[z, 1]).Append(",");       //converte em string
                                            }
                                        }
                                    }

                                    Preferences.Set("MAC", ModelosSalvos.All_Mac.ToString());


                                    if (result_return[2].Equals("1"))
                                        Chama = true;
                                    else
                                        Chama = false;

                                    // Only the first space-separated token is parsed. float.Parse
                                    // throws when it is not a number, and the tick is then lost.
                                    vazao_ = result_return[12].Split(' ');

                                    vazao_atual = float.Parse(vazao_[0]);

                                    // While water flows, this phone's current temperature is saved
                                    // as its favourite, but only when it holds priority.
                                    if (vazao_atual > 0)
                                    {
                                        vazao = vazao_atual;
                                        if (Priority_ON == true)
                                        {
                                            Preferences.Set("Temperatura", int.Parse(this.Temperatura));
                                        }
                                    }
                                    else if (vazao_atual == 0 && vazao > 0)
                                    {
                                        // Flow has just dropped from positive to zero, so priority
                                        // is released with "ip:null:pri" and Ocupado is set first.
                                        // Priority is assigned directly here, not through the main
                                        // thread. Example: readings 3.0, 3.0, 0 release once on
                                        // the third tick.
                                        Ocupado = true;
                                        await ClientESP.Current._getESP("ip:null:pri");
                                        Priority = "LOCK3.png";
                                        Priority_ON = false;
                                        vazao = 0;
                                    }

                                    //popup banner manutenção ativa
                                    if (manutencao == false && count_temp == 15 && aviso_manutencao.Return_verificacao(result_return[4], result_return[5]) == true)
                                    {
                                        manutencao = true;
                                        await PopupNavigation.Instance.PushAsync(new PopManutencao(), true);
                                    }

                                    if (count_temp == 8 && atualização_automatica == false)     //atualização automatica 8x2seg
                                    {
                                        // Runs on the main thread without being awaited. The
                                        // update popup appears only when Firmware() returns 1.
                                        Device.BeginInvokeOnMainThread(async () => {
                                            return_fir = await F_up.Firmware();
                                            if (return_fir == 1)
                                            {
                                                await PopupNavigation.Instance.PushAsync(new Pages.PopUp_atualizacao(), true);
                                            }
                                        });
                                    }

                                    // The count is bumped only after a fully parsed reply.
                                    count_temp++;
                                }
                                // Releases the local reference.
                                dependency_busca = null;
                            }
                        }
                        catch(Exception e)
                        {
                            // Any parse or network failure only logs, and the tick is lost.
                            // Ocupado is not reset here, so the lock is freed only by the counter
                            // on a later tick.
                            Log.Warning("Debug", string.Format("catch = {0}", e));
                        }
                    }
                });
                    // Returned right after the task is started, so the timer's schedule never
                    // waits for the request.
                    return Stopbusc;


            });//task

            #region prioridade
            // The local function below is the body of this command.
            this.tempUP = new Command(Aumenta_temperatura);

        // Moves millis_temp five seconds ahead so the poll holds off, then acts only when Ocupado
        // is false and there is a cached reply. The holder field picks one of three paths. If it
        // holds "null" while water flows, an alert asks the user to take priority. If it holds
        // "null" without flow, or contains this phone's IP, "inc" is sent. Otherwise an alert
        // reports another holder. A null ip_cell makes the Contains test throw, and the silent
        // catch absorbs it.
        void Aumenta_temperatura()
         {
                Task.Run(async () => //task para n interromper a outra
                {
                    try
                    {
                        millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                        millis_temp = millis + 5000;
                        if (ViewModelControle.Ocupado == false && result_return != null)
                        {
                                // Captured before sending so the reply can be compared with it.
                                temperatura_temp = result_return[18];
                                vazao_ = result_return[12].Split(' '); //verifica prioridade
                                vazao_atual = float.Parse(vazao_[0]);
                                if (Priority_ON == true)
                                {
                                    if (vazao_atual > 0)
                                    {
                                        Preferences.Set("Temperatura", int.Parse(Temperatura));
                                    }
                                }
                                if (result_return[17].Contains("null") == true && vazao_atual > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        dependency.AlertShow("Acione a prioridade.");//envia mensagem caso tente alterar
                                                                                     //a temperatura sem estar no
                                                                                     //prioridade
                                    });

                                }
                                else if (result_return[17].Contains("null") || result_return[17].Contains(ip_cell))
                                {
                                    // Set before the request so that the poll and the other
                                    // commands start nothing until it is cleared.
                                    ViewModelControle.Ocupado = true;
                                    result_return = await ClientESP.Current._getESP("inc");
                                    if (result_return != null)
                                    {
                                        // Example: before 40, reply 41 updates the display to 41.
                                        // A reply of 40 leaves it unchanged.
                                        if (int.Parse(result_return[18]) > int.Parse(temperatura_temp))
                                        {
                                            Temperatura = result_return[18];
                                            Temp_aquecedor_ = int.Parse(Temperatura);
                                        }
                                    }

                                }
                                else
                                {
                                    if (result_return[17].Contains("null") != true
                                        && result_return[17].Contains(ip_cell) != true)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            dependency.AlertShow(
                                                "Prioridade acionada por outro dispositivo."); //mostra em outro controller qudo
                                                                                               //acionada a prioridade em
                                                                                               //outro lugar
                                        });
                                    }
                                }
                        }
                    }
                    catch (Exception f)
                    {
                        f.ToString();
                    }
                });
            }
        // Lowers the temperature through the local function below.
        this.tempDOWN = new Command(Diminui_temperatura);
        // Lower temperature. It mirrors Aumenta_temperatura with "dec", and the display accepts
        // only a drop.
        void Diminui_temperatura()
        {
            Task.Run(async () =>
            {
                try
                {
                    millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    // Holds the poll off for five seconds, as in Aumenta_temperatura.
                    millis_temp = millis + 5000;
                        if (ViewModelControle.Ocupado == false && result_return != null)
                        {
                            temperatura_temp = result_return[18];
                            vazao_ = result_return[12].Split(' '); //verifica prioridade
                            vazao_atual = float.Parse(vazao_[0]);
                            if (Priority_ON == true)
                            {
                                if (vazao_atual > 0)
                                {
                                    Preferences.Set("Temperatura", int.Parse(Temperatura));
                                }
                            }
                            if (result_return[17].Contains("null") == true && vazao_atual > 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    dependency.AlertShow("Acione a prioridade.");//envia mensagem caso tente alterar
                                                                                 //a temperatura sem estar no
                                                                                 //prioridade
                                });

                            }
                            else if (result_return[17].Contains("null") || result_return[17].Contains(ip_cell))
                            {
                                ViewModelControle.Ocupado = true;
                                result_return = await ClientESP.Current._getESP("dec");
                                if (result_return != null)
                                {
                                    // Example: before 40, reply 39 is shown. A reply of 40 or 41
                                    // is ignored.
                                    if (int.Parse(result_return[18]) < int.Parse(temperatura_temp))
                                    {
                                        Temperatura = result_return[18];
                                        Temp_aquecedor_ = int.Parse(Temperatura);
                                    }
                                }

                            }
                            else
                            {
                                if (result_return[17].Contains("null") != true
                                    && result_return[17].Contains(ip_cell) != true)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        dependency.AlertShow(
                                            "Prioridade acionada por outro dispositivo."); //mostra em outro controller qudo
                                                                                           //acionada a prioridade em
                                                                                           //outro lugar
                                    });
                                }

                            }
                        }
                }
                catch
                {

                }
            });

        }

            // Power is toggled by the local function below.
            this.btnPOWER = new Command(Liga_desliga);

        // Refuses when another device holds priority, and also when reply field 0 equals "11"
        // while water flows. Otherwise it sends "lig" under Ocupado. Like the other commands, it
        // first holds the poll off for five seconds.
        void Liga_desliga()
        {
                Task.Run(async () =>
                {
                    try
                    {
                        millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                        millis_temp = millis + 5000;
                        if (Ocupado == false)
                        {
                            if (result_return != null)
                            {
                                // Flow is taken from the cached reply, the one from before the
                                // press.
                                vazao_ = result_return[12].Split(' '); //verifica prioridade
                                vazao_atual = float.Parse(vazao_[0]);
                                if (result_return[17].Contains("null") != true
                                    && result_return[17].Contains(ip_cell) != true)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        dependency.AlertShow(
                                            "Prioridade acionada por outro dispositivo."); //mostra em outro controller
                                                                                           //quando acionada a prioridade
                                                                                           //em outro lugar
                                    });
                                }
                                else
                                {
                                    if (result_return[0].Equals("11") && vazao_atual != 0)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            dependency.AlertShow(
                                                "Feche o fluxo de água!"); //envia mensagem caso haja fluxo de água
                                        });
                                    }
                                    else
                                    {
                                        ViewModelControle.Ocupado = true;
                                        result_return = await ClientESP.Current._getESP("lig");
                                        if (result_return != null)
                                        {
                                            // Only a non-null reply updates the text.
                                            Temperatura = result_return[18];
                                        }
                                        // Parsed outside the null test, so after a null reply the
                                        // previous text is parsed again.
                                        Temp_aquecedor_ = int.Parse(Temperatura);
                                    }

                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                });
            }
        // Priority is toggled by the local function below.
        this.btnPRIO = new Command(Prioridade);
        // In direct mode it only sets the icon and Priority_ON. Otherwise, if this phone does not
        // hold priority and nobody does, it claims it. If this phone holds it, it releases it. If
        // another device holds it, it alerts. Every press then polls "bus". If that shows this
        // phone's IP and Priority_ON is still false, the temperature is ramped to the favourite. A
        // fresh claim leaves Priority_ON false, so the ramp runs. Direct mode has already set it,
        // so the ramp is skipped there.
        void Prioridade()
        {
            Task.Run(async () =>
            {
                try
                {
                    millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    millis_temp = millis + 5000;
                    if (wifi_direct)
                    {
                        // Set directly, not through the main thread, and no request is sent in
                        // this branch.
                        Priority = "LOCK2.png";
                        Priority_ON = true;
                    }
                    else if (Ocupado == false && result_return != null)
                    {
                            // _GetConnectEsp takes a full URL, so the address comes from the "IP"
                            // preference. The _getESP calls pass only the command.
                            string IP = Preferences.Get("IP", null);
                            if (!Priority_ON) //se a prioridade estiver em outro celular
                            {

                                if (result_return[17].Contains("null") || result_return[17].Equals(":pri"))
                                {
                                    // The favourite is read at claim time and becomes the ramp
                                    // target below.
                                    temperatura_favorita = Preferences.Get("Temperatura", Temperature_Favorite_Defaut);
                                    if (ip_cell != "" && ip_cell != null)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Priority = "LOCK2.png";
                                        });
                                        await ClientESP.Current._GetConnectEsp("http://" + IP + "/ip:" + ip_cell + ":pri");
                                    }
                                }
                                else
                                {
                                    if (!(result_return[17].Contains("null") || result_return[17].Contains(ip_cell)))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            dependency.AlertShow(
                                                "Prioridade acionada por outro dispositivo."); //mensagem caso ja tenha outro acionado
                                        });
                                    }
                                }
                            }
                            else //se tiver no mesmo celular, desativa a prioridade
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Priority = "LOCK3.png";
                                });
                                Priority_ON = false;
                                // Release. Priority_ON is cleared before the request, so the ramp
                                // below cannot start on this press.
                                await ClientESP.Current._GetConnectEsp("http://" + IP + "/ip:null:pri");
                            }
                    }

                        // Reached on every press, also when the branch above was skipped because
                        // Ocupado was true or no reply was cached.
                        Ocupado = true;
                        result_return = await ClientESP.Current._getESP("bus");

                        // A null reply, or a null ip_cell, throws here. The empty catch then ends
                        // the command.
                        if (result_return[17].Contains(ip_cell) == true && Priority_ON != true)
                        {
                            Priority = "LOCK2.png";
                            Priority_ON = true;
                            temperatura_count = 0;
                            // Ramp example: with a favourite of 40 and a heater at 45, "dec" is
                            // sent until 40 is reached. If the value does not move, the loop stops
                            // once temperatura_count passes 5, a count that starts again with
                            // each claim. A null reply throws and the ramp ends.
                            if (int.Parse(result_return[18]) > temperatura_favorita)
                            {
                                // The starting point is the displayed value, not the reply just
                                // fetched.
                                temperatura_anterior = int.Parse(Temperatura);
                                do
                                {
                                    Ocupado = true;
                                    result_return = await ClientESP.Current._getESP("dec");
                                    Temperatura = result_return[18];
                                    Temp_aquecedor_ = int.Parse(Temperatura);

                                    if (int.Parse(result_return[18]) > temperatura_favorita)
                                    {
                                        if (int.Parse(Temperatura) != temperatura_anterior)
                                        {
                                            temperatura_anterior = int.Parse(Temperatura);
                                        }
                                        else
                                        {
                                            // The count grows on every unchanged step of the ramp,
                                            // not only on consecutive ones, since a changed step
                                            // does not reset it.
                                            temperatura_count++;
                                            if (temperatura_count > 5) //tempo que ele acelera a temperatura	
                                            {
                                                temperatura_count = 0;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                } while (int.Parse(Temperatura) > temperatura_favorita);
                            }
                            else if (int.Parse(result_return[18]) < temperatura_favorita)
                            {
                                temperatura_anterior = int.Parse(Temperatura);
                                do
                                {
                                    Ocupado = true;
                                    result_return = await ClientESP.Current._getESP("inc");
                                    Temperatura = result_return[18];
                                    Temp_aquecedor_ = int.Parse(Temperatura);
                                    if (int.Parse(Temperatura) < temperatura_favorita)
                                    {
                                        if (int.Parse(Temperatura) != temperatura_anterior)
                                        {
                                            temperatura_anterior = int.Parse(Temperatura);
                                        }
                                        else
                                        {
                                            temperatura_count++;
                                            if (temperatura_count > 5) //tempo que ele desacelera a temperatura	
                                            {
                                                temperatura_count = 0;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                } while (int.Parse(Temperatura) < temperatura_favorita);

                            }
                        }
                }
                catch
                {

                }
            });
        }
            #endregion
            #region agendamento
            // Opens the schedule through the local function below.
            this.Btn_Prog = new Command(Agendamento);
        // Opens the schedule. A loading popup is shown and the poll is paused through flag_preHeat
        // while the parameters are fetched. flag_preHeat is cleared here only when the fetch fails.
        async void Agendamento()
        {
            iPlataform Agenda_dependecy = DependencyService.Get<iPlataform>();
            
            
            // Loading popup, popped at the end of this method whatever the outcome.
            await PopupNavigation.Instance.PushAsync(new PopUpindicator(""), true);
            millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Holds the poll off for five seconds, and flag_preHeat then keeps it paused.
            millis_temp = millis + 5000;
            flag_preHeat = true;
            PreHeat pre_heat = new PreHeat();
            Eventos_pre_heat = null;
            Eventos_pre_heat = await ClientESP.Current.Get_params("pre_heat_get_params");
            if(Eventos_pre_heat != null)
            {
                    // The modal PreHeat page is pushed on the main thread without being awaited.
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new PreHeat(), true);

                    });


            }
            else
            {
                flag_preHeat = false;
                Agenda_dependecy.AlertShow("Falha ao buscar informações!");
            }
            // Pops the top popup, which here is the loading indicator pushed at the start.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        // Starts or stops a single cycle through the local function below.
        this.Btn_ciclo_unico = new Command(Ciclo_unico);

        // Starts a single cycle only when no scheduled event runs and none is already active.
        // While one is active, a press turns it off. Otherwise it reports that a scheduled event
        // is running. The start path shows a loading popup that the poll closes after seven
        // seconds or when state "1" arrives. When Ocupado is true, the popup is still shown but no
        // request is sent.
        async void Ciclo_unico()
        {
            string IP_esp = Preferences.Get("IP", null);
            iPlataform ciclo_dependecy = DependencyService.Get<iPlataform>();
            if (flag_preHeat_execucao_agendamento == false && flag_preHeat_ativo != 1)
            {
                flag_ciclo_unico = true;
                await PopupNavigation.Instance.PushAsync(new PopUpindicator(""), true);
                millis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                millis_temp_ciclo_unico = millis + 7000;
                try
                {
                    if (Ocupado == false)
                    {
                        // Set point example: Temp_aquecedor_ of 40 gives (40 - 5) * 10 = 350, so
                        // the URL ends in "/pre_heat_ciclo_unico/350/50/50".
                        await ClientESP.Current._GetConnectEsp("http://" + IP_esp + "/pre_heat_ciclo_unico/" + (Temp_aquecedor_ - 5) * 10 + "/50/50");
                    }
                }
                catch
                {

                }
            }
            else if (flag_preHeat_ativo == 1)
            {
                // flag_preHeat_ativo is not reset here. The next reply with state "0" or "99"
                // resets it.
                await ClientESP.Current._GetConnectEsp("http://" + IP_esp + "/pre_heat_off_ciclo_unico/");
                ciclo_dependecy.AlertShow("Ciclo único desativado");
            }
            else ciclo_dependecy.AlertShow("Evento agendado em execução");
        }
            #endregion
        }
        #endregion
        #region metodos
        /// <summary>
        /// Returns true when any active connection profile is WiFi. It does not check that the
        /// heater or the internet can be reached.
        /// </summary>
        public static bool Connected()
        {
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
    #endregion
}
