/*
 * Runs the trace download as an Android foreground service with a progress notification.
 * DescargarTraza starts the service with the DESCARGAR action once DataStoreKm.Instance is
 * available. OnStartCommand shows the notification and starts GetTraza in the background. The
 * TrazaDescargada handler then replaces the notification with the outcome, waits five seconds and
 * stops the service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using CymeTec.Models;
using System;
using System.Threading.Tasks;

namespace CymeTec.Services
{
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync)]
    public class TrazaService : Service, ITrazaService
    {
        private const string CANAL_NOT = "CanalTraza";
        private const int SERVICE_RUNNING_NOTIFICATION_ID = 10002;
        static readonly Android.Content.Context context = global::Android.App.Application.Context;
        NotificationChannel channel = new(CANAL_NOT, "Descargando trazas", NotificationImportance.High);
        private IDataStoreKms dskm = DataStoreKm.Instance;

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (intent.Action == "DESCARGAR")
            {
                // Runs first because a service started with StartForegroundService must call
                // StartForeground promptly, which RegisterNotification does.
                RegisterNotification();
                // With the version at 0, GetTraza asks the server with version 0 even when a trace
                // is already stored.
                Configuracion.VersionTrazaKm = 0;
                // The handler unsubscribes itself on the first result, so one download gives one
                // final notification.
                dskm.TrazaDescargada += DsKm_TrazaDescargada;
                _ = Task.Run(async () => await dskm.GetTraza());
            }
            else if (intent.Action == "FINALIZAR") {
                try
                {
                    StopForeground(true);
                    StopSelfResult(startId);
                }
                catch (Exception) { }
            }
           
            // NotSticky means that if the system kills the service, it is not recreated.
            return StartCommandResult.NotSticky;
        }

        private void DsKm_TrazaDescargada(object? sender, bool e)
        {
            RegisterNotification(e ? "Descarga completada con éxito" : "Descarga fallida");
            dskm.TrazaDescargada -= DsKm_TrazaDescargada;
            // Blocks the thread that raised the event for five seconds so the final notification
            // is seen before the service stops.
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(5000));
            Finish();
        }

        private void RegisterNotification(string texto = null)
        {
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Creating a channel whose ID already exists adds no second channel, so this can
            // repeat on every update.
            notificationManager.CreateNotificationChannel(channel);
            
            // Without text, the notification is ongoing with an indeterminate progress bar. With
            // text, the bar is removed, the title shows the text, and the user can dismiss it.
            Android.App.Notification notification = new Notification.Builder(this, CANAL_NOT)
                .SetProgress(0, 0, string.IsNullOrEmpty(texto))
                .SetContentTitle(string.IsNullOrEmpty(texto) ? "Descargando traza" : texto)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetAutoCancel(true)
                .SetOngoing(string.IsNullOrEmpty(texto))
                .SetOnlyAlertOnce(true)
                .Build();
            // Reusing the same ID replaces the progress notification with the result instead of
            // adding a second one.
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means nothing can bind to the service; it is only started and stopped
            // through intents.
            return null;
        }

        public void DescargarTraza() {
            dskm = DataStoreKm.Instance;
            if (dskm == null)
            {
                // When the store is not yet available, the start waits for the app's handler to
                // change and retries there.
                App.Current.HandlerChanged += Current_HandlerChanged;
            }
            else {
                Intent serviceIntent = new Intent(context, typeof(TrazaService));
                serviceIntent.SetAction("DESCARGAR");
                // From Android O on, StartForegroundService is required for a service that will
                // call StartForeground.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    context.StartForegroundService(serviceIntent);
                else
                    context.StartService(serviceIntent);
            }

        }

        private void Current_HandlerChanged(object? sender, EventArgs e)
        {
            dskm = DataStoreKm.Instance;
            if (dskm != null) {
                App.Current.HandlerChanged -= Current_HandlerChanged;
                Intent serviceIntent = new Intent(context, typeof(TrazaService));
                serviceIntent.SetAction("DESCARGAR");
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    context.StartForegroundService(serviceIntent);
                else
                    context.StartService(serviceIntent);

            }
        }

        static void Finish() {
            Intent serviceIntent = new Intent(context, typeof(TrazaService));
            serviceIntent.SetAction("FINALIZAR");
            // Finish is static and has no service instance, so it stops the service through the
            // application context.
            context.StopService(serviceIntent);
        }
    }
}
