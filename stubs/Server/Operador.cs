// The control room's side of the control server (stand-in): plain HTTP for the person or test
// playing the operator. Every command names the phone by GUID or number ("equipo").
using System.Text.Json;
using CymeTec.Models;
using Microsoft.AspNetCore.SignalR;

namespace ControlServer;

public static class Operador
{
    public record Orden(string equipo, string texto, string clave, string codigo, Dictionary<string, string> parametros);

    static IResult AlEquipo(Orden orden, Control control, IHubContext<ControlHub> hub, Func<Equipo, IClientProxy, Task<object>> enviar)
    {
        var equipo = control.PorCelularOGuid(orden.equipo);
        if (equipo == null)
            return Results.NotFound();
        if (equipo.ConnectionId == null)
            return Results.Conflict("El equipo no está conectado.");
        var resultado = enviar(equipo, hub.Clients.Client(equipo.ConnectionId)).GetAwaiter().GetResult();
        return Results.Json(resultado);
    }

    static Message Mensaje(Equipo equipo, string texto, int tipo) => new()
    {
        ID_MENSAJE = Control.NuevoId(), ID_TIPO_MENSAJE = tipo, DIRECCION = "S", ESTADO = 2, isEncrypted = true,
        CUERPO = Cifrado.Cifrar(texto, equipo.Codigo), FECHA_ALTA = DateTime.Now, FECHA_ENVIO = DateTime.Now
    };

    public static void Map(WebApplication app)
    {
        var g = app.MapGroup("/control");

        g.MapPost("/mensaje", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            var m = Mensaje(e, o.texto, 1);
            await p.SendAsync("ReceiveTextFromControl", m);
            return m.ID_MENSAJE;
        }));

        g.MapPost("/auv", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            var m = Mensaje(e, o.texto, 2);
            await p.SendAsync("ReceiveAUVFromControl", m);
            return m.ID_MENSAJE;
        }));

        g.MapPost("/auvvigentes", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            var id = Control.NuevoId();
            await p.SendAsync("ReceiveAUVVigentesFromControl", id, Cifrado.Cifrar(o.texto, e.Codigo));
            return id;
        }));

        g.MapPost("/liberar", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            var id = Control.NuevoId();
            await p.SendAsync("LiberarAUVFromControl", id, Cifrado.Cifrar(o.texto, e.Codigo));
            return id;
        }));

        g.MapPost("/clave", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            var id = Control.NuevoId();
            e.Parametros["Clave"] = o.clave;
            await p.SendAsync("ResetPassword", id, o.clave, o.texto);
            return id;
        }));

        g.MapPost("/codigo", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            await p.SendAsync("ReceiveCodigo", o.codigo ?? e.Codigo, e.Parametros);
            return o.codigo ?? e.Codigo;
        }));

        foreach (var (ruta, metodo) in new[] { ("/config", "ConfigRequest"), ("/log", "LogRequest"), ("/borrarbase", "DeleteDatabase") })
            g.MapPost(ruta, (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
            {
                var id = Control.NuevoId();
                await p.SendAsync(metodo, id);
                return id;
            }));

        g.MapPost("/borrarconfig", (Orden o, Control c, IHubContext<ControlHub> h) => AlEquipo(o, c, h, async (e, p) =>
        {
            await p.SendAsync("DeleteConfiguration");
            return 0;
        }));

        // The phone's parameters (permissions, id, sigla, password, web token, limits), sent with its code.
        g.MapPost("/parametros", (Orden o, Control c) =>
        {
            var equipo = c.PorCelularOGuid(o.equipo);
            if (equipo == null)
                return Results.NotFound();
            foreach (var (k, v) in o.parametros)
                equipo.Parametros[k] = v;
            return Results.Json(equipo.Parametros);
        });

        g.MapPost("/traza", (List<km> postes, Control c) =>
        {
            lock (c.Traza)
            {
                c.Traza.AddRange(postes);
                c.VersionTraza++;
            }
            return Results.Json(c.VersionTraza);
        });

        // A driver's document; each image's base64 text is kept apart under its id, and a new version replaces it.
        g.MapPost("/documento", (Documento d, Control c) =>
        {
            foreach (var i in d.IMAGENES)
                c.Imagenes[i.ID] = i.IMAGEN;
            var lista = c.Documentos.GetOrAdd(d.CONDUCTOR, _ => new());
            lock (lista)
            {
                lista.RemoveAll(x => x.ID == d.ID);
                lista.Add(d);
            }
            return Results.Ok();
        });

        g.MapPost("/resumen/{numero}", (string numero, List<DtoOperativo> operativos, Control c) =>
        {
            c.Resumenes[numero] = operativos;
            return Results.Ok();
        });

        g.MapPost("/qr/{opcion:int}", (int opcion, RespuestaQR respuesta, Control c) =>
        {
            c.RespuestasQR[opcion] = respuesta;
            return Results.Ok();
        });

        // Takes the hub down (every phone is dropped) or up again.
        g.MapPost("/enlinea/{estado:bool}", (bool estado, Control c, IHubContext<ControlHub> h) =>
        {
            c.EnLinea = estado;
            if (!estado)
                foreach (var conexion in c.Conexiones.Values)
                    conexion.Abort();
            return Results.Ok();
        });

        g.MapGet("/estado", (Control c) => Results.Json(new
        {
            equipos = c.Equipos.Values.Select(e => new { e.GUID, e.Nombre, e.Apellido, e.Compania, e.Celular, e.AppHash, e.Codigo, e.Token, e.Version, conectado = e.ConnectionId != null, e.Puerto, e.Parametros }),
            mensajes = c.Mensajes, acks = c.Acks, leidos = c.Leidos, logs = c.Logs, sms = c.SmsEnviados, peticiones = c.Peticiones
        }));
    }
}
