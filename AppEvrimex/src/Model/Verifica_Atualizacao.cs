/*
 * Compares the heater firmware date, read from field 22 of a "bus" reply, with the fixed
 * data_compilacao, and stores that field in the "Firmware" preference.
 */
using System;
using Xamarin.Essentials;

namespace AppEvrimex.Model
{
    public class Verifica_Atualizacao //Compara e informa o usuário se existe atualização do firmware
    {
        public static DateTime data_compilacao = new DateTime(2021, 6, 9);
        private string[] Atualizacao_return;
        private DateTime data_firmware_atual;
        /// <summary>
        /// Returns 0 with no reply, 1 when the dates differ in either direction, and 2 when they
        /// are equal. After a failed request _getESP can hand back an earlier reply, so 1 or 2 may
        /// rest on that data.
        /// </summary>
        public async System.Threading.Tasks.Task<int> Firmware() //Compara a data do firmware do aquecedor
        {
            Atualizacao_return = await ClientESP.Current._getESP("bus");
            if (Atualizacao_return != null)
            {
                data_firmware_atual = DateTime.Parse(Atualizacao_return[22]); // Nova data
                Preferences.Set("Firmware", Atualizacao_return[22]);
                if (data_compilacao != data_firmware_atual)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
