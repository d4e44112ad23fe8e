using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AppEvrimex.Model
{
    /// <summary>
    /// Contract for the platform services the shared app code uses to join networks, check
    /// permissions and open or close screens.
    /// </summary>
    public interface iPlataform
    {
        Task<bool> Connected(string NetworkSSID, string NetworkPASS);
        void AlertShow(string message);
        string SSIDConnected();
        string GetIp();
        void request_wifi();
        Task<bool> request_location(int i);

        void _Intent();
        void _Intent_Rot();
        void finish();
        void Find_ESP();

        /// <summary>
        /// Returns nearby networks with their signal levels as a bindable collection.
        /// </summary>
        Task<ObservableCollection<LevelWiFi>> GetSsid_2();
    }
}
