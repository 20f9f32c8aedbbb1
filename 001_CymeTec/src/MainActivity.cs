#nullable disable
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CymeTec.MAUI.Models;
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
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // HandleIntent only queues navigation, which waits for Shell, so it can run before
            // Platform.Init.
            HandleIntent(Intent);

            Platform.Init(this, savedInstanceState);
            // Posting defers the subscription until MAUI has had a chance to create the window.
            // There is only one retry, and if there is still no window, no Created handler is
            // attached.
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (App.Current.Windows.Count > 0)
                {
                    App.Current.Windows[0].Created += OnWindowCreated;
                }
                else
                {
                    // la ventana aún no existe → vuelve al final de la cola
                    new Handler(Looper.MainLooper).Post(() =>
                    {
                        if (App.Current.Windows.Count > 0)
                            App.Current.Windows[0].Created += OnWindowCreated;
                    });
                }
            });      
        }
        private void OnWindowCreated(object? sender, EventArgs e)
        {
            IMainPage objMainPage = default;


            IWindow window = (IWindow)sender!;
            // Unsubscribing makes this handler run once per window.
            window.Created -= OnWindowCreated;
            if (window.Page is IMainPage mainPage)
            {
                objMainPage = mainPage;
                // Resetting the flag makes any pending notification count as unhandled for this
                // pass.
                mainPage.NotificacionGestionada=false;
            }
            CMauiApplication.Current.SetCurrentActivity(this);
            // Notifications are processed only while online. Otherwise the intent stays in Intent
            // for a later OnResume.
            if (App.Current.SemaforoOnline == App.Semaforo.ON)
            {

                AndroidToast.avisoToast(this, "Notificación - OnWindowCreated");
                if (objMainPage is not null && !objMainPage.NotificacionGestionada)
                {
                    CymeTec.Services.Notificaciones.GestionNotificacion(Intent, "init");
                }
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
            AndroidToast.avisoToast(this, "Activity  - OnStart");
        }
        protected override void OnResume()
        {
            base.OnResume();
            AndroidToast.avisoToast(this, "Activity  - OnResume (al abrir la app)");  
            IMainPage objMainPage = default;
            // This requires at least one window. Removing the Created handler here means a resume
            // that arrives first takes over handling of the notification.
            IWindow window = (IWindow)App.Current.Windows[0];
            window.Created -= OnWindowCreated;
            if (window.Page is IMainPage mainPage)
            {
                objMainPage = mainPage;
                mainPage.NotificacionGestionada = false;
            }
            CMauiApplication.Current.SetCurrentActivity(this);

            if (App.Current.SemaforoOnline == App.Semaforo.ON)
            {
                if (objMainPage is not null && !objMainPage.NotificacionGestionada)
                {
                    CymeTec.Services.Notificaciones.GestionNotificacion(Intent, "init");
                }
            }
        }
        protected override void OnPause()
        {
            base.OnPause();
            AndroidToast.avisoToast(this, "Activity  - OnPause");
        }
        protected override void OnStop()
        {
            base.OnStop();
            AndroidToast.avisoToast(this, "Activity  - OnStop");
        }
        public override void OnBackPressed()
        {
            AndroidToast.avisoToast(this, "OnBackPressed by SO");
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
                var chanelSonido = new NotificationChannel(archivo,
                                                                archivo,
                                                                NotificationImportance.High)
                {
                    Description = "Notificación de pedidos nuevos",

                };

                chanelSonido.SetSound(soundUri, audio);

                mgr.CreateNotificationChannel(chanelSonido);
            }

            return;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        private void HandleIntent(Intent? intent)
        {
            var data = intent?.Data;            // "cymetec://muestrapedido/…"
            // Only intents that carry data, have action SHOW_MAP and a non-empty questId reach the
            // navigation step.
            if (data is null) return;

            //--- El ? al final del intent es para indicar que intent es posible que esté null

            if (intent?.Action != "SHOW_MAP")
                return;
            
            var questId = intent.GetStringExtra("questId");
            if (string.IsNullOrEmpty(questId))
                return;

            // This runs off the UI thread and polls every 50 ms with no timeout until the Shell
            // exists.
            Task.Run(async () =>
            {
                // Espere a que el Shell haya terminado de inicializarse
                while (Shell.Current == null)
                    await Task.Delay(50);

                // The "///" route replaces the navigation stack. For example, questId "123" gives
                // "///QuestMapPage?numPedido=123".
                await Shell.Current.CurrentPage.GoToAsync($"///QuestMapPage?numPedido={questId}");
            }); 
        }
    }

}
