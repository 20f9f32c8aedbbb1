// The phone stand-in, continued: MAUI Essentials for this phone and the runtime permissions.
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;

namespace Stubs;

public static partial class Phone
{
    /// <summary>Where the holder stands: the GPS position (null: no fix).</summary>
    public static Location Position { get; internal set; }

    /// <summary>The holder moves: a new fix, reported to a foreground listener.</summary>
    public static Task SetPosition(double latitude, double longitude, double? speedMetersPerSecond = null, double? course = null) =>
        OnUi(() =>
        {
            Position = new Location(latitude, longitude, DateTimeOffset.Now) { Speed = speedMetersPerSecond, Course = course, Accuracy = 5 };
            ((PhoneGeolocation)Geolocation.Default).Report(Position);
        });

    public static string ClipboardText { get; internal set; }

    static class Essentials
    {
        public static void Install()
        {
            var appInfo = new PhoneAppInfo();
            SetCurrent(typeof(AppInfo), appInfo);
            SetCurrent(typeof(DeviceInfo), new PhoneDeviceInfo());
            SetCurrent(typeof(FileSystem), new PhoneFileSystem());
            SetCurrent(typeof(Connectivity), new PhoneConnectivity());
            SetDefault(typeof(Preferences), new PhonePreferences());
            SetDefault(typeof(Geolocation), new PhoneGeolocation());
            SetDefault(typeof(Launcher), new PhoneLauncher());
            SetDefault(typeof(Browser), new PhoneBrowser());
            SetDefault(typeof(Clipboard), new PhoneClipboard());
            SetDefault(typeof(TextToSpeech), new PhoneSpeech());
        }

        /// <summary>Version tracking reads the install's history when the app starts a new life.</summary>
        public static void TrackVersion()
        {
            var tracking = Activator.CreateInstance(typeof(VersionTracking).Assembly.GetType("Microsoft.Maui.ApplicationModel.VersionTrackingImplementation")!,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { Preferences.Default, AppInfo.Current }, null);
            SetDefault(typeof(VersionTracking), tracking);
        }

        static void SetCurrent(Type type, object implementation) =>
            type.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });

        static void SetDefault(Type type, object implementation) =>
            type.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
    }

    static class Permissions
    {
        /// <summary>The holder grants every runtime permission the app asks for.</summary>
        public static void Grant()
        {
            var harmony = new Harmony("phone.permissions");
            var type = typeof(Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission);
            var granted = new HarmonyMethod(typeof(Permissions).GetMethod(nameof(Granted), BindingFlags.Static | BindingFlags.NonPublic));
            var nothing = new HarmonyMethod(typeof(Permissions).GetMethod(nameof(Nothing), BindingFlags.Static | BindingFlags.NonPublic));
            // A Harmony prefix that returns false skips the original method, so both calls give
            // Granted without any prompt, unlike MAUI, which asks the operating system and can
            // return Denied.
            harmony.Patch(type.GetMethod("CheckStatusAsync")!, prefix: granted);
            harmony.Patch(type.GetMethod("RequestAsync")!, prefix: granted);
            // This skips the manifest check; on Android, MAUI throws when a requested permission
            // is not declared in the manifest.
            harmony.Patch(type.GetMethod("EnsureDeclared")!, prefix: nothing);
        }

        static bool Granted(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(PermissionStatus.Granted);
            return false;
        }

        static bool Nothing() => false;
    }

    sealed class PhoneAppInfo : IAppInfo
    {
        public string PackageName => "com.cymetec.app";
        public string Name => "CymeTec";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Show("ajustes", PackageName);
    }

    sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => "Stand-in";
        public string Manufacturer => "Phone";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class PhoneFileSystem : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(DataRoot, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(DataRoot, "files")).FullName;

        /// <summary>
        /// This reads from the program's base directory, not from assets bundled in an app package
        /// as on a real device.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>The phone is on the network (this machine's loopback).</summary>
    sealed class PhoneConnectivity : IConnectivity
    {
        /// <summary>
        /// The connection is fixed as Wi-Fi with internet access, and ConnectivityChanged is never
        /// raised.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    /// <summary>Preferences kept in a JSON file of the data folder, one section per shared name.</summary>
    sealed class PhonePreferences : IPreferences
    {
        readonly object gate = new();
        string File => Path.Combine(DataRoot, "preferences.json");

        Dictionary<string, Dictionary<string, string>> Load() =>
            System.IO.File.Exists(File)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(System.IO.File.ReadAllText(File))
                : new();

        void Save(Dictionary<string, Dictionary<string, string>> all) => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(all));

        static Dictionary<string, string> Section(Dictionary<string, Dictionary<string, string>> all, string sharedName)
        {
            sharedName ??= "";
            if (!all.TryGetValue(sharedName, out var section))
                all[sharedName] = section = new();
            return section;
        }

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (gate) return Section(Load(), sharedName).ContainsKey(key);
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (gate)
            {
                var all = Load();
                Section(all, sharedName).Remove(key);
                Save(all);
            }
        }

        public void Clear(string sharedName = null)
        {
            lock (gate)
            {
                var all = Load();
                Section(all, sharedName).Clear();
                Save(all);
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (gate)
            {
                var all = Load();
                var section = Section(all, sharedName);
                if (value == null)
                    section.Remove(key);
                else
                    section[key] = value is DateTime d ? d.ToBinary().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Save(all);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string text;
            lock (gate)
                if (!Section(Load(), sharedName).TryGetValue(key, out text))
                    return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime))
                return (T)(object)DateTime.FromBinary(long.Parse(text));
            return (T)Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    sealed class PhoneGeolocation : IGeolocation
    {
        public bool IsListeningForeground { get; private set; }
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);

        /// <summary>With no fix, the GPS keeps looking until the request's timeout, as a phone's does.</summary>
        public async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            var limite = DateTime.Now + request.Timeout;
            while (Position == null && DateTime.Now < limite && !cancelToken.IsCancellationRequested)
                await Task.Delay(100);
            return Position;
        }

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(IsListeningForeground = true);

        public void StopListeningForeground() => IsListeningForeground = false;

        internal void Report(Location location)
        {
            if (IsListeningForeground)
                LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(location));
        }
    }

    sealed class PhoneLauncher : ILauncher
    {
        /// <summary>
        /// This answers true for every URI, unlike MAUI, which asks the platform whether any app
        /// can handle it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            Show("abre", uri.ToString());
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            Show("abre archivo", request.File.FullPath);
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    sealed class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Show("navegador", uri.ToString());
            return Task.FromResult(true);
        }
    }

    sealed class PhoneClipboard : IClipboard
    {
        public bool HasText => ClipboardText != null;
        public event EventHandler<EventArgs> ClipboardContentChanged;

        public Task SetTextAsync(string text)
        {
            ClipboardText = text;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string> GetTextAsync() => Task.FromResult(ClipboardText);
    }

    sealed class PhoneSpeech : ITextToSpeech
    {
        /// <summary>
        /// There are no voices in this stub, so the list is always empty.
        /// </summary>
        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult(Enumerable.Empty<Locale>());

        /// <summary>
        /// Nothing is spoken. The task completes at once, while MAUI's task ends only when the
        /// speech has finished.
        /// </summary>
        public Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default)
        {
            Show("voz", text);
            return Task.CompletedTask;
        }
    }
}
