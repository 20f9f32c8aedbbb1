/*
 * Covers the waybill screen from end to end. CargarResumen posts a summary to the test server, and
 * AbrirYEscanear opens the screen and scans the summary's code through the camera popup. The tests
 * then check the grouped operatives, filtering, expanding, single and bulk PDF downloads, and
 * removal. They also check that the data stays available after an offline restart. The static
 * counters give every summary number and CTG a new value, so summaries loaded by earlier tests
 * don't collide with the current one.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 7: waybills (cartas de porte).</summary>
[Collection("telefono")]
public class CartasDePorteTests
{
    /// <summary>
    /// Each wagon row takes the next CTG via Interlocked.Increment, so PDF file names in the cache
    /// stay distinct across tests.
    /// </summary>
    static long ctg = 30000000000;
    static int resumen = 7300;

    /// <summary>A summary with two operations: one of three wagons to Rosario, one of two to Quequén.</summary>
    static async Task<string> CargarResumen(long primero = 11)
    {
        // With primero 11 the rows are operative 11 to Rosario with wagons 1101–1103 and operative
        // 12 to Quequén with wagons 1201–1202, since VAGON is 100 * op + v. Every row has TBRUTAS
        // 50500, which the screen shows as 50.5 per wagon.
        var numero = Interlocked.Increment(ref resumen).ToString();
        var filas = new List<DtoOperativo>();
        foreach (var (op, destino, vagones) in new[] { (primero, "Rosario", 3), (primero + 1, "Quequén", 2) })
            for (int v = 1; v <= vagones; v++)
                filas.Add(new DtoOperativo { NROOPERATIVO = op, DESTINO = destino, VAGON = 100 * (int)op + v, CTG = Interlocked.Increment(ref ctg), TBRUTAS = 50500 });
        await Telefono.Operar("resumen/" + numero, filas);
        return numero;
    }

    /// <summary>The camera popup is open; the user holds the code in front of it.</summary>
    public static async Task Escanear(string codigo)
    {
        // Waits until both the camera popup is open and the fake camera exists. ShowToCamera
        // returns false if the code was not taken.
        await Telefono.Esperar(() => Phone.Popups.Any(p => p is Views.CamaraPopup) && Phone.Camera != null, 20, "la cámara");
        Assert.True(await Phone.ShowToCamera(codigo));
    }

    static async Task<CartaDePorteViewModel> AbrirYEscanear(string codigo)
    {
        await Telefono.InstalarConCuenta(permisos: "1,19");
        var pagina = await Telefono.Menu<Pages.CartaDePortePage>("Cartas de porte");
        var vm = await Telefono.EnUi(() => (CartaDePorteViewModel)pagina.BindingContext);
        // The add command is only issued once the list has finished loading, so the scan isn't
        // racing the first load.
        await Telefono.Esperar(() => !vm.IsBusy && vm.ConDatos, 20, "la lista");
        await Telefono.EnUi(() => vm.AddCommand.Execute(null));
        await Escanear(codigo);
        return vm;
    }

    /// <summary>
    /// Single throws if the operative is missing or appears twice, so every call also asserts there
    /// is exactly one.
    /// </summary>
    static Operativo Op(CartaDePorteViewModel vm, long nro) => vm.Operativos.Single(o => o.NroOperativo == nro);

    [Fact]
    public async Task UnResumenEscaneadoListaSusOperativosYQuedaGuardado()
    {
        var numero = await CargarResumen();
        var vm = await AbrirYEscanear($"RES|{numero}|2026");

        await Telefono.Esperar(() => vm.Operativos.Count == 2 && vm.ConDatos, 20, "los operativos");
        Assert.Equal(("Rosario", 3, 152.0, 3), await Telefono.EnUi(() => (Op(vm, 11).Destino, Op(vm, 11).Vagones, Op(vm, 11).TBrutas, Op(vm, 11).Count)));
        Assert.Equal(new[] { 1101, 1102, 1103 }, Op(vm, 11).Select(c => c.Vagon));
        Assert.Equal(50.5, Op(vm, 11)[0].TBrutas);

        // With the server offline, the restarted app can only list the operatives from its local
        // store. The finally block turns the server back on even if the wait fails, so the later
        // tests in the collection aren't left offline.
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            await Telefono.Reiniciar();
            await Telefono.EsperarPagina<AppShell>();
            var pagina = await Telefono.Menu<Pages.CartaDePortePage>("Cartas de porte");
            vm = await Telefono.EnUi(() => (CartaDePorteViewModel)pagina.BindingContext);
            await Telefono.Esperar(() => vm.Operativos.Count == 2, 20, "los operativos guardados");
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
    }

    [Fact]
    public async Task FiltrarExpandirDescargarYQuitar()
    {
        var numero = await CargarResumen();
        var otro = await CargarResumen(21);
        var vm = await AbrirYEscanear($"RES|{numero}|2026");
        await Telefono.Esperar(() => vm.Operativos.Count == 2 && vm.ConDatos, 20, "los operativos");
        await Telefono.EnUi(() => vm.AddCommand.Execute(null));
        await Escanear($"RES|{otro}|2026");
        await Telefono.Esperar(() => vm.Operativos.Count == 4 && vm.ConDatos, 20, "los dos resúmenes");

        // The filter "1102" keeps one wagon of operative 11 and none of operative 12. Clearing it
        // brings the rows back.
        await Telefono.EnUi(() => vm.Filtro = "1102");
        Assert.Equal((1, 0), (Op(vm, 11).Count, Op(vm, 12).Count));
        await Telefono.EnUi(() => vm.Filtro = "");
        // The first expand call on operative 12 leaves it with no visible rows while 11 keeps its
        // three. The second call on the same operative follows before the downloads.
        await Telefono.EnUi(() => vm.ExpandCommand.Execute(Op(vm, 12)));
        Assert.Equal((3, 0), (Op(vm, 11).Count, Op(vm, 12).Count));
        await Telefono.EnUi(() => vm.ExpandCommand.Execute(Op(vm, 12)));

        // The user pulls to refresh while a PDF comes down.
        var (operativo, carta) = (Op(vm, 11), Op(vm, 11)[0]);
        // The download and the refresh are started in one UI-thread action so they overlap. The
        // refresh builds a new operative object, which is why the wait compares it with the old
        // one and checks that its first row still shows as downloaded.
        await Telefono.EnUi(() => { vm.DownloadCommand.Execute(carta); vm.RefreshCommand.Execute(null); });
        await Telefono.Esperar(() => carta.Download, 20, "la carta descargada");
        await Telefono.Esperar(() => !vm.IsBusy && vm.ConDatos && Op(vm, 11) != operativo && Op(vm, 11)[0].Download, 20, "la lista refrescada");
        var archivo = Path.Combine(FileSystem.CacheDirectory, "CTGs", carta.CTG + ".pdf");
        // The cached file must start with the PDF header. The fake screen must also record that
        // the file was opened.
        Assert.StartsWith("%PDF", File.ReadAllText(archivo));
        Assert.Contains("abre archivo: " + archivo, Phone.Screen);

        Phone.Answer(true);
        // The queued answer accepts the bulk-download confirmation. The notifications count the
        // operative's rows, here [1/2] for its two wagons.
        await Telefono.EnUi(() => vm.DownloadAllCommand.Execute(Op(vm, 12)));
        await Telefono.EsperarPantalla("notificación: Se descargaron todas las CTG", 30);
        Assert.Contains("notificación: Descargando operativo (12) [1/2]", Phone.Screen);
        Assert.All(Op(vm, 12).SinFiltro, c => Assert.True(File.Exists(Path.Combine(FileSystem.CacheDirectory, "CTGs", c.CTG + ".pdf"))));
        // The downloads and the service's teardown leave the UI thread free.
        var reloj = System.Diagnostics.Stopwatch.StartNew();
        // Awaiting an empty UI action measures how long the UI thread takes to respond after the
        // bulk download. More than 2 seconds fails.
        await Telefono.EnUi(() => { });
        Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(2), $"la interfaz tardó {reloj.Elapsed}");

        // The other summary goes; the rows whose PDF is on the phone keep their view button.
        Phone.Answer(true);
        await Telefono.EnUi(() => vm.RemoveCommand.Execute(Op(vm, 21)));
        await Telefono.Esperar(() => vm.Operativos.Count == 2 && !vm.IsBusy, 20, "el resumen quitado");
        // Operative 11 keeps only its first wagon marked downloaded, and both wagons of operative
        // 12 stay marked. Removing summary 21 leaves only the first summary's number in the local
        // store.
        Assert.Equal(new[] { true, false, false, true, true }, await Telefono.EnUi(() => Op(vm, 11).SinFiltro.Concat(Op(vm, 12).SinFiltro).Select(c => c.Download).ToArray()));
        Assert.Equal(new[] { numero }, (await Services.SQLiteCTGStore.Instance.GetOperativosAsync()).Select(o => o.PARAMETRO).Distinct());
    }

    [Fact]
    public async Task UnResumenQueElServidorNoDaAvisaAlUsuario()
    {
        // The server has no data for summary 0000, so the screen shows a toast and lists nothing.
        var vm = await AbrirYEscanear("RES|0000|2026");
        await Telefono.EsperarPantalla("toast: No pudo descargar datos del resumen");
        Assert.Empty(vm.Operativos);
    }
}
