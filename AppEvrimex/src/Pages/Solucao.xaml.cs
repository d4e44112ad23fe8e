/*
 * Displays the title, code label and suggested fixes for one numeric error code, using fixed texts
 * stored in this page. The constructor fills the labels from the selected code and uses the
 * calling page name, "Falhas" or "Controle", to label and show the action button. That same name
 * decides what the action button and the hardware back button do later. From "Falhas" the page
 * goes on to a parameters page, carrying the texts it shows. From "Controle" it goes back by
 * replacing the main page with a new Detail.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Solucao : ContentPage
    {
        /// <summary>
        /// Calling page name; only "Falhas" and "Controle" change any behavior, and any other value
        /// leaves the button and back handling at their defaults.
        /// </summary>
        public string LastPage;
        private Detail Navigate_ => Application.Current.MainPage as Detail;
        /// <summary>
        /// Position passed in by the caller and handed unchanged to Parametros_falhas, so it must
        /// survive until the button is pressed.
        /// </summary>
        public int Posicao_erro;
        /// <summary>
        /// Reads the labels' current text rather than the fields, so a code the constructor did not
        /// match passes on whatever the XAML labels started with.
        /// </summary>
        public async void Btn_ok(System.Object sender, System.EventArgs e)
        {
            if (LastPage == "Falhas")
            {
                // The indicator popup goes up first, and every popup is cleared after the push is
                // started. The push itself is not awaited, so PopAllAsync runs as soon as
                // navigation begins.
                await PopupNavigation.Instance.PushAsync(new PopUpindicator(""), true);
                // Shared static flag on the view model, reset to false before the next page is
                // created.
                AppEvrimex.ViewModel.ViewModelControle.Stopbusc = false;
                _ = Navigation.PushAsync(new Parametros_falhas(valaueCodigo.Text, varTitulo.Text, varListaSolucoes.Text, Posicao_erro));
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            else
            {
                if (LastPage == "Controle")
                {
                    Application.Current.MainPage = new Detail();
                }
            }
        }

        /// <summary>
        /// Discards the current navigation stack by installing a fresh Detail as the root page.
        /// </summary>
        public void Btn_volta(System.Object sender, System.EventArgs e)
        {
            Application.Current.MainPage = new Detail();
        }
        /// <summary>
        /// Each title/solution pair is matched to one case of the constructor's switch. A new code
        /// needs both strings here and a matching case there.
        /// </summary>
        string Titulo_Erro_02 = "Uso contínuo por mais de 1 hora";
        string Solucao_Erro_02 = "- Fechar e abrir o fluxo de água novamente.";
        string Titulo_Erro_10 = "Dificuldade na exaustão";
        string Solucao_Erro_10 = "- Verificar possível obstrução no duto.\n\n- Solicitar limpeza no aquecedor.\n\n- Verificar tensão de alimentação do aquecedor.";
        string Titulo_Erro_11 = "Falta de gás";
        string Solucao_Erro_11 = "- Verificar registro de gás.\n\n- Verificar tomada de alimentação.\n\n- Entrar em contato com uma assistência.";
        string Titulo_Erro_12 = "Falta de gás em uso";
        string Solucao_Erro_12 = "- Verificar registro de gás.\n\n- Verificar tomada de alimentação.\n\n- Verificar ventilação do ambiente.\n\n- Entrar em contato com uma assistência.";
        string Titulo_Erro_14 = "Fusível de segurança (Superaquecimento)";
        string Solucao_Erro_14 = "- Verificar estanqueidade do duto de exaustão.\n\n- Verificar ventilação do ambiente.\n\n- Entrar em contato com uma assistência.";
        string Titulo_Erro_16 = "Alta temperatura de água (Superaquecimento)";
        string Solucao_Erro_16 = "- Entrar em contato com uma assistência.";
        string Titulo_Erro_32 = "Termistor - Leitura de saída da água";
        string Solucao_Erro_32 = "- Entrar em contato com uma assistência.";
        string Titulo_Erro_52 = "Válvula de gás ou placa eletrônica com problemas";
        string Solucao_Erro_52 = "- Verificar a tensão de alimentação.\n\n- Entrar em contato com uma assistência.";
        string Titulo_Erro_61 = "Ventoinha com funcionamento anormal";
        string Solucao_Erro_61 = "- Verificar a tensão de alimentação.\n\n- Acúmulo de resíduos / Sujeira.\n\n- Entrar em contato com uma assistência.";
        string Titulo_Erro_70 = "Placa eletrônica com problema";
        string Solucao_Erro_70 = "- Entrar em contato com uma assistência.";
        string Titulo_Erro_72 = "Sensor de chama com problema";
        string Solucao_Erro_72 = "- Entrar em contato com uma assistência.";

        /// <summary>
        /// For example, Solucao(3, 14, true, "Falhas") shows a visible "Detalhes" button, the title
        /// "Fusível de segurança (Superaquecimento)" and "Código 14", and it stores 3 for Btn_ok.
        /// </summary>
        public Solucao(int posicao_erro, int erro_selecionado, bool btn, string Page)
        {
            // Must run before any label or button is touched, because those controls are created
            // by the XAML load.
            InitializeComponent();

            LastPage = Page;
            Posicao_erro = posicao_erro;
            if (LastPage == "Falhas")
            {
                Btn_voltar.Text = "Detalhes";
                Btn_voltar.IsVisible = btn;
            }
            else
            {
                if (LastPage == "Controle")
                {
                    Btn_voltar.Text = "OK";
                    Btn_voltar.IsVisible = btn;
                }
            }
            // The switch has no default, so codes outside the eleven listed (for example 3) leave
            // all three labels with their XAML text.
            switch (erro_selecionado)
            {
                case 2:
                    varTitulo.Text = Titulo_Erro_02;
                    varListaSolucoes.Text = Solucao_Erro_02;
                    valaueCodigo.Text = "Código 2";
                    break;
                case 10:
                    varTitulo.Text = Titulo_Erro_10;
                    varListaSolucoes.Text = Solucao_Erro_10;
                    valaueCodigo.Text = "Código 10";
                    break;
                case 11:
                    varTitulo.Text = Titulo_Erro_11;
                    varListaSolucoes.Text = Solucao_Erro_11;
                    valaueCodigo.Text = "Código 11";
                    break;
                case 12:
                    varTitulo.Text = Titulo_Erro_12;
                    varListaSolucoes.Text = Solucao_Erro_12;
                    valaueCodigo.Text = "Código 12";
                    break;
                case 14:
                    varTitulo.Text = Titulo_Erro_14;
                    varListaSolucoes.Text = Solucao_Erro_14;
                    valaueCodigo.Text = "Código 14";
                    break;
                case 16:
                    varTitulo.Text = Titulo_Erro_16;
                    varListaSolucoes.Text = Solucao_Erro_16;
                    valaueCodigo.Text = "Código 16";
                    break;
                case 32:
                    varTitulo.Text = Titulo_Erro_32;
                    varListaSolucoes.Text = Solucao_Erro_32;
                    valaueCodigo.Text = "Código 32";
                    break;
                case 52:
                    varTitulo.Text = Titulo_Erro_52;
                    varListaSolucoes.Text = Solucao_Erro_52;
                    valaueCodigo.Text = "Código 52";
                    break;
                case 61:
                    varTitulo.Text = Titulo_Erro_61;
                    varListaSolucoes.Text = Solucao_Erro_61;
                    valaueCodigo.Text = "Código 61";
                    break;
                case 70:
                    varTitulo.Text = Titulo_Erro_70;
                    varListaSolucoes.Text = Solucao_Erro_70;
                    valaueCodigo.Text = "Código 70";
                    break;
                case 72:
                    varTitulo.Text = Titulo_Erro_72;
                    varListaSolucoes.Text = Solucao_Erro_72;
                    valaueCodigo.Text = "Código 72";
                    break;
            }


        }



        /// <summary>
        /// Returning true tells the platform the back press was handled, and false lets the normal
        /// back navigation happen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (LastPage == "Controle")
            {
                base.OnBackButtonPressed();
                // The modal pop is not awaited, and the main page is replaced straight after, so
                // the new Detail becomes the root whatever the pop's outcome.
                Navigation.PopModalAsync();
                Application.Current.MainPage = new Detail();
                return true;
            }
            else
            {
                // For "Falhas" and any other caller, the page defers to the standard back
                // behavior.
                base.OnBackButtonPressed();
                return false;
            }

        }

    }
}
