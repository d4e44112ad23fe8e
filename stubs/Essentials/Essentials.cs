// Stand-in for Xamarin.Essentials: only the members the app calls. Device facts, permission
// prompts, the browser and the share sheet come from the Android stand-in through Host, which
// the stand-in's Xamarin.Essentials.Platform.Init fills in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>What the phone (the Android stand-in) answers for the calls below.</summary>
    public static class Host
    {
        public static Func<bool> WifiJoined = () => false;
        public static Func<string> AndroidVersion = () => "9";
        public static Func<bool?> LocationPermission = () => null;
        public static Func<Task<bool>> AskLocationPermission = () => Task.FromResult(false);
        public static Action<string> OpenBrowser = _ => { };
        public static Action<string, string> ShareFile = (_, __) => { };
        public static Assembly AppAssembly;
    }

    /// <summary>Key/value settings kept in one file, so a second start sees what the first saved.</summary>
    public static class Preferences
    {
        static readonly object sync = new object();
        static Dictionary<string, string> values;
        static string loadedFrom;

        /// <summary>EVRIMEX_PREFS names the file; by default ~/.local/share/evrimex/preferences.</summary>
        public static string FilePath => Environment.GetEnvironmentVariable("EVRIMEX_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "evrimex", "preferences");

        /// <summary>
        /// Xamarin.Essentials keeps preferences in Android's shared preferences, but this stub
        /// keeps them in a plain key=value file and reads it again whenever FilePath changes.
        /// </summary>
        static Dictionary<string, string> Values()
        {
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(loadedFrom))
                    foreach (var line in File.ReadAllLines(loadedFrom))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1).Replace("\\n", "\n").Replace("\\\\", "\\");
                    }
            }
            return values;
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllLines(loadedFrom, values.Select(p => p.Key + "=" + p.Value.Replace("\\", "\\\\").Replace("\n", "\\n")));
        }

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (sync)
                return Values().TryGetValue(key, out var text) ? parse(text) : defaultValue;
        }

        static void Write(string key, string text)
        {
            lock (sync)
            {
                if (text == null) Values().Remove(key); else Values()[key] = text;
                Save();
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, t => t);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, t => int.Parse(t, CultureInfo.InvariantCulture));
        public static float Get(string key, float defaultValue) => Read(key, defaultValue, t => float.Parse(t, CultureInfo.InvariantCulture));
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, float value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        /// <summary>What the device holds: granted, refused, or never asked.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            // This stub ignores T and always answers with the location permission, whereas
            // Xamarin.Essentials checks the permission that T names.
            var held = Host.LocationPermission();
            return Task.FromResult(held == null ? PermissionStatus.Unknown : held.Value ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>Asks the person through the phone screen; the answer is kept by the phone.</summary>
        public static async Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
            => await Host.AskLocationPermission() ? PermissionStatus.Granted : PermissionStatus.Denied;

        public static bool ShouldShowRationale<T>() where T : BasePermission, new()
            => Host.LocationPermission() == false;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// This stub always gives Android, whereas Xamarin.Essentials reports the platform the app
        /// runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Host.AndroidVersion();
    }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        /// <summary>
        /// This stub gives only WiFi or nothing, whereas Xamarin.Essentials can also report
        /// cellular, ethernet and other profiles.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
            => Host.WifiJoined() ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
    }

    public static class AppInfo
    {
        /// <summary>
        /// This stub takes the version from the assembly, whereas Xamarin.Essentials on Android
        /// gives the package's version name.
        /// </summary>
        public static string VersionString => (Host.AppAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version?.ToString(3);
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            // This stub ignores launchMode, which Xamarin.Essentials uses to choose between an
            // in-app and an external browser.
            Host.OpenBrowser(uri);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Host.ShareFile(request.Title, request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
