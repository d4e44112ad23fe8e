/*
 * Asks the heater once for its usage history and lists one entry per bath, or a notice when there
 * is none or no answer. Carregar runs from the constructor without being awaited, so the list
 * fills in after the page shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppEvrimex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// The heater's usage history. "historico_uso" answers one record per bath, newest first,
    /// as "tempo,temperatura,volume,energia" separated by ';'.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Histórico : ContentPage
    {
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public Histórico()
        {
            InitializeComponent();
            Carregar();
        }

        async void Carregar()
        {
            // Get_params gives null when the heater doesn't answer, never an older status line.
            string resposta = await ClientESP.Current.Get_params("historico_uso");
            var lista = new List<HistoricoModel>();
            if (resposta != null)
            {
                foreach (string registro in resposta.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] campos = registro.Split(',');
                    // Each record has four fields: "12,38,20,0.5" gives Tempo "12", Temperatura
                    // 38, Volume 20 and Energia 0.5. The invariant culture keeps '.' as the
                    // decimal point whatever the phone's language; fewer fields or a non-number
                    // throws.
                    lista.Add(new HistoricoModel { Tempo = campos[0], Temperatura = int.Parse(campos[1]), Volume = int.Parse(campos[2]), Energia = float.Parse(campos[3], CultureInfo.InvariantCulture) });
                }
            }
            ListaHistorico.ItemsSource = lista;
            label_aviso.Text = resposta == null ? "O aquecedor não respondeu." : "Nenhum uso registrado.";
            label_aviso.IsVisible = lista.Count == 0;
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
