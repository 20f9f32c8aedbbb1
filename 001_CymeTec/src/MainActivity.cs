#nullable disable
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Plugin.Firebase.CloudMessaging;
using CMauiApplication = Microsoft.Maui.Controls.Application;
using CymeTec.Services;
using System;
using CymeTec.Pages;

namespace CymeTec
{
    /// <summary>
    /// SingleTop sends a new launch to OnNewIntent when this activity is already on top, instead of
    /// creating another instance. The listed configuration changes do not recreate the activity.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation |
                               ConfigChanges.UiMode | ConfigChanges.ScreenLayout |
                               ConfigChanges.SmallestScreenSize | ConfigChanges.Keyboard |
                               ConfigChanges.KeyboardHidden | ConfigChanges.PreferredTouchOrientation |
                               ConfigChanges.ColorMode | ConfigChanges.MnemonicKey |
                               ConfigChanges.Density | ConfigChanges.Touchscreen | ConfigChanges.Navigation,
        Exported = true)]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        //Para esquema personalizado
        DataScheme = "cymetec",
        DataHost = "muestrapedido",
        DataPaths = new[] { "/*" },
        AutoVerify = true
    )]
    public class MainActivity : MauiAppCompatActivity
    {
        //---- Interceptamos el cambio de intent ---
        // Cuando la app está vivas, Android permite establecer un nuevo Intent llamando a activity.setIntent(intent);
        //   Así puedes interceptar e inyectar extras antes de que lo lea cualquier otra clase (MainPage.InicializarAsync).
        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            if (intent is not null)
            {
                // Android keeps a channel's sound once the channel exists, so calling this again
                // only re-registers channels with the same ids.
                CreateNotificationChannel();
                // Later reads of Intent, such as in OnResume (which Android runs after
                // OnNewIntent), then see this newest intent rather than the launch intent.
                this.Intent = intent;   // reemplaza el intent que se usará en el próximo OnCreate/OnResume
            }
        }
        public static MainActivity Instance { get; private set; }
        public static Context Context { get; private set; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Context = this;
            OnBackPressedDispatcher.AddCallback(this, new BackPress(this));
            CreateNotificationChannel();

#if ANDROID
            Platform.Init(this, savedInstanceState);
#endif
        }
        protected override void OnStart()
        {
            base.OnStart();
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnPause()
        {
            base.OnPause();
        }
        protected override void OnStop()
        {
            base.OnStop();
        }
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26 (O). Earlier versions return with no
            // channels.
            if (Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O) return;

            // Notifications posted to this id need this channel to exist.
            const string id = "cm_fcm_channel";
            const string name = "Notificaciones Ralrevik";

            var canalBasico = new NotificationChannel(id, name, NotificationImportance.High);
            var mgr = (NotificationManager)GetSystemService(NotificationService);
            mgr.CreateNotificationChannel(canalBasico);

            var archivosSonido = new String[]{
             "sound_emergency_account",
             "sound_emergency_control",
             "sound_messenger"};

            foreach (var archivo in archivosSonido)
            {
                var audio = new AudioAttributes.Builder()
                .SetUsage(AudioUsageKind.Notification)!
                .SetContentType(AudioContentType.Sonification)!
                .Build();

                // Sonido personalizado
                var soundUri = Android.Net.Uri.Parse(
                    "android.resource://" + PackageName + "/raw/" + archivo); // raw/…

                // añade/il – canal con sonido
                var canalSonido = new NotificationChannel(archivo,
                                                                archivo,
                                                                NotificationImportance.High)
                {
                    Description = "Notificación de pedidos nuevos",

                };

                canalSonido.SetSound(soundUri, audio);

                mgr.CreateNotificationChannel(canalSonido);
            }

            return;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }

}
