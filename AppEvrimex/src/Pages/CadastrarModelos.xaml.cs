using System;
using System.Collections.Generic;
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// "Meus produtos": the saved heaters. Choosing one makes it current and searches the LAN for
    /// it; adding one starts the setup again with the saved home network.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastrarModelos : ContentPage
    {
        /// <summary>
        /// Set while a new heater is being added, so the setup reuses the saved "SSID"/"PASS".
        /// </summary>
        public static bool new_model = false;
        private readonly List<string> Macs = new List<string>();
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public CadastrarModelos()
        {
            InitializeComponent();
            ModelosSalvos.Modelos_Salvos();
            var lista = new List<ModeloCadastrado>();
            for (int i = 0; i < ModelosSalvos.Mac_salvo.GetLength(0); i++)
            {
                string index = ModelosSalvos.Mac_salvo[i, 0], mac = ModelosSalvos.Mac_salvo[i, 1];
                if (index == null || mac == null) continue;
                lista.Add(new ModeloCadastrado { Modelo = ConverteModelos.Modelo_lista(int.Parse(index)), Index_modelo = index, IsVisible = mac == ModelosSalvos.Mac_atual });
                Macs.Add(mac);
            }
            ListaModelos.ItemsSource = lista;
            label_vazio.IsVisible = lista.Count == 0;
        }

        private void ModeloEscolhido(object sender, ItemTappedEventArgs e)
        {
            var modelo = (ModeloCadastrado)e.Item;
            string mac = Macs[e.ItemIndex];
            Preferences.Set("Modelos_salvos", modelo.Index_modelo + ";" + mac);
            ModelosSalvos.Mac_atual = mac;
            ModelosSalvos.Posicao_Modelo_atual = int.Parse(modelo.Index_modelo);
            ViewModelControle.Stopbusc = false;
            DependencyService.Get<iPlataform>().Find_ESP();
        }

        private void Adicionar_Clicked(object sender, EventArgs e)
        {
            new_model = true;
            Application.Current.MainPage = new NavigationPage(new ModelsChoice("Cadastrar"));
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
