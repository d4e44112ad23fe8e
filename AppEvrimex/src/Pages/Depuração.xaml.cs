/*
 * Sets up a debug page that shares static on/off flags with the auto-test and control screens: the
 * constructor raises this page's flag and lowers the other two before binding a new
 * ViewModelDepuração. Each exit path asks the Detail main page to navigate and then flips the
 * flags for the page being left and the one being entered.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppEvrimex.ViewModel;

namespace AppEvrimex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Depuração : ContentPage
    {
        private Detail Navigate_ => Application.Current.MainPage as Detail;
        public bool Stack_t
        {
            get => stack_stop;
            set => stack_stop = value;
        }

        private bool stack_stop = true;
        public Depuração()
        {
            // Flags are set before the view model is created, so it starts with Stopdep already
            // true.
            ViewModelDepuração.Stopdep = true;
            AutoTestePage.StopAuto = false;
            ViewModelControle.Stopbusc = false;
            InitializeComponent();
            BindingContext = new ViewModelDepuração();



        }
        async void btnAutoTeste_Clicked(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Model.MenuItem.Auto);
            // The flags change only after the navigation await finishes.
            Stack_t = false;
            AutoTestePage.StopAuto = true;
            ViewModelDepuração.Stopdep = false;

        }

        async void btnVOlta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
            ViewModelControle.Stopbusc = true;
            ViewModelDepuração.Stopdep = false;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            Navigation.PopModalAsync();
            // The pop is not awaited; navigation to the control page is queued on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
            });

            // Returning true marks the back press as handled, so the platform's default back
            // action does not run.
            return true;
        }

       

    }
}
