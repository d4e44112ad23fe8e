using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// Terms of use. On a first start (origem null) accepting them leads to the model choice;
    /// from the menu ("Menu") the page only shows them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Termo : ContentPage
    {
        private readonly string Origem;
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public Termo(string origem)
        {
            InitializeComponent();
            Origem = origem;
            btnAceitar.IsVisible = origem == null;
            btnVoltar.IsVisible = origem != null;
        }

        private void btnAceitar_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new ModelsChoice("TermosPage"));
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            if (Origem != null)
                await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
