/*
 * Shows a fault's code, title and solutions as the caller gives them, then asks the heater for the
 * readings kept with that fault and lists them under the same labels as Depuração. The caller's
 * texts appear at once; the readings, or a notice in their place, fill in when the answer arrives.
 */
using System;
using AppEvrimex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppEvrimex.Pages
{
    /// <summary>
    /// A fault as Solucao shows it, with the heater's readings kept for it ("detalhes_erro/n"),
    /// under the labels of Depuração.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Parametros_falhas : ContentPage
    {
        public Parametros_falhas(string codigo, string titulo, string solucoes, int posicao)
        {
            InitializeComponent();
            labelCodigo.Text = codigo;
            labelTitulo.Text = titulo;
            labelSolucoes.Text = solucoes;
            Carregar(posicao);
        }

        async void Carregar(int posicao)
        {
            string[] leitura = await ClientESP.Current._getESP("detalhes_erro/" + posicao);
            // Indexes up to 15 are read below, so any answer with fewer than 16 fields counts as
            // no answer.
            if (leitura == null || leitura.Length < 16)
            {
                labelAviso.Text = "O aquecedor não respondeu.";
                return;
            }
            // Same units as Depuração: the kept line comes back without rescaling.
            leitura = ConverterResult.Current.Convert(leitura);
            // The labels follow the screen's order, not the fields' order: fields 3 to 15 are
            // shown, and 0 to 2 are not.
            labelLeituras.Text =
                "Temperatura setada (°C)             = " + leitura[15] +
                "\nTemperatura de entrada(°C)          = " + leitura[10] +
                "\nTemperatura de saída (°C)           = " + leitura[11] +
                "\nPotência máxima (kcal/min)          = " + leitura[9] +
                "\nVazão Mín. para acionamento (l/m)   = " + leitura[13] +
                "\nVazão Mín. para desligamento (l/m)  = " + leitura[14] +
                "\nFluxo real (l/m)                    = " + leitura[12] +
                "\nAuto diagnóstico ventoinha          = " + leitura[6] +
                "\nRotação da ventoinha (Hz)           = " + leitura[7] +
                "\nCorrente POV (mA)                   = " + leitura[8] +
                "\nHoras de stand-by (h)               = " + leitura[5] +
                "\nHoras de combustão (h)              = " + leitura[4] +
                "\nNúmero de Acionamentos              = " + leitura[3];
        }

        public async void btnVolta(object sender, EventArgs e)
        {
            // Pops the navigation stack, so this page must have been pushed onto it.
            await Navigation.PopAsync();
        }
    }
}
