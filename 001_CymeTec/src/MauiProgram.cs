using CommunityToolkit.Maui;

using CymeTec.Controls;
using CymeTec.Pages;
using CymeTec.Services;
using CymeTec.ViewModels;

using Microsoft.Extensions.Configuration;
#if ANDROID
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
#endif
using Microsoft.Maui.LifecycleEvents;

using OxyPlot.Maui.Skia;

using SkiaSharp.Views.Maui.Controls.Hosting;

using ZXing.Net.Maui.Controls;

namespace CymeTec;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app's DI container and platform handler mappings; every service, view model, page
    /// and view resolved later must be registered here first.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp
            .CreateBuilder()
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .RegisterFirebaseServices()
            .UseSkiaSharp()
            .UseOxyPlotSkia()
            .UseBarcodeReader()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("MaterialIcons-Regular.ttf", "MaterialIcons");
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        // Servidores de control (test y producción) del archivo de ajustes que viaja con la app.
        using (var ajustes = typeof(MauiProgram).Assembly.GetManifestResourceStream("CymeTec.appsettings.json")!)
            builder.Configuration.AddJsonStream(ajustes);
        Models.Configuracion.Ajustes = builder.Configuration;

        // The same white background tint is applied to Entry, Picker and Editor so their native
        // Android controls look alike.
        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
        {
#if ANDROID
            h.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Colors.White.ToAndroid());
#endif
        });

        Microsoft.Maui.Handlers.PickerHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
        {
#if ANDROID
            h.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Colors.White.ToAndroid());
#endif
        });

        Microsoft.Maui.Handlers.EditorHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
        {
#if ANDROID
            h.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Colors.White.ToAndroid());
#endif
        });

        // Lets the WebView load local PDF files through JavaScript and file URLs, while file URLs
        // still get no universal cross-origin access.
        Microsoft.Maui.Handlers.WebViewHandler.Mapper.AppendToMapping("AccessPdf", (handler, view) =>
        {
#if ANDROID
            handler.PlatformView.Settings.JavaScriptEnabled = true;
            handler.PlatformView.Settings.AllowFileAccess = true;
            handler.PlatformView.Settings.AllowFileAccessFromFileURLs = true;
            handler.PlatformView.Settings.AllowUniversalAccessFromFileURLs = false;
#endif
        });

        builder.Services.AddSingleton<IApplicationPermission, ApplicationPermission>();
        builder.Services.AddSingleton(Plugin.Maui.Biometric.BiometricAuthenticationService.Default);
        builder.Services.AddSingleton<IDevice, DeviceAndroid>();

        builder.Services.AddSingleton<IHashService, HashKey>();
        builder.Services.AddSingleton<IArchivosService, ArchivosService>();

        builder.Services.AddSingleton<ITrazaService, TrazaService>();
        builder.Services.AddSingleton<IDataStoreMensaje, DataStoreMensaje>();
        builder.Services.AddSingleton<IDataStoreDocumentos, DataStoreDocumentos>();
        builder.Services.AddSingleton<IDataStoreCartasDePorte, DataStoreCartasDePorte>();
        builder.Services.AddSingleton<IDataStoreKms, DataStoreKm>();

        builder.Services.AddTransient<AboutViewModel>();
        builder.Services.AddTransient<AUVViewModel>();
        builder.Services.AddTransient<CartaDePorteViewModel>();
        builder.Services.AddTransient<ChatViewModel>();
        builder.Services.AddTransient<DocumentosViewModel>();
        builder.Services.AddTransient<ImagenesViewModel>();
        builder.Services.AddTransient<KmViaViewModel>();
        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<MensajeriaViewModel>();
        builder.Services.AddTransient<MenuHeaderViewModel>();
        builder.Services.AddTransient<QRViewModel>();
        // TitleViewModel and ShellViewModel are singletons, so their state is shared by every page
        // that injects them; the other view models are created fresh on each resolve.
        builder.Services.AddSingleton<TitleViewModel>();
        builder.Services.AddSingleton<ShellViewModel>();
        builder.Services.AddTransient<WebBrowserViewModel>();

        // RegisterPage is a singleton and keeps its state across navigations, unlike
        // ConfirmationPage and LoginPage.
        builder.Services.AddSingleton<RegisterPage>();
        builder.Services.AddTransient<ConfirmationPage>();
        builder.Services.AddTransient<LoginPage>();

        builder.Services.AddTransient<AboutPage>();
        builder.Services.AddTransient<CartaDePortePage>();
        builder.Services.AddTransient<DocumentosPage>();
        builder.Services.AddTransient<MensajeriaPage>();
        builder.Services.AddTransient<QRPage>();
        builder.Services.AddTransient<WebBrowserPage>();

        builder.Services.AddSingleton<AppShell>(); // Registrar AppShell como servicio singleton

        builder.Services.AddTransient<Views.ChatView>();
        builder.Services.AddTransient<Views.AUVView>();

        builder.Services.AddTransient<Views.CamaraPopup>();

        builder.Services.AddTransient<Views.GraficoVelocidadView>();
        builder.Services.AddTransient<Views.HdRView>();
        builder.Services.AddTransient<Views.KmViaView>();
        builder.Services.AddTransient<Views.ViewImagesPopup>();
        builder.Services.AddTransient<Views.TitleView>();
        builder.Services.AddTransient<Views.MenuHeader>();
        builder.Services.AddTransient<Views.LoadingIndicator>();
        builder.Services.AddTransient<Views.LoadingButton>();

        return builder.Build();
    }

    /// <summary>
    /// Extension used in the builder chain; it must return the same builder so the chain can
    /// continue.
    /// </summary>
    private static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
        builder.ConfigureLifecycleEvents(events =>
        {
            // Register the Google Services plugin on Android
            events.AddAndroid(android =>
                android.OnCreate((activity, _) =>
                    Plugin.Firebase.Bundled.Platforms.Android.CrossFirebase.Initialize(activity,
                        new Plugin.Firebase.Bundled.Shared.CrossFirebaseSettings(
                            isAnalyticsEnabled: false, isAuthEnabled: false, isCloudMessagingEnabled: true, isCrashlyticsEnabled: true)
                        )));


            // Runs while lifecycle events are configured, before the Android OnCreate callback
            // that initializes Firebase.
            Plugin.Firebase.Crashlytics.CrossFirebaseCrashlytics.Current.SetCrashlyticsCollectionEnabled(true);

            // Tapping a notification sets App.StartIn from the first matching data key, in the
            // order AUV, SDD, NOTIFICACION; a payload carrying several keys opens only the first,
            // and one with none of them falls back to the messaging section.
            Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current.NotificationTapped += async (s, e) =>
            {
                // Extrae los datos de tu notificación
                if (e.Notification.Data.ContainsKey("AUV"))
                {
                    App.StartIn = "AUV";
                }
                else if (e.Notification.Data.ContainsKey("SDD"))
                {
                    App.StartIn = "SDD";
                }
                else if (e.Notification.Data.ContainsKey("NOTIFICACION"))
                {
                    App.StartIn = "NOTIFICACION";
                }
                else
                {
                    // This string is kept exactly as spelled; whatever reads App.StartIn must
                    // compare against the same text.
                    App.StartIn = "MENSJERIA";
                }
                await App.CargarPage();
            };
        });



        // Registered as a factory, so CrossFirebaseAuth.Current is read only when the service is
        // first resolved.
        builder.Services.AddSingleton(_ => Plugin.Firebase.Auth.CrossFirebaseAuth.Current);


        return builder;
    }
}
