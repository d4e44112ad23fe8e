/*
 * Edits settings stored on a device reached through ClientESP: water and gas prices, the gas type,
 * a pair of bath modes, and two numeric timing fields. Creating the page starts an async read of
 * the device's "bus" data and fills the form from Preferences. When that read returns, its values
 * overwrite both the form and Preferences. The checkbox handlers keep each pair mutually exclusive
 * and copy every change into Preferences. Btn_ok sends the whole form to the device as path
 * segments of one HTTP URL. Prices are kept as cents in Preferences and on the device, and are
 * shown divided by 100.
 */
using AppEvrimex.Model;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Perfil : ContentPage
    {
        bool toggled_GLP, toggled_GN, toggled_Todos, toggled_Um;
        string Preco_gas;
        string Preco_agua;
        /// <summary>
        /// Prices in cents. These fields keep their value when parsing fails in Btn_ok, so an
        /// unparseable entry resends the previous value.
        /// </summary>
        float preco_agua, preco_gas;
        /// <summary>
        /// Null when the main page isn't a Detail; the navigation calls below then throw.
        /// </summary>
        Detail Navigate_ => Application.Current.MainPage as Detail;
        public Perfil()
        {
            InitializeComponent();
            // Not awaited, so the stored values below are set without waiting for the device;
            // whatever the read returns overwrites them afterwards.
            Todos_banhos();
            // Starts disabled; loading a checked gas type below runs that box's handler, which
            // enables the field.
            Place_gas.IsEnabled = false;
            try
            {
                preco_agua = Preferences.Get("Preco_agua", 0f);
                preco_gas = Preferences.Get("Preco_gas", 0f);
                // Zero counts as unset and leaves the field's text alone; 499 cents shows as 4.99,
                // formatted in the current culture.
                if (preco_agua != 0)
                {
                    Entry_agua.Text = (preco_agua / 100).ToString();
                }
                if (preco_gas != 0)
                {
                    Place_gas.Text = (preco_gas / 100).ToString();
                }

                GN.IsChecked = Preferences.Get("Toggled_GN", false);
                // GLP defaults to checked when nothing is stored, so the gas field ends up enabled
                // on a first run.
                GLP.IsChecked = Preferences.Get("Toggled_GLP", true);
                todos_banhos.IsChecked = Preferences.Get("Toggled_Todos", false);
                somente_um.IsChecked = Preferences.Get("Toggled_Um", false);
                entry_min.Text = Preferences.Get("min", null);
                entry_seg_decre.Text = Preferences.Get("Seg_decre", null);
            }
            catch
            {

            }
        }

        public async void Todos_banhos()
        {
            string[] dados;
            // Indices used: 29 minutes, 30 and 31 the two mode flags, 32 the step value, 33 and 34
            // water and gas prices in cents.
            dados = await ClientESP.Current._getESP("bus");
            if (dados != null)
            {
                try
                {
                    // Any exception, such as an array shorter than 35 items or a price that
                    // float.Parse rejects, skips every later step; earlier writes stay and later
                    // ones are lost.
                    Preferences.Set("min", dados[29]);
                    Preferences.Set("Seg_decre", dados[32]);

                    if (dados[33] != "0")
                    {
                        Entry_agua.Text = ((float.Parse(dados[33]) / 100)).ToString();
                    }
                    if (dados[34] != "0")
                    {
                        Place_gas.Text = (float.Parse(dados[34]) / 100).ToString();
                    }
                    Preferences.Set("Preco_agua", float.Parse(dados[33]));
                    Preferences.Set("Preco_gas", float.Parse(dados[34]));

                    entry_min.Text = dados[29];
                    entry_seg_decre.Text = dados[32];

                    // Values other than "1" or "0" leave the box and its preference as they were.
                    if (dados[30] == "1")
                    {
                        Preferences.Set("Toggled_Todos", true);
                        todos_banhos.IsChecked = true;
                    }
                    else if (dados[30] == "0")
                    {
                        Preferences.Set("Toggled_Todos", false);
                        todos_banhos.IsChecked = false;
                    }
                    if (dados[31] == "1")
                    {
                        Preferences.Set("Toggled_Um", true);
                        somente_um.IsChecked = true;
                    }
                    else if (dados[31] == "0")
                    {
                        Preferences.Set("Toggled_Um", false);
                        somente_um.IsChecked = false;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
        public void CheckedGLP(object sender, CheckedChangedEventArgs e)
        {
            // Unchecking GN first runs its handler, which disables the gas field, so enabling it
            // afterwards is what leaves the field usable.
            toggled_GLP = e.Value;
            Preferences.Set("Toggled_GLP", toggled_GLP);
            if (toggled_GLP)
            {
                GN.IsChecked = false;
                Preferences.Set("Toggled_GN", false);
                Place_gas.IsEnabled = true;
                Place_gas.Placeholder = "(R$/Kg)";
            }
            else
            {
                // Also runs when checking GN clears this box; GN's handler then re-enables the
                // field after this.
                Place_gas.IsEnabled = false;
                Place_gas.Placeholder = "";
            }
        }
        public void CheckedGN(object sender, CheckedChangedEventArgs e)
        {
            toggled_GN = e.Value;
            Preferences.Set("Toggled_GN", toggled_GN);
            if (toggled_GN)
            {
                GLP.IsChecked = false;
                Preferences.Set("Toggled_GLP", false);
                Place_gas.IsEnabled = true;
                Place_gas.Placeholder = "(R$/m³)";
            }
            else
            {
                Place_gas.IsEnabled = false;
                Place_gas.Placeholder = "";
            }
        }
        public void CheckedTodos(object sender, CheckedChangedEventArgs e)
        {
            toggled_Todos = e.Value;
            Preferences.Set("Toggled_Todos", toggled_Todos);

            // Only checking enforces exclusivity; unchecking a box leaves both modes off.
            if (toggled_Todos)
            {
                somente_um.IsChecked = false;
                Preferences.Set("Toggled_Um", false);
            }

        }
        public void Checkedum(object sender, CheckedChangedEventArgs e)
        {
            toggled_Um = e.Value;
            Preferences.Set("Toggled_Um", toggled_Um);
            if (toggled_Um)
            {
                todos_banhos.IsChecked = false;
                Preferences.Set("Toggled_Todos", false);
            }
        }
        public async void Btn_ok(object sender, EventArgs e)
        {
            var service_salvar = DependencyService.Get<iPlataform>();
            Preco_agua = Entry_agua.Text;
            Preco_gas = Place_gas.Text;
            Preferences.Set("min", entry_min.Text);
            Preferences.Set("Seg_decre", entry_seg_decre.Text);

            // Modes are read from Preferences, which the checkbox handlers keep in step, rather
            // than from the boxes themselves.
            toggled_Todos = Preferences.Get("Toggled_Todos", false);
            toggled_Um = Preferences.Get("Toggled_Um", false);
            string ip = Preferences.Get("IP", null);
            try
            {
                // Entered as currency and sent as cents, so 4.99 becomes 499. Parsing uses the
                // current culture, and a failure keeps the earlier value.
                preco_agua = (float)Math.Round(float.Parse(Preco_agua) * 100);
            }
            catch
            {
            }

            try
            {
                preco_gas = (float)Math.Round(float.Parse(Preco_gas) * 100);
            }
            catch
            {
            }

            try
            {
                // Only a null entry skips saving; an unparseable one saves the earlier value that
                // was kept.
                if (Preco_agua != null)
                {
                    Preferences.Set("Preco_agua", preco_agua);
                }
                if (Preco_gas != null)
                {
                    Preferences.Set("Preco_gas", preco_gas);
                }
            }
            catch
            {
            }

                // Prices are whole cents, rounded when parsed (4.99f * 100 is just under 499); booleans
                // go as "True"/"False", and empty minute or step fields leave an empty path segment.
                await ClientESP.Current._GetConnectEsp($"http://{ip}/tempo_banho/{entry_min.Text}/{toggled_Todos}/{toggled_Um}/{entry_seg_decre.Text}/{(int)preco_agua}/{(int)preco_gas}");
                // Shown once the request call returns; this method does not inspect any result
                // from it.
                service_salvar.AlertShow("Valores Salvos!");
        }
        protected override bool OnBackButtonPressed()
        {

            // Returning true consumes the back press; the page pops its modal and then, on the
            // main thread, goes to the control page.
            base.OnBackButtonPressed();
            Navigation.PopModalAsync();

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
            });
            return true;
        }
    }
}
