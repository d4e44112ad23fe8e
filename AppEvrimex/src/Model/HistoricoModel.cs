/*
 * Holds one history entry: a time label, temperature, volume and energy values.
 */
namespace AppEvrimex.Model
{
    class HistoricoModel
    {
        public string Tempo { get; set; }
        public int Temperatura { get; set; }
        public int Volume { get; set; }
        public float Energia { get; set; }
    }
}
