/*
 * Covers the confirmation step of registration. One test takes the path where the server's SMS
 * fills in the code by itself. Others type the four digits into txtCode1–txtCode4, start over, or
 * ask for the code again. Registrar returns the server's device record, and its Codigo is the
 * value the app must accept.
 */
using CymeTec.Models;

namespace CymeTec.Tests;

/// <summary>Job 2: confirm the registration code.</summary>
[Collection("telefono")]
public class ConfirmacionTests
{
    [Fact]
    public async Task ElSmsDelServidorConfirmaYAbreLaSesion()
    {
        // InstalarConCuenta goes through confirmation, so the stored code must equal the server's
        // and the session date must be within the last minute.
        var guid = await Telefono.InstalarConCuenta("1,15");
        Assert.Equal(Telefono.Equipo(guid).Codigo, await Telefono.EnUi(() => Configuracion.CodigoRegistracion));
        Assert.True(await Telefono.EnUi(() => Configuracion.FechaSesion > DateTime.Now.AddMinutes(-1)));
        Assert.Equal("Juan", Telefono.Equipo(guid).Nombre);
    }

    static async Task Tipear(Pages.ConfirmationPage pagina, string codigo)
    {
        // Types one character per box, so codigo must have at least four characters.
        for (int i = 0; i < 4; i++)
            await Telefono.Escribir(Telefono.Buscar<Entry>(pagina, "txtCode" + (i + 1)), codigo[i].ToString());
    }

    [Fact]
    public async Task LosDigitosTipeadosConfirmanYLosErroneosMuestranElError()
    {
        var equipo = await Telefono.Registrar("1", "1234");
        var pagina = await Telefono.EsperarPagina<Pages.ConfirmationPage>();
        await Telefono.Esperar(() => Configuracion.CodigoRegistracion == equipo.Codigo, 20, "el código del servidor");
        // Picks 1000 unless that is the real code, in which case it picks 1001. Either way the
        // typed code is wrong.
        var erroneo = equipo.Codigo == "1000" ? "1001" : "1000";

        await Tipear(pagina, erroneo);
        Assert.True(await Telefono.EnUi(() => Telefono.Buscar<Label>(pagina, "lblError").IsVisible));
        // After a wrong code the error shows, the first box is emptied and the page stays the
        // same.
        Assert.Equal("", await Telefono.EnUi(() => Telefono.Buscar<Entry>(pagina, "txtCode1").Text));
        Assert.IsType<Pages.ConfirmationPage>(Telefono.Principal);

        await Tipear(pagina, equipo.Codigo);
        await Telefono.EsperarPagina<AppShell>();
    }

    [Fact]
    public async Task EmpezarDeNuevoBorraLaCuentaYVuelveAlRegistro()
    {
        await Telefono.Registrar("1", "1234");
        var pagina = await Telefono.EsperarPagina<Pages.ConfirmationPage>();
        await Telefono.Tocar(pagina, "Clear_Clicked");

        await Telefono.EsperarPagina<Pages.RegisterPage>();
        Assert.Null(await Telefono.EnUi(() => Configuracion.GUID));
    }

    [Fact]
    public async Task PedirOtroCodigoReenviaLaRegistracion()
    {
        var equipo = await Telefono.Registrar("1", "1234");
        var pagina = await Telefono.EsperarPagina<Pages.ConfirmationPage>();
        var antes = Telefono.Control.SmsEnviados.Count(s => s.Celular == equipo.Celular);

        // The link shows after a minute; the user taps it then.
        await Telefono.EnUi(() => Telefono.Buscar<Label>(pagina, "lblAgain").IsVisible = true);
        await Telefono.Tocar(pagina, "Again_Clicked");

        await Telefono.Esperar(() => Telefono.Control.SmsEnviados.Count(s => s.Celular == equipo.Celular) == antes + 1, 20, "otro SMS");
        Assert.False(await Telefono.EnUi(() => Telefono.Buscar<Label>(pagina, "lblAgain").IsVisible));
    }
}
