// Stand-in for Xamarin.Forms' Android platform: Forms.Init puts a headless Device.PlatformServices
// in place (one main thread running a queue, timers, RuntimePlatform "Android"), and
// FormsAppCompatActivity hands the app to the phone screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Stub;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Android.Stub.HeadlessPlatform();
            Device.Info = new Android.Stub.PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Android.Stub.SystemResources>();
            Ticker.SetDefault(new Android.Stub.LoopTicker());
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) { }

        /// <summary>Shows the app on the phone screen and starts it (OnStart).</summary>
        protected void LoadApplication(Application application) => Phone.Current.Load(application);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Essentials' Android entry points; Init hands the phone's answers to the Essentials stand-in.</summary>
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            var phone = Phone.Current;
            Host.WifiJoined = () => phone.JoinedSsid != null;
            Host.AndroidVersion = () => Phone.AndroidVersion;
            Host.LocationPermission = () => phone.LocationPermission;
            Host.AskLocationPermission = phone.AskLocationPermission;
            Host.OpenBrowser = phone.OpenBrowser;
            Host.ShareFile = phone.ShareFile;
            Host.AppAssembly = activity.GetType().Assembly;
        }

        /// <summary>
        /// Empty here, whereas Essentials' own method completes pending permission requests with
        /// these results; this stub takes the answers from the phone instead.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Android.Stub
{
    /// <summary>The app's main thread: one thread running a queue, with a synchronization context
    /// so awaits in page code come back to it.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; }
        public bool Stopped { get; private set; }

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Phone.Current.Log("exceção na thread principal: " + e); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state);
            else Call(() => d(state)).Wait();
        }

        public void Invoke(Action action)
        {
            if (!Stopped) try { queue.Add(action); } catch (InvalidOperationException) { }
        }

        public Task Call(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Invoke(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public void Stop()
        {
            Stopped = true;
            queue.CompleteAdding();
        }
    }

    public class HeadlessPlatform : IPlatformServices
    {
        static MainLoop Loop => Phone.Current.Loop;

        public bool IsInvokeRequired => Thread.CurrentThread != Loop.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whereas Android's platform services report the system's dark or light
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Loop.Invoke(action);

        /// <summary>The callback runs on the main thread; it repeats while it returns true and the
        /// loop that started it is still running.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var loop = Loop;
            Timer timer = null;
            timer = new Timer(_ => loop.Invoke(() =>
            {
                if (!callback()) timer.Dispose();
                else if (!loop.Stopped) timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new LoopTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => Screen.Measure(view, widthConstraint);

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
                return await client.GetStreamAsync(uri);
        }

        /// <summary>
        /// Throws here, whereas on Android this returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Phone.Current.OpenBrowser(uri.ToString());
        public void QuitApplication() => Phone.Current.KillApp();
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed values here, whereas Android reads the size and density from the display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(Screen.Width, Screen.Height);
        public override double ScalingFactor => 3;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Animation frames, about 60 a second, on the main thread.</summary>
    public class LoopTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            var loop = Phone.Current.Loop;
            timer = new Timer(_ => loop.Invoke(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
