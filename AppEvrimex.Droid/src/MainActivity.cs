/*
 * Hosts the Xamarin.Forms application on Android and, through the Dependency attribute, serves as
 * the platform side of iPlataform: location and Wi-Fi prompts, joining a network by SSID and
 * password, Wi-Fi scanning, local IP lookup and ending the process. OnCreate must run first,
 * because it fills the static wifiManager and _locationManager and registers the scan receiver
 * that the other methods depend on. Joining a network on newer Android is asynchronous: Connected
 * creates a TaskCompletionSource that NetworkCallback completes. Scan results reach callers
 * through the static WiFiNetworks, which WifiReceiver replaces and GetSsid returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AppEvrimex.Model;
using AppEvrimex.Pages;
using AppEvrimex.ViewModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(AppEvrimex.Droid.MainActivity))]

namespace AppEvrimex.Droid
{
    [Activity(Label = "Controlador WiFi EVRIMEX", Icon = "@drawable/iconeEvrimex", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, iPlataform
    {
        /// <summary>
        /// Used only by the pre-Android 10 branch of Connected; the same instance is overwritten on
        /// each call.
        /// </summary>
        WifiConfiguration wifiConfiguration = new WifiConfiguration();
        string[] Request_permission = {
            Manifest.Permission.AccessFineLocation
        };
        /// <summary>
        /// Static so the nested WifiReceiver can replace it; GetSsid returns whatever it references
        /// at that moment.
        /// </summary>
        static ObservableCollection<LevelWiFi> WiFiNetworks = new ObservableCollection<LevelWiFi>();
        const int location = 1;
        static LocationManager _locationManager;
        /// <summary>
        /// Completes the shared taskCompletionRequestConnected with the outcome of a network
        /// request and then unregisters itself, so each instance handles one request; exceptions
        /// are only logged.
        /// </summary>
        class NetworkCallback : ConnectivityManager.NetworkCallback
        {
            public Action<Network> NetworkAvailable { get; set; }

            public override void OnAvailable(Network network)
            {
                try
                {
                    base.OnAvailable(network);
                    NetworkAvailable?.Invoke(network);
                    ConnectivityManager cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                    // Binding the process makes this app's sockets use the requested Wi-Fi network
                    // even if it is not the system default.
                    cm.BindProcessToNetwork(network);
                    taskCompletionRequestConnected.SetResult(true);
                    cm.UnregisterNetworkCallback(this);
                }
                catch (Exception e)
                {
                    Xamarin.Forms.Internals.Log.Warning("AVAIABLE ERROR", e.ToString());
                }
            }

            /// <summary>
            /// Reached when the request in Connected gets no match within its 30000 ms timeout, so
            /// the awaiting caller receives false.
            /// </summary>
            public override void OnUnavailable()
            {
                try
                {
                    ConnectivityManager cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);

                    base.OnUnavailable();
                    taskCompletionRequestConnected.SetResult(false);
                    cm.UnregisterNetworkCallback(this);
                }
                catch (Exception e)
                {

                    Xamarin.Forms.Internals.Log.Warning("ERROR", e.ToString());
                }

            }

            public override void OnLost(Network network)
            {
                try
                {
                    base.OnLost(network);
                    ConnectivityManager cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                    // Passing null removes the earlier process binding so traffic returns to the
                    // default network.
                    cm.BindProcessToNetwork(null);
                    taskCompletionRequestConnected.SetResult(false);
                    cm.UnregisterNetworkCallback(this);
                }
                catch (Exception e)
                {
                    Xamarin.Forms.Internals.Log.Warning("LOST ERROR", e.ToString());
                }
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Layout resources, Essentials and the popup plugin are set up before base.OnCreate,
            // and Forms.Init must come before LoadApplication.
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            global::Xamarin.Forms.Forms.SetFlags(new[] { "CollectionView_Experimental" });
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());

            WiFiNetworks = new ObservableCollection<LevelWiFi>();

            // Stored in a static field because WifiReceiver reads ScanResults from it and
            // Connected, GetSsid and SSIDConnected all use it.
            wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);

            wifiReceiver = new WifiReceiver();

            // The receiver is registered on the application context. Each scan-results broadcast
            // refills WiFiNetworks.
            Android.App.Application.Context.RegisterReceiver(wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));

            // Any failure here is ignored, leaving enabled at its previous value.
            try
            {
                _locationManager = (LocationManager)GetSystemService(Context.LocationService);
                enabled = _locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            }
            catch
            {

            }
        }

        /// <summary>
        /// The receiver registered in OnCreate goes with the activity.
        /// </summary>
        protected override void OnDestroy()
        {
            Android.App.Application.Context.UnregisterReceiver(wifiReceiver);
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Returns true only when the GPS provider is enabled; otherwise it always returns false,
        /// even after opening settings, so the caller must check again later. i selects the
        /// follow-up: 0 shows only the popup, any nonzero value opens location settings when
        /// PopupClosedTask yields true, and 1 or 2 show a toast and end the process when it yields
        /// false.
        /// </summary>
        public async Task<bool> request_location(int i)
        {
            enabled = _locationManager.IsProviderEnabled(LocationManager.GpsProvider);

            if (!enabled)
            {
                PopUpAlert PopUpAlert = new PopUpAlert("Atenção", "Para continuar, ative a localização do seu dispositivo", "Cancelar", null, false);
                await PopupNavigation.Instance.PushAsync(PopUpAlert, true);
                if (await PopUpAlert.PopupClosedTask)
                {
                    if (i != 0)
                    {
                        var intentLocationSettings = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
                        intentLocationSettings.AddFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(intentLocationSettings);
                    }
                }
                else
                {
                    if (i != 0)
                    {
                        switch (i)
                        {
                            case 1:
                                Toast.MakeText(Android.App.Application.Context, "Permissão não concedida, o aplicativo será encerrado.", ToastLength.Long).Show();
                                // finish waits one second before killing the process, so the toast
                                // has time to appear.
                                finish();
                                break;

                            case 2:
                                Toast.MakeText(Android.App.Application.Context, "Não é possível encontrar o aquecedor com a localização desativada, o aplicativo será encerrado", ToastLength.Long).Show();
                                finish();
                                break;
                        }
                    }
                }
                return false;
            }
            return true;
        }
        private WifiReceiver wifiReceiver;
        private static bool enabled;
        /// <summary>
        /// Being async void, callers cannot await the user's answer; only OK opens Wi-Fi settings.
        /// </summary>
        public async void request_wifi()
        {
            bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Dispositivo Desconectado!", "Conecte-se na mesma rede Wi-Fi em que o aquecedor será conectado.", "OK", "Cancelar");
            if (answer)
            {
                var intentWifiSettings = new Intent(Android.Provider.Settings.ActionWifiSettings);
                intentWifiSettings.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intentWifiSettings);
            }
        }
        public async void _Intent()
        {
            bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Conexão Manual!", "Conecte-se em ESP-Evrimex. Senha:12345678, e retorne ao aplicativo.", "OK", "Cancelar");
            if (answer)
            {
                // These ViewModelAP flags are set before leaving for settings, so they already
                // hold when the user comes back to the app.
                ViewModelAP.conectio_ap = true;
                ViewModelAP.count = 0;

                var intentWifiSettings = new Intent(Android.Provider.Settings.ActionWifiSettings);
                intentWifiSettings.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intentWifiSettings);
            }
            else
            {
                // Cancel shows a toast and ends the process a second later.
                AlertShow("Reinicie o aplicativo!");
                finish();
            }
        }

        public async void _Intent_Rot()
        {
            bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Conexão Manual!", "Por favor conecte-se a mesma rede Wi-Fi que seu aquecedor, e retorne ao aplicativo.", "Conectar", "Cancelar");
            if (answer)
            {
                // Both ViewModelRoteador flags are set before the settings screen opens, as in
                // _Intent.
                ViewModelRoteador.con_manual = true;
                ViewModelRoteador.trava_controle = true;
                var intentWifiSettings = new Intent(Android.Provider.Settings.ActionWifiSettings);
                intentWifiSettings.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intentWifiSettings);
            }
            else
            {
                AlertShow("Reinicie o aplicativo!");
                finish();
            }
        }
        /// <summary>
        /// The one-second delay lets a toast that was just queued appear before the process is
        /// killed.
        /// </summary>
        public async void finish()
        {
            await Task.Delay(1000);
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
        /// <summary>
        /// Replaced on every Connected call on Android 10 and later; RequestConnectedClose exposes
        /// the task of the current instance.
        /// </summary>
        public static TaskCompletionSource<bool> taskCompletionRequestConnected;

        public Task<bool> RequestConnectedClose => taskCompletionRequestConnected.Task;
        private static WifiManager wifiManager;
        /// <summary>
        /// Chooses one of three ways by API level. On Android 10 exactly, it opens the Wi-Fi panel
        /// and returns true at once without joining anything. On later versions, it requests a
        /// specific network and waits for NetworkCallback. On earlier versions, it writes a
        /// WifiConfiguration and returns true once the calls have not thrown, not when a connection
        /// exists.
        /// </summary>
        public async Task<bool> Connected(string NetworkSSID, string NetworkPASS)
        {
            if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
            {
                taskCompletionRequestConnected = new TaskCompletionSource<bool>();
                var intentWifiSettings = new Intent("android.settings.panel.action.WIFI");
                intentWifiSettings.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intentWifiSettings);
                return await Task.FromResult(true);
            }

            if (Build.VERSION.SdkInt > BuildVersionCodes.Q)
            {
                try
                {
                    ConnectivityManager cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                    var networkCallback = new NetworkCallback();

                    // WifiNetworkSpecifier takes the bare SSID, so quotes are stripped: "\"ESP\""
                    // becomes "ESP".
                    NetworkSSID = NetworkSSID.Replace("\"", "");
                    NetworkPASS = NetworkPASS.Replace("\"", "");

                    taskCompletionRequestConnected = new TaskCompletionSource<bool>();

                    var wifiNetworkSpecifier = new WifiNetworkSpecifier.Builder()
                        .SetSsid(NetworkSSID)
                        .SetWpa2Passphrase(NetworkPASS)
                        .Build();

                    var networkRequest = new NetworkRequest.Builder()
                        .AddTransportType(TransportType.Wifi)
                        .SetNetworkSpecifier(wifiNetworkSpecifier)
                        .Build();

                    // The third argument is a timeout in milliseconds; after 30 s without a match
                    // OnUnavailable completes the task with false.
                    cm.RequestNetwork(networkRequest, networkCallback, 30000);
                }
                catch (Exception ex)
                {
                    global::Xamarin.Forms.Internals.Log.Warning("Debug", ex.ToString());
                    return await Task.FromResult(false);
                }
                // Waits until OnAvailable, OnUnavailable or OnLost sets the result.
                return await RequestConnectedClose;
            }

            try
            {
                // The legacy API expects the SSID and key wrapped in double quotes, so ESP is
                // stored as "ESP".
                wifiConfiguration.Ssid = "\"" + NetworkSSID + "\"";
                wifiConfiguration.PreSharedKey = "\"" + NetworkPASS + "\"";

                wifiManager.SetWifiEnabled(true);

                int networkID = wifiManager.AddNetwork(wifiConfiguration);
                // On Android 8.1 (OMr1) and later, the current network is dropped before the new
                // one is enabled.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.OMr1)
                {
                    wifiManager.Disconnect();
                }
                // true asks the system to disable the other saved networks, so it prefers this one
                // when Reconnect runs.
                wifiManager.EnableNetwork(networkID, true);
                wifiManager.Reconnect();
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                global::Xamarin.Forms.Internals.Log.Warning("ERROR", ex.ToString());
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Sets the search flag and shows a waiting popup, which this method does not close, then
        /// pauses 500 ms before starting the ARP ping scan.
        /// </summary>
        public async void Find_ESP()
        {
            ViewModelRoteador.finding_esp = true;
            await PopupNavigation.Instance.PushAsync(new PopUpAviso("Procurando...", "Isso poderá demorar alguns minutos. Por favor aguarde.", false), true);
            await Task.Delay(500);
            PingIP.Current.Ping_Arp();
        }

        public void AlertShow(string message)
        {
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, Android.Widget.ToastLength.Long).Show();
        }
        /// <summary>
        /// Android reports the SSID wrapped in quotes when it is UTF-8, so callers may get
        /// "\"Home\"" rather than Home. When ViewModelControle reports no connection, it returns
        /// the four-letter text "null", not a null reference.
        /// </summary>
        public string SSIDConnected()
        {
            if (ViewModelControle.Connected())
            {
                return wifiManager.ConnectionInfo.SSID.ToString();
            }
            else
                return "null";
        }

        /// <summary>
        /// On each scan-results broadcast, clears its own list and refills it with "SSID;level"
        /// entries for networks with non-empty SSIDs, for example "Home;-60", where level is the
        /// signal strength in dBm.
        /// </summary>
        private class WifiReceiver : BroadcastReceiver
        {
            public ObservableCollection<LevelWiFi> ScanResultsList = new ObservableCollection<LevelWiFi>();
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    ScanResultsList.Clear();
                    foreach (var scanResult in wifiManager.ScanResults)
                    {
                        if (!scanResult.Ssid.Equals(""))
                        {
                            ScanResultsList.Add(new LevelWiFi { SSID_level = scanResult.Ssid + ";" + scanResult.Level });
                            global::Xamarin.Forms.Internals.Log.Warning("Debug", $"{scanResult.Ssid} - {scanResult.Level}");
                        }
                    }
                    // Assigns a reference to the receiver's own list, so a collection returned
                    // earlier by GetSsid is cleared and refilled in place by the next broadcast.
                    WiFiNetworks = ScanResultsList;
                }
                catch (Exception ex)
                {
                    global::Xamarin.Forms.Internals.Log.Warning("Debug", $"{ex}");
                }
            }
        }


        public string GetIp()
        {
            string myIP = null;
            try
            {
                foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (ip.ToString().Contains("192.168."))
                    {
                        myIP = ip.ToString();
                        return myIP;
                    }
                }
                return myIP;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts a scan, then waits a fixed 3 s instead of waiting for the broadcast. If no
        /// results arrived in that time, it returns the previous list, or the empty collection
        /// created in OnCreate.
        /// </summary>
        public async Task<ObservableCollection<LevelWiFi>> GetSsid()
        {
            wifiManager.StartScan();
            await Task.Delay(3000);
            return WiFiNetworks;
        }
    }
}
