/*
 * Lets the user edit up to seven pre-heat time events and a pair of switch-on and switch-off
 * temperatures, sends them to the device and checks the reply. On construction, Eventos_salvos
 * parses the saved schedule string from ViewModelControle into carousel cards, slider values and
 * the shared parametros table. While it runs, evento_salvo keeps the slider handlers inactive.
 * Each card control carries its event id as AutomationId, and the picker, switch, time and delete
 * handlers use that id to find and update the event's row in parametros. Saving builds a request
 * from parametros and the sliders in formata_envio, and ImageButton_Clicked judges success from
 * confirma_parametros after a fixed wait.
 */
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace AppEvrimex.Pages
{
    public partial class PreHeat : ContentPage
    {
        private Detail Navigate_ => Application.Current.MainPage as Detail;
        /// <summary>
        /// Set by formata_envio when the device reply matches the request, and read by
        /// ImageButton_Clicked after its delay. It is reset to false after each save attempt.
        /// </summary>
        private bool confirma_parametros;
        /// <summary>
        /// Index of the centred carousel card, kept by Lista_eventos_Scrolled; Excluir_Clicked
        /// removes the list entry at this index.
        /// </summary>
        private int posicao_lista;
        /// <summary>
        /// Next event id to hand out, shared by a card's Id_evento and its parametros row. It only
        /// grows while the page lives, so ids of deleted events are not handed out again.
        /// </summary>
        private int auto_id;
        /// <summary>
        /// AutomationId of the last card control that fired a handler, used to find the matching
        /// parametros row.
        /// </summary>
        private string Id_ = string.Empty;
        private string IP_esp;
        /// <summary>
        /// Static, and replaced with a new collection by each page that is constructed.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<EventoCadastrado> ListaEventos;
        /// <summary>
        /// True while Eventos_salvos sets the sliders, so their ValueChanged handlers neither
        /// rewrite the labels nor push the other slider.
        /// </summary>
        private bool evento_salvo;
        /// <summary>
        /// Switch-off minus switch-on temperature in whole degrees; read from the saved string on
        /// load and recomputed from the sliders before each send.
        /// </summary>
        private int delta_temp;
        /// <summary>
        /// One row per event slot, seven slots to match the seven-event limit. Columns: 0 event id
        /// (null marks a free slot), 1 start hour, 2 start minutes divided by 10, 3 end hour, 4 end
        /// minutes divided by 10, 5 repetition as picker index plus one, 6 switch as "1" or "0".
        /// </summary>
        private string[][] parametros = new string[7][];
        private Label Temperatura_Liga, TemperaturaAtual, Temperatura_Desliga, Posicoes, Maximo;
        private Slider SliderTemperaturaLiga, SliderTemperaturaDesliga;
        private Button Adicionar;
        private CarouselView Lista_eventos;

        public int CountData;
        public string Tempo_D1_inicio;
        public string Tempo_D1_fim;
        public int Tempo_repeticao;
        public int[] ArrayRepeticao;

        public PreHeat()
        {
            // Runs first because the named controls used below must already exist.
            InitializeComponent();
            IP_esp = Preferences.Get("IP", null);
            try
            {
                BindingContext = new EventoCadastrado();
                
                // Every row is allocated up front, since the handlers read parametros[i][0] on all
                // seven rows and a null row would throw.
                parametros[0] = new string[7];
                parametros[1] = new string[7];
                parametros[2] = new string[7];
                parametros[3] = new string[7];
                parametros[4] = new string[7];
                parametros[5] = new string[7];
                parametros[6] = new string[7];

                ListaEventos = new System.Collections.ObjectModel.ObservableCollection<EventoCadastrado>();
                // The carousel is bound before loading, so cards added by Eventos_salvos show up
                // through the observable collection.
                Lista_eventos.ItemsSource = ListaEventos;

                // Slider maxima and the current-temperature label come from the heater limit only
                // when it exceeds 20. The switch-on maximum sits one below switch-off so
                // switch-off can always be a degree higher. Example: a limit of 70 allows
                // switch-off up to 70 and switch-on up to 69.
                if (ViewModelControle.Temp_aquecedor_ > 20) 
                {
                    SliderTemperaturaDesliga.Maximum = ViewModelControle.Temp_aquecedor_;
                    SliderTemperaturaLiga.Maximum = ViewModelControle.Temp_aquecedor_ - 1;

                    TemperaturaAtual.Text = ViewModelControle.Temp_aquecedor_.ToString();
                }

                auto_id = ListaEventos.Count;
                Eventos_salvos();
            }
            catch (Exception){}
        }
        /// <summary>
        /// Snaps the end picker down to a whole ten minutes and stores the time in columns 3 and 4
        /// of the row whose id matches the picker's AutomationId. It runs on SizeChanged, not on a
        /// time change. Example: 07:37 gives value2 = 3, the picker is reset to 07:30, and the row
        /// gets "7" and "3". If no row carries the id, only the picker changes.
        /// </summary>
        private void H1_end_SizeChanged(object sender, EventArgs e)
        {

            try
            {
                TimePicker send = (TimePicker)sender;
                TimeSpan time = send.Time;
                Id_ = send.AutomationId;

                int value1 = time.Hours; 
                int value2 = time.Minutes / 10;

                // Minutes are written without padding, such as "7:0", which TimeSpan.Parse reads
                // as 07:00.
                send.Time = TimeSpan.Parse($"{value1}:{(value2 * 10)}");

                for (int i = 0; i < parametros.Length; i++)
                {
                    if (Id_ != null && parametros[i][0] == Id_)
                    {
                        parametros[i][3] = value1.ToString();
                        parametros[i][4] = value2.ToString();
                        break;
                    }
                }
            }
            catch{}
        }
        /// <summary>
        /// Works the same as H1_end_SizeChanged, but for the start time, writing columns 1 and 2.
        /// </summary>
        private void H1_init_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                TimePicker send = (TimePicker)sender;
                TimeSpan time = send.Time;
                Id_ = send.AutomationId;

                int value1 = time.Hours; 
                int value2 = time.Minutes / 10;

                send.Time = TimeSpan.Parse($"{value1}:{(value2 * 10)}");

                for (int i = 0; i < parametros.Length; i++)
                {
                    if (Id_ != null && parametros[i][0] == Id_)
                    {
                        parametros[i][1] = value1.ToString();
                        parametros[i][2] = value2.ToString();
                        break;
                    }
                }
            }
            catch{}
        }
        /// <summary>
        /// Stores the chosen repetition in column 5 as the picker index plus one, so the first item
        /// becomes "1" and the last (index 10) becomes "11". No selection (index -1) is stored as
        /// "0".
        /// </summary>
        private void Dias_da_semana_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker send = (Picker)sender;

                Id_ = send.AutomationId;

                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i][0] == Id_)
                    {
                        parametros[i][5] = (send.SelectedIndex + 1).ToString(); //Salva o valor do index da lista do picker;
                        break;
                    }
                }
            }
            catch{}
        }
        /// <summary>
        /// Writes the event's on/off state to column 6: "1" when toggled on, "0" otherwise.
        /// </summary>
        private void _switch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                Switch interruptor = (Switch)sender;

                Id_ = interruptor.AutomationId;

                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i][0] == Id_)
                    {
                        if (e.Value == true)
                        {
                            parametros[i][6] = "1";
                            break;
                        }
                        else
                        {
                            parametros[i][6] = "0";
                            break;
                        }
                    }
                }
            }
            catch {}
        }
        /// <summary>
        /// The carousel entry and the parameter row are found in different ways: the entry by the
        /// tracked centre position, the row by the button's bound id. Clearing all seven columns of
        /// the row frees the slot, so formata_envio skips it and Adicionar_Clicked or
        /// Eventos_salvos can reuse it.
        /// </summary>
        private void Excluir_Clicked(object sender, EventArgs e)
        {
            try
            {
                ImageButton excluir = (ImageButton)sender;
                Id_ = excluir.AutomationId;

                ListaEventos.RemoveAt(posicao_lista);
                Maximo.Text = ListaEventos.Count.ToString();

                // After the last card is removed, the position steps back one so it stays in
                // range. Example: with three cards at index 2, removal leaves two, position 1, and
                // the counter shows 2. Removing the only card leaves position -1 and the counter
                // at 0.
                if (posicao_lista == ListaEventos.Count)
                {
                    posicao_lista -= 1;
                    Posicoes.Text = (ListaEventos.Count).ToString();
                }

                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i][0] == Id_)
                    {
                        for (int j = 0; j < parametros[i].Length; j++)
                        {
                            parametros[i][j] = null;
                        }
                        break;
                    }
                }
            }
            catch {}
        }
        /// <summary>
        /// Adds a blank card and claims the first free parametros row for it, up to seven events.
        /// The card's Id_evento and the row's id get the same value because auto_id is incremented
        /// only when the row is written.
        /// </summary>
        private void Adicionar_Clicked(object sender, EventArgs e)
        {
            try
            {
                iPlataform dependency = DependencyService.Get<iPlataform>();
                int lista_ = ListaEventos.Count;

                if (lista_ < 7)
                {
                    // With no cards yet, the position counter starts at 1 because the new card
                    // will be the only one.
                    if (lista_ == 0)
                    {
                        Posicoes.Text = (lista_ + 1).ToString();
                        posicao_lista = 0;
                    }
                    Maximo.Text = (lista_ + 1).ToString();
                    // Repeticao 8 preselects the ninth picker item. The row's repetition column
                    // stays "0" until the picker's selection handler writes it.
                    ListaEventos.Add(new EventoCadastrado { Id_evento = auto_id.ToString(), Repeticao = 8, switch_ = false });
                    Lista_eventos.ItemsSource = ListaEventos;

                    Lista_eventos.ScrollTo(lista_, position: ScrollToPosition.MakeVisible);

                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (parametros[i][0] == null)
                        {
                            parametros[i][0] = (auto_id++).ToString();
                            parametros[i][1] = "0";
                            parametros[i][2] = "0";
                            parametros[i][3] = "0";
                            parametros[i][4] = "0";
                            parametros[i][5] = "0";
                            parametros[i][6] = "0";
                            break;
                        }
                    }
                }
                else if (lista_ == 7)
                {
                    dependency.AlertShow("Não é possível adicionar mais eventos");
                }
            }
            catch {}
        }
        private void Lista_eventos_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            try
            {
                // Tracks the centred card; the counter the user sees is one-based.
                posicao_lista = e.CenterItemIndex;

                Posicoes.Text = (posicao_lista + 1).ToString();
            }
            catch{}
        }
        /// <summary>
        /// Saves the schedule: it shows a busy popup, starts the send, waits five seconds, then
        /// reads confirma_parametros. formata_envio is async void and is not awaited, so only a
        /// reply that finished within those five seconds counts as success. On success the popup
        /// and this modal page close. On failure an error popup shows for one second. Either way
        /// the flag is reset so the next attempt starts from false.
        /// </summary>
        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            iPlataform salva_dependecy = DependencyService.Get<iPlataform>();

            await PopupNavigation.Instance.PushAsync(new PopUpindicator("", false), true);
            formata_envio();
            ViewModelControle.flag_preHeat = false;
            await Task.Delay(5000);

            if (confirma_parametros == true)
            {
                // Pops only when the stack is non-empty, so nothing is popped if the busy popup is
                // already gone.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                await Navigation.PopModalAsync();
                confirma_parametros = false;

                salva_dependecy.AlertShow("Eventos salvos com sucesso!");
            }
            else
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                await PopupNavigation.Instance.PushAsync(new PopUpindicator("Falha ao salvar os eventos!", true), true);
                await Task.Delay(1000);
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                confirma_parametros = false;
            }
        }
        /// <summary>
        /// Builds the device request from the sliders and the used parametros rows, sends it, and
        /// sets confirma_parametros to whether the reply contains the same parameters. Temperatures
        /// go as tenths of a degree, and the delta is sent twice. Example: switch-off 60, switch-on
        /// 55 and one event from 06:30 to 07:00, repetition 9, switched on, give
        /// pre_heat_set_params/600/50/50/6,3,9,t1;7,0,9,t2,1; and the reply must contain that text
        /// without the final semicolon. Any exception, such as a missing reply, leaves the flag
        /// unchanged.
        /// </summary>
        private async void formata_envio()
        {
            // Slider values are truncated to whole degrees before subtracting; 60.7 and 55.2 give
            // 60 - 55 = 5.
            delta_temp = (int)SliderTemperaturaDesliga.Value - (int)SliderTemperaturaLiga.Value;
            int i = 0;
            try
            {
                string return_formato = null;

                for (i = 0 ; i < parametros.Length; i++)
                {
                    // Each used row yields a start segment tagged t1 and an end segment tagged t2
                    // that also carries the switch state. Both segments repeat the repetition
                    // value.
                    if (parametros[i][0] != null)
                    {
                        return_formato += parametros[i][1] + "," + parametros[i][2] + "," + parametros[i][5] + ",t1;" + parametros[i][3] + "," + parametros[i][4] + "," + parametros[i][5] + ",t2," + parametros[i][6] + ";";
                    }
                }

                // With no events, a fixed placeholder pair is sent. If Eventos_salvos reads it
                // back in this form, start and end both parse as 0:0 and no card is added.
                if (return_formato == null)
                {
                    return_formato = "0,0,9,t1;0,0,9,t2,0;";
                }

                string[] envio_eventos = await ClientESP.Current._getESP($"pre_heat_set_params/{(int)SliderTemperaturaDesliga.Value * 10}/{delta_temp * 10}/{delta_temp * 10}/{return_formato}");

                // The trailing semicolon is dropped only for the comparison; the request already
                // went out with it.
                return_formato = return_formato.Remove(return_formato.Length - 1);

                if (envio_eventos[0].Contains($"{((int)SliderTemperaturaDesliga.Value * 10)}/{(delta_temp * 10)}/{(delta_temp * 10)}/{return_formato}"))
                {
                    confirma_parametros = true;
                }
                else
                {
                    confirma_parametros = false;
                }
            }
            catch {}
        }
        /// <summary>
        /// Parses ViewModelControle.Eventos_pre_heat into cards, slider values and parametros rows.
        /// Segments are split on semicolons and taken in pairs, start then end. The first start
        /// segment also carries a slash-separated prefix of switch-off and delta in tenths,
        /// followed by the start hour. Example: "600/50/50/6,3,9,t1;7,0,9,t2,1;" sets switch-off 60
        /// and switch-on 55, and adds a card from 06:30 to 07:00 with picker index 8 and the switch
        /// on. A parse error stops loading and clears evento_salvo.
        /// </summary>
        public void Eventos_salvos()
        {
            evento_salvo = true;
            string[] Eventos_salvos = null;
            string[] campos_inicio = null;
            string[] campos_temperatura = null;
            string[] campos_fim = null;
            string d1 = "0:0";
            string d2 = "0:0";

            // Ids restart at zero, matching the empty list the constructor has just bound.
            auto_id = 0;
            try
            {
                if (ViewModelControle.Eventos_pre_heat != null)
                    Eventos_salvos = ViewModelControle.Eventos_pre_heat.Split(';');

                if (Eventos_salvos != null && Eventos_salvos.Length != 0)
                {
                    // The loop stops before the last segment. With a trailing semicolon the split
                    // ends in an empty element, so each start/end pair is visited once. Example:
                    // four segments plus the empty one give i = 0 and i = 2.
                    for (int i = 0; i < Eventos_salvos.Length - 1; i += 2) // pula de dois em dois
                    {
                        if (Eventos_salvos[i] != null)
                        {
                            if (i == 0)
                            {
                                campos_inicio = Eventos_salvos[i].Split(',');

                                if (campos_inicio != null)
                                    campos_temperatura = campos_inicio[0].Split('/');

                                if (campos_temperatura != null)
                                {
                                    int value1 = int.Parse(campos_temperatura[0]) / 10;
                                    delta_temp = int.Parse(campos_temperatura[1]) / 10;

                                    // A saved switch-off above the heater limit is lowered to one
                                    // under the limit, and switch-on follows at the same delta. A
                                    // saved switch-off of 0 leaves the sliders as they are.
                                    // Example: limit 70, saved 80 and delta 5 give 69 and 64.
                                    if (value1 != 0 && value1 <= ViewModelControle.Temp_aquecedor_)
                                    {
                                        Temperatura_Desliga.Text = value1.ToString();
                                        Temperatura_Liga.Text = (value1 - delta_temp).ToString();
                                        SliderTemperaturaLiga.Value = double.Parse(Temperatura_Liga.Text);
                                        SliderTemperaturaDesliga.Value = double.Parse(Temperatura_Desliga.Text);
                                    }
                                    else if (value1 > ViewModelControle.Temp_aquecedor_)
                                    {
                                        Temperatura_Desliga.Text = (ViewModelControle.Temp_aquecedor_ - 1).ToString();
                                        Temperatura_Liga.Text = (int.Parse(Temperatura_Desliga.Text) - delta_temp).ToString();
                                        SliderTemperaturaLiga.Value = double.Parse(Temperatura_Liga.Text);
                                        SliderTemperaturaDesliga.Value = double.Parse(Temperatura_Desliga.Text);
                                    }
                                }
                            }
                            else
                            {
                                campos_inicio = Eventos_salvos[i].Split(',');
                            }
                        }
                        if (Eventos_salvos.Length >= (i + 1))
                        if (Eventos_salvos[i + 1] != null)
                            campos_fim = Eventos_salvos[i + 1].Split(',');

                        if (campos_inicio.Length != 0)
                        {
                            if (i == 0)
                            {
                                // For the first pair, the start hour is the fourth slash field,
                                // because the first comma field also holds the temperature prefix.
                                // Minutes are stored in tens and multiplied back: fields
                                // 600/50/50/6 and 3 give 6:30.
                                d1 = $"{campos_temperatura[3]}:{(int.Parse(campos_inicio[1]) * 10)}";
                            }
                            else
                            {
                                d1 = $"{campos_inicio[0]}:{(int.Parse(campos_inicio[1]) * 10)}";
                            }
                        }
                        if (campos_fim.Length != 0)
                        {
                            d2 = $"{campos_fim[0]}:{(int.Parse(campos_fim[1]) * 10)}";

                        }

                        // The switch state is the fifth field of the end segment; any value other
                        // than "1" leaves it off.
                        bool verif_switch = false;
                        if (campos_fim.Length > 3)
                        {
                            switch (campos_fim[4])
                            {
                                case "0":
                                    verif_switch = false;
                                    break;
                                case "1":
                                    verif_switch = true;
                                    break;
                            }
                        }
                        // A pair whose start and end both read 0:0 adds no card and takes no row.
                        if (d1 != "0:0" || d2 != "0:0")
                        {
                            try
                            {
                                // The saved repetition is the picker index plus one, so one is
                                // subtracted for the binding. A failure here is swallowed and the
                                // row below is still filled.
                                ListaEventos.Add(new EventoCadastrado { Id_evento = auto_id.ToString(), H1_inicio = TimeSpan.Parse(d1), H1_fim = TimeSpan.Parse(d2), Repeticao = int.Parse(campos_inicio[2]) - 1, switch_ = verif_switch });
                            }
                            catch (Exception){}

                            for (int j = 0; j < parametros.Length; j++)
                            {
                                if (parametros[j][0] == null)
                                {
                                    string[] sub_valeu = new string[4];

                                    // While auto_id is 0, the start hour again comes from the
                                    // fourth slash field of the prefixed first field. Otherwise
                                    // the first comma field is the hour itself, placed at index 3
                                    // so the same line below reads it.
                                    if (auto_id == 0 && campos_inicio[0] != null)
                                    {
                                        sub_valeu = campos_inicio[0].Split('/');
                                    }
                                    else
                                    {
                                        sub_valeu[3] = campos_inicio[0];
                                    }

                                    // The row id equals the card's Id_evento, since auto_id is
                                    // incremented only here.
                                    parametros[j][0] = auto_id++.ToString();
                                    if (sub_valeu.Length > 2)
                                        parametros[j][1] = sub_valeu[3];
                                    parametros[j][2] = campos_inicio[1];
                                    parametros[j][3] = campos_fim[0];
                                    parametros[j][4] = campos_fim[1];
                                    parametros[j][5] = campos_inicio[2];
                                    parametros[j][6] = campos_fim[4];
                                    break;
                                }
                            }
                        }
                    }
                    // The counters show the total and put the position on the first card when
                    // there is one.
                    Maximo.Text = ListaEventos.Count.ToString();
                    if (ListaEventos.Count > 0)
                    {
                        Posicoes.Text = "1";
                    }
                    Lista_eventos.ItemsSource = ListaEventos;
                }
                evento_salvo = false;
            }
            catch (Exception){evento_salvo = false;}
        }

        /// <summary>
        /// Clears the pre-heat flag and returns true, which consumes the hardware back press so the
        /// page stays open; Button_Clicked is the path that closes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            ViewModelControle.flag_preHeat = false;

            return true;
        }

        /// <summary>
        /// Closes the modal page without saving, clearing the pre-heat flag first.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            ViewModelControle.flag_preHeat = false;
            await Navigation.PopModalAsync();
        }
        protected override async void OnAppearing()
        {
        }

        /// <summary>
        /// Builds in code the card for each event: start and end time pickers, a repetition picker,
        /// a delete button and a switch, each bound to EventoCadastrado properties. Every control
        /// also binds AutomationId to Id_evento, which is how the page's handlers map a control to
        /// its parametros row. root must be set before LoadDataTemplate, since the handlers are
        /// attached through it.
        /// </summary>
        private sealed class TemplateEvento
        {
            internal PreHeat root;

            /// <summary>
            /// OnPlatform&lt;string&gt; converts to the value for the running platform when
            /// returned as a string, so each control gets the iOS or the Android font name.
            /// </summary>
            static string FontePlataforma()
            {
                var fonte = new OnPlatform<string>();
                fonte.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Neue Haas Grotesk Display Pro" });
                fonte.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "HaasGrotDisp-45Light.otf#Neue Haas Grotesk Display Pro" });
                return fonte;
            }

            internal object LoadDataTemplate()
            {
                var layoutItem = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 0, 15, 15)
                };
                // Each card gets its own name scope, so the registered control names do not clash
                // between cards.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layoutItem, nameScope);

                var frame = new Frame
                {
                    Margin = new Thickness(15, 0, 15, 15),
                    BackgroundColor = Color.White,
                    BorderColor = Color.FromRgb(207, 0, 14),
                    CornerRadius = 10,
                    HasShadow = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                var conteudo = new StackLayout();

                var lblHorario = new Label
                {
                    Text = "Horário de Funcionamento:",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = FontePlataforma()
                };
                conteudo.Children.Add(lblHorario);

                var stackHorario = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 10,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                var lblDas = new Label
                {
                    Text = "Das: ",
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = FontePlataforma()
                };
                stackHorario.Children.Add(lblDas);

                var H1_init = new TimePicker
                {
                    StyleId = "H1_init",
                    FontSize = 16,
                    TextColor = Color.Black,
                    Format = "HH:mm",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                ((INameScope)nameScope).RegisterName("H1_init", H1_init);
                // Snapping to ten minutes is hooked to SizeChanged rather than to a time change.
                H1_init.SizeChanged += root.H1_init_SizeChanged;
                H1_init.SetBinding(Element.AutomationIdProperty, "Id_evento");
                H1_init.SetBinding(TimePicker.TimeProperty, "H1_inicio");
                H1_init.FontFamily = FontePlataforma();
                stackHorario.Children.Add(H1_init);

                var lblAs = new Label
                {
                    Text = "às",
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = FontePlataforma()
                };
                stackHorario.Children.Add(lblAs);

                var H1_end = new TimePicker
                {
                    StyleId = "H1_end",
                    FontSize = 16,
                    TextColor = Color.Black,
                    Format = "HH:mm",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                ((INameScope)nameScope).RegisterName("H1_end", H1_end);
                H1_end.SetBinding(Element.AutomationIdProperty, "Id_evento");
                H1_end.SetBinding(TimePicker.TimeProperty, "H1_fim");
                H1_end.SizeChanged += root.H1_end_SizeChanged;
                H1_end.FontFamily = FontePlataforma();
                stackHorario.Children.Add(H1_end);

                conteudo.Children.Add(stackHorario);

                var stackRepetir = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                var lblRepetir = new Label
                {
                    Text = "Repetir: ",
                    TextColor = Color.Black,
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = FontePlataforma()
                };
                stackRepetir.Children.Add(lblRepetir);

                var Dias_da_semana = new Picker
                {
                    StyleId = "Dias_da_semana",
                    Title = "Selecionar dias",
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill
                };
                ((INameScope)nameScope).RegisterName("Dias_da_semana", Dias_da_semana);
                Dias_da_semana.SetBinding(Element.AutomationIdProperty, "Id_evento");
                Dias_da_semana.SelectedIndexChanged += root.Dias_da_semana_SelectedIndexChanged;
                Dias_da_semana.SetBinding(Picker.SelectedIndexProperty, "Repeticao");
                Dias_da_semana.FontFamily = FontePlataforma();
                // Item order fixes the meaning of the stored repetition: the index plus one is
                // saved, and the saved value minus one is restored.
                Dias_da_semana.Items.Add("Segunda-feira");
                Dias_da_semana.Items.Add("Terça-feira");
                Dias_da_semana.Items.Add("Quarta-feira");
                Dias_da_semana.Items.Add("Quinta-feira");
                Dias_da_semana.Items.Add("Sexta-feira");
                Dias_da_semana.Items.Add("Sábado");
                Dias_da_semana.Items.Add("Domingo");
                Dias_da_semana.Items.Add("Todos os dias da semana");
                Dias_da_semana.Items.Add("Segunda a sexta");
                Dias_da_semana.Items.Add("Segunda a sábado");
                Dias_da_semana.Items.Add("Sábado e domingo");
                stackRepetir.Children.Add(Dias_da_semana);

                conteudo.Children.Add(stackRepetir);

                var gridAcoes = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                gridAcoes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridAcoes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridAcoes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var stackExcluir = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // Delete sits in the stretching left column and the switch in the auto-sized right
                // column.
                Grid.SetColumn(stackExcluir, 0);

                var Excluir = new ImageButton
                {
                    StyleId = "Excluir",
                    Source = "Excluir.png",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                ((INameScope)nameScope).RegisterName("Excluir", Excluir);
                Excluir.SetBinding(Element.AutomationIdProperty, "Id_evento");
                Excluir.Clicked += root.Excluir_Clicked;
                stackExcluir.Children.Add(Excluir);
                gridAcoes.Children.Add(stackExcluir);

                var stackSwitch = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stackSwitch, 1);

                var _switch = new Xamarin.Forms.Switch
                {
                    StyleId = "_switch",
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                ((INameScope)nameScope).RegisterName("_switch", _switch);
                _switch.Toggled += root._switch_Toggled;
                _switch.SetBinding(Element.AutomationIdProperty, "Id_evento");
                _switch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "switch_");
                _switch.OnColor = Color.Green;
                _switch.ThumbColor = Color.White;
                stackSwitch.Children.Add(_switch);
                gridAcoes.Children.Add(stackSwitch);

                conteudo.Children.Add(gridAcoes);

                frame.Content = conteudo;
                layoutItem.Children.Add(frame);
                return layoutItem;
            }
        }

        /// <summary>
        /// Ignored during loading. Keeps switch-off above switch-on: if switch-off is dragged to or
        /// below switch-on, switch-on moves to one below it. Example: with switch-on at 55,
        /// dragging switch-off to 50 moves switch-on to 49. A switch-on value of 20 or less is
        /// shown as 20, while the slider value stays as it is.
        /// </summary>
        private void SliderTemperaturaDesliga_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!evento_salvo)
            {
                int converte_valeu = (int)e.NewValue;
                Temperatura_Desliga.Text = converte_valeu.ToString();

                if (converte_valeu <= SliderTemperaturaLiga.Value)
                {
                    Temperatura_Liga.Text = (converte_valeu - 1).ToString();
                    // This fires SliderTemperaturaLiga_ValueChanged, whose raise does not trigger
                    // because the new value is below switch-off.
                    SliderTemperaturaLiga.Value = converte_valeu - 1;
                }

                if (SliderTemperaturaLiga.Value <= 20)
                {
                    Temperatura_Liga.Text = "20";
                }
            }
        }
        /// <summary>
        /// Ignored during loading; otherwise mirrors the switch-on slider into its label.
        /// </summary>
        private void SliderTemperaturaLiga_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!evento_salvo)
            {
                int converte_valeu = (int)e.NewValue;
                Temperatura_Liga.Text = converte_valeu.ToString();

                if (converte_valeu <= 20)
                {
                    Temperatura_Liga.Text = "20";
                }

                Temperatura_Liga.Text = converte_valeu.ToString();
                // Pushing switch-on to or past switch-off raises switch-off to one above it.
                if (converte_valeu >= SliderTemperaturaDesliga.Value)
                {
                    // This fires SliderTemperaturaDesliga_ValueChanged, which only updates its
                    // label because the new value is above switch-on. The constructor caps
                    // switch-on one below switch-off, so the raised value fits when the heater
                    // limit exceeds 20.
                    SliderTemperaturaDesliga.Value = converte_valeu + 1;
                }
            }
        }
    }
}
