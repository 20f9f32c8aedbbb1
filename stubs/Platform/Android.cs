// Stand-in for the Android API (the host of this app, which does not exist on this machine), with
// MAUI's Android-only MauiApplication, MauiAppCompatActivity and lifecycle builder. Only the members
// that the app's own Android classes call. It behaves as Android would where a job depends on it:
// services started by an intent get OnStartCommand, notifications and window flags are shown through
// the phone stand-in (Stubs.Phone), digests and Base64 are computed with .NET.
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new();
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
        public void Put(string key, object value) => values[key] = value;
    }

    public interface IBinder { }

    public enum BuildVersionCodes { O = 26, Oreo = 26, Q = 29, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 34 in this stub; on a device it is the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        public static void KillProcess(int pid) => Stubs.Phone.Quit("proceso terminado");
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Context
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public virtual string PackageName => Microsoft.Maui.ApplicationModel.AppInfo.Current.PackageName;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public PM.PackageManager PackageManager { get; } = new();

        public virtual object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
            _ => null
        };

        public ComponentName StartService(Intent service) => Service.Start(service);
        public ComponentName StartForegroundService(Intent service) => Service.Start(service);
        public bool StopService(Intent service) => Service.Stop(service);
    }

    public class ComponentName
    {
        public ComponentName(Type type) => ClassName = type.FullName;
        public string ClassName { get; }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(Context context, Type type) => Component = type;

        public string Action { get; set; }
        public Type Component { get; }
        public Bundle Extras { get; set; }
        public Android.Net.Uri Data { get; set; }
        public List<string> Categories { get; } = new();
        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public string GetStringExtra(string name) => Extras?.Get(name) as string;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128,
        ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192,
        ColorMode = 16384, MnemonicKey = 32768, PreferredTouchOrientation = 65536, FontScale = 0x40000000
    }

    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ForegroundService { TypeDataSync = 1, TypeConnectedDevice = 16 }

    [Flags]
    public enum PackageInfoFlags { SigningCertificates = 0x08000000 }

    /// <summary>The app's signing certificate: this install is signed by the stand-in's key.</summary>
    public class Signature
    {
        public Signature(string chars) => Chars = chars;
        public string Chars { get; }
        public string ToCharsString() => Chars;
    }

    public class SigningInfo
    {
        /// <summary>
        /// Always one fixed fake certificate here; Android returns the certificates the APK is
        /// actually signed with.
        /// </summary>
        public Signature[] GetApkContentsSigners() => new[] { new Signature("3082stand-in-certificate") };
    }

    public class PackageInfo
    {
        public SigningInfo SigningInfo { get; } = new();
    }

    public class PackageManager
    {
        /// <summary>
        /// Ignores the package name and flags; Android throws NameNotFoundException for a package
        /// that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new();
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; private set; }

        public Application() => Context = this;

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; } = new(Intent.ActionView);
        public Android.Views.Window Window { get; } = new();
        public Android.Views.View CurrentFocus { get; set; }
        public AndroidX.Activity.OnBackPressedDispatcher OnBackPressedDispatcher { get; } = new();
        public override Context ApplicationContext => Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();
        public void FinishAndRemoveTask() => Stubs.Phone.Quit("tarea cerrada");

        // What Android does to an activity, for the host (examples/Start, tests).
        public void Create(Bundle state = null) => OnCreate(state);
        public void Start() => OnStart();
        public void Resume() => OnResume();
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        static readonly Dictionary<Type, Service> running = new();
        static int startId;
        int? foregroundId;

        internal static void Reset()
        {
            lock (running)
                running.Clear();
        }

        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }

        /// <summary>As Android: the intent's service is created once and gets OnStartCommand on the main thread, after the caller.</summary>
        internal static ComponentName Start(Intent intent)
        {
            Service service;
            int id;
            lock (running)
            {
                if (!running.TryGetValue(intent.Component, out service))
                    running[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                id = ++startId;
            }
            _ = Stubs.Phone.OnUi(() => service.OnStartCommand(intent, 0, id));
            return new ComponentName(intent.Component);
        }

        internal static bool Stop(Intent intent)
        {
            Service service;
            lock (running)
                if (!running.Remove(intent.Component, out service))
                    return false;
            service.StopForeground(true);
            // OnDestroy runs at once on the caller's thread here; Android destroys a stopped
            // service later, on its main thread.
            service.OnDestroy();
            return true;
        }

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            NotificationManager.Instance.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId is int id)
                NotificationManager.Instance.Cancel(id);
            foregroundId = null;
        }

        public bool StopSelfResult(int startId)
        {
            lock (running)
                if (running.TryGetValue(GetType(), out var s) && s == this)
                    running.Remove(GetType());
            // Ignores startId and always stops, returning true; Android stops only when startId is
            // the latest one and otherwise returns false.
            OnDestroy();
            return true;
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public Android.Net.Uri Sound { get; private set; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) => Sound = sound;
    }

    public class Notification
    {
        public string ChannelId { get; private init; }
        public string Title { get; private init; }
        public string SubText { get; private init; }
        public int ProgressMax { get; private init; }
        public int Progress { get; private init; }
        public bool Indeterminate { get; private init; }
        public bool Ongoing { get; private init; }

        public override string ToString() =>
            Title + (SubText != null ? $" ({SubText})" : "") + (Indeterminate ? " [...]" : ProgressMax > 0 ? $" [{Progress}/{ProgressMax}]" : "");

        public class Builder
        {
            readonly string channel;
            string title, subText;
            int max, progress;
            bool indeterminate, ongoing;

            public Builder(Context context, string channelId) => channel = channelId;

            public Builder SetProgress(int max, int progress, bool indeterminate)
            {
                this.max = max;
                this.progress = progress;
                this.indeterminate = indeterminate;
                return this;
            }

            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetSubText(string text) { subText = text; return this; }
            /// <summary>
            /// Icon, auto-cancel and only-alert-once are dropped by this stub's builder; Android
            /// keeps them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetOngoing(bool ongoing) { this.ongoing = ongoing; return this; }
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;

            public Notification Build() => new()
            {
                ChannelId = channel, Title = title, SubText = subText, ProgressMax = max, Progress = progress,
                Indeterminate = indeterminate, Ongoing = ongoing
            };
        }
    }

    public class NotificationManager
    {
        internal static NotificationManager Instance { get; } = new();

        public Dictionary<string, NotificationChannel> Channels { get; } = new();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
                Channels[channel.Id] = channel;
        }

        /// <summary>
        /// Shown even when no channel with that id was created; Android from API level 26 does not
        /// post such a notification.
        /// </summary>
        public void Notify(int id, Notification notification) => Stubs.Phone.Notify(id, notification.ToString());

        public void Cancel(int id) => Stubs.Phone.Notify(id, null);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string[] DataPaths { get; set; }
        public bool AutoVerify { get; set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        Uri(string text) => Text = text;
        public string Text { get; }
        public static Uri Parse(string text) => new(text);
        public override string ToString() => Text;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }
    public enum AudioUsageKind { Notification = 5 }
    public enum AudioContentType { Sonification = 4 }

    public class AudioAttributes
    {
        public class Builder
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public Builder SetContentType(AudioContentType type) => this;
            public AudioAttributes Build() => new();
        }
    }

    public class Ringtone
    {
        public bool Looping { get; set; }
        public void Play() => Stubs.Phone.Show("sonido", "notificación");
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetActualDefaultRingtoneUri(Context context, RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/notification_sound");

        public static Ringtone GetRingtone(Context context, Android.Net.Uri uri) => new();
    }
}

namespace Android.Graphics
{
    /// <summary>Bitmaps are not drawn here; nothing in the jobs calls these beyond keeping the bytes.</summary>
    public class Bitmap
    {
        internal byte[] Data { get; init; }
        public int Width { get; init; }
        public int Height { get; init; }

        public enum CompressFormat { Jpeg, Png }

        /// <summary>
        /// Only the reported size changes here, and the bytes stay the source's; Android resamples
        /// the pixels.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) =>
            new() { Data = source.Data, Width = width, Height = height };

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix matrix, bool filter) =>
            matrix.Degrees % 180 != 0 ? new() { Data = source.Data, Width = height, Height = width } : new() { Data = source.Data, Width = width, Height = height };

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Writes the original input bytes whatever the format and quality; Android encodes the
            // pixels anew.
            stream.Write(Data);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Never decodes: width and height stay 0, and invalid data still gives a bitmap. Android
        /// decodes the data and returns null for data it cannot read.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            new() { Data = data[offset..(offset + length)] };
    }

    public class Matrix
    {
        internal float Degrees { get; private set; }
        public bool PostRotate(float degrees) { Degrees += degrees; return true; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { Secure = 8192 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class View
    {
        public object WindowToken { get; } = new();
        public bool RequestFocus() => true;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager
    {
        internal static InputMethodManager Instance { get; } = new();
        public bool KeyboardShown { get; private set; }
        public bool ShowSoftInput(Android.Views.View view, int flags) => KeyboardShown = true;
        public bool HideSoftInputFromWindow(object token, HideSoftInputFlags flags) => !(KeyboardShown = false);
    }
}

namespace Android.Util
{
    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2, UrlSafe = 8 }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var text = Convert.ToBase64String(input);
            // UrlSafe is ignored here, so '+' and '/' stay; Android's UrlSafe flag uses '-' and
            // '_' instead.
            if (flags.HasFlag(Base64Flags.NoPadding))
                text = text.TrimEnd('=');
            return text;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, NoCache = 2 }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;
    }
}

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback
    {
        protected OnBackPressedCallback(bool enabled) => Enabled = enabled;
        public bool Enabled { get; set; }
        public abstract void HandleOnBackPressed();
    }

    public class OnBackPressedDispatcher
    {
        readonly List<OnBackPressedCallback> callbacks = new();

        public void AddCallback(object owner, OnBackPressedCallback callback) => callbacks.Add(callback);

        /// <summary>The last enabled callback handles the back press, as Android does.</summary>
        public void OnBackPressed() => callbacks.LastOrDefault(c => c.Enabled)?.HandleOnBackPressed();
    }
}

namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int Timeout = 15;
    }

    public class Statuses
    {
        public Statuses(int statusCode) => StatusCode = statusCode;
        public int StatusCode { get; }
    }
}

namespace Android.Gms.Auth.Api.Phone
{
    /// <summary>Delivers the SMS that the phone stand-in receives to the receivers registered for SMS_RETRIEVED.</summary>
    public class SmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

        public static SmsRetrieverClient GetClient(Context context) => new();
    }

    public class SmsRetrieverClient
    {
        public Task StartSmsRetriever()
        {
            Stubs.Phone.SmsRetrieverStarted = true;
            return Task.CompletedTask;
        }
    }
}

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Java.Security
{
    public class NoSuchAlgorithmException : Java.Lang.Exception
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class MessageDigest
    {
        readonly IncrementalHash hash;

        MessageDigest(IncrementalHash hash) => this.hash = hash;

        public static MessageDigest GetInstance(string algorithm) => algorithm.ToUpperInvariant() switch
        {
            "SHA-256" => new(IncrementalHash.CreateHash(HashAlgorithmName.SHA256)),
            "SHA-1" => new(IncrementalHash.CreateHash(HashAlgorithmName.SHA1)),
            "MD5" => new(IncrementalHash.CreateHash(HashAlgorithmName.MD5)),
            _ => throw new NoSuchAlgorithmException(algorithm)
        };

        public void Update(byte[] input) => hash.AppendData(input);
        public byte[] Digest() => hash.GetHashAndReset();
    }
}

namespace Java.Util
{
    public static class Arrays
    {
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            var copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(to, original.Length) - from);
            return copy;
        }
    }
}
