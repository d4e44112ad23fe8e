/*
 * Shows a live diagnostic readout from the heater and lets it be shared as a text report. Each
 * refresh asks ClientESP for the "bus" reply, which is a string array, and copies fixed positions
 * of it into bindable string properties, each prefixed with "= ". The constructor refreshes once
 * through Atualizar and then starts a one-second timer that repeats the same read while the static
 * Stopdep is true. The export command builds the report from the current property values, writes
 * it to a file in local app data and hands that file to the system share sheet.
 */
using AppEvrimex.Model;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppEvrimex.ViewModel
{
    /// <summary>
    /// Both refresh paths use the same index map, matching the report labels: 3 activations, 4
    /// combustion hours, 5 stand-by hours, 6 fan self-test, 7 fan frequency, 8 POV current, 9
    /// maximum power, 10 inlet, 11 outlet, 12 real flow, 13 and 14 the start and stop flow
    /// thresholds, 15 set temperature, and 37 Wi-Fi power.
    /// </summary>
    public class ViewModelDepuração : ViewModelBase
    {

        private string _Temperatura_real_Ins;
        private string _Acionamentos_Ins;
        private string _Combustao;
        private string _Hr_uso_Ins;
        private string _Auto;
        private string _Freq;
        private string _Pov;
        private string _POT;
        private string _Entrada;
        private string _Saida;
        private string _Fluxo_real_Ins;
        private string _Acionamento;
        private string _Descionamento;
        /// <summary>
        /// Only Atualizar writes here. The timer ticks read into their own local array and never
        /// touch this field.
        /// </summary>
        private string[] dep_inst;
        private string _Pot_sinal;

        public ICommand btn_export { get; set; }
        public string Temperatura_real_Ins { get { return _Temperatura_real_Ins; }  set { _Temperatura_real_Ins = value; OnPropertyChanged("Temperatura_real_Ins"); } }
        public string Acionamentos_Ins { get { return _Acionamentos_Ins; } set { _Acionamentos_Ins = value; OnPropertyChanged("Acionamentos_Ins"); } }
        public string Combustao { get { return _Combustao; } set { _Combustao = value; OnPropertyChanged("Combustao"); } }
        public string Hr_uso_Ins { get { return _Hr_uso_Ins; } set { _Hr_uso_Ins = value; OnPropertyChanged("Hr_uso_Ins"); } }
        public string Auto { get { return _Auto; } set { _Auto = value; OnPropertyChanged("Auto"); } }
        public string Freq { get { return _Freq; } set { _Freq = value; OnPropertyChanged("Freq"); } }
        public string Pov { get { return _Pov; } set { _Pov = value; OnPropertyChanged("Pov"); } }
        public string POT { get { return _POT; } set { _POT = value; OnPropertyChanged("POT"); } }
        public string Entrada { get { return _Entrada; } set { _Entrada = value; OnPropertyChanged("Entrada"); } }
        public string Saida { get { return _Saida; } set { _Saida = value; OnPropertyChanged("Saida"); } }
        public string Fluxo_real_Ins { get { return _Fluxo_real_Ins; } set { _Fluxo_real_Ins = value; OnPropertyChanged("Fluxo_real_Ins"); } }
        public string Acionamento { get { return _Acionamento; } set { _Acionamento = value; OnPropertyChanged("Acionamento"); } }
        public string Descionamento { get { return _Descionamento; } set { _Descionamento = value; OnPropertyChanged("Descionamento"); } }
        /// <summary>
        /// It is static, so one flag serves every instance and every running timer.
        /// </summary>
        public static bool Stopdep { get { return _Stopdep; } set { _Stopdep = value; } }
        public string Pot_sinal { get { return _Pot_sinal; } set { _Pot_sinal = value; OnPropertyChanged("Pot_sinal"); } }

        public ViewModelDepuração()
        {    
            Atualizar();

            btn_export = new Command(async () =>
            {                
             string deps;
             // Properties that are still null because no reply has arrived concatenate as empty
             // text, so an early export still produces a report with blank values. Values already
             // carry the "= " prefix, so a line reads like "Fluxo real (l/m) ... = 4".
             deps= " Depuração do modelo "+ModelosSalvos.Modelo_atual+":\r\n\r\n";
             deps += "Temperatura setada (°C)             " + Temperatura_real_Ins;
             deps += "\nTemperatura de entrada(°C)          " + Entrada;
             deps += "\nTemperatura de saída (°C)           " + Saida;
             deps += "\nPotência máxima (kcal/min)          " + POT;
             deps += "\nVazão Mín. para acionamento (l/m)   " + Acionamento;
             deps += "\nVazão Mín. para desligamento (l/m)  " + Descionamento;
             deps += "\nFluxo real (l/m)                    " + Fluxo_real_Ins;
             deps += "\nAuto diagnóstico ventoinha          " + Auto;
             deps += "\nRotação da ventoinha (Hz)           " + Freq;
             deps += "\nCorrente POV (mA)                   " + Pov;
             deps += "\nHoras de stand-by (h)               " + Hr_uso_Ins;
             deps += "\nHoras de combustão (h)              " + Combustao;
             deps += "\nNúmero de Acionamentos              " + Acionamentos_Ins;
             deps += "\nPotência do Wi-Fi              " + Pot_sinal;
             deps += "\r\n\r\n  Gerado em: " + DateTime.Now.ToString();
                // The file name is fixed, so each export overwrites the previous report before it
                // is shared.
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Depuracao.txt");
                File.WriteAllText(filename, deps, Encoding.Default);

                // The share sheet opens only after WriteAllText has returned, so it always
                // receives the complete report.
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Compartilhar Depuração:",
                    File = new ShareFile(filename)
                });

            });
            // Device.StartTimer keeps calling this callback every second for as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The read is started as a separate task and is not awaited. The tick returns at
                // once, so a slow reply can still be in flight when the next tick starts.
                Task.Factory.StartNew(async () =>
                {
                    // Each tick reads its own reply, so overlapping ticks don't swap it.
                    var dep_inst = await ClientESP.Current._getESP("bus");
                    // A null reply leaves every property unchanged. A non-null reply is read at
                    // positions 3 to 15 with no length check, so it must hold at least 16 entries.
                    if (dep_inst != null)
                    {
                        Temperatura_real_Ins = "= " + dep_inst[15];
                        Descionamento = "= " + dep_inst[14];
                        Acionamento = "= " + dep_inst[13];
                        Fluxo_real_Ins = "= " + dep_inst[12];
                        Saida = "= " + dep_inst[11];
                        Entrada = "= " + dep_inst[10];
                        POT = "= " + dep_inst[9];
                        Pov = "= " + dep_inst[8];
                        Freq = "= " + dep_inst[7];
                        Auto = "= " + dep_inst[6];
                        Hr_uso_Ins = "= " + dep_inst[5];
                        Combustao = "= " + dep_inst[4];
                        Acionamentos_Ins = "= " + dep_inst[3];
                        // Wi-Fi power is copied only when the reply has at least 38 entries.
                        // Otherwise Pot_sinal keeps its previous value.
                        if (dep_inst.Length > 37)
                            {
                            Pot_sinal = "= " + dep_inst[37];
                        }
                    }
                    
                });
                // The return value alone decides whether the timer continues. When Stopdep is
                // false, this tick still runs its read but no further tick follows.
                return Stopdep;
            });
        }

        /// <summary>
        /// This method is async void, so the constructor cannot wait for it. The first values
        /// appear whenever the reply arrives, which may be after the first timer tick has already
        /// fired.
        /// </summary>
        public async void Atualizar()
        {
            
                dep_inst = await ClientESP.Current._getESP("bus");                
            if (dep_inst != null)
            {
                Temperatura_real_Ins = "= " + dep_inst[15];
                Descionamento = "= " + dep_inst[14];
                Acionamento = "= " + dep_inst[13];
                Fluxo_real_Ins = "= " + dep_inst[12];
                Saida = "= " + dep_inst[11];
                Entrada = "= " + dep_inst[10];
                POT = "= " + dep_inst[9];
                Pov = "= " + dep_inst[8];
                Freq = "= " + dep_inst[7];
                Auto = "= " + dep_inst[6];
                Hr_uso_Ins = "= " + dep_inst[5];
                Combustao = "= " + dep_inst[4];
                Acionamentos_Ins = "= " + dep_inst[3];
                if (dep_inst.Length > 37) {
                    Pot_sinal = "= " + dep_inst[37];
                }
            }
        }
        /// <summary>
        /// It starts true, so the constructor's timer runs until some code sets Stopdep to false.
        /// </summary>
        private static bool _Stopdep = true;



    }
}
