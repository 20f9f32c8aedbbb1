/*
 * Downloads the PDF of each CTG in an operativo inside an Android foreground service while a
 * progress notification tracks the work. DescargarArchivos stores the operativo in a static field
 * and starts the service with the DESCARGAR action. OnStartCommand reads that shared field on a
 * background task, saves each PDF through GetArchivo into a cache folder and refreshes the
 * notification after each one. At the end it posts a finished notification and starts the service
 * again with CANCELAR, which waits five seconds and then stops it. The field must be set before
 * the start intent is handled, because the intent carries no data.
 */
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using CymeTec.Helpers;
using CymeTec.Models;
using Microsoft.Maui.Storage;
using Thread = System.Threading.Thread;

namespace CymeTec.Services
{
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync | Android.Content.PM.ForegroundService.TypeConnectedDevice)]
    public class ArchivosService : Service, IArchivosService
    {
        const string CANAL_NOT = "CanalCTGs";
        const int SERVICE_RUNNING_NOTIFICATION_ID = 10001;
        /// <summary>
        /// Static so that the instance the app calls DescargarArchivos on and the instance Android
        /// creates for the service see the same value. When it is null, the loop is skipped and
        /// only the finished notification is posted.
        /// </summary>
        static Operativo? op = null;
        static Context context = Android.App.Application.Context;
        static string Directorio => Path.Combine(FileSystem.CacheDirectory, "CTGs");

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // On "DESCARGAR" it walks the stored operativo off the main thread, posting progress
            // after each item, then queues a "CANCELAR" start to tear down.
            if (intent != null && intent.Action == "DESCARGAR")
            {
                _ = Task.Run(async () =>
                {
                    NotificationChannel channel = new NotificationChannel(CANAL_NOT, "Descargando cartas de porte", NotificationImportance.High);

                    // With no stored operativo, the bar shows 0 of 10 before the finished
                    // notification replaces it.
                    int total = 10;
                    if (op != null) total = op.Count;
                    RegisterNotification(0, total, channel);
                    int i = 0;
                    if (op != null)
                    {
                        foreach (var item in op.SinFiltro)
                        {
                            // The counter advances once the PDF is saved.
                            await GetArchivo(item.CTG.ToString());
                            i++;
                            RegisterNotification(i, total, channel);
                            // Spaces out the requests by half a second each.
                            await Task.Delay(TimeSpan.FromMilliseconds(500));
                        }
                        RegisterNotification(total, total, channel);
                    }
                    // An index of total + 1 is out of range, so RegisterNotification switches to
                    // the finished title, drops the bar and subtext, and makes the notification
                    // dismissible. With total 3 the indices posted are 0, 1, 2, 3, 3, then 4.
                    RegisterNotification(total + 1, total, channel);
                    // Teardown goes through a second start command, so the CANCELAR branch below
                    // performs the stop.
                    Intent servicio = new Intent(context, typeof(ArchivosService));
                    servicio.SetAction("CANCELAR");
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Oreo)
                    {
                        context.StartForegroundService(servicio);
                    }
                    else
                    {
                        context.StartService(servicio);
                    }
                });
            }
            else if (intent != null && intent.Action == "CANCELAR")
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The wait leaves the finished notification visible for five seconds
                        // before StopForeground(true) removes it.
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        StopForeground(true);
                        // This uses the CANCELAR command's own startId, so Android keeps the
                        // service running if a newer start arrived after it.
                        StopSelfResult(startId);
                    }
                    catch (System.Exception)
                    {
                    }
                });
            }
            // Sticky asks Android to recreate the service after it is killed, and the intent
            // passed then may be null; both branches ignore a null intent.
            return StartCommandResult.Sticky;
        }
        /// <summary>
        /// Rebuilds and reposts the single service notification. When indice is at most total it
        /// shows an ongoing progress bar with the operativo number as subtext; any larger value
        /// shows the finished message. Creating a channel that already exists does not replace it,
        /// so this can run once per item.
        /// </summary>
        void RegisterNotification(int indice, int total, NotificationChannel channel)
        {
            NotificationManager? manager = (NotificationManager?)context.GetSystemService(Context.NotificationService);
            manager?.CreateNotificationChannel(channel!);

            Notification notification = new Notification.Builder(this, CANAL_NOT)
                .SetProgress((indice <= total) ? total : 0, (indice <= total) ? indice : 0, false)
                .SetContentTitle((indice <= total) ? "Descargando operativo" : "Se descargaron todas las CTG")
                .SetSubText((op != null && indice <= total) ? op.NroOperativo.ToString() : null)
                .SetSmallIcon(Resource.Drawable.splashlogo)
                .SetAutoCancel(true)
                .SetOngoing((indice <= total))
                .SetOnlyAlertOnce(true)
                .Build();
            try
            {
                // All calls share one id, so each one replaces the previous notification. The
                // first call also moves the service to the foreground, which Android expects soon
                // after StartForegroundService. Failures are ignored.
                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Must set op before the DESCARGAR intent is handled, because the service reads op and not
        /// intent extras. From Oreo onward, a start from the background must use
        /// StartForegroundService.
        /// </summary>
        public void DescargarArchivos(Operativo operativo)
        {
            op = operativo;

            Intent servicio = new Intent(context, typeof(ArchivosService));
            servicio.SetAction("DESCARGAR");
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Oreo)
            {
                context.StartForegroundService(servicio);
            }
            else
            {
                context.StartService(servicio);
            }
        }
        /// <summary>
        /// Saves each CTG as its number plus .pdf in the CTGs cache folder and creates the folder
        /// on first use. If the file already exists, no request is made, so repeated CTGs and
        /// reruns do not download again.
        /// </summary>
        static async Task GetArchivo(string ctg)
        {
            if (!Directory.Exists(Directorio))
            {
                Directory.CreateDirectory(Directorio);
            }
            var nombre = Path.Combine(Directorio, ctg + ".pdf");
            if (!File.Exists(nombre))
            {
                await ApiHelper.Instance.GetPDF("CTG/ObtenerPDF", "POST", ctg, nombre, Configuracion.TokenWeb, true);
            }
        }

        /// <summary>
        /// Returning null means the service can only be started, not bound.
        /// </summary>
        public override IBinder? OnBind(Intent? intent)
        {
            return null;
        }
    }
}
