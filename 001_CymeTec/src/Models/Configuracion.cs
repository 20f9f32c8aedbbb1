/*
 * Keeps the device settings in MAUI Preferences: each property reads its key with a default on
 * every access and writes straight through, so nothing is cached and values survive restarts. The
 * server URLs are looked up in the loaded app settings under the section that Servidor selects.
 * Some setters raise a static event after storing, with null as sender, so handlers already read
 * the new value. ClearPreferences wipes the store, and SiguienteId changes it on every read.
 */
using Microsoft.Extensions.Configuration;

namespace CymeTec.Models
{
    /// <summary>
    /// Configuración del equipo guardada en Preferences. Los parámetros que envía el servidor de
    /// control, los datos de la cuenta y las preferencias del usuario.
    /// </summary>
    public static class Configuracion
    {
        /// <summary>
        /// Receives the value that was just stored.
        /// </summary>
        public delegate void ChangeStateHandler(int state);

        public static event EventHandler? Permisos_Change;
        public static event EventHandler? CR_Change;
        public static event ChangeStateHandler? ModoChangeState;
        public static event ChangeStateHandler? SendDataChangeState;
        public static event ChangeStateHandler? TestChangeState;

        /// <summary>
        /// Ajustes de la aplicación (appsettings.json), cargados en MauiProgram.
        /// </summary>
        public static IConfiguration? Ajustes { get; set; }

        // Servidor: 0 test, 1 producción.
        public static string? HubURL => Ajustes?[$"Servidores:{Servidor}:HubURL"];
        /// <summary>
        /// With Servidor 1 the key is "Servidores:1:ApiURL"; the result is null while Ajustes is
        /// unset or the key is missing.
        /// </summary>
        public static string? ApiURL => Ajustes?[$"Servidores:{Servidor}:ApiURL"];
        public static string? WebURL => Ajustes?[$"Servidores:{Servidor}:WebURL"];

        /// <summary>
        /// Ruta de las bases locales de la cuenta; {0} es la etiqueta de cada base.
        /// </summary>
        public static string? DBPath => string.IsNullOrEmpty(GUID) ? null : Path.Combine(FileSystem.AppDataDirectory, "{0}" + GUID + ".db");

        /// <summary>
        /// Null until set; DBPath depends on it and stays null while it is null or empty.
        /// </summary>
        public static string? GUID { get => Preferences.Get(nameof(GUID), (string?)null); set => Preferences.Set(nameof(GUID), value); }
        /// <summary>
        /// El código y el código de registración avisan con CR_Change al cambiar, llegue antes el
        /// SMS o el código del servidor.
        /// </summary>
        public static string? Codigo
        {
            get => Preferences.Get(nameof(Codigo), (string?)null);
            set
            {
                // Stored before CR_Change is raised, so a handler reading Codigo sees the new
                // value; the event fires on every set, even when the value is the same.
                Preferences.Set(nameof(Codigo), value);
                CR_Change?.Invoke(null, EventArgs.Empty);
            }
        }

        public static string? CodigoRegistracion
        {
            get => Preferences.Get(nameof(CodigoRegistracion), (string?)null);
            set
            {
                Preferences.Set(nameof(CodigoRegistracion), value);
                CR_Change?.Invoke(null, EventArgs.Empty);
            }
        }

        public static string? Token { get => Preferences.Get(nameof(Token), (string?)null); set => Preferences.Set(nameof(Token), value); }
        public static string? TokenWeb { get => Preferences.Get(nameof(TokenWeb), (string?)null); set => Preferences.Set(nameof(TokenWeb), value); }
        public static string? Password { get => Preferences.Get(nameof(Password), (string?)null); set => Preferences.Set(nameof(Password), value); }
        public static string TextoPassword { get => Preferences.Get(nameof(TextoPassword), string.Empty); set => Preferences.Set(nameof(TextoPassword), value); }
        public static string Nombre { get => Preferences.Get(nameof(Nombre), string.Empty); set => Preferences.Set(nameof(Nombre), value); }
        public static string Apellido { get => Preferences.Get(nameof(Apellido), string.Empty); set => Preferences.Set(nameof(Apellido), value); }
        public static string Celular { get => Preferences.Get(nameof(Celular), string.Empty); set => Preferences.Set(nameof(Celular), value); }
        public static int CompaniaCelular { get => Preferences.Get(nameof(CompaniaCelular), 0); set => Preferences.Set(nameof(CompaniaCelular), value); }
        public static string? FechaRegistracion { get => Preferences.Get(nameof(FechaRegistracion), (string?)null); set => Preferences.Set(nameof(FechaRegistracion), value); }
        public static int Id { get => Preferences.Get(nameof(Id), 0); set => Preferences.Set(nameof(Id), value); }
        public static string Sigla { get => Preferences.Get(nameof(Sigla), string.Empty); set => Preferences.Set(nameof(Sigla), value); }
        public static bool EsGoogle { get => Preferences.Get(nameof(EsGoogle), false); set => Preferences.Set(nameof(EsGoogle), value); }

        public static string Permisos
        {
            get => Preferences.Get(nameof(Permisos), string.Empty);
            set
            {
                // Raised after storing, on every set, also when the value does not change.
                Preferences.Set(nameof(Permisos), value);
                Permisos_Change?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// DateTime.MinValue until a session starts; LoginViewModel sets it to the current time on
        /// each login.
        /// </summary>
        public static DateTime FechaSesion { get => Preferences.Get(nameof(FechaSesion), DateTime.MinValue); set => Preferences.Set(nameof(FechaSesion), value); }
        public static int SesionTimeOut { get => Preferences.Get(nameof(SesionTimeOut), 8); set => Preferences.Set(nameof(SesionTimeOut), value); }

        public static int Servidor
        {
            get => Preferences.Get(nameof(Servidor), 1);
            set
            {
                Preferences.Set(nameof(Servidor), value);
                // The URL properties read Servidor on every access, so by the time this event runs
                // they already point to the new server.
                TestChangeState?.Invoke(value);
            }
        }

        public static int ModoNocturno
        {
            get => Preferences.Get(nameof(ModoNocturno), 0);
            set
            {
                Preferences.Set(nameof(ModoNocturno), value);
                ModoChangeState?.Invoke(value);
            }
        }

        public static int SendData
        {
            get => Preferences.Get(nameof(SendData), 1);
            set
            {
                Preferences.Set(nameof(SendData), value);
                SendDataChangeState?.Invoke(value);
            }
        }

        /// <summary>
        /// Defaults to true; callers pass it as the sound flag of their error windows.
        /// </summary>
        public static bool Sonido { get => Preferences.Get(nameof(Sonido), true); set => Preferences.Set(nameof(Sonido), value); }
        public static bool UsarHuella { get => Preferences.Get(nameof(UsarHuella), false); set => Preferences.Set(nameof(UsarHuella), value); }

        // Parámetros del servidor de control.
        public static int LimiteTexto { get => Preferences.Get(nameof(LimiteTexto), 500); set => Preferences.Set(nameof(LimiteTexto), value); }
        /// <summary>
        /// Each server parameter keeps its default, such as 4 here or 5000 for PositionTimeOut,
        /// until a value is stored.
        /// </summary>
        public static int CalidadPosicion { get => Preferences.Get(nameof(CalidadPosicion), 4); set => Preferences.Set(nameof(CalidadPosicion), value); }
        public static int PositionTimeOut { get => Preferences.Get(nameof(PositionTimeOut), 5000); set => Preferences.Set(nameof(PositionTimeOut), value); }
        public static float DistanciaPoste { get => Preferences.Get(nameof(DistanciaPoste), 1f); set => Preferences.Set(nameof(DistanciaPoste), value); }
        public static float DistanciaMedida { get => Preferences.Get(nameof(DistanciaMedida), 0.05f); set => Preferences.Set(nameof(DistanciaMedida), value); }
        public static int VencimientoCTG { get => Preferences.Get(nameof(VencimientoCTG), 30); set => Preferences.Set(nameof(VencimientoCTG), value); }
        public static int CantidadMensajes { get => Preferences.Get(nameof(CantidadMensajes), 100); set => Preferences.Set(nameof(CantidadMensajes), value); }
        public static int TiempoReenvio { get => Preferences.Get(nameof(TiempoReenvio), 60); set => Preferences.Set(nameof(TiempoReenvio), value); }
        public static int VersionTrazaKm { get => Preferences.Get(nameof(VersionTrazaKm), 0); set => Preferences.Set(nameof(VersionTrazaKm), value); }

        /// <summary>
        /// Próximo id local de mensaje; cada lectura avanza el contador.
        /// </summary>
        public static int SiguienteId
        {
            get
            {
                // The stored counter starts at 0, so the first read returns and stores 1 and the
                // next returns 2. Any read consumes an id, even one whose value is discarded.
                // After ClearPreferences the counter is gone and ids start again at 1.
                int id = Preferences.Get(nameof(SiguienteId), 0) + 1;
                Preferences.Set(nameof(SiguienteId), id);
                return id;
            }
        }

        /// <summary>
        /// Borra la configuración de la cuenta; con todo también las preferencias del equipo
        /// (token, servidor, modo nocturno y sonido).
        /// </summary>
        public static void ClearPreferences(bool todo)
        {
            // Clearing everything also drops Token and the device preferences, so Servidor falls
            // back to 1, ModoNocturno to 0 and Sonido to true.
            if (todo)
            {
                Preferences.Clear();
                return;
            }
            // These four are read before Clear erases them. They are then written back with
            // Preferences.Set rather than through the setters, so TestChangeState and
            // ModoChangeState are not raised.
            var token = Token;
            var servidor = Servidor;
            var modo = ModoNocturno;
            var sonido = Sonido;
            // Everything else returns to its default: GUID, both codes, Password, Permisos,
            // session data, server parameters and the SiguienteId counter. Neither CR_Change nor
            // Permisos_Change is raised.
            Preferences.Clear();
            Preferences.Set(nameof(Token), token);
            Preferences.Set(nameof(Servidor), servidor);
            Preferences.Set(nameof(ModoNocturno), modo);
            Preferences.Set(nameof(Sonido), sonido);
        }
    }
}
