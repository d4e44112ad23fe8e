namespace AppEvrimex.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    
    
    public partial class PreHeat : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Builds the page in code. Named fields are created and registered before the layout uses
        /// them, and an existing name scope is reused. On iOS the page gets 20 units of top
        /// padding.
        /// </summary>
        private void InitializeComponent() {
            string mediumFont = PlatformFont("Neue Haas Grotesk Display Pro", "HaasGrotDisp-65Medium.otf#Neue Haas Grotesk Display Pro");
            string lightFont = PlatformFont("Neue Haas Grotesk Display Pro", "HaasGrotDisp-45Light.otf#Neue Haas Grotesk Display Pro");
            string digitalFont = PlatformFont("Digital SF", "quar.ttf#Digital SF");
            Color buttonColor = Color.FromRgb(202, 189, 194);

            Temperatura_Liga = new Label();
            TemperaturaAtual = new Label();
            Temperatura_Desliga = new Label();
            SliderTemperaturaLiga = new Slider();
            SliderTemperaturaDesliga = new Slider();
            Posicoes = new Label();
            Maximo = new Label();
            Adicionar = new Button();
            Lista_eventos = new CarouselView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "Temperatura_Liga", Temperatura_Liga);
            RegisterElementName(nameScope, "TemperaturaAtual", TemperaturaAtual);
            RegisterElementName(nameScope, "Temperatura_Desliga", Temperatura_Desliga);
            RegisterElementName(nameScope, "SliderTemperaturaLiga", SliderTemperaturaLiga);
            RegisterElementName(nameScope, "SliderTemperaturaDesliga", SliderTemperaturaDesliga);
            RegisterElementName(nameScope, "Posicoes", Posicoes);
            RegisterElementName(nameScope, "Maximo", Maximo);
            RegisterElementName(nameScope, "Adicionar", Adicionar);
            RegisterElementName(nameScope, "Lista_eventos", Lista_eventos);

            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : default(Thickness);

            RelativeLayout root = new RelativeLayout();

            Image background = new Image {
                Source = ImageSource.FromFile("fundo.jpg"),
            };
            RelativeLayout.SetWidthConstraint(background, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(background, Constraint.RelativeToParent(parent => parent.Height));
            background.Aspect = Aspect.AspectFill;
            ((System.Collections.Generic.ICollection<View>)root.Children).Add(background);

            ScrollView scroll = new ScrollView();
            RelativeLayout.SetWidthConstraint(scroll, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(scroll, Constraint.RelativeToParent(parent => parent.Height));

            StackLayout content = new StackLayout();
            RelativeLayout.SetWidthConstraint(content, Constraint.RelativeToParent(parent => parent.Width));
            RelativeLayout.SetHeightConstraint(content, Constraint.RelativeToParent(parent => parent.Height));
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            content.Spacing = 0;

            StackLayout header = new StackLayout {
                BackgroundColor = Color.FromRgb(206, 204, 190),
                HeightRequest = 50,
                Padding = new Thickness(25, 0, 0, 0),
            };
            header.Children.Add(new Label {
                Text = "Eventos Programados",
                TextColor = Color.Black,
                FontSize = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontFamily = mediumFont,
            });
            content.Children.Add(header);

            StackLayout buttons = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                HeightRequest = 60,
                Spacing = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            Button backButton = new Button {
                Margin = new Thickness(5, 0, 0, 0),
            };
            backButton.Clicked += Button_Clicked;
            StyleActionButton(backButton, "Voltar", LayoutOptions.Start, buttonColor, mediumFont);
            buttons.Children.Add(backButton);
            Button saveButton = new Button {
                Margin = new Thickness(0, 0, 5, 0),
            };
            saveButton.Clicked += ImageButton_Clicked;
            StyleActionButton(saveButton, "Salvar", LayoutOptions.EndAndExpand, buttonColor, mediumFont);
            buttons.Children.Add(saveButton);
            content.Children.Add(buttons);

            StackLayout temperatures = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 10, 0),
            };

            StackLayout onStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            onStack.Children.Add(CreateCaption("Temp.               Liga", mediumFont));
            StyleTemperatureLabel(Temperatura_Liga, digitalFont);
            onStack.Children.Add(Temperatura_Liga);
            temperatures.Children.Add(CreateTemperatureFrame(onStack));

            StackLayout currentStack = CreateCenteredStack();
            currentStack.Children.Add(CreateCaption("Temp. Aquecedor", mediumFont));
            StyleTemperatureLabel(TemperaturaAtual, digitalFont);
            currentStack.Children.Add(TemperaturaAtual);
            temperatures.Children.Add(CreateTemperatureFrame(currentStack));

            StackLayout offStack = CreateCenteredStack();
            offStack.Children.Add(CreateCaption("Temp.    Desliga", mediumFont));
            StyleTemperatureLabel(Temperatura_Desliga, digitalFont);
            offStack.Children.Add(Temperatura_Desliga);
            temperatures.Children.Add(CreateTemperatureFrame(offStack));

            content.Children.Add(temperatures);

            StackLayout sliders = new StackLayout {
                Margin = new Thickness(10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            StyleTemperatureSlider(SliderTemperaturaLiga);
            SliderTemperaturaLiga.ValueChanged += SliderTemperaturaLiga_ValueChanged;
            sliders.Children.Add(SliderTemperaturaLiga);
            StyleTemperatureSlider(SliderTemperaturaDesliga);
            SliderTemperaturaDesliga.ValueChanged += SliderTemperaturaDesliga_ValueChanged;
            sliders.Children.Add(SliderTemperaturaDesliga);
            content.Children.Add(sliders);

            StackLayout positions = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(10, 0, 10, 0),
            };
            Posicoes.Text = "0";
            Posicoes.FontSize = 18;
            Posicoes.VerticalTextAlignment = TextAlignment.Center;
            Posicoes.VerticalOptions = LayoutOptions.Center;
            Posicoes.HorizontalOptions = LayoutOptions.Start;
            Posicoes.FontFamily = lightFont;
            positions.Children.Add(Posicoes);
            positions.Children.Add(new Label {
                Text = "/",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = lightFont,
            });
            Maximo.Text = "0";
            Maximo.FontSize = 18;
            Maximo.VerticalTextAlignment = TextAlignment.Center;
            Maximo.VerticalOptions = LayoutOptions.Center;
            Maximo.FontFamily = lightFont;
            positions.Children.Add(Maximo);
            Adicionar.Text = "+";
            Adicionar.FontSize = 16;
            Adicionar.TextColor = Color.Black;
            Adicionar.FontAttributes = FontAttributes.Bold;
            Adicionar.WidthRequest = 50;
            Adicionar.Clicked += Adicionar_Clicked;
            Adicionar.FontFamily = lightFont;
            positions.Children.Add(Adicionar);
            content.Children.Add(positions);

            Lista_eventos.BackgroundColor = Color.Transparent;
            Lista_eventos.VerticalOptions = LayoutOptions.FillAndExpand;
            Lista_eventos.HorizontalOptions = LayoutOptions.Center;
            Lista_eventos.HeightRequest = 225;
            Lista_eventos.Margin = new Thickness(10, 10, 10, 10);
            Lista_eventos.Scrolled += Lista_eventos_Scrolled;
            Lista_eventos.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            TemplateEvento itemTemplateLoader = new TemplateEvento();
            DataTemplate itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.root = this;
            Lista_eventos.ItemTemplate = itemTemplate;
            content.Children.Add(Lista_eventos);

            scroll.Content = content;
            ((System.Collections.Generic.ICollection<View>)root.Children).Add(scroll);
            Content = root;
        }

        /// <summary>
        /// Returns the family name on iOS and the "file#family" form on Android. Other platforms
        /// get null, which leaves the default font.
        /// </summary>
        private static string PlatformFont(string iOSFont, string androidFont) {
            if (Device.RuntimePlatform == Device.iOS) {
                return iOSFont;
            }
            if (Device.RuntimePlatform == Device.Android) {
                return androidFont;
            }
            return null;
        }

        /// <summary>
        /// Registers the name for lookup and fills StyleId only when it is unset, so an existing
        /// StyleId is kept.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Scale 0.8 shrinks the button as drawn, not the 125-unit width it takes in the layout.
        /// </summary>
        private static void StyleActionButton(Button button, string text, LayoutOptions horizontalOptions, Color backgroundColor, string fontFamily) {
            button.Scale = 0.8;
            button.Text = text;
            button.TextColor = Color.Black;
            button.HorizontalOptions = horizontalOptions;
            button.BorderWidth = 5;
            button.CornerRadius = 10;
            button.BorderColor = Color.White;
            button.BackgroundColor = backgroundColor;
            button.FontAttributes = FontAttributes.Bold;
            button.WidthRequest = 125;
            button.FontFamily = fontFamily;
        }

        /// <summary>
        /// Three of these sit side by side and request 3 × (150 + 2 × 10) = 510 units of width.
        /// </summary>
        private static Frame CreateTemperatureFrame(View content) {
            return new Frame {
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                BorderColor = Color.FromRgb(207, 0, 14),
                CornerRadius = 10f,
                HasShadow = true,
                WidthRequest = 150,
                Content = content,
            };
        }

        private static StackLayout CreateCenteredStack() {
            return new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 10,
            };
        }

        private static Label CreateCaption(string text, string fontFamily) {
            return new Label {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = text,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                FontFamily = fontFamily,
            };
        }

        private static void StyleTemperatureLabel(Label label, string fontFamily) {
            label.FontSize = 50;
            label.TextColor = Color.FromRgb(207, 0, 14);
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            label.FontFamily = fontFamily;
        }

        /// <summary>
        /// Maximum is set before Minimum, because Slider rejects a Minimum above the current
        /// Maximum (1 by default). Both sliders end up ranging from 20 to 60.
        /// </summary>
        private static void StyleTemperatureSlider(Slider slider) {
            slider.HorizontalOptions = LayoutOptions.FillAndExpand;
            slider.Maximum = 60;
            slider.Minimum = 20;
            slider.MaximumTrackColor = Color.Gray;
            slider.MinimumTrackColor = Color.Red;
        }
    }
}
