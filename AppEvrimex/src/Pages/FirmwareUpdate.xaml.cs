/*
 * Shows whether the heater's firmware matches the date this app was built for, using the code that
 * Verifica_Atualizacao.Firmware returns: 0 means no answer, 1 a different firmware, and any other
 * value up to date.
 */
using System;
using AppEvrimex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// Compares the heater's firmware date with the one this app was made for.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdate : ContentPage
    {
        Detail Navigate_ => Application.Current.MainPage as Detail;

        public FirmwareUpdate()
        {
            InitializeComponent();
            Verificar();
        }

        async void Verificar()
        {
            int resultado = await new Verifica_Atualizacao().Firmware();
            switch (resultado)
            {
                case 0:
                    labelResultado.Text = "O aquecedor não respondeu.";
                    // Returns early, so the two dates appear only when the heater answered.
                    return;
                case 1:
                    labelResultado.Text = "O firmware do aquecedor é diferente do esperado pelo aplicativo. Procure a assistência técnica para atualizá-lo.";
                    break;
                default:
                    labelResultado.Text = "O firmware do aquecedor está atualizado.";
                    break;
            }
            // The heater's date is read back from the "Firmware" preference and is empty when none
            // is stored; the app's date is formatted as year-month-day.
            labelDatas.Text = "Firmware do aquecedor: " + Preferences.Get("Firmware", "") +
                "\nFirmware do aplicativo: " + Verifica_Atualizacao.data_compilacao.ToString("yyyy-MM-dd");
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
        }
    }
}
