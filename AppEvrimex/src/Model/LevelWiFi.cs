/*
 * Holds a network name, an integer signal level and four separate boolean level flags.
 */
namespace AppEvrimex.Model
{
    public class LevelWiFi
    {
        public string SSID_level { get; set; }
        public bool Level0 { get; set; }
        public bool Level1 { get; set; }
        public bool Level2 { get; set; }
        public bool Level3 { get; set; }
        public int Sinal_level { get; set; }
    }
}
