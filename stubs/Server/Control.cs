// The control server's data (stand-in): phones, what they sent, and what the operator loaded.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using CymeTec.Models;

namespace ControlServer;

public class Equipo
{
    public string GUID { get; set; }
    public string Nombre { get; set; }
    public string Apellido { get; set; }
    public int Compania { get; set; }
    public string Celular { get; set; }
    public string AppHash { get; set; }
    public string Codigo { get; set; }
    public string Token { get; set; }
    public string Version { get; set; }
    public string ConnectionId { get; set; }
    public string Puerto { get; set; }
    public Dictionary<string, string> Parametros { get; set; } = new();
}

public record Recibido(string GUID, int ID_MENSAJE, int ID_MENSAJE_MOBILE, int ID_TIPO_MENSAJE, string Texto, DateTime Fecha);
public record LogRecibido(string GUID, string Usuario, string Nivel, string Origen, string Mensaje, string Detalle);
public record Sms(string Celular, string Texto);
public record Peticion(string Puerto, string Ruta, string Cuerpo, string Token);

public class Control
{
    static int ids = 1000;
    public static int NuevoId() => Interlocked.Increment(ref ids);

    public ConcurrentDictionary<string, Equipo> Equipos { get; } = new();
    public ConcurrentQueue<Recibido> Mensajes { get; } = new();
    public ConcurrentQueue<int> Acks { get; } = new();
    public ConcurrentQueue<int> Leidos { get; } = new();
    public ConcurrentQueue<LogRecibido> Logs { get; } = new();
    public ConcurrentQueue<Sms> SmsEnviados { get; } = new();
    public ConcurrentQueue<Peticion> Peticiones { get; } = new();

    public List<km> Traza { get; } = new();
    public int VersionTraza { get; set; }
    public ConcurrentDictionary<int, List<Documento>> Documentos { get; } = new();
    public ConcurrentDictionary<int, string> Imagenes { get; } = new();
    public ConcurrentDictionary<string, List<DtoOperativo>> Resumenes { get; } = new();
    public ConcurrentDictionary<int, RespuestaQR> RespuestasQR { get; } = new();

    /// <summary>Whether the hub takes calls: the operator can take it down to play a dropped server.</summary>
    public bool EnLinea { get; set; } = true;

    public ConcurrentDictionary<string, Microsoft.AspNetCore.SignalR.HubCallerContext> Conexiones { get; } = new();

    public Equipo PorToken(string token) =>
        string.IsNullOrEmpty(token) ? null : Equipos.Values.FirstOrDefault(e => e.Parametros.GetValueOrDefault("TokenWeb") == token);

    public Equipo PorCelularOGuid(string clave) =>
        clave == null ? null : Equipos.Values.FirstOrDefault(e => e.GUID == clave || e.Celular == clave);

    /// <summary>A registration: a new phone gets a 4-digit code, its parameters and an SMS with the code.</summary>
    public Equipo Registrar(RegisterDetails datos, string puerto)
    {
        var equipo = Equipos.GetOrAdd(datos.GUID, guid => new Equipo
        {
            GUID = guid,
            Codigo = RandomNumberGenerator.GetInt32(1000, 10000).ToString(),
            Parametros = new()
            {
                ["Permisos"] = "1,3,7,12,15,17,19",
                ["Id"] = Equipos.Count.ToString(),
                ["Sigla"] = "null",
                ["TokenWeb"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
                ["Clave"] = "",
                ["TextoClave"] = ""
            }
        });
        equipo.Nombre = datos.NOMBRE;
        equipo.Apellido = datos.APELLIDO;
        equipo.Compania = datos.COMPANIA;
        equipo.Celular = datos.CELULAR;
        equipo.AppHash = datos.APPHK;
        equipo.Puerto = puerto;
        SmsEnviados.Enqueue(new Sms(equipo.Celular, $"<#> Su código de registración es {equipo.Codigo} {equipo.AppHash}"));
        return equipo;
    }
}

/// <summary>The same scheme as the app's Cryptography: AES, key SHA-256 of the phone's code, IV first, base64.</summary>
public static class Cifrado
{
    public static string Cifrar(string texto, string clave)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(clave));
        aes.GenerateIV();
        return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(texto), aes.IV)).ToArray());
    }

    public static string Descifrar(string texto, string clave)
    {
        try
        {
            var datos = Convert.FromBase64String(texto);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(clave));
            return Encoding.UTF8.GetString(aes.DecryptCbc(datos[16..], datos[..16]));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
