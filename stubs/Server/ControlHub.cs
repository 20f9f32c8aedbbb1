// The control server's hub (stand-in): what the phones call.
using CymeTec.Models;
using Microsoft.AspNetCore.SignalR;

namespace ControlServer;

public class ControlHub(Control control) : Hub
{
    Equipo Llamante => control.Equipos.Values.FirstOrDefault(e => e.ConnectionId == Context.ConnectionId);

    public override Task OnConnectedAsync()
    {
        if (!control.EnLinea)
            Context.Abort();
        else
            control.Conexiones[Context.ConnectionId] = Context;
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        control.Conexiones.TryRemove(Context.ConnectionId, out _);
        foreach (var equipo in control.Equipos.Values.Where(e => e.ConnectionId == Context.ConnectionId))
            equipo.ConnectionId = null;
        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>A registered phone that connects gets its code and parameters.</summary>
    public async Task UpdateGUID(string guid, string token, string version, string build)
    {
        if (!control.Equipos.TryGetValue(guid ?? "", out var equipo))
            return;
        equipo.ConnectionId = Context.ConnectionId;
        equipo.Token = token;
        equipo.Version = $"{version} ({build})";
        equipo.Puerto = Context.GetHttpContext()?.Connection.LocalPort.ToString();
        await Clients.Caller.SendAsync("ReceiveCodigo", equipo.Codigo, equipo.Parametros);
    }

    public bool SendTextToControl(Message mensaje)
    {
        var equipo = Llamante;
        var texto = equipo == null ? null : mensaje.isEncrypted ? Cifrado.Descifrar(mensaje.CUERPO, equipo.Codigo) : mensaje.CUERPO;
        if (texto == null)
            return false;
        control.Mensajes.Enqueue(new Recibido(equipo.GUID, Control.NuevoId(), mensaje.ID_MENSAJE_MOBILE, mensaje.ID_TIPO_MENSAJE, texto, DateTime.Now));
        return true;
    }

    public void SendAck(Message mensaje) => control.Acks.Enqueue(mensaje.ID_MENSAJE);

    public void SendLog(string guid, string user, string level, string source, string message, string stackTrace) =>
        control.Logs.Enqueue(new LogRecibido(guid, user, level, source, message, stackTrace));

    public void MarcarComoLeido(string idCifrado)
    {
        var equipo = Llamante;
        if (equipo != null && int.TryParse(Cifrado.Descifrar(idCifrado, equipo.Codigo), out var id))
            control.Leidos.Enqueue(id);
    }
}
