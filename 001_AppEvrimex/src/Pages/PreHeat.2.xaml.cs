using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using AppEvrimex.Modelo;
using System.Data;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// One pre-heat schedule as read from the data table and written back as a JSON object.
    /// </summary>
    public class StrPreHeat
    {
        public int Id_Inst { get; set; }

        public int Id_Evento { get; set; }

        /// <summary>
        /// Read with Convert.ToInt32, so it holds the switch state as a number and not as a bool.
        /// </summary>
        public int Ligado { get; set; }

        public string H1_inicio { get; set; }

        public string H1_fim { get; set; }

        /// <summary>
        /// Index into the repeat list built in the card template, 0 to 10, from Segunda-feira to
        /// Sábado e domingo.
        /// </summary>
        public int Repeticao { get; set; }

        public bool log_m { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreHeat : ContentPage
    {

        public int CountData;
        public string Tempo_D1_inicio;
        public string Tempo_D1_fim;
        public int Tempo_repeticao;
        public int[] ArrayRepeticao;
        PersonalizaBarra pbarra = new PersonalizaBarra();

        public StrPreHeat[] ArrayOnOff;
        /// <summary>
        /// Fills ArrayOnOff with one entry per row of the stored pre-heat table, keeping row order.
        /// </summary>
        public void GetAllPreHeat()
        {
            this.IsBusy = true;
            int resultado;
            try
            {

                DataTable dtPreHeat = PreHeatModel.DsPreHeat.GetDataTable();
                // The array is sized to the row count before filling, so index i never goes past
                // its end. An empty table gives an empty array and not null.
                ArrayOnOff = new StrPreHeat[dtPreHeat.Rows.Count];
                int i = 0;
                foreach (DataRow ItemTableLogin in dtPreHeat.Rows)
                {
                    StrPreHeat _StrPreHeat = new StrPreHeat();
                    _StrPreHeat.Id_Inst = Convert.ToInt32(ItemTableLogin["Id_Inst"]);
                    _StrPreHeat.Id_Evento = Convert.ToInt32(ItemTableLogin["Id_Evento"]);
                    _StrPreHeat.Ligado = Convert.ToInt32(ItemTableLogin["Ligado"]);
                    _StrPreHeat.H1_inicio = ItemTableLogin["H1_inicio"].ToString();
                    _StrPreHeat.H1_fim = ItemTableLogin["H1_fim"].ToString();
                    _StrPreHeat.Repeticao = Convert.ToInt32(ItemTableLogin["Repeticao"]);
                    // Every loaded schedule starts with log_m false. It is not read from the
                    // table.
                    _StrPreHeat.log_m = false;
                    
                    ArrayOnOff[i] = _StrPreHeat;
                    i++;
                }
                this.IsBusy = false;
                resultado = 1;
            }
            catch
            {
                resultado = 0;
            }
            
        }

        /// <summary>
        /// Serializes ArrayOnOff to JSON by hand and passes it to PreHeatModel.SetAllPreHeat.
        /// </summary>
        public void GravarPreHeat()
        {
            this.IsBusy = true;
            int resultado;
                
                string gratis;
            try
            {
                // With no stored rows, the closing "}]}" goes on the last array element. If the
                // array is empty, only "{\"data\":[" is left, and that is what gets sent on.
                if (PreHeatModel.DsPreHeat.GetDataTable().Rows.Count == 0)
                {
                    gratis = "{\"data\":[";
                    for (int i = 0; i < ArrayOnOff.Length; i++)
                    {
                        if (i == ArrayOnOff.Length - 1)
                        {
                            // Values are concatenated into the JSON text without escaping, so each
                            // time string must not contain a quote or a backslash. log_m becomes
                            // the C# text True or False, in quotes.
                            gratis = gratis + "{\"Id_inst\":" + ArrayOnOff[i].Id_Inst + ",\"Id_evento\":" + ArrayOnOff[i].Id_Evento + ",\"Ligado\":" + ArrayOnOff[i].Ligado + ",\"H1_inicio\":\"" + ArrayOnOff[i].H1_inicio + "\",\"H1_fim\":\"" + ArrayOnOff[i].H1_fim + "\",\"Log_m\":\"" + ArrayOnOff[i].log_m + "\",\"Repeticao\":" + ArrayOnOff[i].Repeticao + "}]}";
                        }
                        else
                        {
                            gratis = gratis + "{\"Id_inst\":" + ArrayOnOff[i].Id_Inst + ",\"Id_evento\":" + ArrayOnOff[i].Id_Evento + ",\"Ligado\":" + ArrayOnOff[i].Ligado + ",\"H1_inicio\":\"" + ArrayOnOff[i].H1_inicio + "\",\"H1_fim\":\"" + ArrayOnOff[i].H1_fim + "\",\"Log_m\":\"" + ArrayOnOff[i].log_m + "\",\"Repeticao\":" + ArrayOnOff[i].Repeticao + "},";
                        }
                    }
                }
                else
                {
                    int count = 0;
                    gratis = "{\"data\":[";
                    foreach (StrPreHeat item in ArrayOnOff)
                    {
                        count++;
                        // The closing "}]}" is written only when the item count reaches one more
                        // than the number of stored rows, so the array is expected to hold exactly
                        // one entry beyond what was saved; with any other length the loop ends on
                        // the "}," branch.
                        if (count == PreHeatModel.DsPreHeat.GetDataTable().Rows.Count + 1)
                        {
                            // This branch writes Repeticao before Log_m, the reverse of the
                            // empty-table branch. Both produce the same keys, so the receiving
                            // side must read them by name and not by position.
                            gratis = gratis + "{\"Id_inst\":" + item.Id_Inst + ",\"Id_evento\":" + item.Id_Evento + ",\"Ligado\":" + item.Ligado + ",\"H1_inicio\":\"" + item.H1_inicio + "\",\"H1_fim\":\"" + item.H1_fim + "\",\"Repeticao\":" + item.Repeticao + ",\"Log_m\":\"" + item.log_m + "\"}]}";
                        }
                        else
                        {
                            gratis = gratis + "{\"Id_inst\":" + item.Id_Inst + ",\"Id_evento\":" + item.Id_Evento + ",\"Ligado\":" + item.Ligado + ",\"H1_inicio\":\"" + item.H1_inicio + "\",\"H1_fim\":\"" + item.H1_fim + "\",\"Repeticao\":" + item.Repeticao + ",\"Log_m\":\"" + item.log_m + "\"},";
                        }
                    }
                }

                System.Diagnostics.Debug.WriteLine(gratis);
                // The whole schedule list is sent as one JSON document of the form
                // {"data":[{...},{...}]}, each object holding Id_inst, Id_evento, Ligado,
                // H1_inicio, H1_fim, Repeticao and Log_m.
                PreHeatModel.SetAllPreHeat(gratis);
                this.IsBusy = false;
                resultado = 1;
            }
            catch(Exception ex)
            {
                resultado = 0;
            }
                        
        }
        public PreHeat()
        {
            InitializeComponent();
            pbarra.PersonalizaSO();
            SetTextLanguage();

            // Runs after InitializeComponent, so the XAML-defined elements exist before it is
            // called.
            switch_Loaded();
        }

        public void SetTextLanguage()
        {
        }
        protected override async void OnAppearing()
        {
        }

        public string loadData;

        bool teste = true;
        protected override bool OnBackButtonPressed()
        {
            // The flag is cleared before saving and set again before navigating, so a back press
            // that arrives while it is false returns false and is left to the default back
            // handling.
            if (teste == true)
            {
                teste = false;
                GravarPreHeat();
                Task.Delay(5000);
                teste = true;
                Back();
                // Returning true consumes the hardware back press. The page is closed through Back
                // instead.
                return true;
            }
            else
            {
                return teste;
            }
        }

        async Task Back()
        {
            // The page is closed only when it is the single modal on the stack. loadData is set
            // first, so it names this screen once the pop finishes.
            if (Navigation.ModalStack.Count == 1)
            {
                loadData = "PreHeat";
                await Navigation.PopModalAsync();
            }
        }

        private sealed partial class dt
        {
            /// <summary>
            /// The font is given per platform. Android refers to the bundled .otf file followed by
            /// the family name after '#', and iOS uses the family name alone.
            /// </summary>
            static string FontePlataforma()
            {
                var fonte = new OnPlatform<string>();
                fonte.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Neue Haas Grotesk Display Pro" });
                fonte.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "HaasGrotDisp-45Light.otf#Neue Haas Grotesk Display Pro" });
                return fonte;
            }

            /// <summary>
            /// Builds one schedule card. Each card gets its own NameScope, so the same control
            /// names can be registered again in every card without clashing.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layoutItem = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 0, 15, 15)
                };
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
                H1_init.SizeChanged += root.H1_init_SizeChanged;
                // AutomationId is bound to Id_evento on every interactive control, so the shared
                // handlers on root can tell which schedule raised the event.
                H1_init.SetBinding(Element.AutomationIdProperty, "Id_evento");
                // TimePicker.Time is a TimeSpan, so the bound H1_inicio value must convert to a
                // TimeSpan for the binding to apply.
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
                // The handler is attached before the binding and before the items are added, so it
                // can also run while the card is being set up and not only when the user picks a
                // day.
                Dias_da_semana.SelectedIndexChanged += root.Dias_da_semana_SelectedIndexChanged;
                // SelectedIndex is bound to Repeticao, so the order of the Items added below fixes
                // what each stored number means. Reordering or inserting items changes the meaning
                // of saved schedules.
                Dias_da_semana.SetBinding(Picker.SelectedIndexProperty, "Repeticao");
                Dias_da_semana.FontFamily = FontePlataforma();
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
                // The star column takes the remaining width for the delete button, and the auto
                // column keeps the switch at its natural size on the right.
                gridAcoes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridAcoes.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var stackExcluir = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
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

                var _switch2 = new Xamarin.Forms.Switch
                {
                    StyleId = "_switch2",
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                ((INameScope)nameScope).RegisterName("_switch2", _switch2);
                _switch2.Toggled += root._switch2_Toggled;
                _switch2.SetBinding(Element.AutomationIdProperty, "Id_evento");
                // The switch binds to "switch_", not to Ligado, so its on/off state comes from
                // whatever property of that name the bound item exposes.
                _switch2.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "switch_");
                _switch2.OnColor = Color.Green;
                _switch2.ThumbColor = Color.White;
                stackSwitch.Children.Add(_switch2);
                gridAcoes.Children.Add(stackSwitch);

                conteudo.Children.Add(gridAcoes);

                frame.Content = conteudo;
                layoutItem.Children.Add(frame);
                return layoutItem;
            }
        }
    }
}
