/*
 * Lets the user pick one of eight model codes from a list and then continue, with the next step
 * depending on which page opened this one. The constructor fills the list and starts loading the
 * platform's SSID scan into Lista. Selecting a row stores the code in _modelo and its 1-based
 * position in ModelosSalvos. From MasterPage it also checks firmware and clears the choice if the
 * check fails. The continue handler needs a network connection and a chosen model, then either
 * warns about weak signal and pushes Plug, or replaces the main page with Detail; TelaConvite
 * pushes ConviteReceber unless the "Direct" preference is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AppEvrimex.Model.ModelosSalvos;


namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelsChoice : ContentPage
    {
        /// <summary>
        /// Holds the selected model code; null means there is no usable choice, and ChamaPlug then
        /// shows the "Selecione um modelo!" alert.
        /// </summary>
        string _modelo;
        /// <summary>
        /// SSID scan entries whose SSID_level text is split on ';' into a name and a signal level.
        /// </summary>
        ObservableCollection<LevelWiFi> Lista;
        private Detail Navigate_ => Application.Current.MainPage as Detail;

        /// <summary>
        /// Compared with "MasterPage", "TermosPage" and "Cadastrar" to set the label text and pick
        /// ChamaPlug's branch; with any other value, ChamaPlug does nothing after the model check.
        /// </summary>
        public String LastPage = "";
        public ModelsChoice(String _LastPage)
        {
            InitializeComponent();

            Lista = new ObservableCollection<LevelWiFi>();
            // Not awaited, so Lista stays the empty collection until GetSsid completes and
            // replaces it; ChamaPlug checks the result for null and emptiness before using it.
            ListSSID();

            LastPage = _LastPage;

            if (LastPage == "MasterPage")
            {
                label_etapa.Text = "ETAPA 1/1";
            }

            // The list order sets the index that ModeloSelecionado stores: REU-E170 is position 1
            // and REU-E331 is position 8.
            List<ModelosAquecedor> ListModelos = new List<ModelosAquecedor>();
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E170"});
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E210"});
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E270" });
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E330" });
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E171" });
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E211" });
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E271" });
            ListModelos.Add(new ModelosAquecedor() { CodigoModelo = "REU-E331" });

            this.ListaCodigos.ItemsSource = ListModelos;
        }

        async void ListSSID()
        {
            Lista = await DependencyService.Get<iPlataform>().GetSsid();
        }


        private async void ChamaPlug(object sender, EventArgs args)
        {
            iPlataform obj = DependencyService.Get<iPlataform>();
            if (ViewModelControle.Connected())
            {

                // Stays 0 when no entry matches the connected SSID, so no weak-signal warning is
                // shown.
                int NumberLevel = 0;
                if (_modelo != null)
                {
                    if (LastPage == "TermosPage" || LastPage == "Cadastrar")
                    {
                        ModelosSalvos.SSID_user = obj.SSIDConnected();

                        if (Lista != null)
                        {
                            if (Lista.Count > 0)
                            {
                                for (int i = 0; i < Lista.Count; i++)
                                {

                                    string temp = Lista[i].SSID_level.ToString();

                                    if (temp != null)
                                    {
                                        // Index 0 is compared with the SSID and index 1 is parsed
                                        // with int.Parse as the level.
                                        string[] ssid_nivel = temp.Split(';');

                                        // Matches the connected SSID, without the quotes Android
                                        // wraps it in; the level of the last match seen is kept.
                                        if (ModelosSalvos.SSID_user.Trim('"') == ssid_nivel[0])
                                        {
                                            NumberLevel = int.Parse(ssid_nivel[1]);

                                            // Stopping at the first weak match keeps that level
                                            // for the check below; a match at -60 or stronger lets
                                            // the loop go on.
                                            if (NumberLevel < -60)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                }

                            }
                        }
                        
                        // Example: an entry "casa;-72" that matches the connected SSID gives -72,
                        // so the user must choose Continuar to reach Plug; a level of -60 or
                        // higher goes straight on.
                        if (NumberLevel < -60)
                        {
                            if (!await DisplayAlert("Atenção!", "Sinal muito fraco, recomendamos o uso de um repetidor WiFi.", "Continuar", "Cancelar"))
                            {
                                return;
                            }
                        }

                        await Navigation.PushAsync(new Plug());
                    }
                    else if (LastPage == "MasterPage")
                    {
                        // Replacing MainPage rather than pushing a page leaves this page's
                        // navigation stack; the static flags below are set after the swap.
                        Application.Current.MainPage = new Detail();
                        ViewModelControle.Stopbusc = true; //cancela busca de aparelhos
                        ViewModelDepuração.Stopdep = false;
                        AutoTestePage.StopAuto = false;
                        ViewModelAP.StopAp = false;
                    }
                }
                else
                {
                    obj.AlertShow("Selecione um modelo!");
                }

            }
            else
            {
                obj.AlertShow("Conecte-se em uma rede Wi-Fi");
            }

        }

        private void TelaConvite(object sender, EventArgs args)
        {
            // Defaults to false when the key has never been stored.
            bool Direct = Preferences.Get("Direct", false);

            iPlataform obj = DependencyService.Get<iPlataform>();
            if (ViewModelControle.Connected())
            {
                if (!Direct)
                {
                    Navigation.PushAsync(new ConviteReceber());
                }
                else
                {
                    obj.AlertShow("Não é possível inserir convite no modo Wi-Fi Direct!");
                }
            }
            else
            {
                obj.AlertShow("Conecte-se em uma rede Wi-Fi");
            }
        }

        async void ModeloSelecionado(Object sender, SelectedItemChangedEventArgs args)
        {
            Verifica_Atualizacao atualizacao = new Verifica_Atualizacao();

            var _item = (ModelosAquecedor)args.SelectedItem;
            _modelo = _item.CodigoModelo.ToString();
            // Stored 1-based, so selecting the first row gives 1.
            ModelosSalvos.Posicao_Modelo_atual = args.SelectedItemIndex + 1;

            // Firmware is checked only from MasterPage; any result other than 2 shows the alert
            // and clears _modelo, so ChamaPlug then asks for a model.
            if (LastPage == "MasterPage")
            {
                // Conferir se firmware ta correto, caso nao esteja, alert e nao deixa continuar
                if (await atualizacao.Firmware() != 2)
                {
                    await DisplayAlert("Atenção!", "Atualize o firmware!", "OK");
                    _modelo = null;
                }
            }
        }

    }
}
