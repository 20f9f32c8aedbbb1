// The control server's JSON API (stand-in), as the app's ApiHelper calls it: POST with JSON under
// /api/, the web token as Bearer; and the web sections under /web/.
using System.Text;
using System.Text.Json;
using CymeTec.Models;

namespace ControlServer;

public static class Api
{
    static string Token(HttpRequest request) =>
        request.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h["Bearer ".Length..] : null;

    static async Task<string> Cuerpo(HttpRequest request, Control control)
    {
        using var reader = new StreamReader(request.Body);
        var cuerpo = await reader.ReadToEndAsync();
        control.Peticiones.Enqueue(new Peticion(request.HttpContext.Connection.LocalPort.ToString(), request.Path, cuerpo, Token(request)));
        return cuerpo;
    }

    /// <summary>An API call for a registered phone: its web token opens the data.</summary>
    static async Task<IResult> ConEquipo(HttpRequest request, Control control, Func<Equipo, JsonElement, IResult> accion)
    {
        var cuerpo = await Cuerpo(request, control);
        var equipo = control.PorToken(Token(request));
        if (equipo == null)
            return Results.Unauthorized();
        return accion(equipo, JsonDocument.Parse(cuerpo).RootElement);
    }

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/Equipo/AgregarEquipo", async (HttpRequest request, Control control) =>
        {
            var datos = JsonSerializer.Deserialize<RegisterDetails>(await Cuerpo(request, control));
            if (string.IsNullOrEmpty(datos?.GUID) || string.IsNullOrEmpty(datos.CELULAR))
                return Results.BadRequest();
            var equipo = control.Registrar(datos, request.HttpContext.Connection.LocalPort.ToString());
            return Results.Json(new ResponseAgregarEquipo { id_equipo = Convert.ToInt32(equipo.Parametros["Id"]) });
        });

        // The survey of track posts: all of it to a phone whose version is older, nothing otherwise.
        app.MapPost("/api/kms/ObtenerTraza", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
        {
            var version = json.GetProperty("Ver").GetInt32();
            lock (control.Traza)
                return Results.Json(new QueryReturn<km> { Results = version < control.VersionTraza ? control.Traza.ToList() : new() });
        }));

        app.MapPost("/api/Documentos/ObtenerDocumentos", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
        {
            var conductor = Convert.ToInt32(json.GetProperty("Conductor").GetString());
            var documentos = control.Documentos.GetValueOrDefault(conductor) ?? new();
            // The images travel apart: the list carries only their ids and versions.
            return Results.Json(documentos.Select(d => new Documento
            {
                ID = d.ID, CONDUCTOR = d.CONDUCTOR, ICONO = d.ICONO, TIPO = d.TIPO, NOMBRE = d.NOMBRE, VENCIMIENTO = d.VENCIMIENTO,
                IMAGENES = d.IMAGENES.Select(i => new ImagenDocumento { ID = i.ID, ORDEN = i.ORDEN, ANGULO = i.ANGULO, EXTENSION = i.EXTENSION, VERSION = i.VERSION }).ToList()
            }).ToList());
        }));

        app.MapPost("/api/Documentos/ObtenerImagen", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
            control.Imagenes.TryGetValue(json.GetProperty("Imagen").GetInt32(), out var imagen) ? Results.Text(imagen) : Results.NotFound()));

        app.MapPost("/api/CTG/ObtenerDatos", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
            control.Resumenes.TryGetValue(json.GetProperty("numero").GetString() ?? "", out var operativos) ? Results.Json(operativos) : Results.NotFound()));

        // The waybill's PDF, made for the CTG that was asked for.
        app.MapPost("/api/CTG/ObtenerPDF", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
        {
            var ctg = json.GetProperty("CTG").GetString();
            if (!control.Resumenes.Values.SelectMany(o => o).Any(o => o.CTG.ToString() == ctg))
                return Results.NotFound();
            return Results.File(Pdf($"Carta de porte CTG {ctg}"), "application/pdf");
        }));

        // A QR: the answer the operator loaded for its option, for the code it carries.
        app.MapPost("/api/QR/EjecutarQR", (HttpRequest request, Control control) => ConEquipo(request, control, (equipo, json) =>
        {
            var opcion = json.GetProperty("OPCION").GetInt32();
            return control.RespuestasQR.TryGetValue(opcion, out var respuesta) ? Results.Json(respuesta) : Results.NotFound();
        }));

        // The web sections: a small page that shows what was asked.
        app.MapGet("/web/{**seccion}", (string seccion, HttpRequest request, Control control) =>
        {
            control.Peticiones.Enqueue(new Peticion(request.HttpContext.Connection.LocalPort.ToString(), request.Path, "", null));
            var partes = seccion.Split('/');
            var equipo = control.PorToken(partes.LastOrDefault()) ?? control.PorCelularOGuid(partes.LastOrDefault());
            return Results.Content($"<html><body><h1>{partes[0]}</h1><p>{string.Join(" / ", partes.Skip(1))}</p>" +
                $"<p>{(equipo == null ? "Sin sesión" : $"{equipo.Apellido}, {equipo.Nombre}")}</p></body></html>", "text/html");
        });
    }

    /// <summary>A one-page PDF with a line of text.</summary>
    static byte[] Pdf(string texto)
    {
        var contenido = $"BT /F1 14 Tf 50 750 Td ({texto}) Tj ET";
        var objetos = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {contenido.Length} >>\nstream\n{contenido}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objetos.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets)
            pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
