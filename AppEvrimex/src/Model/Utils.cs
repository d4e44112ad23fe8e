/*
 * Runs the app's start-up connection check and the helpers around it. Validation_Module reloads
 * saved models, then tries the saved IP's connect endpoint. If the reply contains the saved MAC,
 * it sends the current time and stops. Otherwise it requires location permission, reads the
 * connected Wi-Fi name, and either starts the platform's ESP search or warns that the phone is on
 * another network. The loading popup pushed at the start is popped on every exit except a refused
 * permission, where the app is closed instead.
 */
using AppEvrimex.ViewModel;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using AppEvrimex.Pages;

namespace AppEvrimex.Model
{
    public class Utils
    {
        /// <summary>
        /// Taken from the second ';'-separated field of "Modelos_salvos". The connect reply must
        /// contain this text for the quick path to be taken.
        /// </summary>
        public static string Mac_address_start;
        public static bool flag;

        /// <summary>
        /// Returns true only when both "Toggled_Todos" and "Toggled_Um" are false and neither "min"
        /// nor "Seg_decre" equals "0". A missing min or Seg_decre reads as null, which is not "0",
        /// so it still counts toward true.
        /// </summary>
        public bool Check_bath_monitoring() //Monitora constantemente se o Banho está em curso
        {
            bool toggled_todos = Preferences.Get("Toggled_Todos", false);
            bool toggled_um = Preferences.Get("Toggled_Um", false);
            string min = Preferences.Get("min", null);
            string seg = Preferences.Get("Seg_decre", null);
            if (toggled_todos == false)
            {
                if (toggled_um == false)
                {
                    if (min != "0" && seg != "0")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        public static async void Validation_Module()
        {
            iPlataform iPlataform = DependencyService.Get<iPlataform>();
            Utils utils = new Utils();

            bool wifi_direct = false;
            string IP_ping_salvo = Preferences.Get("IP", null);
            string modelo_atual = Preferences.Get("Modelos_salvos", null); // Verifica se 'e a primeira vez que o app 'e instalado.

            wifi_direct = Preferences.Get("Direct", false); //Atualiza o estado de wifi_direct toda vez que o app volta pro short plano ou acessado
            string SSID_S = Preferences.Get("SSID", null);

            ModelosSalvos.Modelos_Salvos();

            // Saved model data is reloaded only while CadastrarModelos.new_model is false.
            if (Pages.CadastrarModelos.new_model == false)
            {
                if (modelo_atual != null)
                {
                    string[] modelo = modelo_atual.Split(';');
                    // A first field containing "REU" is a model name rather than a number, so the
                    // position keeps its earlier value. Otherwise the field is parsed: "3;abc"
                    // sets position 3, MAC "abc" and model "REU-E270".
                    if (!modelo[0].Contains("REU"))
                        ModelosSalvos.Posicao_Modelo_atual = int.Parse(modelo[0]);

                    ModelosSalvos.Mac_atual = Mac_address_start = modelo[1];
                    ConverteModelos.IndexEmString(ModelosSalvos.Posicao_Modelo_atual);
                }
            }

            await PopupNavigation.Instance.PushAsync(new PopUpindicator("Carregando...", true), true);
            // Uses the 10-second client. Any failure returns null and falls through to the Wi-Fi
            // checks below.
            var connect = await ClientESP.Current._GetConnectEsp("http://" + IP_ping_salvo + "/" + "connect");

            if (connect != null)
            {
                if (Mac_address_start != null)
                {
                    if (connect.Contains(Mac_address_start))
                    {
                        // Atualiza_hora is async void and not awaited, so the popup closes without
                        // waiting for the time to be sent.
                        Atualiza_hora();
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        return;
                    }
                }
            }

            // On iOS a refused permission does not close the app, and the flow continues to
            // request_location.
            if (await utils.CheckAndRequestLocationPermission() != PermissionStatus.Granted && DeviceInfo.Platform != DevicePlatform.iOS)
            {
                iPlataform.AlertShow("Permissão não concedida, o aplicativo será encerrado.");
                iPlataform.finish();
                return;
            }
            if (!await iPlataform.request_location(2))
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                return;
            }
            string SSIDConnected = iPlataform.SSIDConnected();

            // A substring match: a saved "Home2" accepts a connected "Home". Android reports
            // "<unknown ssid>" when the name is unavailable, and that value never counts as a
            // match. With no network saved, any known one goes on to the search.
            if ((SSID_S == null || SSID_S.Contains(SSIDConnected)) && SSIDConnected != "<unknown ssid>")
            {
                // The ESP search starts only with a saved MAC and Direct off. Otherwise the popup
                // is simply closed.
                if (Mac_address_start != null && wifi_direct == false)
                {
                    if (wifi_direct == false)
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        iPlataform.Find_ESP();
                    }
                }
                else
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                }
            }
            else
            {
                // Reached when the names do not match or the name is "<unknown ssid>". With no
                // saved network, an unknown name also shows the warning.
                if (SSID_S == null || !SSID_S.Contains(SSIDConnected))
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    await PopupNavigation.Instance.PushAsync(new PopUpAviso("Atenção", "Celular em rede WiFi diferente do aquecedor, por faor troque de rede e reinicie o APP", true), true);
                }
                // The top popup, such as the warning just pushed, is removed only when
                // ViewModelAP.alert is true.
                if (PopupNavigation.Instance.PopupStack.Count > 0 && ViewModelAP.alert == true)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }

        public static async void Atualiza_hora() //Atualiza a hora do first connect 
        {
            string IP_ping_salvo = Preferences.Get("IP", null);
            string _day = DateTime.Now.DayOfWeek.ToString();

            // DayOfWeek.ToString returns English names in any culture, so each day maps to a
            // number, from "1" for Monday to "7" for Sunday.
            switch (_day)
            {
                case "Monday":
                    _day = "1";
                    break;
                case "Tuesday":
                    _day = "2";
                    break;
                case "Wednesday":
                    _day = "3";
                    break;
                case "Thursday":
                    _day = "4";
                    break;
                case "Friday":
                    _day = "5";
                    break;
                case "Saturday":
                    _day = "6";
                    break;
                case "Sunday":
                    _day = "7";
                    break;
            }
            // Sent as minute, hour, then day. For example, 14:05 on a Wednesday gives
            // pre_heat_set_date_time/5/14/3.
            await ClientESP.Current._GetConnectEsp(string.Format("http://{0}/pre_heat_set_date_time/{1}/{2}/{3}", IP_ping_salvo, DateTime.Now.Minute, DateTime.Now.Hour, _day));
        }
        #region Validação de Localização
        /// <summary>
        /// Returns Granted at once. On iOS a Denied status is returned without asking again. In any
        /// other case the user is asked and the resulting status is returned.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }

            Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }

        #endregion

    }
}
