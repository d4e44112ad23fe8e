/*
 * Turns a typed invite into a device address, checks it against the device, and on success records
 * the device among the saved models and opens the control screen. A six-character code supplies
 * the last octet on the phone's own network plus a three-digit value that is compared with one the
 * device reports. Any longer entry is taken as a whole address and skips that comparison. The
 * address is written to the "IP" preference before the "bus" request and is put back to its
 * earlier value whenever the invite is refused or fails. The reply is kept in a field so Salvar,
 * which ReceberConvite calls only after a non-null reply, can read the model index and MAC from
 * it.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using System.Timers;
using Rg.Plugins.Popup.Services;
using System.Net.Http.Headers;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConviteReceber : ContentPage
    {
        /// <summary>
        /// Holds the raw text from the last attempt, read before its length decides which path
        /// runs.
        /// </summary>
        string ConviteReceiver;
        /// <summary>
        /// Fields of the device's "bus" reply: the handler reads indexes 20 and 22, and Salvar
        /// reads 23 and 25, so this must be filled before Salvar runs.
        /// </summary>
        string[] Confir_return;
        /// <summary>
        /// Set true when a six-character or longer entry is tried, and set back to false only after
        /// the device is accepted and the main page is replaced.
        /// </summary>
        public static bool flag_add_modelo =false;


        /// <summary>
        /// Because of the `as` cast, this is null whenever the main page is not a Detail.
        /// </summary>
        Detail Navigate_
        {
            get
            {
                return Xamarin.Forms.Application.Current.MainPage as Detail;
            }
        }
        public ConviteReceber()
        {
            InitializeComponent();
        }

        //Realizando a conversão do serial para o detalhamento de ip
        public async void ReceberConvite(object sender, EventArgs args)
        {
            string[] ip_send = null;
            iPlataform Service_Rconvite = DependencyService.Get<iPlataform>(DependencyFetchTarget.GlobalInstance);
            // The saved address comes back when the invite is not accepted.
            string ip_salvo = Preferences.Get("IP", null);

            // A field with null text leaves the handler without any alert.
            if (serialText.Text != null)
            {
                
                ConviteReceiver = serialText.Text;

                // Exactly six characters is an invite code, more is a plain address, and fewer
                // ends in the "invalid invite" alert.
                if (ConviteReceiver.Length == 6)
                {
                    flag_add_modelo = true;
                    string temp_ID;
                    int temp;

                    // For "045312", the prefix "045" becomes octet "45" below, and "312" is the
                    // timing value parsed next.
                    temp_ID = ConviteReceiver.Substring(0, 3);
                    // A tail that is not a number is rejected here, before any network request.
                    if (!Int32.TryParse(ConviteReceiver.Substring(3, ConviteReceiver.Length-3), out temp))
                    {
                        Service_Rconvite.AlertShow("Coloque um convite válido!");
                        return;
                    }

                      // A null address means there is no network to build on, hence the Wi-Fi
                      // alert.
                      string temp_ip = Service_Rconvite.GetIp();
                   if (temp_ip != null)
                   {
                       try
                       {   
                           ip_send = temp_ip.Split('.');

                           string ip_new = ip_send[0] + "." + ip_send[1] + "." + ip_send[2] + "." + temp_ID.TrimStart(new Char[] { '0' });
                           int aux = 0;
                           Preferences.Set("IP",ip_new);
                           Confir_return = await ClientESP.Current._getESP("bus");

                           if (Confir_return != null)
                           {
                               // The device's value is the last three characters of reply field
                               // 20. A short reply or non-digits throw into the catch.
                               int numero = Int32.Parse(Confir_return[20].Substring(Confir_return[20].Length - 3));

                               // This branch handles wrap-around past 999. With code 950 and
                               // device 100, temp becomes 50 and aux becomes 150, so the invite is
                               // accepted.
                               if (temp > 700 && numero < 300)
                               {
                                   temp = 1000 - temp;
                                   aux = numero + temp;
                               }
                               else
                               {
                                   // A device value below the code's value cannot be measured
                                   // here, so 400 forces the expiry branch.
                                   if (numero >= temp)
                                   {
                                       // With code 200, a device value of 450 gives 250 and is
                                       // accepted, while 550 gives 350 and is refused.
                                       aux = numero - temp;
                                   }
                                   else
                                   {
                                       aux = 400;
                                   }
                               }
                               // The limit of 300 is inclusive.
                               if (aux <= 300)
                               {
                                   // Salvar runs before the page switch. Its rethrown error
                                   // reaches the catch below, so a failed save restores the
                                   // address and does not navigate.
                                   Salvar();

                                   Preferences.Set("Firmware", Confir_return[22]);
                                   ViewModelControle.pre_heat = false;
                                   Controle.flag = false;
                                   Xamarin.Forms.Application.Current.MainPage = new Detail();

                                   flag_add_modelo = false;
                               }
                               else
                               {
                                   Preferences.Set("IP", ip_salvo);
                                   Service_Rconvite.AlertShow("Tempo de convite esgotado");
                               }
                           }
                           else
                           {
                               Preferences.Set("IP", ip_salvo);
                               Service_Rconvite.AlertShow("Não foi possível validar o código do convite.");
                           }
                       }
                       catch (Exception ex)
                       {
                           Preferences.Set("IP", ip_salvo);
                           Service_Rconvite.AlertShow("Erro ao receber convite!");
                           Xamarin.Forms.Internals.Log.Warning("Debug", $"Erro ao receber convite! erro = {ex}");
                       }
                   }
                   else
                   {
                       Service_Rconvite.AlertShow("Verifique se existe uma conexão Wi-Fi.");
                   }
               }
               else
               {
                    // Here the entry is stored as the address unchanged, and any non-null reply is
                    // accepted without the timing check.
                    if (ConviteReceiver.Length > 6)
                    {
                        try
                        {
                            flag_add_modelo = true;
                            Preferences.Set("IP", ConviteReceiver);
                            Confir_return = await ClientESP.Current._getESP("bus");

                            if (Confir_return != null)
                            {
                                Salvar();

                                Preferences.Set("Firmware", Confir_return[22]);
                                Controle.flag = false;
                                ViewModelControle.pre_heat = false;
                                Xamarin.Forms.Application.Current.MainPage = new Detail();

                                flag_add_modelo = false;
                            }
                            else
                            {
                                Preferences.Set("IP", ip_salvo);
                                Service_Rconvite.AlertShow("Não foi possível validar o IP.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Preferences.Set("IP", ip_salvo);
                            Service_Rconvite.AlertShow("Erro ao receber convite via IP!");
                            Xamarin.Forms.Internals.Log.Warning("Debug", $"Erro ao receber convite! erro = {ex}");
                        }
                    }
                    else
                    {

                        Service_Rconvite.AlertShow("Coloque um convite válido!");

                    }
                }
            }
        }

        //Salvar as variaveis nesse modulo porque a maioria dos dados são obtidos nessa pagina e os dados
        //sao salvos aqui
        public void Salvar()
        {
            try
            {
                string ssid_new = null;

                ssid_new = DependencyService.Get<AppEvrimex.Model.iPlataform>(DependencyFetchTarget.GlobalInstance).SSIDConnected();
                Preferences.Set("SSID", ssid_new);
                ModelosSalvos.Modelos_Salvos();
                
                // Mac_salvo.Length counts every cell of the two-dimensional array, not its rows.
                // The loop takes the first row whose two cells are both null. If none is found,
                // temp keeps this starting value and that row is overwritten.
                int temp = (ModelosSalvos.Mac_salvo.Length) - 51;            //escolhendo a linha onde foi salvo o mac
                for (int i = 0; i <= temp; i++)
                {
                    if (ModelosSalvos.Mac_salvo[i, 0] == null && ModelosSalvos.Mac_salvo[i, 1] == null)
                    {
                        temp = i;
                        break;
                    }
                }
             

                // A non-numeric field 23 throws here, and the catch below passes the error on to
                // the caller.
                ModelosSalvos.Posicao_Modelo_atual = Int32.Parse(Confir_return[23]);
                ConverteModelos.IndexEmString(ModelosSalvos.Posicao_Modelo_atual);
                ModelosSalvos.Mac_atual = Confir_return[25];

                // Column 0 holds the model index and column 1 holds the MAC from reply field 25.
                ModelosSalvos.Mac_salvo[temp, 0] = ModelosSalvos.Posicao_Modelo_atual.ToString();
                ModelosSalvos.Mac_salvo[temp, 1] = Confir_return[25];

                // The list is rebuilt from the array on each save, so earlier entries are not
                // appended twice.
                ModelosSalvos.All_Mac.Clear();

                // Rows 0 to temp inclusive are joined, with every non-null cell followed by a
                // comma. Rows ("3","AA") and ("5","BB") give "3,AA,5,BB,".
                for (int temp_ = 0; temp_ <= temp; temp_++)
                {
                    if (ModelosSalvos.Mac_salvo[temp_, 0] != null)
                    {
                        ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[temp_, 0]).Append(",");
                    }
                    if (ModelosSalvos.Mac_salvo[temp_, 1] != null)
                    {
                        ModelosSalvos.All_Mac.Append(ModelosSalvos.Mac_salvo[temp_, 1]).Append(",");
                    }
                }
                Preferences.Set("Modelos_salvos_new", ModelosSalvos.Modelo_atual);
                // The "MAC" preference receives the whole rebuilt list, not only the device just
                // added.
                Preferences.Set("MAC", ModelosSalvos.All_Mac.ToString());
            }
            catch(Exception ex)
            {
                // Failures go on to the caller, which tells them and opens no control screen.
                ex.ToString();
                throw;
            }
        }
    }
}
