using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppEvrimex.Model
{
    /// <summary>
    /// Single shared client for the heater controller. Every request method catches all exceptions
    /// and returns null or an earlier reply instead of throwing.
    /// </summary>
    public class ClientESP //Faz requisições para o ESP e devolve os valores necessários no formato string[]
    {
        private static string _IPSalvo = string.Empty;
        private readonly HttpClient _HttpClient = new HttpClient(); //HTTPClient para envio de comando do Controle
        private readonly HttpClient _HttpClientConnect = new HttpClient(); //HTTPClient para envio de comando do Connect
        private readonly HttpClient HttpClientToFindESP = new HttpClient(); //HTTPClient para pesquisa do ESP na rede

        /// <summary>
        /// Lazy creates the single instance on first use of Current and is thread-safe by default,
        /// so every caller shares the fields below.
        /// </summary>
        private static Lazy<ClientESP> _Lazy = new Lazy<ClientESP>(() => new ClientESP()); //Instância única criada sob demanda

        public static ClientESP Current => _Lazy.Value;
       
        #region Array
        /// <summary>
        /// These fields live on the shared instance and persist between requests. ret_result keeps
        /// the last parsed reply, and the three flags carry the fault tracking from one poll to the
        /// next.
        /// </summary>
        string[] ret_result; //Recebe todo conteúdo do Array, respostas do envio de comandos
        int temp; //Guarda o tempo inicial da combstão
        bool salva_tempo; //Verifica se a temperatura atingida é por erro de combustão, ou é temperatura real
        bool Tela_erro; //Verifica se a tela de erro está aberta
        #endregion
        /// <summary>
        /// Each HttpClient has its own timeout: 1.5 s for commands, 10 s for connect and clock
        /// calls, and 0.8 s per address while scanning, so addresses that do not answer do not
        /// stall a scan.
        /// </summary>
        private ClientESP()
        {
            this._HttpClient.Timeout = TimeSpan.FromMilliseconds(1500); //Define o tempo para timeout da request
            this._HttpClient.DefaultRequestHeaders.Add("Connection", "close"); //FECHA todas as conexões da classe
            this._HttpClientConnect.Timeout = TimeSpan.FromSeconds(10); //Define o tempo para timeout da request
            this._HttpClientConnect.DefaultRequestHeaders.Add("Connection", "close"); //FECHA todas as conexões da classe
            this.HttpClientToFindESP.Timeout = TimeSpan.FromMilliseconds(800); //Define o tempo para timeout da request
            this.HttpClientToFindESP.DefaultRequestHeaders.Add("Connection", "close"); //FECHA todas as conexões da classe
        }
        #region Pesquisa cada IP
        /// <summary>
        /// Returns the raw body, or null on any failure or timeout. A failure also clears
        /// ViewModelControle.Ocupado.
        /// </summary>
        public async Task<string> Get_FindESP(string link)
        {
            try
            {
                using (HttpResponseMessage response = await this.HttpClientToFindESP.GetAsync(link))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch(Exception e)
            {
                ViewModel.ViewModelControle.Ocupado = false;
                e.ToString();
                return null;
            }
            
        }
        #endregion
        #region Controle
        /// <summary>
        /// Sends a command to the saved "IP" preference and splits the reply. Returns null when no
        /// IP is saved, and returns the previous reply when the request fails.
        /// </summary>
        public async Task<string[]> _getESP(string _command) //Request para o ESP pelo aplicativo
        {
            _IPSalvo = Preferences.Get("IP", null);
            string[] ret_anterior = ret_result;
            try
            {
                if (_IPSalvo != null)
                {
                    var uri = string.Concat("http://" + _IPSalvo + "/" + _command);
                    Log.Warning("Debug", "GET ESP");
                    using (HttpResponseMessage response = await this._HttpClient.GetAsync(uri))
                    {

                        var get_result = await response.Content.ReadAsStringAsync();
                        if (get_result != null)
                        {
                            if (_command.Contains("pre_heat_set_params"))
                            {
                                // Split() with no arguments splits on whitespace. This reply is
                                // returned at once, skipping the status handling below and the
                                // Ocupado reset.
                                ret_result = get_result.Split();
                                return ret_result;

                            }
                            else if (_command == "pre_heat_get_params")
                                ret_result = get_result.Split(';');
                            else
                                ret_result = get_result.Split(',');

                            // Status commands carry the full field list. detalhes_erro replies are
                            // not rescaled by ConverterResult but do go through the fault logic
                            // below.
                            if (_command == "bus" || _command == "inc" || _command == "dec" || _command == "lig" || _command.Contains("detalhes_erro/"))
                            {
                                if (!_command.Contains("detalhes_erro/"))
                                    ret_result = ConverterResult.Current.Convert(ret_result);

                                // With "0" in field 1 and field 0 not "11", field 18 holds a
                                // temperature index. It is mapped to degrees by the table for the
                                // model code in field 23, and the fault tracking is reset.
                                if (!ret_result[0].Equals("11") && ret_result[1].Equals("0"))
                                {
                                    Tela_erro = false;
                                    salva_tempo = false;
                                    // Codes 1-2 and 3-4 each have a table, 9-12 share one, and
                                    // every other code, including 5-8, uses Temp_final_1. A
                                    // non-numeric code throws and ends in the catch.
                                    switch (int.Parse(ret_result[23]))
                                    {
                                        case 1:
                                        case 2:
                                            ret_result[18] = ModelosAquecedor.Current.Temp_E170_E210(ret_result[18]);
                                            break;
                                        case 3:
                                        case 4:
                                            ret_result[18] = ModelosAquecedor.Current.Temp_E270_E330(ret_result[18]);
                                            break;
                                        case 9:
                                        case 10:
                                        case 11:
                                        case 12:
                                            ret_result[18] = ModelosAquecedor.Current.Temp_N_final_0(ret_result[18]);
                                            break;
                                        default:
                                            ret_result[18] = ModelosAquecedor.Current.Temp_final_1(ret_result[18]);
                                            break;
                                    }
                                }
                                else
                                {
                                    // A non-zero field 1 is shown in place of the temperature. The
                                    // first such reply stores field 20 as a baseline, and the
                                    // error screen opens once field 20 reaches baseline + 2. For
                                    // example, a baseline of 15 opens it at 17.
                                    if (!ret_result[1].Equals("0"))
                                    {
                                        ret_result[18] = ret_result[1];
                                        if (!salva_tempo)
                                        {
                                            salva_tempo = true;
                                            temp = int.Parse(ret_result[20]);

                                        }
                                        else
                                        {
                                            // detalhes_erro replies never open the screen.
                                            // Tela_erro keeps it to one opening until a normal
                                            // reply clears it.
                                            if (int.Parse(ret_result[20]) >= temp + 2 && Tela_erro == false && !_command.Contains("detalhes_erro/")) //Tela de erro
                                            {
                                                Tela_erro = true;
                                                int erro_temp = int.Parse(ret_result[1]);
                                                // MainPage must be set on the UI thread. The code is
                                                // copied to a local first, so a later reply written
                                                // into ret_result cannot change what the page
                                                // receives.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    App.Current.MainPage = new NavigationPage(new Pages.Solucao(0, erro_temp, true, "Controle"));
                                                });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached when field 0 is "11" and field 1 is "0". No
                                        // temperature is shown.
                                        ret_result[18] = null;
                                    }
                                }
                            }

                            
                        }
                        // Ocupado is cleared on every path except the early return above.
                        ViewModel.ViewModelControle.Ocupado = false;
                        return ret_result;
                    }
                }
                ViewModel.ViewModelControle.Ocupado = false;
                return null;
            }
            catch (Exception e)
            {
                e.ToString();
                ViewModel.ViewModelControle.Ocupado = false;
                // On failure the previous reply is returned (null before any success), also when
                // this reply failed half-parsed, except while the invite screen is open, where null
                // is returned.
                ret_result = ret_anterior;
                if (Pages.ConviteReceber.flag_add_modelo == true) // Resgata os produtos caso a tela de receber convite esteja aberta.
                {
                    return null;
                }
                return ret_result;
            }
        }
        #endregion
        #region Connect
        /// <summary>
        /// Takes a full URL and uses the 10 s client. Returns null on failure.
        /// </summary>
        public async Task<string> _GetConnectEsp(string link)
        {
            try
            {

                using (HttpResponseMessage response = await this._HttpClientConnect.GetAsync($"{link}"))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ViewModel.ViewModelControle.Ocupado = false;
                e.ToString();
                return null;
            }
        }
        #endregion
        #region Range
        /// <summary>
        /// Returns the raw reply text for a command. Null when no IP is saved or the request fails,
        /// and Ocupado is never touched.
        /// </summary>
        public async Task<string> Get_params(string _command)
        {
            _IPSalvo = Preferences.Get("IP", null);
            string ret_get = null;
            try
            {
                if (_IPSalvo != null)
                {
                    var uri = string.Concat("http://" + _IPSalvo + "/" + _command);
                    using (HttpResponseMessage response = await this._HttpClient.GetAsync(uri))
                    {
                        var get_result = await response.Content.ReadAsStringAsync();
                        if (get_result != null)
                        {
                            ret_get = get_result.ToString();
                        }

                    }
                }
                return ret_get;
            }
            catch (Exception e)
            {
                e.ToString();
                return null;
            }
        }
        #endregion
    }
}
