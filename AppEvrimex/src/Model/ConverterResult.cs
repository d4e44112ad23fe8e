/*
 * Rescales the raw numeric fields of a heater reply in place. Fields 6 to 8 are divided by 10,
 * fields 9 to 14 by 100, and field 15 by 100 using integer division.
 */
using System;

namespace AppEvrimex.Model
{
    class ConverterResult
    {
        private static Lazy<ConverterResult> _Lazy = new Lazy<ConverterResult>(() => new ConverterResult());

        public static ConverterResult Current => _Lazy.Value;

        /// <summary>
        /// The same array is modified and returned, and it must hold at least 16 fields. Parsing
        /// and ToString follow the device culture, so "1234" in field 6 becomes "123.4" or "123,4".
        /// </summary>
        public string[] Convert(string[] result)
        {
            result[4] = result[4]; //MFM
            result[5] = result[5]; //Fluxo de água
            result[6] = (float.Parse(result[6]) / 10).ToString(); //Temp 1
            result[7] = (float.Parse(result[7]) / 10).ToString(); //Temp 2 
            result[8] = (float.Parse(result[8]) / 10).ToString(); //Temp Galáxia
            result[9] = (float.Parse(result[9]) / 100).ToString(); //Tensão
            result[10] = (float.Parse(result[10]) / 100).ToString(); //Corrente
            result[11] = (float.Parse(result[11]) / 100).ToString(); //Potência
            result[12] = (float.Parse(result[12]) / 100).ToString(); //Rotação 1
            result[13] = (float.Parse(result[13]) / 100).ToString(); //Rotação 2
            result[14] = (float.Parse(result[14]) / 100).ToString(); //Rotação 3
            // Integer division truncates: "2550" gives "25", not "25.5".
            result[15] = (int.Parse(result[15]) / 100).ToString(); //Rotação do ventilador
            return result;
        }
    }
}
