/*
 * Covers registration on RegisterPage. Each test starts a fresh install and fills the form through
 * Telefono.LlenarRegistro. It then checks the server's Control.Equipos, the phone's Configuracion
 * and which page is current.
 */
using CymeTec.Models;
using CymeTec.Services;

namespace CymeTec.Tests;

/// <summary>Job 1: register the phone.</summary>
[Collection("telefono")]
public class RegistroTests
{
    [Fact]
    public async Task RegistrarEnviaLosDatosConElHashDeLaAppYPideElCodigo()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        // The padded first name must reach the server trimmed as "Ana", and the prefix and number
        // must be joined as 3515551234.
        await Telefono.LlenarRegistro(" Ana ", "Gómez", "351", "5551234");
        await Telefono.EsperarPagina<Pages.ConfirmationPage>();

        var equipo = Telefono.Control.Equipos.Values.Single(e => e.Celular == "3515551234");
        Assert.Equal(("Ana", "Gómez", 1), (equipo.Nombre, equipo.Apellido, equipo.Compania));
        // The hash that is sent must equal the one HashKey computes on the phone, and it is 11
        // characters long.
        Assert.Equal(new HashKey().GenerateHashkey(), equipo.AppHash);
        Assert.Equal(11, equipo.AppHash.Length);
        Assert.Equal(equipo.GUID, await Telefono.EnUi(() => Configuracion.GUID));
        Assert.Equal("3515551234", await Telefono.EnUi(() => Configuracion.Celular));
    }

    [Fact]
    public async Task UnNumeroDeMenosDeDiezDigitosNoHabilitaNiEnvia()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        var antes = Telefono.Control.Equipos.Count;
        // Prefix "11" plus a seven-digit number makes nine digits, under ten, so the button stays
        // disabled.
        var vm = await Telefono.LlenarRegistro("Ana", "Gómez", "11", "1234567");

        Assert.False(vm.ButtonEnabled);
        // The delay gives a send time to arrive before the server's device count is compared.
        await Task.Delay(500);
        Assert.Equal(antes, Telefono.Control.Equipos.Count);
        Assert.IsType<Pages.RegisterPage>(Telefono.Principal);
    }

    [Fact]
    public async Task SinServidorMuestraElErrorYConservaElFormulario()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            // With the server offline the error flag comes up, the form keeps its values, the
            // button stays enabled and no GUID is stored.
            var vm = await Telefono.LlenarRegistro("Ana", "Gómez", "11", "44445555");
            await Telefono.Esperar(() => vm.ConError, 40, "el error de registración");
            Assert.Equal(("Ana", "44445555", true), await Telefono.EnUi(() => (vm.Nombre, vm.Numero, vm.ButtonEnabled)));
            Assert.IsType<Pages.RegisterPage>(Telefono.Principal);
            Assert.Null(await Telefono.EnUi(() => Configuracion.GUID));
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
    }

    [Fact]
    public async Task LaEntradaDeRevisionRegistraSoloEnElTelefono()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        // This name and number lead straight to the login page with EsGoogle set and a GUID
        // stored, and the server never gets the number.
        await Telefono.LlenarRegistro("Test", "TEST", "11", "11555555");

        await Telefono.EsperarPagina<Pages.LoginPage>();
        Assert.True(await Telefono.EnUi(() => Configuracion.EsGoogle && Configuracion.GUID != null));
        await Task.Delay(500);
        Assert.DoesNotContain(Telefono.Control.Equipos.Values, e => e.Celular == "1111555555");
    }
}
