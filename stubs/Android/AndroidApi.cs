// Stand-in for the Android API: only the members MainActivity and PingIP call. The device's
// state (Wi-Fi, location, permissions, the running app) lives in Android.Stub.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Stub;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { O = 26, OMr1 = 27, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device is Android 9; DeviceInfo.VersionString says the same.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// Ignores pid and ends the whole app through the phone, whereas Android's KillProcess ends
        /// only the process with that id.
        /// </summary>
        public static void KillProcess(int pid) => Phone.Current.KillApp();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 268435456 }

    public class Intent
    {
        public Intent(string action) => Action = action;
        public string Action { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class IntentFilter
    {
        public IntentFilter(string action) => Action = action;
        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string LocationService = "location";

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService: return Phone.Current.WifiManager;
                case LocationService: return Phone.Current.LocationManager;
                case ConnectivityService: return Phone.Current.ConnectivityManager;
                default: return null;
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Current.Register(receiver, filter.Action);
            // Always null here, whereas Android returns the current sticky broadcast that matches
            // the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Current.Unregister(receiver);

        /// <summary>Android's own screens (Wi-Fi and location settings) open over the app.</summary>
        public void StartActivity(Intent intent) => Phone.Current.OpenSystemScreen(intent.Action);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnDestroy() { }

        /// <summary>What Android itself does to start an activity.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly string text;
        readonly ToastLength duration;
        Toast(string text, ToastLength duration) { this.text = text; this.duration = duration; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text, duration);

        // Android removes a toast after its length: Long 3.5 s, Short 2 s.
        public void Show() => Phone.Current.ShowToast(text, TimeSpan.FromSeconds(duration == ToastLength.Long ? 3.5 : 2));
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) => Phone.Current.LocationOn;
    }
}

namespace Android.Net
{
    public enum TransportType { Wifi = 1 }

    /// <summary>A Wi-Fi network the phone joined on the app's request.</summary>
    public class Network
    {
        public Network(string ssid) => Ssid = ssid;
        public string Ssid { get; }
    }

    public class NetworkRequest
    {
        internal Android.Net.Wifi.WifiNetworkSpecifier Specifier;

        public class Builder
        {
            readonly NetworkRequest request = new NetworkRequest();
            /// <summary>
            /// The transport is ignored here, whereas Android adds it to the request's
            /// capabilities.
            /// </summary>
            public Builder AddTransportType(TransportType transport) => this;

            public Builder SetNetworkSpecifier(Android.Net.Wifi.WifiNetworkSpecifier specifier)
            {
                request.Specifier = specifier;
                return this;
            }

            public NetworkRequest Build() => request;
        }
    }

    public class ConnectivityManager
    {
        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnUnavailable() { }
            public virtual void OnLost(Network network) { }
        }

        public Network BoundNetwork { get; private set; }

        public bool BindProcessToNetwork(Network network)
        {
            BoundNetwork = network;
            return true;
        }

        /// <summary>
        /// Empty, since this stub keeps no callbacks; Android stops calls to the callback and
        /// throws for one that isn't registered.
        /// </summary>
        public void UnregisterNetworkCallback(NetworkCallback callback) { }

        /// <summary>Joins the named network when it is in range and the passphrase fits, else
        /// reports it unavailable once the timeout has passed.</summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback callback, int timeoutMs)
        {
            var spec = request.Specifier;
            if (Phone.Current.Join(spec.Ssid, spec.Passphrase))
                Task.Run(() => callback.OnAvailable(new Network(spec.Ssid)));
            else
                Task.Delay(timeoutMs).ContinueWith(_ => callback.OnUnavailable());
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiNetworkSpecifier
    {
        public string Ssid { get; private set; }
        public string Passphrase { get; private set; }

        public class Builder
        {
            readonly WifiNetworkSpecifier spec = new WifiNetworkSpecifier();

            public Builder SetSsid(string ssid)
            {
                spec.Ssid = ssid;
                return this;
            }

            public Builder SetWpa2Passphrase(string passphrase)
            {
                spec.Passphrase = passphrase;
                return this;
            }

            public WifiNetworkSpecifier Build() => spec;
        }
    }

    public class WifiConfiguration
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
    }

    public class ScanResult
    {
        public string Ssid { get; set; }
        public int Level { get; set; }
    }

    public class WifiInfo
    {
        /// <summary>In double quotes, as Android gives a known SSID; "&lt;unknown ssid&gt;" when not joined.</summary>
        public string SSID { get; set; }
    }

    public class WifiManager
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        IList<ScanResult> scanResults = new List<ScanResult>();

        public IList<ScanResult> ScanResults => scanResults;

        public WifiInfo ConnectionInfo => new WifiInfo
        {
            SSID = Phone.Current.JoinedSsid == null ? "<unknown ssid>" : "\"" + Phone.Current.JoinedSsid + "\""
        };

        /// <summary>Scans the networks in range and then sends the scan-results broadcast.</summary>
        public bool StartScan()
        {
            // Results are ready at once and scans are never throttled here; Android 9 limits
            // foreground apps to four scans in two minutes and returns false beyond that.
            scanResults = Phone.Current.Networks.Select(n => new ScanResult { Ssid = n.Ssid, Level = n.Level }).ToList();
            Task.Run(async () =>
            {
                await Task.Delay(200);
                Phone.Current.Broadcast(ScanResultsAvailableAction);
            });
            return true;
        }

        /// <summary>
        /// Ignores the argument and leaves Wi-Fi as it is, whereas on Android 9 this turns Wi-Fi on
        /// or off.
        /// </summary>
        public bool SetWifiEnabled(bool enabled) => true;

        public int AddNetwork(WifiConfiguration config)
        {
            lock (configured)
            {
                configured.Add(config);
                return configured.Count - 1;
            }
        }

        public bool Disconnect()
        {
            Phone.Current.Leave();
            return true;
        }

        /// <summary>Joins the configured network; a wrong key or a network out of range fails.</summary>
        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            WifiConfiguration config;
            lock (configured) config = configured[netId];
            // With attemptConnect false, Android still enables the network and reports success,
            // and a true result only means the request was taken; here that case returns false,
            // and the result is whether the join worked.
            return attemptConnect && Phone.Current.Join(Unquote(config.Ssid), Unquote(config.PreSharedKey));
        }

        /// <summary>Rejoins the last network when the phone is on none.</summary>
        public bool Reconnect() => Phone.Current.Rejoin();

        static string Unquote(string text) => text != null && text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
    }
}

namespace Java.Net
{
    public class InetAddress
    {
        readonly System.Net.IPAddress address;
        InetAddress(System.Net.IPAddress address) => this.address = address;

        /// <summary>
        /// Accepts only an address literal, because IPAddress.Parse throws FormatException for a
        /// host name, whereas Android resolves the name through DNS.
        /// </summary>
        public static InetAddress GetByName(string host) => new InetAddress(System.Net.IPAddress.Parse(host));

        /// <summary>True only where a host answers an echo request in time; never throws.</summary>
        public bool IsReachable(int timeoutMs)
        {
            try
            {
                using (var ping = new System.Net.NetworkInformation.Ping())
                    return ping.Send(address, timeoutMs).Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }
    }
}
