using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppEvrimex.Pages
{
    public partial class Controle
    {
        /// <summary>
        /// Pre-heat is available on the heater (field 35). Read and written by ViewModelControle,
        /// PingIP, ConviteReceber and the App.
        /// </summary>
        public static bool flag;
        private StackLayout titulo, btn_Pre_heat;
        private Image imgLED_OFF, imgFireOFF;
        private Button Ciclo_unico, imgDOWN, imgUP, imgPOWER, imgLock;
        private Label Label_temp;
        private bool chama_anterior;

        public Controle()
        {
            InitializeComponent();
            var viewModel = new ViewModelControle();
            BindingContext = viewModel;
            // The view model tells "Visible" only once per pairing, so a later control page starts
            // from what the heater said then.
            btn_Pre_heat.IsVisible = flag;

            // "Visible" comes once the heater says whether pre-heat is available.
            MessagingCenter.Subscribe<ViewModelControle>(this, "Visible", sender =>
                Device.BeginInvokeOnMainThread(() => btn_Pre_heat.IsVisible = flag), viewModel);

            // "Ativar": a single cycle started, so the button turns while the heater reports it.
            MessagingCenter.Subscribe<ViewModelControle>(this, "Ativar", sender =>
                Device.StartTimer(System.TimeSpan.FromMilliseconds(100), () =>
                {
                    if (ViewModelControle.flag_preHeat_ativo != 1) return false;
                    sender.rote_ciclo = (sender.rote_ciclo + 30) % 360;
                    return true;
                }), viewModel);

            // When a bath starts with bath times set but neither bath option on, the bath-time popup is offered.
            viewModel.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName != nameof(ViewModelControle.Chama)) return;
                bool inicio = viewModel.Chama && !chama_anterior;
                chama_anterior = viewModel.Chama;
                if (inicio && new Utils().Check_bath_monitoring() && PopupNavigation.Instance.PopupStack.Count == 0)
                    await PopupNavigation.Instance.PushAsync(new Tempo_banho(), true);
            };
        }
    }
}
