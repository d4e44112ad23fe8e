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
        Task<ObservableCollection<LevelWiFi>> GetSsid();

        /// <summary>
        /// The request_location branches: 0 only tells the user, 1 is the start-up branch and 2
        /// the search branch. Changing Wi-Fi only shows an alert on refusal, so it uses 0, the
        /// branch that neither opens settings nor closes the app.
        /// </summary>
        enum permission_type
        {
            location = 0
        }
    }
}
