/*
 * Runs the chat end to end against the control server. Each test installs a registered phone
 * through Telefono and acts on the UI thread through EnUi. It then polls with Esperar until the
 * chat view model, the server's Control records or the SQLite store show the expected state.
 * Message states are compared as the numbers 1, 2, 3 and 4 that the assertions use. Tests that
 * take the server offline bring it back in finally blocks, because the collection runs its tests
 * one at a time against one shared server.
 */
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 4: messages with the control room; job 14: the title bar's connection state.</summary>
[Collection("telefono")]
public class MensajeriaTests
{
    /// <summary>
    /// Opens the chat through its shell route, then returns the binding context of the ChatView
    /// named "chat" inside that page; the lookup and cast run on the UI thread.
    /// </summary>
    static async Task<ChatViewModel> AbrirChat()
    {
        var pagina = await Telefono.IrA<Pages.MensajeriaPage>("mensajeria");
        return await Telefono.EnUi(() => (ChatViewModel)Telefono.Buscar<Views.ChatView>(pagina, "chat").BindingContext);
    }

    /// <summary>The user long-presses a sent message's bubble in the chat.</summary>
    static Task PulsarLargo(Views.ChatView chat, Message msg) => Telefono.EnUi(() =>
    {
        // The message list is a non-public instance field of ChatView, so it is read by
        // reflection; if the field is renamed, GetField returns null and this line throws.
        var lista = (CollectionView)typeof(Views.ChatView).GetField("MessagesView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(chat);
        // The bubble is built as the list would build it: the list's template selector picks the
        // template for this message and CreateContent instantiates it.
        var burbuja = (View)((DataTemplateSelector)lista.ItemTemplate).SelectTemplate(msg, lista).CreateContent();
        burbuja.BindingContext = msg;
        burbuja.Parent = lista;
        // The long press goes to the TouchBehavior of the bubble's first Border descendant; Single
        // throws if that Border carries no TouchBehavior or more than one.
        burbuja.GetVisualTreeDescendants().OfType<Border>().First().Behaviors.OfType<CommunityToolkit.Maui.Behaviors.TouchBehavior>().Single().LongPress();
    });

    /// <summary>
    /// Returns the newest outgoing ("E") message with exactly this text, or null, so that Esperar
    /// conditions can use ?. while the message is not yet listed.
    /// </summary>
    static Message Mio(ChatViewModel vm, string texto) => vm.Mensajes.LastOrDefault(m => m.DIRECCION == "E" && m.CUERPO == texto);

    [Fact]
    public async Task UnMensajeEnviadoLlegaAlOperadorYQuedaEnviadoYGuardado()
    {
        var guid = await Telefono.InstalarConCuenta();
        var vm = await AbrirChat();

        // The empty send comes first, and the server must later hold exactly one message for this
        // GUID, so an empty text must send nothing.
        await Telefono.EnUi(() => { vm.Texto = ""; vm.SendCommand.Execute(null); vm.Texto = "Llegando a km 120"; vm.SendCommand.Execute(null); });

        // The message must reach state 2; then the operator's copy, the cleared input and the
        // SQLite row are checked.
        await Telefono.Esperar(() => Mio(vm, "Llegando a km 120")?.ESTADO == 2, 20, "el mensaje enviado");
        Assert.Single(Telefono.Control.Mensajes, m => m.GUID == guid);
        Assert.Equal("Llegando a km 120", Telefono.Control.Mensajes.Single(m => m.GUID == guid).Texto);
        Assert.Equal("", vm.Texto);
        var guardados = await SQLiteMensajeStore.Instance.GetMessagesAsync();
        Assert.Contains(guardados, m => m.CUERPO == "Llegando a km 120" && m.ESTADO == 2);
    }

    [Fact]
    public async Task SinServidorQuedaPendienteVenceComoFallidoYSeReenviaConPulsacionLarga()
    {
        var guid = await Telefono.InstalarConCuenta();
        // With a resend time of 1, a message still pending after the 1.5-second delay below counts
        // as expired on the next send.
        await Telefono.EnUi(() => Configuracion.TiempoReenvio = 1);
        var vm = await AbrirChat();
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            // Sending only after the hub reports disconnected makes the message stay in state 1
            // instead of going out.
            await Telefono.Esperar(() => !ChatClient.IsConnected, 20, "la desconexión");
            await Telefono.EnUi(() => { vm.Texto = "Sin señal"; vm.SendCommand.Execute(null); });
            await Task.Delay(1500);
            Assert.Equal(1, await Telefono.EnUi(() => Mio(vm, "Sin señal").ESTADO));

            // The next send finds the first one expired.
            await Telefono.EnUi(() => { vm.Texto = "Sigo sin señal"; vm.SendCommand.Execute(null); });
            await Telefono.Esperar(() => Mio(vm, "Sin señal")?.ESTADO == 4, 20, "el mensaje fallido");
        }
        finally
        {
            await Telefono.EnUi(() => Configuracion.TiempoReenvio = 60);
            await Telefono.Operar("enlinea/true", new { });
        }
        // The resend waits until the server has a connection id for this GUID again.
        await Telefono.Esperar(() => Telefono.Equipo(guid).ConnectionId != null, 30, "la reconexión");

        // Each send takes the head of the queue: the pending one goes out, then the resent one.
        Phone.Answer(true);
        await PulsarLargo(await Telefono.EnUi(() => Telefono.Buscar<Views.ChatView>(Telefono.Pagina, "chat")), Mio(vm, "Sin señal"));
        await Telefono.Esperar(() => Mio(vm, "Sigo sin señal")?.ESTADO == 2, 20, "el pendiente enviado");
        // A further send is what takes the next message from the queue, so the operator gets "Sin
        // señal" only after this.
        await Telefono.EnUi(() => { vm.Texto = "Ya hay señal"; vm.SendCommand.Execute(null); });
        await Telefono.Esperar(() => Telefono.Control.Mensajes.Any(m => m.GUID == guid && m.Texto == "Sin señal"), 20, "el reenvío");
        Assert.Contains(Phone.Screen, l => l.Contains("¿Desea reenviar el mensaje?"));
    }

    [Fact]
    public async Task UnMensajeRecibidoSeGuardaSeConfirmaAvisaYSeLeeAlMostrarse()
    {
        // With permissions 1,15 the app waits on Mis documentos, so the message arrives while the
        // chat is not shown and must raise the menu badge.
        var guid = await Telefono.InstalarConCuenta(permisos: "1,15");
        await Telefono.Menu<Pages.DocumentosPage>("Mis documentos");
        // The server replies with the message's numeric id, which is used to match the phone's
        // copy, the ack and the read receipt.
        var id = (await Telefono.Operar("mensaje", new { equipo = guid, texto = "Detenga el tren en km 80" })).GetInt32();

        await Telefono.Esperar(() => DataStoreMensaje.Instance.Mensajes.Any(m => m.ID_MENSAJE == id), 20, "el mensaje recibido");
        Assert.Equal("Detenga el tren en km 80", DataStoreMensaje.Instance.Mensajes.Single(m => m.ID_MENSAJE == id).CUERPO);
        await Telefono.Esperar(() => Telefono.Control.Acks.Contains(id), 20, "el acuse");
        var shell = (ShellViewModel)Telefono.Principal.BindingContext;
        // The badge is a string count: "1" with this one unread message, and it must fall to "0"
        // once the chat shows the message.
        await Telefono.Esperar(() => shell.MensajeriaBadge == "1", 20, "el aviso en el menú");

        var vm = await AbrirChat();
        await Telefono.Esperar(() => vm.Mensajes.Single(m => m.ID_MENSAJE == id).FECHA_LECTURA != DateTime.MinValue, 20, "el mensaje leído");
        await Telefono.Esperar(() => shell.MensajeriaBadge == "0", 20, "el aviso apagado");
        await Telefono.Esperar(() => Telefono.Control.Leidos.Contains(id), 20, "la lectura en el servidor");

        // Reiniciar nulls the app's singletons, so after the restart the message can only come
        // from what was stored on the phone.
        await Telefono.Reiniciar();
        vm = await AbrirChat();
        Assert.Contains(vm.Mensajes, m => m.ID_MENSAJE == id && m.CUERPO == "Detenga el tren en km 80");
    }

    [Fact]
    public async Task LaBarraMuestraLaConexionYSeReconectaCuandoVuelveElServidor()
    {
        await Telefono.InstalarConCuenta();
        var pagina = await Telefono.IrA<Pages.MensajeriaPage>("mensajeria");
        // The connection indicator is the last Label in the page's shell title view; its two
        // states are compared as raw text values.
        var nube = await Telefono.EnUi(() => Shell.GetTitleView(pagina).GetVisualTreeDescendants().OfType<Label>().Last());
        await Telefono.Esperar(() => nube.Text == "\uE2C2", 20, "conectado");

        await Telefono.Operar("enlinea/false", new { });
        try
        {
            await Telefono.Esperar(() => nube.Text == "\uE2C1", 20, "desconectado");
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
        await Telefono.Esperar(() => nube.Text == "\uE2C2", 40, "reconectado");
    }

    [Fact]
    public async Task LosEstadosDeUnMensajeSoloAvanzanYElCuerpoCifradoNoPisaAlLegible()
    {
        await Telefono.InstalarConCuenta();
        var ds = DataStoreMensaje.Instance;
        // AgregarMensaje assigns this outgoing message a positive mobile id, which the two later
        // updates reuse to address the same row.
        var msg = new Message { DIRECCION = "E", ID_TIPO_MENSAJE = 20, CUERPO = "Texto", ESTADO = 1, FECHA_ALTA = DateTime.Now };
        await Telefono.EnUi(() => ds.AgregarMensaje(msg));
        var movil = msg.ID_MENSAJE_MOBILE;
        Assert.True(movil > 0);

        // The encrypted update raises the state to 3 but must keep the readable body. The next
        // update has the lower state 2 and plain text and must change neither, so the row stays
        // (3, "Texto").
        await Telefono.EnUi(() => ds.AgregarMensaje(new Message { DIRECCION = "E", ID_MENSAJE_MOBILE = movil, ESTADO = 3, CUERPO = "xyz==", isEncrypted = true }));
        await Telefono.EnUi(() => ds.AgregarMensaje(new Message { DIRECCION = "E", ID_MENSAJE_MOBILE = movil, ESTADO = 2, CUERPO = "Otro" }));

        var guardado = ds.Mensajes.Single(m => m.ID_MENSAJE_MOBILE == movil);
        Assert.Equal((3, "Texto"), (guardado.ESTADO, guardado.CUERPO));

        // An incoming message that carries the same mobile id is stored apart from the sent one.
        await await Telefono.EnUi(() => ds.AgregarMensaje(new Message { DIRECCION = "S", ID_MENSAJE = 9001, ID_MENSAJE_MOBILE = movil, ID_TIPO_MENSAJE = 1, CUERPO = "Recibido", ESTADO = 2, FECHA_ALTA = DateTime.Now }));
        // Esperar evaluates its condition on the UI thread, so the async read is started with
        // Task.Run, away from that thread, before blocking on Result.
        await Telefono.Esperar(() => Task.Run(SQLiteMensajeStore.Instance.GetMessagesAsync).Result.Any(m => m.DIRECCION == "S" && m.CUERPO == "Recibido"), 20, "el recibido guardado");
        // The incoming row shares the mobile id, but the sent row keeps its own body, so rows are
        // kept apart by direction as well as by mobile id.
        Assert.Equal("Texto", (await SQLiteMensajeStore.Instance.GetMessagesAsync()).Single(m => m.DIRECCION == "E" && m.ID_MENSAJE_MOBILE == movil).CUERPO);
    }
}
