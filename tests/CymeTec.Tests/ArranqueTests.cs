/*
 * Checks startup routing: a fresh install lands on the registration page and has created its
 * notification channel "cm_fcm_channel". After an account with a session is installed and the app
 * restarts, the shell opens instead.
 */
using CymeTec.Models;

namespace CymeTec.Tests;

[Collection("telefono")]
public class ArranqueTests
{
    [Fact]
    public async Task UnTelefonoNuevoMuestraElRegistroYUnaCuentaConSesionElShell()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        await Telefono.EsperarPagina<Pages.RegisterPage>();
        var notificaciones = (Android.App.NotificationManager)MainActivity.Instance.GetSystemService(Android.Content.Context.NotificationService);
        Assert.Contains("cm_fcm_channel", notificaciones.Channels.Keys);

        await Telefono.InstalarConCuenta();
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
    }
}
