using Android.Content;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CymeTec.Controls;
using CymeTec.Models;
using CymeTec.Pages;
using CymeTec.Services;
using CymeTec.Themes;
using CymeTec.Views;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;

namespace CymeTec;

public partial class App : Application
{
    public static string StartIn { get; set; } = string.Empty;

    public App(IServiceProvider serviceProvider)
    {
        // The soft keyboard resizes the window instead of panning over it; this applies only when
        // an application instance already exists.
        var current = Microsoft.Maui.Controls.Application.Current;
        if (current != null)
            Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                current.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(),
                Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

        // On the very first launch, all stored preferences are wiped without asking, before any
        // page is built.
        if (VersionTracking.IsFirstLaunchEver)
        {
            BorrarConfiguracion(false, true);
        }

        InitializeComponent();

        try
        {
            serviceProvider.GetService<IDevice>()?.LockScreenshot(Configuracion.Permisos);
        }
        catch { }

        Configuracion.TestChangeState += Configuracion_TestChangeState;
        Configuracion.ModoChangeState += (modo) => { CambiarModo(modo); };
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += (s, a) =>
        {
            // The system theme is followed only when the stored mode is 0 (automatic). The offset
            // of 2 sends 3 for dark and 4 for light, and CambiarModo reduces these to 1 and 2.
            if (Configuracion.ModoNocturno == 0)
                CambiarModo(2 + (a.RequestedTheme == AppTheme.Dark ? 1 : 2));
        };

        CambiarModo(Configuracion.ModoNocturno);
        CargarPage();

    }

    /// <summary>
    /// Switching servers shows a popup for five seconds and then quits, so the next launch starts
    /// against the new server.
    /// </summary>
    private async void Configuracion_TestChangeState(int state)
    {
        LoadingPopup lp = new LoadingPopup("Cambiando de servidor.");
        Shell.Current?.ShowPopup(lp);
        await Task.Delay(5000);
        await lp.CloseAsync();
        ExitApp();
    }

    public static async Task CargarTraza()
    {
        await Task.Run(() =>
        {
            Current.Handler?.MauiContext.Services.GetService<ITrazaService>()?.DescargarTraza();
        }).ConfigureAwait(false);
    }

    public static async Task CargarPage()
    {
        if (!MainThread.IsMainThread)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await GetToken();
            });
        }
        else
            _ = GetToken();
        // Start-up routing: no GUID opens registration; an unconfirmed code opens confirmation;
        // permission 11 or a session still inside its timeout opens the shell; otherwise login.
        // For example, with SesionTimeOut 8 and FechaSesion at 09:00, the shell opens until 17:00.
        if (Configuracion.GUID == null)
            Current.MainPage = new RegisterPage();
        else
        {
            if (!Configuracion.EsGoogle && 
                (Configuracion.CodigoRegistracion == null || Configuracion.Codigo != Configuracion.CodigoRegistracion))
                Current.MainPage = new ConfirmationPage();
            else if (TienePermiso("11") ||
                Configuracion.FechaSesion.AddHours(Configuracion.SesionTimeOut) > DateTime.Now)
            {
                // The shell is reused when it is already the main page, so a resume does not
                // rebuild navigation.
                if (! (Current?.MainPage is AppShell))
                    Current.MainPage = new AppShell();

                if (!string.IsNullOrEmpty(StartIn))
                {
                    // Only the SDD target is cleared after navigating; the AUV and NOTIFICACION
                    // targets stay set and are applied again on each later call.
                    if (StartIn == "SDD" && TienePermiso("3")){
                        await Shell.Current.GoToAsync("//diascond");
                        StartIn = string.Empty;
                    }
                    else if ((StartIn == "AUV" || StartIn == "MENSJERIA") && TienePermiso("1"))
                        await Shell.Current.GoToAsync("//mensajeria");
                    else if (StartIn == "NOTIFICACION" && TienePermiso("10"))
                        await Shell.Current.GoToAsync("//difusion");
                }
            }
            else
                Current.MainPage = new LoginPage();

            // The message store is initialized for every registered account, whichever page was
            // chosen.
            await DataStoreMensaje.Instance.Inicializar();
        }
    }

    public static int ModoActual()
    {
        if (Configuracion.ModoNocturno == 0)
            return (Current.RequestedTheme == AppTheme.Dark ? 1 : 2);
        return Configuracion.ModoNocturno;
    }
    

    public static void CambiarModo(int modo)
    {
        // Values 3 and 4 arrive from the system theme handler and fold back onto 1 and 2. For
        // example, a system switch to dark sends 2 + 1 = 3, which becomes 1. After this step 2
        // means light; any other value, including an out-of-range one, loads the dark theme.
        if(modo > 2)
            modo -= 2;
        else if(modo == 0)
            modo = (Current.RequestedTheme == AppTheme.Dark ? 1 : 2);

        var resources = Current.Resources.MergedDictionaries;
        if(resources != null)
        {
            // The merged dictionaries are cleared before the new theme is added, so only one
            // theme's resources stay merged and the DynamicResource bindings in App.xaml pick up
            // its colors.
            resources.Clear();
            resources.Add(modo == 2? new LightTheme(): new DarkTheme());
        }

    }

    public static void BorrarConfiguracion(bool consultar = true, bool todo = false)
    {
        // The reset runs through the dispatcher so the confirmation dialog and page change happen
        // on the UI thread, whatever thread calls it.
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
        {
            bool respuesta = false;
            if (consultar)
                respuesta = await Current?.MainPage?.DisplayAlert("", "¿Está seguro que desea borrar la cuenta registrada en éste celular?\n" +
                                            "Esta operación no se puede deshacer.", "Si", "No");
            if (respuesta || !consultar)
            {
                // The local databases are deleted only for a registered account. Preferences and
                // message history are cleared in either case.
                if (!string.IsNullOrEmpty(Configuracion.GUID))
                {
                    await SQLiteMensajeStore.Instance.DeleteDatabase(true);
                    await SQLiteDocumentsStore.Instance.DeleteDatabase();
                    await SQLiteCTGStore.Instance.DeleteDatabase();
                }
                try
                {
                    Configuracion.ClearPreferences(todo);
                }
                catch { }
                DataStoreMensaje? datastore = DataStoreMensaje.Instance;
                if (datastore != null)
                {
                    try
                    {
                        datastore.BorrarHistorial();
                    }
                    catch { }
                    datastore.Desconectar();
                }
                // After the reset, routing runs again; with no GUID left, it lands on the
                // registration page.
                CargarPage();
            }
        });

    }

    public static async Task ControlarVersion()
    {
        var url = "http://play.google.com/store/apps/details?id=" + AppInfo.Current.PackageName;

        var bCanOpen = await Launcher.Default.CanOpenAsync(url);
        if (bCanOpen)
            await Launcher.Default.TryOpenAsync(url);

        App.ExitApp();
    }

    /*
     * Trazabilidad
     * */
    public static async Task SendLog(string level, string source, string message, string stackTrace, bool local = false)
    {
        // With local set, the entry is also saved to SQLite, so it is kept even if sending it
        // fails.
        if (local)
            SQLiteMensajeStore.Instance.AddLog(new Models.Log { fecha = DateTime.Now, funcion = source , descripcion = $"{ message }\n{ stackTrace }"});
        LogData logData = new LogData { level = level, source = source, message = message, stackTrace = stackTrace };
        await DataStoreMensaje.Instance.SendLog(logData);
    }

    public static void PlaySound()
    {
        Current.Handler?.MauiContext.Services.GetService<IDevice>()?.PlaySound();
    }

    public static async Task MostrarVentana(string texto, bool conAudio)
    {
        // Off the UI thread, the toast is posted without waiting for it, so speech can start
        // before the toast is shown.
        if (!MainThread.IsMainThread)
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var cancellationTokenSource = new CancellationTokenSource();
                await Toast.Make(texto, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(cancellationTokenSource.Token);
            });
        else
        {
            var cancellationTokenSource = new CancellationTokenSource();
            await Toast.Make(texto, CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show(cancellationTokenSource.Token);
        }

        if (conAudio)
            await TextToSpeech.Default.SpeakAsync(texto).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes a comma-separated list and returns true if any one entry, trimmed, is among the user's
    /// comma-separated permissions. Split always yields at least one element, so the initial true
    /// is always overwritten, and a single non-matching entry gives false.
    /// </summary>
    public static bool TienePermiso(string valor)
    {
        if (valor == null)
            return false;
        var permisosUsuario = Configuracion.Permisos.Split(",").Select(v => v.Trim());
        var arrayValores = valor.Split(",");
        bool resultado = true;
        foreach (var v in arrayValores)
        {
            resultado = permisosUsuario.Contains(v.Trim());
            if (resultado)
                break;
        }
        return resultado;
    }

    public static void ExitApp()
    {
        Microsoft.Maui.Controls.Application.Current?.Quit();
    }

    public static async Task LimpiarDatabase()
    {
        await SQLiteMensajeStore.Instance.DeleteDatabase(true);
        await SQLiteCTGStore.Instance.DeleteDatabase();
    }

    public static async Task GetToken()
    {
        await Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();

        // A token is fetched only when none is stored, so an existing one is kept across launches.
        if (Configuracion.Token == null)
            Configuracion.Token = await Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current?.GetTokenAsync();
    }

    public static async Task<bool> AskCameraPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Camera>();
        }
        // The short delay after the permission check is added to every result before returning.
        await Task.Delay(500);
        return status == PermissionStatus.Granted;
    }

    public static async Task CheckPermissions()
    {
        try
        {
            var service = Current.Handler?.MauiContext.Services.GetService<IApplicationPermission>();
            service?.EnsureDeclared();

            if(await service?.CheckStatusAsync() != PermissionStatus.Granted)
                await service.RequestAsync();
        }
        catch(Exception e)
        {
             await App.SendLog("ERROR","CheckPermissions",e.Message,e.StackTrace,true);  
        }
    }

    public static async Task AskGPSPermission(bool iniciar = true)
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() ;

        if (status == PermissionStatus.Granted)
        {
            try
            {
                if (iniciar)
                {

                    if (!Geolocation.IsListeningForeground)
                    {
                        var accuracy = GeolocationAccuracy.Best;
                        // CalidadPosicion 0 to 4 maps from lowest to best; any other value keeps
                        // Best.
                        switch (Configuracion.CalidadPosicion)
                        {
                            case 0:
                                accuracy = GeolocationAccuracy.Lowest;
                                break;
                            case 1:
                                accuracy = GeolocationAccuracy.Low;
                                break;
                            case 2:
                                accuracy = GeolocationAccuracy.Medium;
                                break;
                            case 3:
                                accuracy = GeolocationAccuracy.High;
                                break;
                            case 4:
                                accuracy = GeolocationAccuracy.Best;
                                break;
                        }

                        int error = 0;

                        try
                        {
                            await Geolocation.StartListeningForegroundAsync(new GeolocationListeningRequest(accuracy));
                        }
                        catch (Exception)
                        {
                            error = 1;
                        }

                        // If listening fails to start, the user is told to turn on GPS and the
                        // location settings screen is opened.
                        if (error==1)
                        {
                            await App.MostrarVentana("Encienda el GPS", Configuracion.Sonido);
                            OnOffGPS();
                        }
                    }
                }
                else
                {
                    // With iniciar false, an active foreground listener is stopped; nothing else
                    // changes.
                    if (Geolocation.IsListeningForeground)
                        Geolocation.StopListeningForeground();
                }
            }
            catch(Exception) { }
        }
    }

    static void OnOffGPS()
    {
        var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
        intent.AddCategory(Intent.CategoryDefault);
        intent.SetFlags(ActivityFlags.NewTask);
#if ANDROID
        Platform.CurrentActivity.StartActivityForResult(intent, 0);
#endif
    }

    static async Task LoadMessages()
    {
        await CargarMensajes().ConfigureAwait(false);
    }

    static async Task CargarMensajes()
    {
        // Loading is skipped when messages are already in memory, so repeated resumes do not add
        // duplicates.
        if (DataStoreMensaje.Instance.Mensajes.Count > 0)
            return;
        var list = await SQLiteMensajeStore.Instance.GetMessagesAsync();

        if (list != null)
        {
            foreach (var mensaje in list)
            {
                try
                {
                    // A message that fails to load is skipped so that the rest still load.
                    await DataStoreMensaje.Instance.AgregarMensaje(mensaje, true);
                }
                catch (Exception) { }
            }
            // FinCargaMensajes is called only when the SQLite list is not null.
            DataStoreMensaje.Instance.FinCargaMensajes();
        }

        try
        {
            var auvs = await SQLiteMensajeStore.Instance.GetAUVAsync();

            if (auvs != null)
            {
                foreach (var guardada in auvs)
                {
                    AUV auv = new AUV(guardada.AUV)
                    {
                        Estado = guardada.ESTADO
                    };
                    // Each AUV keeps its stored state (ESTADO) when it is rebuilt from SQLite.
                    await DataStoreMensaje.Instance.AgregarAUV(auv, true, true);
                }
            }
        }
        catch(Exception) { }
    }

    protected override void OnStart()
    {
        base.OnStart();
        if(! string.IsNullOrEmpty(Configuracion.GUID))
            LoadMessages();
    }



    protected override void OnSleep()
    {
        // The connection is dropped while the app sleeps. OnResume reloads messages and reruns
        // routing.
        if (!string.IsNullOrEmpty(Configuracion.GUID))
            DataStoreMensaje.Instance.Desconectar();
    }

    protected override void OnResume()
    {
        if (!string.IsNullOrEmpty(Configuracion.GUID))
            LoadMessages();
        CargarPage();
    }
}
