/*
 * Covers the settings page, which is opened from the "Configuración" menu on a phone that already
 * has an account. The first test checks the account data shown, then changes sound, night mode and
 * fingerprint use, and reads each result back from Configuracion and the merged theme dictionary.
 * The second test fills the message history through the test server, then confirms the
 * clear-history and delete-account commands. Each confirmation dialog is answered in advance with
 * Phone.Answer.
 */
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Themes;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 11: settings.</summary>
[Collection("telefono")]
public class AjustesTests
{
    /// <summary>
    /// Installs an account with permission list "1" and sets the fake phone's fingerprint state to
    /// huella before the page opens. The page can then read that state when it starts. The view
    /// model is read on the UI thread through EnUi.
    /// </summary>
    static async Task<(Pages.AboutPage, AboutViewModel)> Abrir(bool? huella)
    {
        await Telefono.InstalarConCuenta(permisos: "1");
        Phone.Finger = huella;
        var pagina = await Telefono.Menu<Pages.AboutPage>("Configuración");
        return (pagina, await Telefono.EnUi(() => (AboutViewModel)pagina.BindingContext));
    }

    [Fact]
    public async Task LaPaginaMuestraLaCuentaYCambiaSonidoModoYHuella()
    {
        var (pagina, vm) = await Abrir(huella: null);
        Assert.Equal(("Pérez, Juan", Configuracion.Codigo), (vm.Chofer, vm.Codigo));
        // Only the first 10 characters of Fecha are compared, which is the dd/MM/yyyy part, so any
        // time that follows it doesn't matter.
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), vm.Fecha[..10]);
        Assert.Equal("1.0", await Telefono.EnUi(() => Telefono.Buscar<Span>(pagina, "lblVersion").Text));

        await Telefono.EnUi(() => vm.SonidoCommand.Execute(null));
        // The sound command turns sound off in both places: the view model and the stored setting
        // must each end up false.
        Assert.False(vm.Sonidos || Configuracion.Sonido);

        await Telefono.EnUi(() => vm.Modo = 1);
        Assert.Equal(1, Configuracion.ModoNocturno);
        // Modo 1 stores ModoNocturno 1 and leaves DarkTheme as the one merged dictionary; Modo 2
        // swaps it for LightTheme.
        Assert.IsType<DarkTheme>(await Telefono.EnUi(() => Application.Current.Resources.MergedDictionaries.Single()));
        await Telefono.EnUi(() => vm.Modo = 2);
        Assert.IsType<LightTheme>(await Telefono.EnUi(() => Application.Current.Resources.MergedDictionaries.Single()));

        // With Finger null the phone reports no fingerprint, so PuedeUsarHuella must settle to
        // false. Setting Finger to true is not enough on its own; ControlarHuellaCommand has to
        // check again before the flag turns true.
        await Telefono.Esperar(() => !vm.PuedeUsarHuella, 20, "la huella no disponible");
        Phone.Finger = true;
        await Telefono.EnUi(() => vm.ControlarHuellaCommand.Execute(null));
        await Telefono.Esperar(() => vm.PuedeUsarHuella, 20, "la huella disponible");
        await Telefono.EnUi(() => vm.ChangeUHCommand.Execute(null));
        Assert.True(Configuracion.UsarHuella);
    }

    [Fact]
    public async Task BorrarElHistorialVaciaLosMensajesYBorrarLaCuentaVuelveAlRegistro()
    {
        var guid = await Telefono.InstalarConCuenta();
        await Telefono.Operar("mensaje", new { equipo = guid, texto = "Hola" });
        await Telefono.Esperar(() => DataStoreMensaje.Instance.Mensajes.Count == 1, 20, "el mensaje");
        var pagina = await Telefono.Menu<Pages.AboutPage>("Configuración");
        var vm = await Telefono.EnUi(() => (AboutViewModel)pagina.BindingContext);

        // The answer is queued before the command, so the confirmation dialog it raises is
        // accepted. The same is done again before deleting the account.
        Phone.Answer(true);
        await Telefono.EnUi(() => vm.limpiarDatabaseCommand.Execute(null));
        await Telefono.Esperar(() => DataStoreMensaje.Instance.Mensajes.Count == 0, 20, "el historial vacío");
        // The store may return null, which is treated as an empty list.
        Assert.Empty(await SQLiteMensajeStore.Instance.GetMessagesAsync() ?? new List<Message>());

        Phone.Answer(true);
        await Telefono.EnUi(() => vm.BorrarCuentaCommand.Execute(null));
        await Telefono.EsperarPagina<Pages.RegisterPage>();
        Assert.Null(Configuracion.GUID);
        Assert.Contains(Phone.Screen, l => l.StartsWith("alerta:") && l.Contains("borrar la cuenta registrada"));
    }
}
