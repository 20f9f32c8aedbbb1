/*
 * Tests the QR reader. Leer installs with the given permissions, opens the reader from the menu,
 * starts a scan and feeds a code through CartasDePorteTests.Escanear. The tests then wait on the
 * view model's ConDatos, Ready, Respuesta and Color, or on the page that opens.
 */
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 8: the QR reader.</summary>
[Collection("telefono")]
public class QRTests
{
    static async Task<QRViewModel> Leer(string permisos, string codigo)
    {
        await Telefono.InstalarConCuenta(permisos: permisos);
        var pagina = await Telefono.Menu<Pages.QRPage>("Lector QR");
        var vm = await Telefono.EnUi(() => (QRViewModel)pagina.BindingContext);
        await Telefono.EnUi(() => vm.ButtonClickedCommand.Execute(null));
        // A null code skips the scan, leaving the camera popup open for the test to close by hand.
        if (codigo != null)
            await CartasDePorteTests.Escanear(codigo);
        return vm;
    }

    /// <summary>
    /// This QR asks for option 17 with two parameters, and its whole text must arrive unchanged as
    /// the request body.
    /// </summary>
    const string Salida = "{\"OPCION\":17,\"PARAMETROS\":[{\"N\":\"a\",\"V\":\"12\"},{\"N\":\"b\",\"V\":\"34\"}]}";

    [Fact]
    public async Task UnQrPermitidoMuestraLaRespuestaDelServidorConSuCodigoYColor()
    {
        // The server is primed for option 17 with a reply template; the phone must fill
        // @@codigo@@, here with 2916, and show the given colour.
        await Telefono.Operar("qr/17", new { RESPUESTA = "Salida autorizada, código @@codigo@@", COLOR = "#4caf50" });
        var vm = await Leer("1,17", Salida);

        await Telefono.Esperar(() => vm.ConDatos && vm.Ready, 20, "la respuesta");
        Assert.Equal("Salida autorizada, código 2916", vm.Respuesta);
        Assert.Equal(Color.FromArgb("#4caf50"), vm.Color);
        Assert.Contains(Telefono.Control.Peticiones, p => p.Ruta == "/api/QR/EjecutarQR" && p.Cuerpo == Salida);
    }

    [Fact]
    public async Task SinPermisoOQrAjenoSeAvisaEnRojo()
    {
        // Option 18 with this permission list gets the red no-permission notice; the text "hola"
        // then gets the unsupported-QR message.
        var vm = await Leer("1,17,19", "{\"OPCION\":18,\"PARAMETROS\":[]}");
        await Telefono.Esperar(() => vm.ConDatos, 20, "la respuesta");
        Assert.Equal(("No tiene permisos para la operación.", Color.FromArgb("#f44336")), (vm.Respuesta, vm.Color));

        await Telefono.EnUi(() => vm.ButtonClickedCommand.Execute(null));
        await CartasDePorteTests.Escanear("hola");
        await Telefono.Esperar(() => vm.Respuesta == "QR no compatible.", 20, "QR no compatible");
    }

    [Fact]
    public async Task LaCamaraCerradaNoMuestraNada()
    {
        var vm = await Leer("1,17", null);
        await Telefono.Esperar(() => Phone.Popups.Any(), 20, "la cámara");
        // Tapping outside the camera popup closes it with no code, so the reader becomes ready
        // without data.
        await Telefono.EnUi(() => Phone.Popups.Single().TapOutside());
        await Telefono.Esperar(() => vm.Ready, 20, "el lector listo");
        Assert.False(vm.ConDatos);
    }

    [Fact]
    public async Task UnResumenLeidoConPermiso19AbreLasCartasDePorteDeEseResumen()
    {
        // The summary 5555 is primed with one operativo; reading a RES code for it with permission
        // 19 must open the carta de porte page listing operativo 21.
        await Telefono.Operar("resumen/5555", new[] { new CymeTec.Models.DtoOperativo { NROOPERATIVO = 21, DESTINO = "Bahía Blanca", VAGON = 2101, CTG = 40000000001, TBRUTAS = 40000 } });
        await Leer("1,17,19", "RES|5555|2026");
        var pagina = await Telefono.EsperarPagina<Pages.CartaDePortePage>();
        var vm = await Telefono.EnUi(() => (CartaDePorteViewModel)pagina.BindingContext);
        await Telefono.Esperar(() => vm.Operativos.Any(o => o.NroOperativo == 21), 20, "el operativo del resumen");
    }
}
