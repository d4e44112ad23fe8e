/*
 * Asks the heater once for its fault history and lists each code with its rank from the newest;
 * tapping one opens Solucao with that position and code. Carregar is started from the constructor
 * without being awaited, so the list fills in after the page shows.
 */
using System;
using System.Collections.Generic;
using AppEvrimex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// The heater's fault history. "historico_falhas" answers the fault codes newest first,
    /// separated by ';'; position n is also the n of "detalhes_erro/n".
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Erros : ContentPage
    {
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public Erros()
        {
            InitializeComponent();
            Carregar();
        }

        async void Carregar()
        {
            string resposta = await ClientESP.Current.Get_params("historico_falhas");
            var lista = new List<ErrorModel>();
            if (resposta != null)
            {
                // Empty entries are dropped, so "12;7;" gives two faults: "Falha mais recente",
                // then "2ª falha mais recente", because lista.Count is read before each Add.
                foreach (string codigo in resposta.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    lista.Add(new ErrorModel { CodigoErro = codigo, DescricaoErro = (lista.Count == 0 ? "Falha mais recente" : (lista.Count + 1) + "ª falha mais recente") });
            }
            ListaErros.ItemsSource = lista;
            label_aviso.Text = resposta == null ? "O aquecedor não respondeu." : "Nenhuma falha registrada.";
            // Shown only for an empty list; its text tells a missing answer apart from an empty
            // history.
            label_aviso.IsVisible = lista.Count == 0;
        }

        private async void ErroEscolhido(object sender, ItemTappedEventArgs e)
        {
            var erro = (ErrorModel)e.Item;
            await Navigation.PushAsync(new Solucao(e.ItemIndex, int.Parse(erro.CodigoErro), true, "Falhas"));
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
