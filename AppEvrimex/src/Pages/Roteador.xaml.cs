using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AppEvrimex.Pages
{
    /// <summary>
    /// Roteador Page, responsável por apresentar e configurar o roteador entre aquecedor e internet
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roteador : ContentPage
    {
        /// <summary>
        /// Esta função implementa o evento que acontece quando a página é mostrada, reiniciando a flag de conexão do painel.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance, including returns to this page, so the panel connection
            // flag starts false.
            ViewModelAP.flag_panel_connection_android_q = false;
        }
        /// <summary>
        /// Implementa o evento que acontece quando a página é fechada
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }
        /// <summary>
        /// Construtor da página Roteador
        /// </summary>
        public Roteador(string _LastPageRot)
        {
            InitializeComponent();
            // A new view model per page instance, so password text and visibility never carry
            // over.
            this.BindingContext = new ViewModelRoteador();
            // Only the "ApToROT" entry path shows "ETAPA 3/3"; any other value keeps the XAML
            // default "Etapa 5/5", so a new caller must pass that exact string to get the shorter
            // count.
            if (_LastPageRot == "ApToROT") label_etapa_ro.Text = "ETAPA 3/3";
        }
    }
}
