/*
 * Maps a list index from 1 to 16 to a heater model name. Each name serves two indices eight apart:
 * 1 and 9 both give "REU-E170", and 8 and 16 both give "REU-E331". IndexEmString writes the name
 * into the shared static ModelosSalvos.Modelo_atual, while Modelo_lista returns it and changes
 * nothing.
 */
namespace AppEvrimex.Model
{
    public class ConverteModelos
    {
        /// <summary>
        /// Converte o index para modelos em string.
        /// </summary>
        /// <param name="index">index selecionado</param>
        public static void IndexEmString(int index)
        {
            // An index outside 1 to 16, such as the default position 0, matches no case, so
            // Modelo_atual keeps its earlier value and is not cleared.
            switch (index)
            {
                case 1:
                case 9:
                    ModelosSalvos.Modelo_atual = "REU-E170";
                    break;
                case 2:
                case 10:
                    ModelosSalvos.Modelo_atual = "REU-E210";
                    break;
                case 3:
                case 11:
                    ModelosSalvos.Modelo_atual = "REU-E270";
                    break;
                case 4:
                case 12:
                    ModelosSalvos.Modelo_atual = "REU-E330";
                    break;
                case 5:
                case 13:
                    ModelosSalvos.Modelo_atual = "REU-E171";
                    break;
                case 6:
                case 14:
                    ModelosSalvos.Modelo_atual = "REU-E211";
                    break;
                case 7:
                case 15:
                    ModelosSalvos.Modelo_atual = "REU-E271";
                    break;
                case 8:
                case 16:
                    ModelosSalvos.Modelo_atual = "REU-E331";
                    break;
            }
        }
        /// <summary>
        /// Retorna o index selecionado em string
        /// </summary>
        /// <param name="index">index selecionado</param>
        /// <returns></returns>
        public static string Modelo_lista(int index)
        {
            switch (index)
            {
                // Unlike IndexEmString, an unknown index here yields null, so callers must handle
                // a missing name. Placing default first does not change which case matches.
                default:
                    return null;
                case 1:
                case 9:
                    return "REU-E170";
                case 2:
                case 10:
                    return "REU-E210";
                case 3:
                case 11:
                    return "REU-E270";
                case 4:
                case 12:
                    return "REU-E330";
                case 5:
                case 13:
                    return "REU-E171";
                case 6:
                case 14:
                    return "REU-E211";
                case 7:
                case 15:
                    return "REU-E271";
                case 8:
                case 16:
                    return "REU-E331";
            }
        }
    }
}
