/*
 * Hosts the app's master-detail shell: the constructor shows a Controle page inside a
 * NavigationPage as the detail, and NavigateFromMenu swaps the detail for the page matching a menu
 * id. The switch builds each page on demand and stores it in MenuPages, which is cleared on every
 * swap, so the dictionary holds at most the page just built. After a swap the master menu is
 * hidden, with a short pause on Android.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;


namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detail : MasterDetailPage
    {
        /// <summary>
        /// Maps menu ids to the NavigationPage built for them; entries last only until the next
        /// swap clears the dictionary.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        /// <summary>
        /// The menu's names for the ids NavigateFromMenu switches on, as Model.MenuItem numbers them.
        /// </summary>
        public enum paginas
        {
            controle = Model.MenuItem.Controle,
            depuracao = Model.MenuItem.Depuracao,
            historico = Model.MenuItem.Uso,
            erros = Model.MenuItem.Falha,
            modelos = Model.MenuItem.Produtos,
            conviteConfig = Model.MenuItem.Convite,
            sobre = Model.MenuItem.Evrimex,
            termos = Model.MenuItem.Termos,
            atualizacao = Model.MenuItem.FirmwareUpdate,
            perfil = Model.MenuItem.Perfil
        }

        public Detail()
        {
            InitializeComponent();

            // Controle is the first detail page; note that the constructor does not record it in
            // MenuPages.
            Detail = new NavigationPage(new Controle()) { BarTextColor = Color.Black };
            MasterBehavior = MasterBehavior.SplitOnPortrait;
        }

        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                // An id with no case here, such as 8, adds nothing, so the indexer below throws
                // KeyNotFoundException.
                switch (id)
                {
                    case 0:
                        MenuPages.Add(id, new NavigationPage(new Controle()));
                        break;
                    case 1:
                        MenuPages.Add(id, new NavigationPage(new Depuração()));
                        break;
                    case 3:
                        MenuPages.Add(id, new NavigationPage(new Histórico()));
                        break;
                    case 4:
                        MenuPages.Add(id, new NavigationPage(new Erros()));
                        break;
                    case 5:
                        MenuPages.Add(id, new NavigationPage(new CadastrarModelos()));
                        break;
                    case 6:
                        MenuPages.Add(id, new NavigationPage(new ConviteGerar()));
                        break;
                    case 7:
                        MenuPages.Add(id, new NavigationPage(new Sobre()));
                        break;
                    case 9:
                        MenuPages.Add(id, new NavigationPage(new Termo("Menu")));
                        break;
                    case 2:
                        MenuPages.Add(id, new NavigationPage(new AutoTestePage()));
                        break;
                    case 10:
                        MenuPages.Add(id, new NavigationPage(new FirmwareUpdate()));
                        break;
                    case 11:
                        MenuPages.Add(id, new NavigationPage(new Perfil()));
                        break;
                    case 12:
                        MenuPages.Add(id, new NavigationPage(new PreHeat()));
                        break;
                }
            }


            var newPage = MenuPages[id];
            

            // This is a reference comparison, so a newly built page always differs from the
            // current detail.
            if (newPage != null && Detail != newPage)
            {
                // Clearing means every selection builds a fresh page; choosing id 3 twice creates
                // two separate Histórico instances.
                MenuPages.Clear();
                Detail = newPage;


                // Only Android waits 100 ms before the menu is hidden; other platforms hide it at
                // once.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }
    }
}
