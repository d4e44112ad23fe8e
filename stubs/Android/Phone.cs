// Stand-in for the phone itself: its Wi-Fi radio, location switch, permission store, Android's
// own screens (Wi-Fi and location settings, browser, share sheet), toasts, alerts and the app's
// lifecycle. PHONE_WIFI lists the networks in range as "ssid:password:level;..." and
// PHONE_WIFI_JOINED the one the phone starts on; PHONE_LOCATION=off starts with location off.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Stub
{
    public class WifiNetwork
    {
        public string Ssid;
        public string Password;
        public int Level;
    }

    public class Phone
    {
        public static Phone Current { get; private set; } = new Phone();
        public const string AndroidVersion = "9";
        /// <summary>The phone is set to Portuguese (Brazil).</summary>
        public const string Locale = "pt-BR";

        public MainLoop Loop { get; } = new MainLoop();
        public Screen Screen { get; }
        public List<WifiNetwork> Networks { get; } = new List<WifiNetwork>();
        public string JoinedSsid { get; private set; }
        string lastJoined;
        /// <summary>
        /// Setting this sends no broadcast, unlike Android, which tells registered receivers when a
        /// location provider is switched on or off.
        /// </summary>
        public bool LocationOn { get; set; }
        public bool? LocationPermission { get; set; }
        public Xamarin.Forms.Application App { get; private set; }
        public bool AppClosed { get; private set; }
        public bool InBackground { get; private set; }
        /// <summary>Android's own screen over the app: "wifi", "location", "browser", "share", or null.</summary>
        public string SystemScreen { get; private set; }
        public string SystemScreenText { get; private set; }
        /// <summary>Each toast with the time it leaves the screen.</summary>
        public List<(string Text, DateTime Until)> Toasts { get; } = new List<(string, DateTime)>();
        public AlertArguments Alert { get; private set; }
        public TaskCompletionSource<bool> PermissionPrompt { get; private set; }
        public event Action<string> Printed;
        public event Action Closed;
        readonly List<(string action, BroadcastReceiver receiver)> receivers = new List<(string, BroadcastReceiver)>();

        public readonly Android.Net.Wifi.WifiManager WifiManager = new Android.Net.Wifi.WifiManager();
        public readonly Android.Locations.LocationManager LocationManager = new Android.Locations.LocationManager();
        public readonly Android.Net.ConnectivityManager ConnectivityManager = new Android.Net.ConnectivityManager();

        public Phone()
        {
            Screen = new Screen(this);
            var wifi = Environment.GetEnvironmentVariable("PHONE_WIFI") ?? "Casa:senha123:-50;ESP-Evrimex:12345678:-45";
            foreach (var item in wifi.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = item.Split(':');
                Networks.Add(new WifiNetwork { Ssid = parts[0], Password = parts[1], Level = parts.Length > 2 ? int.Parse(parts[2]) : -50 });
            }
            JoinedSsid = lastJoined = Environment.GetEnvironmentVariable("PHONE_WIFI_JOINED") ?? Networks.FirstOrDefault()?.Ssid;
            LocationOn = Environment.GetEnvironmentVariable("PHONE_LOCATION") != "off";
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                Alert = args;
                Print($"ALERTA: {args.Title} — {args.Message}", true);
            });
            PopupNavigation.Instance.Changed += (s, e) => Screen.Changed();
        }

        /// <summary>A new phone, as after a reboot: what a test starts from.</summary>
        public static Phone Reset()
        {
            Current.Loop.Stop();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Current, Page.AlertSignalName);
            return Current = new Phone();
        }

        readonly List<string> printed = new List<string>();

        /// <summary>Prints a line; toasts, alerts and the app's end are notices a person sees.</summary>
        public void Print(string line, bool notice = false)
        {
            if (notice) lock (printed) printed.Add(line);
            Printed?.Invoke(line);
        }

        /// <summary>Waits until the screen, or a notice printed since the last wait, shows the text.</summary>
        public bool WaitFor(string text, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until && !AppClosed)
            {
                Screen.Changed();
                lock (printed)
                    if (printed.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase))) { printed.Clear(); return true; }
                if (Screen.Text.Contains(text, StringComparison.OrdinalIgnoreCase)) return true;
                Thread.Sleep(200);
            }
            lock (printed) return printed.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
        }
        public void Log(string line) => Print("[log] " + line);

        public void Load(Xamarin.Forms.Application app)
        {
            App = app;
            // Android starts the app once OnCreate has returned.
            Loop.Invoke(() => app.SendStart());
            Screen.Changed();
        }

        public void ShowToast(string text, TimeSpan length)
        {
            lock (Toasts) Toasts.Add((text, DateTime.UtcNow + length));
            Print("TOAST: " + text, true);
        }

        public void AnswerAlert(bool accept)
        {
            var alert = Alert;
            Alert = null;
            alert?.SetResult(accept);
            Screen.Changed();
        }

        /// <summary>
        /// Always shows the prompt, even when LocationPermission is already true, unlike Android,
        /// which answers a request for an already granted permission at once without asking the
        /// person.
        /// </summary>
        public Task<bool> AskLocationPermission()
        {
            var prompt = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            PermissionPrompt = prompt;
            Print("PERMISSÃO: Permitir que o aplicativo acesse a localização deste dispositivo?");
            Screen.Changed();
            return prompt.Task;
        }

        /// <summary>The person's answer is kept, as Android keeps it.</summary>
        public void AnswerPermission(bool allow)
        {
            var prompt = PermissionPrompt;
            PermissionPrompt = null;
            LocationPermission = allow;
            prompt?.TrySetResult(allow);
            Screen.Changed();
        }

        /// <summary>
        /// Joining only changes JoinedSsid and prints a line, and Leave likewise; neither sends a
        /// broadcast to registered receivers, unlike Android, which announces Wi-Fi and
        /// connectivity changes to them, so a receiver hears of a change only when Broadcast is
        /// called.
        /// </summary>
        public bool Join(string ssid, string password)
        {
            var network = Networks.FirstOrDefault(n => n.Ssid == ssid);
            if (network == null || network.Password != password) return false;
            JoinedSsid = lastJoined = ssid;
            Print("Wi-Fi: conectado em " + ssid);
            return true;
        }

        public void Leave()
        {
            if (JoinedSsid != null) Print("Wi-Fi: desconectado de " + JoinedSsid);
            JoinedSsid = null;
        }

        public bool Rejoin()
        {
            if (JoinedSsid == null && lastJoined != null) JoinedSsid = lastJoined;
            return JoinedSsid != null;
        }

        public void Register(BroadcastReceiver receiver, string action)
        {
            lock (receivers) receivers.Add((action, receiver));
        }

        public void Unregister(BroadcastReceiver receiver)
        {
            lock (receivers) receivers.RemoveAll(r => r.receiver == receiver);
        }

        public void Broadcast(string action)
        {
            List<BroadcastReceiver> targets;
            lock (receivers) targets = receivers.Where(r => r.action == action).Select(r => r.receiver).ToList();
            foreach (var receiver in targets)
                Loop.Invoke(() => receiver.OnReceive(Android.App.Application.Context, new Intent(action)));
        }

        /// <summary>Android's own screens cover the app, which goes to the background until the person comes back.</summary>
        public void OpenSystemScreen(string action)
        {
            if (action == Android.Provider.Settings.ActionWifiSettings || action == "android.settings.panel.action.WIFI")
                ShowSystemScreen("wifi", null);
            else if (action == "android.settings.LOCATION_SOURCE_SETTINGS")
                ShowSystemScreen("location", null);
        }

        public void OpenBrowser(string url) => ShowSystemScreen("browser", url);

        public void ShareFile(string title, string path)
            => ShowSystemScreen("share", title + "\narquivo: " + Path.GetFileName(path) + "\n" + File.ReadAllText(path));

        void ShowSystemScreen(string kind, string text)
        {
            SystemScreen = kind;
            SystemScreenText = text;
            SendToBackground();
            Screen.Changed();
        }

        public void CloseSystemScreen()
        {
            SystemScreen = null;
            SystemScreenText = null;
            BringToFront();
            Screen.Changed();
        }

        public void SendToBackground()
        {
            if (InBackground || App == null) return;
            InBackground = true;
            Loop.Invoke(() => App.SendSleep());
        }

        public void BringToFront()
        {
            if (!InBackground || App == null) return;
            InBackground = false;
            Loop.Invoke(() => App.SendResume());
        }

        public void KillApp()
        {
            if (AppClosed) return;
            AppClosed = true;
            Print("O aplicativo foi encerrado.", true);
            Loop.Stop();
            Closed?.Invoke();
        }

        /// <summary>Runs on the main thread and waits for it.</summary>
        public void OnMain(Action action) => Loop.Call(action).Wait(10000);
    }
}
