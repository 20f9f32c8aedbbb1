/*
 * Drives the orders that the test server's control room sends to the phone over the hub. Some
 * orders are acknowledged by id in Control.Acks, and logs the phone sends show up in Control.Logs.
 * Log matches a log entry by device, message and a test on its detail. The tests cover a password
 * reset, the configuration and log requests, a log held back while offline, clearing the message
 * database and clearing the configuration.
 */
using CymeTec.Models;
using CymeTec.Services;

namespace CymeTec.Tests;

/// <summary>Job 12: the control room's commands over the hub, and the logs.</summary>
[Collection("telefono")]
public class ComandosTests
{
    static bool Log(string guid, string mensaje, Func<string, bool> detalle) =>
        Telefono.Control.Logs.Any(l => l.GUID == guid && l.Mensaje == mensaje && detalle(l.Detalle));

    [Fact]
    public async Task ReiniciarLaClaveTerminaLaSesionYSeConfirma()
    {
        var guid = await Telefono.InstalarConCuenta();
        // Operar returns the id of the order it queued, and the acknowledgement is matched by that
        // id. FechaSesion reset to DateTime.MinValue is what sends the restarted app to the login
        // page.
        var id = (await Telefono.Operar("clave", new { equipo = guid, clave = "8642", texto = "Su nueva clave es la del recibo" })).GetInt32();
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse");
        Assert.Equal(("8642", "Su nueva clave es la del recibo", DateTime.MinValue), (Configuracion.Password, Configuracion.TextoPassword, Configuracion.FechaSesion));
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<Pages.LoginPage>();
    }

    [Fact]
    public async Task PedirConfiguracionYLogEnviaLosTextosDelEquipo()
    {
        var guid = await Telefono.InstalarConCuenta();
        var id = (await Telefono.Operar("config", new { equipo = guid })).GetInt32();
        // The detail has to carry both the device GUID and the full permission list. The message
        // text is matched exactly as the app sends it.
        await Telefono.Esperar(() => Log(guid, "Confguración equipo", d => d.Contains("GUID: " + guid) && d.Contains("PERMISOS: 1,3,7,12,15,17,19")), 20, "la configuración");
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse");

        // The log is only written locally here. It reaches Control.Logs after the "log" order asks
        // the phone for its log.
        await Telefono.EnUi(() => App.SendLog("ERROR", "Prueba", "Falla de prueba", "pila", true));
        await Telefono.Operar("log", new { equipo = guid });
        await Telefono.Esperar(() => Log(guid, "Log", d => d.Contains("| Prueba | Falla de prueba")), 20, "el log local");
    }

    [Fact]
    public async Task UnLogSinConexionSeEnviaAlReconectar()
    {
        var guid = await Telefono.InstalarConCuenta();
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            // Waits for the hub client to drop before logging. The 300 ms pause then gives a send
            // time to happen, and the entry must still be absent.
            await Telefono.Esperar(() => !ChatClient.IsConnected, 20, "la desconexión");
            await Telefono.EnUi(() => App.SendLog("WARN", "GPS", "Sin señal de GPS", ""));
            await Task.Delay(300);
            Assert.DoesNotContain(Telefono.Control.Logs, l => l.Mensaje == "Sin señal de GPS");
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
        // Once the server is back, the held log must arrive within 40 seconds.
        await Telefono.Esperar(() => Log(guid, "Sin señal de GPS", d => true), 40, "el log al reconectar");
    }

    [Fact]
    public async Task BorrarLaBaseConfirmaYVaciaLosMensajesGuardados()
    {
        var guid = await Telefono.InstalarConCuenta();
        await Telefono.Operar("mensaje", new { equipo = guid, texto = "Hola" });
        await Telefono.Esperar(() => DataStoreMensaje.Instance.Mensajes.Count == 1, 20, "el mensaje");
        var id = (await Telefono.Operar("borrarbase", new { equipo = guid })).GetInt32();
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse");
        // The predicate can't await, so the store query runs on a pool thread and is blocked on
        // with Result. A null result counts as empty.
        await Telefono.Esperar(() => (Task.Run(SQLiteMensajeStore.Instance.GetMessagesAsync).Result ?? new List<Message>()).Count == 0, 20, "la base vacía");
    }

    [Theory]
    [InlineData("borrarconfig", null)]
    [InlineData("codigo", "B")]
    public async Task BorrarLaConfiguracionVuelveAlRegistro(string orden, string codigo)
    {
        // Both orders, "borrarconfig" with no code and "codigo" with code "B", must wipe the GUID
        // and return to registration.
        var guid = await Telefono.InstalarConCuenta();
        await Telefono.Operar(orden, new { equipo = guid, codigo });
        await Telefono.EsperarPagina<Pages.RegisterPage>();
        Assert.Null(Configuracion.GUID);
    }
}
