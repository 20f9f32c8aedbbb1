// Stand-ins for packages that the registry here does not serve:
// - Plugin.Firebase (push messages and crash reporting, services that are not rebuilt): a token per
//   install and NotificationTapped when the phone stand-in taps a notification that carries data.
// - Plugin.Maui.Biometric (the fingerprint reader, a device): answers what Stubs.Phone.Finger says.
// - SkiaSharp.Views.Maui (a renderer): the builder extension only.
// Only the members this app calls.
namespace Plugin.Firebase.Bundled.Shared
{
    public class CrossFirebaseSettings
    {
        public CrossFirebaseSettings(bool isAnalyticsEnabled = false, bool isAuthEnabled = false, bool isCloudMessagingEnabled = false,
            bool isCrashlyticsEnabled = false)
        {
            IsAnalyticsEnabled = isAnalyticsEnabled;
            IsAuthEnabled = isAuthEnabled;
            IsCloudMessagingEnabled = isCloudMessagingEnabled;
            IsCrashlyticsEnabled = isCrashlyticsEnabled;
        }

        public bool IsAnalyticsEnabled { get; }
        public bool IsAuthEnabled { get; }
        public bool IsCloudMessagingEnabled { get; }
        public bool IsCrashlyticsEnabled { get; }
    }
}

namespace Plugin.Firebase.Bundled.Platforms.Android
{
    public static class CrossFirebase
    {
        public static Shared.CrossFirebaseSettings Settings { get; private set; }

        /// <summary>
        /// This only stores the settings and logs them. It starts no Firebase services, unlike the
        /// real plugin.
        /// </summary>
        public static void Initialize(global::Android.App.Activity activity, Shared.CrossFirebaseSettings settings)
        {
            Settings = settings;
            Stubs.Phone.Log($"Firebase initialized (messaging {settings.IsCloudMessagingEnabled}, crashlytics {settings.IsCrashlyticsEnabled})");
        }
    }
}

namespace Plugin.Firebase.Crashlytics
{
    public interface IFirebaseCrashlytics
    {
        void SetCrashlyticsCollectionEnabled(bool enabled);
    }

    public class CrossFirebaseCrashlytics : IFirebaseCrashlytics
    {
        public static IFirebaseCrashlytics Current { get; } = new CrossFirebaseCrashlytics();
        public bool Enabled { get; private set; }
        /// <summary>
        /// This only records the flag; no crash data is collected or sent.
        /// </summary>
        public void SetCrashlyticsCollectionEnabled(bool enabled) => Enabled = enabled;
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public class FCMNotification
    {
        public FCMNotification(string title, string body, IDictionary<string, string> data)
        {
            Title = title;
            Body = body;
            Data = data ?? new Dictionary<string, string>();
        }

        public string Title { get; }
        public string Body { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FCMNotificationTappedEventArgs : EventArgs
    {
        public FCMNotificationTappedEventArgs(FCMNotification notification) => Notification = notification;
        public FCMNotification Notification { get; }
    }

    public interface IFirebaseCloudMessaging
    {
        Task CheckIfValidAsync();
        Task<string> GetTokenAsync();
        event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;
    }

    public class CrossFirebaseCloudMessaging : IFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current { get; } = new CrossFirebaseCloudMessaging();

        public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;

        public Task CheckIfValidAsync() => Task.CompletedTask;

        /// <summary>One token per install: kept in a file of the phone's data folder.</summary>
        public Task<string> GetTokenAsync()
        {
            // The token is a random GUID kept in the data folder. A real token is issued by
            // Firebase Cloud Messaging.
            var file = Path.Combine(Stubs.Phone.DataRoot, "fcm.token");
            if (!File.Exists(file))
                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            return Task.FromResult(File.ReadAllText(file));
        }

        internal void ClearHandlers() => NotificationTapped = null;

        internal void OnTapped(FCMNotification notification) =>
            NotificationTapped?.Invoke(this, new FCMNotificationTappedEventArgs(notification));
    }
}

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseAuth
    {
    }

    public class CrossFirebaseAuth : IFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new CrossFirebaseAuth();
    }
}

namespace Plugin.Maui.Biometric
{
    public enum AuthenticatorStrength { Strong, Weak }

    public enum BiometricHwStatus { NoHardware, Unavailable, Unsupported, NotEnrolled, LockedOut, Success, Failure, PresentButNotEnrolled }

    public enum BiometricResponseStatus { Success, Failure }

    public class AuthenticationRequest
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string NegativeText { get; set; }
        public bool AllowPasswordAuth { get; set; }
        public AuthenticatorStrength AuthStrength { get; set; }
    }

    public class AuthenticationResponse
    {
        public BiometricResponseStatus Status { get; set; }
        public string ErrorMsg { get; set; }
    }

    public interface IBiometric
    {
        Task<BiometricHwStatus> GetAuthenticationStatusAsync(AuthenticatorStrength authStrength = AuthenticatorStrength.Strong);
        Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token);
    }

    public class BiometricAuthenticationService : IBiometric
    {
        public static IBiometric Default { get; } = new BiometricAuthenticationService();

        public Task<BiometricHwStatus> GetAuthenticationStatusAsync(AuthenticatorStrength authStrength = AuthenticatorStrength.Strong) =>
            Task.FromResult(Stubs.Phone.Finger == null ? BiometricHwStatus.NotEnrolled : BiometricHwStatus.Success);

        public Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token)
        {
            Stubs.Phone.Show("fingerprint", request?.Title ?? string.Empty);
            var ok = Stubs.Phone.Finger == true;
            return Task.FromResult(new AuthenticationResponse
            {
                Status = ok ? BiometricResponseStatus.Success : BiometricResponseStatus.Failure,
                ErrorMsg = ok ? null : "Huella no reconocida"
            });
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// This returns the builder unchanged and registers no SkiaSharp handlers, unlike the real
        /// extension.
        /// </summary>
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
