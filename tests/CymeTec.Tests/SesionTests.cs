/*
 * Covers login and the session. VencerSesion backdates the session start past its timeout and
 * restarts, so the login page shows. The tests then drive LoginViewModel, the fingerprint prompt
 * and the shell's close-session and change-environment commands. Each one checks the current page,
 * the screen lines or Configuracion.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 3: log in, session, close session, change environment.</summary>
[Collection("telefono")]
public class SesionTests
{
    /// <summary>The session opened more than SesionTimeOut hours ago and the app starts again.</summary>
    static async Task<LoginViewModel> VencerSesion()
    {
        // The start is set SesionTimeOut hours plus one minute before now, so the session is just
        // past its limit when the app starts again.
        await Telefono.EnUi(() => Configuracion.FechaSesion = DateTime.Now.AddHours(-Configuracion.SesionTimeOut).AddMinutes(-1));
        await Telefono.Reiniciar();
        var login = await Telefono.EsperarPagina<Pages.LoginPage>();
        return await Telefono.EnUi(() => (LoginViewModel)login.BindingContext);
    }

    [Fact]
    public async Task ConLaSesionVencidaSoloLaClaveDelServidorAbreElShell()
    {
        await Telefono.InstalarConCuenta(clave: "2468");
        var vm = await VencerSesion();
        // When the server supplies a password, the confirmation field stays hidden and a wrong
        // password keeps the login page.
        Assert.False(vm.CheckPasswordVisible);

        await Telefono.EnUi(() => { vm.TxtPass = "1357"; vm.ControlarCommand.Execute(null); });
        await Telefono.EsperarPantalla("Contraseña incorrecta.");
        Assert.IsType<Pages.LoginPage>(Telefono.Principal);

        await Telefono.EnUi(() => { vm.TxtPass = "2468"; vm.ControlarCommand.Execute(null); });
        await Telefono.EsperarPagina<AppShell>();
    }

    [Fact]
    public async Task SinClaveGuardadaSeEligeYSeConfirma()
    {
        // An empty server password makes the login ask for a new one twice: "1111" against "2222"
        // is rejected, and a matching confirmation opens the shell and stores "1111".
        await Telefono.InstalarConCuenta(clave: "");
        var vm = await VencerSesion();
        Assert.True(vm.CheckPasswordVisible);

        await Telefono.EnUi(() => { vm.TxtPass = "1111"; vm.TxtConf = "2222"; vm.ControlarCommand.Execute(null); });
        await Telefono.EsperarPantalla("Las contraseñas no coinciden.");
        Assert.IsType<Pages.LoginPage>(Telefono.Principal);

        await Telefono.EnUi(() => { vm.TxtConf = "1111"; vm.ControlarCommand.Execute(null); });
        await Telefono.EsperarPagina<AppShell>();
        Assert.Equal("1111", await Telefono.EnUi(() => Configuracion.Password));
    }

    [Fact]
    public async Task LaHuellaAceptadaAbreLaSesionAlMostrarseElLogin()
    {
        await Telefono.InstalarConCuenta(clave: "2468");
        await Telefono.EnUi(() => Configuracion.UsarHuella = true);
        // A rejected fingerprint shows the prompt but leaves the login page in place.
        Phone.Finger = false;
        await VencerSesion();
        await Telefono.EsperarPantalla("fingerprint");
        Assert.IsType<Pages.LoginPage>(Telefono.Principal);

        Phone.Finger = true;
        // MinValue as the session start expires the session for any timeout, so this start goes
        // through login, where the accepted fingerprint opens the shell.
        await Telefono.EnUi(() => Configuracion.FechaSesion = DateTime.MinValue);
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
        Assert.Contains("fingerprint: Ingresar con huella digital", Phone.Screen);
    }

    [Fact]
    public async Task ConElPermiso11NoSePideClave()
    {
        await Telefono.InstalarConCuenta(permisos: "1,11", clave: "2468");
        // The session is expired, yet with permission 11 the restart must land on the shell
        // without asking for the password.
        await Telefono.EnUi(() => Configuracion.FechaSesion = DateTime.MinValue);
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
    }

    [Fact]
    public async Task CerrarSesionConfirmadoSaleYElProximoInicioPideClave()
    {
        await Telefono.InstalarConCuenta(clave: "2468");
        var shell = await Telefono.EsperarPagina<AppShell>();
        // The close confirmation is answered yes in advance; the app must quit, and the next start
        // must show the login page.
        Phone.Answer(true);
        await Telefono.EnUi(() => ((ShellViewModel)Telefono.Principal.BindingContext).CloseSesionCommand.Execute(null));

        Assert.Contains("Application.Quit", await Phone.Ended.WaitAsync(TimeSpan.FromSeconds(20)));
        Assert.Contains(Phone.Screen, l => l.StartsWith("alerta:") && l.Contains("cerrar sesión"));
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<Pages.LoginPage>();
    }

    [Fact]
    public async Task CambiarDeEntornoConPermiso20PasaAlOtroServidor()
    {
        var guid = await Telefono.InstalarConCuenta(permisos: "1,11,20");
        // The phone first connects on port 5181. After the switch is confirmed and the app ends,
        // Servidor must be 0 and a restart must connect on 5180.
        Assert.Equal("5181", Telefono.Equipo(guid).Puerto);
        Phone.Answer(true);
        await Telefono.EnUi(() => ((ShellViewModel)Telefono.Principal.BindingContext).ChangeEnvCommand.Execute(null));

        await Telefono.EsperarPantalla("popup: LoadingPopup");
        await Phone.Ended.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal(0, await Telefono.EnUi(() => Configuracion.Servidor));
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
        await Telefono.Esperar(() => Telefono.Equipo(guid).Puerto == "5180", 20, "la conexión al servidor de test");
    }
}
