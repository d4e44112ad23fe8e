/*
 * Keeps app-wide static state for the selected heater: the user's Wi-Fi name, the current MAC, the
 * current model name and list position, and a newly chosen model. Modelos_Salvos reads the "MAC"
 * preference, a comma-separated list that alternates MAC and SSID, and copies its pairs into the
 * 50-row Mac_salvo matrix. Because every member is static, a value set by one screen is seen by
 * all others until overwritten, and nothing in this class clears it.
 */
using System;
using System.Text;
using Xamarin.Essentials;

namespace AppEvrimex.Model
{
    public class ModelosSalvos
    {
        #region Armazena SSID_user
        private static string _SSID_user = null; //armazena SSID do usuário
        public static string SSID_user //Armazena o SSID
        {
            get { return _SSID_user; }
            set { _SSID_user = value; }
        }
        #endregion
        #region Armazena Mac_atual
        /// <summary>
        /// Utils.Validation_Module sets this together with Utils.Mac_address_start, from the second
        /// field of the "Modelos_salvos" preference.
        /// </summary>
        private static string _mac_atual = null; //armazena MAC do usuário
        public static string Mac_atual //Armazena o MAC
        {
            get { return _mac_atual; }
            set { _mac_atual = value; }
        }
        #endregion
        #region Armazena Modelo_atual
        /// <summary>
        /// ConverteModelos.IndexEmString writes the model name here, for example "REU-E270" for
        /// position 3 or 11.
        /// </summary>
        private static string _modelo_atual = null; //armazena o modelo atual selecionado
        public static string Modelo_atual //Armazena o modelo atual
        {
            get { return _modelo_atual; }
            set { _modelo_atual = value; }
        }
        #endregion
        #region Armazena Posicao_modelo_atual
        /// <summary>
        /// Zero until assigned. Validation_Module parses it from the first field of
        /// "Modelos_salvos" and passes it to ConverteModelos.IndexEmString, where 0 matches no
        /// model.
        /// </summary>
        private static int _posicao_modelo_atual = 0; //armazena a posição do modelo na lista
        public static int Posicao_Modelo_atual //Armazena a posição
        {
            get { return _posicao_modelo_atual; }
            set { _posicao_modelo_atual = value; }
        }
        #endregion
        #region Recebe uma string para armazenamento no modelo atual
        private static string _new_modelo = null; //armazena o novo modelo selecionado
        #endregion
        #region Armazena New_modelo
        public static string New_modelo //Armazena o modelo atual
        {
            get { return _new_modelo; }
            set { _new_modelo = value; }
        }
        #endregion
        #region Array com todos modelos salvos
        /// <summary>
        /// Row f holds the f-th saved pair, with the MAC in column 0 and the SSID in column 1.
        /// Fifty rows match the largest pair count the parser below can produce.
        /// </summary>
        public static string[,] Mac_salvo = new string[50, 2]; // matriz que armazena todos os MACADRESS e SSID salvos

        /// <summary>
        /// Raw "MAC" preference text from the last Modelos_Salvos call, or null when none is saved.
        /// </summary>
        public static string mac_teste = null;
        #endregion
        public static void Modelos_Salvos() //Método que carrega todos endereços MAC e SSID na matriz Mac_salvo.
        {
            // Reread on every call, so a changed preference takes effect the next time
            // Validation_Module runs.
            mac_teste = Preferences.Get("MAC", null);
            if (mac_teste != null)
            {
                // Even positions hold MACs and odd positions hold SSIDs. For example,
                // "m1,s1,m2,s2," splits into five parts, the last of them empty.
                string[] splited = mac_teste.Split(',');
                int pula_count_1 = splited.Length;
                int pula_count_2 = 0;
                // Turns the part count n, from 2 to 101, into n / 2 pairs rounded down: 5 parts
                // give 2 pairs, and 101 give 50, the matrix's row count. A count of 1 matches no
                // case and stays 1.
                switch (pula_count_1)
                {
                    case 2:
                    case 3:
                        pula_count_1 = 1;
                        break;
                    case 4:
                    case 5:
                        pula_count_1 = 2;
                        break;
                    case 6:
                    case 7:
                        pula_count_1 = 3;
                        break;
                    case 8:
                    case 9:
                        pula_count_1 = 4;
                        break;
                    case 10:
                    case 11:
                        pula_count_1 = 5;
                        break;
                    case 12:
                    case 13:
                        pula_count_1 = 6;
                        break;
                    case 14:
                    case 15:
                        pula_count_1 = 7;
                        break;
                    case 16:
                    case 17:
                        pula_count_1 = 8;
                        break;
                    case 18:
                    case 19:
                        pula_count_1 = 9;
                        break;
                    case 20:
                    case 21:
                        pula_count_1 = 10;
                        break;
                    case 22:
                    case 23:
                        pula_count_1 = 11;
                        break;
                    case 24:
                    case 25:
                        pula_count_1 = 12;
                        break;
                    case 26:
                    case 27:
                        pula_count_1 = 13;
                        break;
                    case 28:
                    case 29:
                        pula_count_1 = 14;
                        break;
                    case 30:
                    case 31:
                        pula_count_1 = 15;
                        break;
                    case 32:
                    case 33:
                        pula_count_1 = 16;
                        break;
                    case 34:
                    case 35:
                        pula_count_1 = 17;
                        break;
                    case 36:
                    case 37:
                        pula_count_1 = 18;
                        break;
                    case 38:
                    case 39:
                        pula_count_1 = 19;
                        break;
                    case 40:
                    case 41:
                        pula_count_1 = 20;
                        break;
                    case 42:
                    case 43:
                        pula_count_1 = 21;
                        break;
                    case 44:
                    case 45:
                        pula_count_1 = 22;
                        break;
                    case 46:
                    case 47:
                        pula_count_1 = 23;
                        break;
                    case 48:
                    case 49:
                        pula_count_1 = 24;
                        break;
                    case 50:
                    case 51:
                        pula_count_1 = 25;
                        break;
                    case 52:
                    case 53:
                        pula_count_1 = 26;
                        break;
                    case 54:
                    case 55:
                        pula_count_1 = 27;
                        break;
                    case 56:
                    case 57:
                        pula_count_1 = 28;
                        break;
                    case 58:
                    case 59:
                        pula_count_1 = 29;
                        break;
                    case 60:
                    case 61:
                        pula_count_1 = 30;
                        break;
                    case 62:
                    case 63:
                        pula_count_1 = 31;
                        break;
                    case 64:
                    case 65:
                        pula_count_1 = 32;
                        break;
                    case 66:
                    case 67:
                        pula_count_1 = 33;
                        break;
                    case 68:
                    case 69:
                        pula_count_1 = 34;
                        break;
                    case 70:
                    case 71:
                        pula_count_1 = 35;
                        break;
                    case 72:
                    case 73:
                        pula_count_1 = 36;
                        break;
                    case 74:
                    case 75:
                        pula_count_1 = 37;
                        break;
                    case 76:
                    case 77:
                        pula_count_1 = 38;
                        break;
                    case 78:
                    case 79:
                        pula_count_1 = 39;
                        break;
                    case 80:
                    case 81:
                        pula_count_1 = 40;
                        break;
                    case 82:
                    case 83:
                        pula_count_1 = 41;
                        break;
                    case 84:
                    case 85:
                        pula_count_1 = 42;
                        break;
                    case 86:
                    case 87:
                        pula_count_1 = 43;
                        break;
                    case 88:
                    case 89:
                        pula_count_1 = 44;
                        break;
                    case 90:
                    case 91:
                        pula_count_1 = 45;
                        break;
                    case 92:
                    case 93:
                        pula_count_1 = 46;
                        break;
                    case 94:
                    case 95:
                        pula_count_1 = 47;
                        break;
                    case 96:
                    case 97:
                        pula_count_1 = 48;
                        break;
                    case 98:
                    case 99:
                        pula_count_1 = 49;
                        break;
                    case 100:
                    case 101:
                        pula_count_1 = 50;
                        break;

                }
                // The first pass copies MACs. pula_count_2 walks 0, 2, 4 and so on, so row f
                // receives part 2f.
                for (int f = 0; f < pula_count_1; f++)
                {
                    // Stops before the final part. With 5 parts, indices 0 and 2 pass because they
                    // are below 4, so a trailing empty part is never copied. With a single part, 0
                    // < 0 fails and nothing is stored.
                    if (pula_count_2 < splited.Length - 1)
                    {
                        Mac_salvo[f, 0] = splited[pula_count_2];
                    }
                    pula_count_2 += 2;
                }
                // The second pass restarts at index 1 to read the SSIDs at 1, 3, 5 and so on, so
                // row f receives part 2f + 1 under the same bound.
                pula_count_2 = 1;
                for (int f = 0; f < pula_count_1; f++)
                {
                    if (pula_count_2 < splited.Length - 1)
                    {
                        // Rows beyond the current pair count are not cleared, so entries loaded
                        // from an earlier, longer list stay in the matrix.
                        Mac_salvo[f, 1] = splited[pula_count_2];
                    }
                    pula_count_2 += 2;
                }
            }
            
        }
        /// <summary>
        /// Static, so text appended to it from anywhere in the app persists until a caller clears
        /// it.
        /// </summary>
        public static StringBuilder All_Mac = new StringBuilder(); //Guarda todos endereços MAC para armazenamento no app
    }
}
