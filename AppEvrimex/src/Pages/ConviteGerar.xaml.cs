using System;
using AppEvrimex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// The invite ConviteReceber accepts: the heater's last address octet as three digits, then
    /// the last three digits of the heater's counter (field 20).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConviteGerar : ContentPage
    {
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public ConviteGerar()
        {
            InitializeComponent();
            Gerar();
        }

        async void Gerar()
        {
            labelConvite.Text = "...";
            string ip = Preferences.Get("IP", null);
            // Get_params gives null when the heater doesn't answer, never an older reply.
            string resposta = await ClientESP.Current.Get_params("bus");
            string[] campos = resposta?.Split(',');
            if (ip == null || campos == null || campos.Length < 21)
            {
                labelConvite.Text = "O aquecedor não respondeu.";
                return;
            }
            string contador = campos[20].PadLeft(3, '0');
            labelConvite.Text = ip.Substring(ip.LastIndexOf('.') + 1).PadLeft(3, '0') + contador.Substring(contador.Length - 3);
        }

        private void Gerar_Clicked(object sender, EventArgs e) => Gerar();

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
