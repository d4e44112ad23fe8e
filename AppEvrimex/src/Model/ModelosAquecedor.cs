/*
 * Translates a heater's reported setting code into a temperature string, with one lookup table per
 * group of models. The single shared instance is reached through Current. ClientESP._getESP
 * chooses the table from field 23 of a reply: codes 1–2 use Temp_E170_E210, 3–4 use
 * Temp_E270_E330, 9–12 use Temp_N_final_0, and any other code uses Temp_final_1. The chosen result
 * replaces field 18. Each table returns a different fallback for unknown codes ("0", "1", "2" or
 * "3"), so a fallback result shows which table was used.
 */
using System;

namespace AppEvrimex.Model
{
    class ModelosAquecedor
    {
        public string CodigoModelo { get; set; }

        private static Lazy<ModelosAquecedor> _Lazy = new Lazy<ModelosAquecedor>(() => new ModelosAquecedor());

        public static ModelosAquecedor Current => _Lazy.Value;

        /// <summary>
        /// Codes "0" to "13" map to 32 to 45, one step each. Code "14" jumps to 50. Anything else,
        /// including null or a padded string like " 5", gives "0".
        /// </summary>
        public string Temp_E170_E210(string Hextemp) //REU-E170 E REU-E210
        {
            switch (Hextemp)
            {
                case "0":
                    return "32";
                case "1":
                    return "33";
                case "2":
                    return "34";
                case "3":
                    return "35";
                case "4":
                    return "36";
                case "5":
                    return "37";
                case "6":
                    return "38";
                case "7":
                    return "39";
                case "8":
                    return "40";
                case "9":
                    return "41";
                case "10":
                    return "42";
                case "11":
                    return "43";
                case "12":
                    return "44";
                case "13":
                    return "45";
                case "14":
                    return "50";
                default:
                    return "0";
            }
        }
        /// <summary>
        /// Code "0" gives 32, then codes "1" to "13" give 34 to 46, so 33 is never produced. Code
        /// "14" gives 48 and "15" gives 50, and unknown codes give "1".
        /// </summary>
        public string Temp_E270_E330(string Hextemp) //REU-E270 E REU-E330
        {
            switch (Hextemp)
            {
                case "0":
                    return "32";
                case "1":
                    return "34";
                case "2":
                    return "35";
                case "3":
                    return "36";
                case "4":
                    return "37";
                case "5":
                    return "38";
                case "6":
                    return "39";
                case "7":
                    return "40";
                case "8":
                    return "41";
                case "9":
                    return "42";
                case "10":
                    return "43";
                case "11":
                    return "44";
                case "12":
                    return "45";
                case "13":
                    return "46";
                case "14":
                    return "48";
                case "15":
                    return "50";
                default:
                    return "1";
            }
        }
        /// <summary>
        /// Codes "0" to "2", "15" and "17" are not listed and fall to the "2" fallback. Codes "3"
        /// to "14" give 35 to 46, and "16", "18", "19" and "20" give 48, 50, 55 and 60.
        /// </summary>
        public string Temp_final_1(string Hextemp) //REU-171, REU-211, REU-271, REU-331
        {
            switch (Hextemp)
            {
                case "3":
                    return "35";
                case "4":
                    return "36";
                case "5":
                    return "37";
                case "6":
                    return "38";
                case "7":
                    return "39";
                case "8":
                    return "40";
                case "9":
                    return "41";
                case "10":
                    return "42";
                case "11":
                    return "43";
                case "12":
                    return "44";
                case "13":
                    return "45";
                case "14":
                    return "46";
                case "16":
                    return "48";
                case "18":
                    return "50";
                case "19":
                    return "55";
                case "20":
                    return "60";

                default:
                    return "2";
            }
        }
        /// <summary>
        /// Code "0" gives 32, and codes "2" to "14" give 34 to 46. Code "16" gives 48 and "18"
        /// gives 50. Every other code, including "1", "15", "17" and "19", gives the fallback "3".
        /// </summary>
        public string Temp_N_final_0(string Hextemp) //REU-N171, REU-211, REU-271, REU-331
        {
            switch (Hextemp)
            {
                case "0":
                    return "32";
                case "2":
                    return "34";
                case "3":
                    return "35";
                case "4":
                    return "36";
                case "5":
                    return "37";
                case "6":
                    return "38";
                case "7":
                    return "39";
                case "8":
                    return "40";
                case "9":
                    return "41";
                case "10":
                    return "42";
                case "11":
                    return "43";
                case "12":
                    return "44";
                case "13":
                    return "45";
                case "14":
                    return "46";
                case "16":
                    return "48";
                case "18":
                    return "50";

                default:
                    return "3";
            }
        }
    }
}
