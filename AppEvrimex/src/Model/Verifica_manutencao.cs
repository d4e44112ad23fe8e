/*
 * Decides whether to show a maintenance notice from two usage counters passed as integer text.
 * Preferences record how many limit multiples each counter had crossed at the last check, and
 * whether the notice is being ignored.
 */
using Xamarin.Essentials;

namespace AppEvrimex.Model
{
    class Verifica_manutencao
    {
        private const int Horas_de_uso_limite = 12000;
        private const int Combustao_limite = 3000;
        int aviso_combustao, aviso_standby;
        public bool Return_verificacao(string combustao, string standby)
        {
            aviso_combustao = Preferences.Get("aviso_combustao", aviso_combustao);
            aviso_standby = Preferences.Get("aviso_standby", aviso_standby);

            bool ignora = Preferences.Get("IgnoraManutencao", false);
            // The quotient counts completed limits and the remainder counts progress into the next
            // one. For example, standby "25000" gives 2 and 1000.
            int H_standby1 = int.Parse(standby) / Horas_de_uso_limite;
            int H_standby2 = int.Parse(standby) % Horas_de_uso_limite;
            int H_combustao1 = int.Parse(combustao) / Combustao_limite;
            int H_combustao2 = int.Parse(combustao) % Combustao_limite;
            // Crossing a new multiple of either limit clears the ignore flag, so a dismissed
            // notice shows again.
            if (H_combustao1 > aviso_combustao || H_standby1 > aviso_standby)
            {
                ignora = false;
                Preferences.Set("IgnoraManutencao", ignora);
                Preferences.Set("aviso_combustao", H_combustao1);
                Preferences.Set("aviso_standby", H_standby1);
            }

            if (ignora == true)
            {
                return false;
            }
            else
            {
                // Standby triggers within the first 3000 of each 12000 block after the first.
                // Combustion triggers within the first 1500 of each 3000 block after the first:
                // "3200" gives 1 and 200, so true.
                if (H_standby1 > 0)
                {
                    if (H_standby2 <= Combustao_limite && ignora == false)
                    {
                        return true;
                    }

                }
                if (H_combustao1 > 0)
                {
                    if (H_combustao2 <= 1500 && ignora == false)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
