/*
 * Builds the Controle page in code: a title bar plus a scrolling RelativeLayout whose controls sit
 * relative to the LED image and bind by property name to the binding context for commands,
 * visibility, temperature and images.
 */
namespace AppEvrimex.Pages {
    using Xamarin.Forms;
    
    
    public partial class Controle : global::Xamarin.Forms.ContentPage {

        /// <summary>
        /// imgLED_OFF must exist before any element constrained to it.
        /// </summary>
        private void InitializeComponent() {
            const string fonteTituloIOS = "Neue Haas Grotesk Display Pro";
            const string fonteTituloAndroid = "HaasGrotDisp-65Medium.otf#Neue Haas Grotesk Display Pro";
            double tamanhoPadrao = (double)Label.FontSizeProperty.DefaultValue;

            var barraTitulo = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };
            barraTitulo.Children.Add(new Image {
                Source = "Tolbar_Evrimex.png",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            });
            barraTitulo.Children.Add(new ImageButton {
                Margin = new Thickness(0, 0, 10, 0),
                Source = "Controle.jpg",
                Scale = 0.8
            });
            NavigationPage.SetTitleView(this, barraTitulo);

            var rolagem = new ScrollView {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var layout = new RelativeLayout {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layout.Children.Add(new Image { Source = "fundo.jpg", Aspect = Aspect.AspectFill },
                widthConstraint: Constraint.RelativeToParent(pai => pai.Width),
                heightConstraint: Constraint.RelativeToParent(pai => pai.Height));

            titulo = new StackLayout {
                HeightRequest = 50,
                BackgroundColor = Color.FromRgb(206, 204, 190),
                Padding = new Thickness(25, 0, 0, 0)
            };
            titulo.Children.Add(new Label {
                Text = "Controle",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = PorPlataforma(fonteTituloIOS, fonteTituloAndroid)
            });
            layout.Children.Add(titulo, widthConstraint: Constraint.RelativeToParent(pai => pai.Width));

            imgLED_OFF = new Image {
                Source = "LED_OFF.png",
                HeightRequest = 400,
                WidthRequest = 400
            };
            layout.Children.Add(imgLED_OFF,
                Constraint.RelativeToParent(pai => pai.Width * 0.5 - 198),
                Constraint.RelativeToView(titulo, (pai, vista) => vista.Height + 40));

            btn_Pre_heat = new StackLayout {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 300,
                IsVisible = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 10)
            };
            btn_Pre_heat.Children.Add(new Label {
                Text = "Pré-Aquecimento",
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = PorPlataforma(FontAttributes.Bold, FontAttributes.None),
                FontSize = PorPlataforma(16d, 16d, tamanhoPadrao),
                TextColor = Color.Black,
                FontFamily = PorPlataforma(fonteTituloIOS, fonteTituloAndroid)
            });

            var opcoes = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            var agendamento = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            var botaoAgendamento = new Button {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            botaoAgendamento.SetBinding(Button.CommandProperty, "Btn_Prog");
            botaoAgendamento.SetBinding(Button.ImageSourceProperty, "Image_agendamento");
            agendamento.Children.Add(botaoAgendamento);
            agendamento.Children.Add(new Label {
                Text = "Agendamento",
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = PorPlataforma(FontAttributes.Bold, FontAttributes.None),
                FontSize = PorPlataforma(14d, 14d, tamanhoPadrao),
                TextColor = Color.Black,
                FontFamily = PorPlataforma(fonteTituloIOS, fonteTituloAndroid)
            });
            opcoes.Children.Add(agendamento);

            var cicloUnico = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            Ciclo_unico = new Button {
                BackgroundColor = Color.Transparent,
                ImageSource = "ciclo_unico.png",
                HorizontalOptions = LayoutOptions.Center
            };
            Ciclo_unico.SetBinding(Button.CommandProperty, "Btn_ciclo_unico");
            Ciclo_unico.SetBinding(VisualElement.RotationProperty, "rote_ciclo");
            cicloUnico.Children.Add(Ciclo_unico);
            cicloUnico.Children.Add(new Label {
                Text = "Ciclo único",
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = PorPlataforma(FontAttributes.Bold, FontAttributes.None),
                FontSize = PorPlataforma(14d, 14d, tamanhoPadrao),
                TextColor = Color.Black,
                FontFamily = PorPlataforma(fonteTituloIOS, fonteTituloAndroid)
            });
            opcoes.Children.Add(cicloUnico);
            btn_Pre_heat.Children.Add(opcoes);

            layout.Children.Add(btn_Pre_heat,
                Constraint.RelativeToParent(pai => pai.Width * 0.5 - 150),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y));

            imgFireOFF = new Image {
                Source = "FireOFF.png",
                Scale = 1.1
            };
            layout.Children.Add(imgFireOFF,
                Constraint.RelativeToParent(pai => pai.Width * 0.11 - 2),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 16),
                Constraint.RelativeToParent(pai => pai.Width * 0.8));

            var chama = new Image {
                Source = "Fire.png",
                Scale = 1.1
            };
            chama.SetBinding(VisualElement.IsVisibleProperty, "Chama");
            layout.Children.Add(chama,
                Constraint.RelativeToParent(pai => pai.Width * 0.11 - 2),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 16),
                Constraint.RelativeToParent(pai => pai.Width * 0.8));

            var emUso = new Label {
                Text = "EM USO",
                TextColor = Color.White
            };
            emUso.SetBinding(VisualElement.IsVisibleProperty, "Chama");
            layout.Children.Add(emUso,
                Constraint.RelativeToParent(pai => pai.Width * 0.58),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 23),
                Constraint.RelativeToParent(pai => pai.Width * 0.8));

            var comandos = new StackLayout {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 308,
                HeightRequest = 195,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Vertical
            };
            var setas = new StackLayout {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 250,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            imgDOWN = new Button {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                Image = "DOWN.png",
                BackgroundColor = Color.Transparent
            };
            imgDOWN.SetBinding(Button.CommandProperty, "tempDOWN");
            setas.Children.Add(imgDOWN);
            imgUP = new Button {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Image = "UP.png",
                BackgroundColor = Color.Transparent
            };
            imgUP.SetBinding(Button.CommandProperty, "tempUP");
            setas.Children.Add(imgUP);
            comandos.Children.Add(setas);
            imgPOWER = new Button {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Image = "POWER.png",
                BackgroundColor = Color.Transparent
            };
            imgPOWER.SetBinding(Button.CommandProperty, "btnPOWER");
            comandos.Children.Add(imgPOWER);
            layout.Children.Add(comandos,
                Constraint.RelativeToParent(pai => pai.Width * 0.5 - 150),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 185));

            var temperatura = new StackLayout {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 308,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Vertical
            };
            Label_temp = new Label {
                FontSize = 100,
                TextColor = Color.FromRgb(29, 160, 96),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = PorPlataforma("Digital SF", "quar.ttf#Digital SF")
            };
            Label_temp.SetBinding(Label.TextProperty, "Temperatura");
            temperatura.Children.Add(Label_temp);
            layout.Children.Add(temperatura,
                Constraint.RelativeToParent(pai => pai.Width * 0.5 - 150),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 50));

            imgLock = new Button {
                BackgroundColor = Color.Transparent
            };
            imgLock.SetBinding(Button.ImageProperty, "Priority");
            imgLock.SetBinding(Button.CommandProperty, "btnPRIO");
            layout.Children.Add(imgLock,
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.X + 270),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + 325));

            AdicionarIndicador(layout, "E17.png", "E17_visible", 325);
            AdicionarIndicador(layout, "E21.png", "E21_visible", 325);
            AdicionarIndicador(layout, "E27.png", "E27_visible", 325);
            AdicionarIndicador(layout, "E33.png", "E33_visible", 325);
            AdicionarIndicador(layout, "E17TOP.png", "E171_visible", 315);
            AdicionarIndicador(layout, "E21TOP.png", "E211_visible", 315);
            AdicionarIndicador(layout, "E27TOP.png", "E271_visible", 315);
            AdicionarIndicador(layout, "E33TOP.png", "E331_visible", 315);

            rolagem.Content = layout;
            Content = rolagem;
        }

        private void AdicionarIndicador(RelativeLayout layout, string imagem, string visivel, double deslocamentoY) {
            var indicador = new Image { Source = imagem };
            indicador.SetBinding(VisualElement.IsVisibleProperty, visivel);
            layout.Children.Add(indicador,
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.X + 70),
                Constraint.RelativeToView(imgLED_OFF, (pai, vista) => vista.Y + deslocamentoY));
        }

        /// <summary>
        /// On platforms other than iOS and Android it returns padrao, which is default(T) when
        /// omitted.
        /// </summary>
        private static T PorPlataforma<T>(T iOS, T android, T padrao = default(T)) {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            return padrao;
        }
    }
}
