/*
 * Checks how the app reads an AUV text, how it shows, acknowledges and stores received AUVs, what
 * it reports when one is accepted, rejected or released, and how tapping a notification changes
 * section. The tests drive the app on a test phone against the in-memory control server. The phone
 * tests install the app with an account, send orders as the operator with Telefono.Operar, and
 * then wait with Telefono.Esperar until the view model, the server's queues or the SQLite store
 * show the result. Texto builds every AUV from one template, so tests vary only its id,
 * current-AUV list, division and route. The xUnit collection "telefono" keeps these tests from
 * running in parallel with the other tests of that collection.
 */
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 5: AUV track authorisations; job 13: notification taps.</summary>
[Collection("telefono")]
public class AUVTests
{
    /// <summary>An AUV as the control room sends it: header, items 2 and 13, operator, current AUVs, release, route speeds.</summary>
    public static string Texto(int id, string vigentes = "NN", string division = "D1", string tramos = "10@15@40@20@60") =>
        $"{id}|1|1|T100|{division}|Km 10|x|x|131220261030|2@10@20@V1|13@40@12@15|X|Op1|131220261031|{vigentes}|NN|x|x|{tramos}";

    /// <summary>
    /// Parses the text alone, with no phone or server involved.
    /// </summary>
    [Fact]
    public void ElTextoDeUnaAUVDaSusPuntosSusVelocidadesYSusVigentes()
    {
        var auv = new AUV(Texto(501, vigentes: "499,500"));

        // With Texto's fields split on '|' and counted from zero, these come from fields 0, 3, 4
        // and 12.
        Assert.Equal((501L, "T100", "D1", "Op1"), (auv.IdAUV, auv.Tren, auv.Division, auv.Operador));
        // Field 8 is read as day, month, year, hour and minute (ddMMyyyyHHmm).
        Assert.Equal(new DateTime(2026, 12, 13, 10, 30, 0), auv.Fecha);
        // Items are numbered from one and list rows from zero, so items 2 and 13 enable rows 1 and
        // 12. Row 19 is expected enabled as well for this template.
        Assert.Equal(new[] { 1, 12, 19 }, auv.listado.Select((v, i) => (v, i)).Where(x => x.v.habilitado).Select(x => x.i));
        Assert.Contains("CIRCULAR DE <b>10</b> A <b>20</b>", auv.listado[1].texto);
        Assert.Equal(40, auv.P13Vel);
        // The route 10@15@40@20@60 reads as a start of 10 followed by end@speed pairs: 10 to 15 at
        // 40, then 15 to 20 at 60.
        Assert.Equal(new[] { ("10", "15", 40.0), ("15", "20", 60.0) }, auv.hdrs.Select(h => (h.desde, h.hasta, h.velocidad)));
        // The AUV's own id goes first, ahead of the ids 499,500 in its current-AUV field.
        Assert.Equal("501,499,500", auv.AUVVigentes);
    }

    /// <summary>
    /// Opens the mensajeria route and takes the view model bound to the AUVView named auv. Like
    /// every access to page elements here, it runs inside Telefono.EnUi.
    /// </summary>
    static async Task<AUVViewModel> AbrirAUV()
    {
        var pagina = await Telefono.IrA<Pages.MensajeriaPage>("mensajeria");
        return await Telefono.EnUi(() => (AUVViewModel)Telefono.Buscar<Views.AUVView>(pagina, "auv").BindingContext);
    }

    /// <summary>
    /// The hub enqueues a message only after decrypting it with the phone's code, so a match shows
    /// that the text arrived and that both sides agreed on the key.
    /// </summary>
    static bool Recibido(string guid, string texto) => Telefono.Control.Mensajes.Any(m => m.GUID == guid && m.Texto == texto);

    [Fact]
    public async Task UnaAUVRecibidaSeMuestraYAceptarlaAvisaAlOperadorSinQuitarOtraVigente()
    {
        var guid = await Telefono.InstalarConCuenta();
        var vm = await AbrirAUV();
        var pagina = (Pages.MensajeriaPage)Telefono.Pagina;
        var vista = await Telefono.EnUi(() => Telefono.Buscar<Views.AUVView>(pagina, "auv"));
        var chat = await Telefono.EnUi(() => Telefono.Buscar<Views.ChatView>(pagina, "chat"));
        // The messaging page starts on the chat. Checking rbAuvs hides the chat and shows the AUV
        // view.
        Assert.Equal((true, false), await Telefono.EnUi(() => (chat.IsVisible, vista.IsVisible)));
        await Telefono.EnUi(() => Telefono.Buscar<RadioButton>(pagina, "rbAuvs").IsChecked = true);
        Assert.Equal((false, true), await Telefono.EnUi(() => (chat.IsVisible, vista.IsVisible)));

        // 501 was issued before 502: its own list of current AUVs does not name 502.
        var id = (await Telefono.Operar("auv", new { equipo = guid, texto = Texto(501) })).GetInt32();
        // 502 names 501 as current, so 502's arrival keeps 501 in the list.
        await Telefono.Operar("auv", new { equipo = guid, texto = Texto(502, "501") });

        await Telefono.Esperar(() => vm.Auv?.IdAUV == 501 && vm.Auvs.Count == 2, 20, "las AUV");
        // The hub's SendAck puts the acknowledged message id into Control.Acks, and that id is the
        // one the auv order returned.
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse");
        await Telefono.EnUi(() =>
        {
            Assert.Contains("CIRCULAR DE <b>10</b> A <b>20</b>", Telefono.Buscar<Label>(vista, "lblTexto").Text);
            // The route panel holds one row per stretch, so two rows for 10@15@40@20@60.
            Assert.Equal(2, ((System.Collections.IEnumerable)BindableLayout.GetItemsSource(Telefono.Buscar<VerticalStackLayout>(Telefono.Buscar<Views.HdRView>(vista, "hdr"), "lista"))).Cast<object>().Count());
            Assert.True(((MensajeriaViewModel)pagina.BindingContext).BadgeAuvs);
        });
        // Both AUVs still wait for acceptance.
        Assert.Equal(2, DataStoreMensaje.Instance.AuvsAAceptar);

        await Telefono.EnUi(() => vm.AceptarCommand.Execute(null));
        await Telefono.Esperar(() => Recibido(guid, "AUV 501 aceptada"), 20, "la aceptación");
        Assert.Equal(1, DataStoreMensaje.Instance.AuvsAAceptar);
        // Accepting sets 501's Estado to 1 and leaves 502 at 0. Sorting the pairs keeps the check
        // independent of list order.
        Assert.Equal(new[] { (501L, 1), (502L, 0) }, vm.Auvs.Select(a => (a.IdAUV, a.Estado)).OrderBy(a => a));
        // Accepting keeps the stored row; only the pending count falls.
        Assert.Equal(2, (await SQLiteMensajeStore.Instance.GetAUVAsync()).Count());

        // 502 comes again with other speeds: the phone stores the new text.
        id = (await Telefono.Operar("auv", new { equipo = guid, texto = Texto(502, "501", tramos: "10@15@30@20@50") })).GetInt32();
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse de la AUV cambiada");
        // Single also proves that the resent id replaced its row rather than adding a second one.
        Assert.EndsWith("10@15@30@20@50", (await SQLiteMensajeStore.Instance.GetAUVAsync()).Single(a => a.ID == 502).AUV);

        await Telefono.EnUi(() => Telefono.Buscar<RadioButton>(pagina, "rbMensajes").IsChecked = true);
        Assert.Equal((true, false), await Telefono.EnUi(() => (chat.IsVisible, vista.IsVisible)));
    }

    [Fact]
    public async Task RechazarYLiberarQuitanLaAUVYAvisanAlOperador()
    {
        // 601 and 602 each name the other as current, so neither arrival removes the other.
        var guid = await Telefono.InstalarConCuenta();
        var vm = await AbrirAUV();
        await Telefono.Operar("auv", new { equipo = guid, texto = Texto(601, "602") });
        await Telefono.Operar("auv", new { equipo = guid, texto = Texto(602, "601") });
        await Telefono.Esperar(() => vm.Auvs.Count == 2, 20, "las dos AUV");

        // Setting vm.Auv picks the AUV that RechazarCommand acts on.
        await Telefono.EnUi(() => { vm.Auv = vm.Auvs.Single(a => a.IdAUV == 601); vm.RechazarCommand.Execute(null); });
        await Telefono.Esperar(() => Recibido(guid, "AUV 601 rechazada"), 20, "el rechazo");
        Assert.Equal(new[] { 602L }, vm.Auvs.Select(a => a.IdAUV));

        // With the answer set to no, the release prompt still appears and 602 stays listed.
        Phone.Answer(false);
        await Telefono.EnUi(() => vm.LiberarCommand.Execute(null));
        await Telefono.EsperarPantalla("Desea liberar la AUV 602");
        Assert.Single(vm.Auvs);

        Phone.Answer(true);
        await Telefono.EnUi(() => vm.LiberarCommand.Execute(null));
        await Telefono.Esperar(() => Recibido(guid, "AUV 602 liberada"), 20, "la liberación");
        Assert.Empty(vm.Auvs);
        // A release, unlike an acceptance, also deletes the stored AUV.
        Assert.Empty(await SQLiteMensajeStore.Instance.GetAUVAsync());
    }

    [Fact]
    public async Task ElOperadorLiberaUnaAUVYConLaListaDeVigentesQuitaLasDemas()
    {
        var guid = await Telefono.InstalarConCuenta();
        var vm = await AbrirAUV();
        // Each AUV names all three as current, so none drops another on arrival.
        foreach (var id in new[] { 71, 712, 713 })
            await Telefono.Operar("auv", new { equipo = guid, texto = Texto(id, "71,712,713") });
        await Telefono.Esperar(() => vm.Auvs.Count == 3, 20, "las tres AUV");

        // The liberar order carries the AUV id as text and gets its own id, which the phone
        // acknowledges.
        var liberacion = (await Telefono.Operar("liberar", new { equipo = guid, texto = "713" })).GetInt32();
        await Telefono.Esperar(() => vm.Auvs.Count == 2, 20, "la AUV liberada por el operador");
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(liberacion), 20, "el acuse de la liberación");

        // An id that is part of another (71 in 712) is not current.
        await Telefono.Operar("auvvigentes", new { equipo = guid, texto = "712" });
        // The list 712 leaves only 712: 713 is already released, and 71 goes because ids are
        // matched whole.
        await Telefono.Esperar(() => vm.Auvs.Count == 1, 20, "sólo las vigentes");
        Assert.Equal(712, vm.Auvs.Single().IdAUV);
    }

    [Fact]
    public async Task TocarUnaNotificacionAbreLaSeccionQueNombraSiHayPermiso()
    {
        // These permissions are expected to open both the SDD and NOTIFICACION sections. The next
        // test, with permission 15 alone, expects SDD to stay closed.
        await Telefono.InstalarConCuenta(permisos: "1,3,10");
        // Leaving messaging first means that arriving at MensajeriaPage proves the tap navigated.
        await Telefono.Menu<Pages.AboutPage>("Configuración");

        // A notification whose data names no known section still opens messaging.
        await Phone.TapNotification("Aviso", new Dictionary<string, string> { ["otro"] = "x" });
        await Telefono.EsperarPagina<Pages.MensajeriaPage>();

        // Moves away again so that the AUV tap also has to navigate.
        await Telefono.Menu<Pages.AboutPage>("Configuración");
        await Phone.TapNotification("AUV nueva", new Dictionary<string, string> { ["AUV"] = "801" });
        await Telefono.EsperarPagina<Pages.MensajeriaPage>();

        // SDD leads to the //diascond route. NOTIFICACION leads to //difusion, shown in a
        // WebBrowserPage.
        await Phone.TapNotification("Días", new Dictionary<string, string> { ["SDD"] = "1" });
        await Telefono.Esperar(() => Shell.Current.CurrentState.Location.OriginalString == "//diascond", 20, "Días");

        await Phone.TapNotification("Aviso", new Dictionary<string, string> { ["NOTIFICACION"] = "1" });
        await Telefono.Esperar(() => Shell.Current.CurrentState.Location.OriginalString == "//difusion", 20, "Notificaciones");
        Assert.IsType<Pages.WebBrowserPage>(Telefono.Pagina);
    }

    [Fact]
    public async Task SinPermisoLaNotificacionNoCambiaDeSeccion()
    {
        await Telefono.InstalarConCuenta(permisos: "15");
        await Telefono.Menu<Pages.DocumentosPage>("Mis documentos");
        await Phone.TapNotification("Días", new Dictionary<string, string> { ["SDD"] = "1" });
        // Nothing is supposed to change, so there is no state to wait for. The tap gets half a
        // second before the page is checked.
        await Task.Delay(500);
        Assert.IsType<Pages.DocumentosPage>(Telefono.Pagina);
    }
}
