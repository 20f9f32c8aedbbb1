/*
 * Keeps one shared SignalR hub connection for the app and turns server calls into static events.
 * Connect builds the connection on first use through Inicializar, which registers the
 * server-method handlers and the Closed, Reconnecting and Reconnected hooks; it then starts the
 * connection on the UI dispatcher and announces the device GUID. Incoming text and AUV messages
 * are decrypted with Configuracion.Codigo before NewMessageReceived or AUVReceived fire.
 * ReceiveCodigo writes server parameters into Configuracion through UpdateParams on the main
 * thread. Outgoing calls check the static hubConnection first and report results through events or
 * return values; Disconnect stops, disposes and clears the connection so the next Connect rebuilds
 * it.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CymeTec.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Threading.Tasks;

namespace CymeTec.Models
{
    public static class ChatClient
    {
        /// <summary>
        /// Null until Inicializar builds it and again after Disconnect; Connect only calls
        /// Inicializar while this is null, so handlers are registered once per built connection.
        /// </summary>
        private static Microsoft.AspNetCore.SignalR.Client.HubConnection? hubConnection;

        /// <summary>
        /// Makes an overlapping Connect return early; it is set before the start is scheduled and
        /// reset in Connect's finally.
        /// </summary>
        private static bool Corriendo = false;
       
        /// <summary>
        /// All events are raised with a null sender because the class is static.
        /// </summary>
        public static event MessageReceivedHandler? NewMessageReceived;
        public static event MessageReceivedHandler? AUVReceived;
        public static event ActivationHandler? Activated;
        public static event ConnectionHandler? ConnectionChanged;
        public static event AUVHandler? EliminarAUV;
        public static event AUVHandler? AUVVigentes;

        /// <summary>
        /// Both carry the caller's original message, with its unencrypted body, and the caller's
        /// envio time, not the encrypted clone that was actually sent.
        /// </summary>
        public static event SendHandler? SendSuccessful;
        public static event SendHandler? SendFailed;

        public delegate void MessageReceivedHandler(object sender, Message message);
        public delegate void ActivationHandler(object sender, bool successful);
        public delegate void ConnectionHandler(object sender, bool successful, string message);
        /// <summary>
        /// id defaults to 0; AUVVigentes is raised without it, while EliminarAUV passes the
        /// server's id.
        /// </summary>
        public delegate void AUVHandler(object sender, string auvs, int id = 0);
        public delegate void SendHandler(object sender, bool successful, Message message, DateTime envio);

        /// <summary>
        /// In EsGoogle mode this reports true without touching the hub; otherwise it is true only
        /// for an existing connection in the Connected state.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                if (!Configuracion.EsGoogle)
                {
                    if(hubConnection != null)
                    {
                        return hubConnection?.State == HubConnectionState.Connected;
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Read by Disconnect: while true, Disconnect leaves the connection running.
        /// </summary>
        public static bool MantenerConexion { get; set; } = false;

        /// <summary>
        /// With an empty Configuracion.HubURL this returns before building anything, leaving
        /// hubConnection null.
        /// </summary>
        private static void Inicializar()
        {
            if (string.IsNullOrEmpty(Configuracion.HubURL)) return;
             
            hubConnection = new HubConnectionBuilder().WithUrl(Configuracion.HubURL).Build();

            hubConnection.KeepAliveInterval = TimeSpan.FromSeconds(5);

            hubConnection?.On<Message>("ReceiveTextFromControl", (Message message) =>
            {
                // Messages not flagged isEncrypted pass through unchanged; flagged ones get CUERPO
                // replaced in place with the text decrypted using the shared Codigo key.
                if (message.isEncrypted)
                    message.CUERPO = (Cryptography.Decrypt(message.CUERPO, Configuracion.Codigo))!;

                NewMessageReceived?.Invoke(null, message);
            });


            hubConnection?.On<Message>("ReceiveAUVFromControl", (Message message) =>
            {
                if (message.isEncrypted)
                    message.CUERPO = (Cryptography.Decrypt(message.CUERPO, Configuracion.Codigo))!;

                AUVReceived?.Invoke(null, message);
            });

            // Only a codigo that converts to a positive integer applies parametros. A non-numeric
            // value such as "B" makes Convert.ToInt32 throw; the empty catch absorbs that, and the
            // finally block then handles "B" by clearing configuration.
            hubConnection?.On<string, Dictionary<string,string>>("ReceiveCodigo", async (codigo, parametros) =>
            {
                try
                {
                    if (codigo.ToString() != "null" && !string.IsNullOrEmpty(codigo) && Convert.ToInt32(codigo) > 0)
                    {
                        // UpdateParams writes Configuracion and resolves a device service, so it
                        // is moved onto the UI thread when the hub callback arrives on another
                        // thread.
                        if (!MainThread.IsMainThread)
                        {
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                UpdateParams(codigo, parametros);
                            });
                        }
                        else
                        {
                            UpdateParams(codigo, parametros);
                        }                        
                    }
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    if (codigo == "B")
                    {
                        try
                        {
                            App.BorrarConfiguracion(false, false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {

                        // Success needs a non-empty codigo other than "null" and a stored
                        // CodigoRegistracion equal to Configuracion.Codigo. For example, codigo
                        // "0" skips UpdateParams because 0 is not greater than 0, yet still
                        // reports success if both settings already match.
                        bool successful = codigo.ToString() != "null" && !string.IsNullOrEmpty(codigo) && Configuracion.CodigoRegistracion == Configuracion.Codigo;
                        Activated?.Invoke(null, successful);
                    }
                }
            });

            // Raises AUVVigentes only when decryption yields a value, but acknowledges id in
            // either case.
            hubConnection?.On<int, string>("ReceiveAUVVigentesFromControl", async (id, auvVigentes) =>
            {
                string? auvs = Cryptography.Decrypt(auvVigentes, Configuracion.Codigo);
                if (auvs != null)
                {
                    AUVVigentes?.Invoke(null, auvs);
                }

                await SendAck(id);
            });

            hubConnection?.On<int, string>("LiberarAUVFromControl", async (id, auv) =>
            {
                string? auvDeleted = Cryptography.Decrypt(auv, Configuracion.Codigo);
                if (auvDeleted != null)
                {
                    EliminarAUV?.Invoke(null, auvDeleted, id);
                }

                // Builds the same ack payload as SendAck, but invokes it directly on
                // hubConnection.
                var ackmessage = new Message() { ID_MENSAJE = id };
                await hubConnection.InvokeAsync("SendAck", ackmessage);
            });

            // Clears configuration with both flags false, the same call the "B" code makes in
            // ReceiveCodigo; no ack is sent.
            hubConnection?.On("DeleteConfiguration", () => App.BorrarConfiguracion(false, false));

            // The password is replaced unconditionally, while a blank texto keeps the previous
            // TextoPassword; FechaSesion is reset to DateTime.MinValue before the ack.
            hubConnection?.On<int, string, string>("ResetPassword", async (id, password, texto) =>
            {
                Configuracion.Password = password;
                if(!string.IsNullOrEmpty(texto))
                    Configuracion.TextoPassword = texto;

                Configuracion.FechaSesion = DateTime.MinValue;
                await SendAck(id);
            });

            hubConnection?.On<int>("DeleteDatabase", async (id) =>
            {
                // The ack goes out before the local database is cleared, so the server receives it
                // even if LimpiarDatabase throws.
                await SendAck(id);

                try
                {
                    await App.LimpiarDatabase();
                }
                catch (Exception)
                {
                }
            });


            //Request de Configuracion
            hubConnection?.On<int>("ConfigRequest", async (id) =>
            {
                try
                {
                    // Builds a dump of device info and Configuracion values, including Token, GUID
                    // and CODIGO, and sends it through App.SendLog at INFO level. The ack follows
                    // only if building and sending both succeed.
                    string texto = $"Equipo: {Microsoft.Maui.Devices.DeviceInfo.Manufacturer} {Microsoft.Maui.Devices.DeviceInfo.Model}\n" +
                                $"Plataforma: {Microsoft.Maui.Devices.DeviceInfo.Platform}  {Microsoft.Maui.Devices.DeviceInfo.VersionString}\n" +
                                $"Versión: {Microsoft.Maui.ApplicationModel.AppInfo.VersionString}  Build {Microsoft.Maui.ApplicationModel.AppInfo.BuildString}\n\n" +
                                $"ID_USUARIO: {Configuracion.Id} \n" +
                                $"NOMBRE: {Configuracion.Nombre} \n" +
                                $"APELLIDO: {Configuracion.Apellido} \n" +
                                $"COMP.CELULAR: {Configuracion.CompaniaCelular} \n" +
                                $"CELULAR: {Configuracion.Celular} \n" +
                                $"TOKEN: {Configuracion.Token} \n" +
                                $"GUID: {Configuracion.GUID} \n" +
                                $"PERMISOS: {Configuracion.Permisos} \n" +
                                $"CODIGO: {Configuracion.CodigoRegistracion} \n" +
                                $"LimiteTexto: {Configuracion.LimiteTexto} \n" +
                                $"CalidadPosicion: {Configuracion.CalidadPosicion} \n" +
                                $"SesionTimeOut: {Configuracion.SesionTimeOut} \n" +
                                $"PositionTimeOut: {Configuracion.PositionTimeOut} \n" +
                                $"DistanciaPoste: {Configuracion.DistanciaPoste} \n" +
                                $"DistanciaMedida: {Configuracion.DistanciaMedida} \n" +
                                $"VencimientoCTG: {Configuracion.VencimientoCTG} \n" +
                                $"CantidadMensajes: {Configuracion.CantidadMensajes} \n" +
                                $"TiempoReenvio: {Configuracion.TiempoReenvio} \n";

                    await App.SendLog("INFO", "Solicitud de información", "Confguración equipo", texto, false);
                    await SendAck(id);
                }
                catch (Exception)
                {
                }

            });

            //Request de Log
            hubConnection?.On<int>("LogRequest", async (id) =>
            {
                try
                {
                    var logs = await SQLiteMensajeStore.Instance.GetLog();
                    string textoLog = string.Empty;
                    // If reading device info throws, an error entry is appended to logs and the
                    // header may be partly or wholly missing.
                    try
                    {
                        textoLog += $"Equipo: {Microsoft.Maui.Devices.DeviceInfo.Manufacturer} {Microsoft.Maui.Devices.DeviceInfo.Model}\n";
                        textoLog += $"Plataforma: {Microsoft.Maui.Devices.DeviceInfo.Platform}  {Microsoft.Maui.Devices.DeviceInfo.VersionString}\n";
                        textoLog += $"Versión: {Microsoft.Maui.ApplicationModel.AppInfo.VersionString}  Build {Microsoft.Maui.ApplicationModel.AppInfo.BuildString}\n\n";
                    }
                    catch (Exception err)
                    {
                        var logDevices = new Log("SignalR LogRequest", err.Message);
                        logs.Add(logDevices);
                    }

                    foreach (var log in logs)
                    {
                        if (!string.IsNullOrEmpty(textoLog))
                            textoLog += "\n";

                        // Each entry becomes "dd/MM/yyyy HH:mm:ss | funcion | descripcion" in
                        // local time, one per line; the descripcion part is dropped when empty.
                        textoLog += $"{log.fecha.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")} | {log.funcion}{(string.IsNullOrEmpty(log.descripcion) ? "" : " | "+ log.descripcion)}";
                    }                    

                    // With zero stored entries the text ends with "No hay log guardado." after the
                    // header; an error entry added in the catch above counts as an entry.
                    await App.SendLog("INFO", "Solicitud de información", "Log", logs != null && logs.Count == 0 ? textoLog + "No hay log guardado." : textoLog, false);
                    await SendAck(id);
                    
                }
                catch(Exception)
                {

                }
            });

            // These lifecycle hooks only forward state changes to ConnectionChanged.
            if (hubConnection != null)
            {
                hubConnection.Closed += HubConnection_Closed;
                hubConnection.Reconnecting += HubConnection_Reconnecting;
                hubConnection.Reconnected += HubConnection_Reconnected;
            }
        }

        /// <summary>
        /// Acknowledges a server message by id and does nothing when no connection exists.
        /// InvokeAsync waits for the server's completion and throws if the connection is not
        /// active.
        /// </summary>
        public static async Task SendAck(int id)
        {
            var ackMessage = new Message() { ID_MENSAJE = id };
            if(hubConnection != null)
                await hubConnection.InvokeAsync("SendAck", ackMessage);
        }

        /// <summary>
        /// Copies each recognized key from parametros into Configuracion; absent keys leave their
        /// settings unchanged. Numeric values go through Convert, which throws on malformed text
        /// and skips the keys after it. A null or empty dictionary changes nothing, not even
        /// CodigoRegistracion.
        /// </summary>
        public static void UpdateParams(string codigo, Dictionary<string, string>? parametros)
        {
            // Obtengo los parametros enviados
            if (parametros != null && parametros.Count > 0)
            {
                if (parametros.TryGetValue("id_mensaje", out var val))
                {
                    var ackmessage = new Message() { ID_MENSAJE = Convert.ToInt32(val) };
                    // The ack is started without being awaited, so UpdateParams stays synchronous.
                    hubConnection?.InvokeAsync("SendAck", ackmessage);
                }
                // CodigoRegistracion is only filled when empty, so later codes do not overwrite
                // it.
                if (string.IsNullOrEmpty(Configuracion.CodigoRegistracion))
                    Configuracion.CodigoRegistracion = codigo;
                if (parametros.TryGetValue("Permisos", out var permisos))
                {
                    Configuracion.Permisos = permisos.ToString();
                    // New Permisos are passed to the IDevice service from the app's MAUI services
                    // so screenshot locking follows them; if the service cannot be resolved,
                    // nothing happens.
                    var device = App.Current?.Handler?.MauiContext?.Services.GetService<IDevice>();
                    device?.LockScreenshot(Configuracion.Permisos);
                }
                if (parametros.TryGetValue("Id", out var idUsuario))
                    Configuracion.Id = Convert.ToInt32(idUsuario);
                if (parametros.TryGetValue("Sigla", out var sigla))
                {
                    // The literal text "null" is stored as an empty Sigla.
                    Configuracion.Sigla = (string.IsNullOrEmpty(sigla) || sigla == "null") ? string.Empty : sigla;
                }
                if (parametros.TryGetValue("TextoClave", out var textoClave))
                    Configuracion.TextoPassword = textoClave;
                // An empty Clave keeps the current password.
                if (parametros.TryGetValue("Clave", out var clave))
                    if(string.IsNullOrEmpty(clave) == false)
                        Configuracion.Password = clave;
                if (parametros.TryGetValue("TokenWeb", out var tokenWeb))
                    Configuracion.TokenWeb = tokenWeb;
                if (parametros.TryGetValue("LimiteTexto", out var limiteTexto))
                    Configuracion.LimiteTexto = Convert.ToInt32(limiteTexto);
                if (parametros.TryGetValue("CalidadPosicion", out var calidadPosicion))
                    Configuracion.CalidadPosicion = Convert.ToInt32(calidadPosicion);
                if (parametros.TryGetValue("SesionTimeOut", out var sesionTimeOut))
                    Configuracion.SesionTimeOut = Convert.ToInt32(sesionTimeOut);
                if (parametros.TryGetValue("PositionTimeOut", out var positionTimeOut))
                    Configuracion.PositionTimeOut = Convert.ToInt32(positionTimeOut);
                // Distances are parsed as float using the current culture's number format; the
                // other numeric settings are parsed as int, where for example
                // Convert.ToInt32("12.5") throws.
                if (parametros.TryGetValue("DistanciaPoste", out var distanciaPoste))
                    Configuracion.DistanciaPoste = Convert.ToSingle(distanciaPoste);
                if (parametros.TryGetValue("DistanciaMedida", out var distanciaMedida))
                    Configuracion.DistanciaMedida = Convert.ToSingle(distanciaMedida);
                if (parametros.TryGetValue("VencimientoCTG", out var vencimientoCTG))
                    Configuracion.VencimientoCTG = Convert.ToInt32(vencimientoCTG);
                if (parametros.TryGetValue("CantidadMensajes", out var cantidadMensajes))
                    Configuracion.CantidadMensajes = Convert.ToInt32(cantidadMensajes);
                if (parametros.TryGetValue("TiempoReenvio", out var tiempoReenvio))
                    Configuracion.TiempoReenvio = Convert.ToInt32(tiempoReenvio);                
            }
        }

        private static async Task HubConnection_Reconnecting(Exception? arg)
        {
            // State is read when the event fires, so this passes the current state along with the
            // error text, or an empty string when there is no exception.
            ConnectionChanged?.Invoke(null, hubConnection?.State == HubConnectionState.Connected, arg == null ? string.Empty : arg.Message);
        }

        private static async Task HubConnection_Reconnected(string? arg)
        {
            // arg is the new connection id, passed on as the message text.
            ConnectionChanged?.Invoke(null, hubConnection?.State == HubConnectionState.Connected, arg == null ? string.Empty : arg);
        }

        private static async Task HubConnection_Closed(Exception? arg)
        {
            // Always reports false; a close without an exception gives an empty message.
            ConnectionChanged?.Invoke(null, false, arg == null ? string.Empty : arg.Message);
        }

        /// <summary>
        /// Returns early when there is no main page, the GUID is empty, an existing connection is
        /// not Disconnected, or another run is in progress. StartAsync is queued on the UI
        /// dispatcher and not awaited here, so this finally, including its SendGUID call, can run
        /// before the start finishes. The dispatched code waits 500 ms, raises ConnectionChanged
        /// and sends the GUID again.
        /// </summary>
        public static async Task Connect()
        {
            if (App.Current?.MainPage is null || string.IsNullOrEmpty(Configuracion.GUID))
                return;

            if(hubConnection != null)
                if (hubConnection?.State != HubConnectionState.Disconnected)
                    return;
            
            if (Corriendo == true)
                return;

            if (hubConnection == null)
                Inicializar();            

            try
            {
                Corriendo = true;
                // Without internet access the start is skipped and subscribers get a failed
                // ConnectionChanged right away.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Run(() =>
                    {
                        App.Current?.Dispatcher.Dispatch(async () =>
                        {
                            bool success = true;
                            try
                            {
                                await hubConnection.StartAsync();
                            }
                            catch (Exception)
                            {                          
                                success = false;
                            }
                            finally
                            {
                                await Task.Delay(500);
                                ConnectionChanged?.Invoke(null, success, success ? "Connection successful." : "Connection failed.");
                                await SendGUID().ConfigureAwait(false);
                            }
                        });
                    });
                }
                else
                {
                    ConnectionChanged?.Invoke(null, false, "Connection failed.");
                }
            }
            catch (Exception ex)
            {
                ConnectionChanged?.Invoke(null, false, ex.Message);
            }            
            finally {
                await SendGUID().ConfigureAwait(false);
                Corriendo = false;
            }        
        }

        public static async Task Disconnect()
        {
            // Only a Connected connection is torn down, and only when MantenerConexion is false;
            // connections in other states are left alone. Clearing the field makes the next
            // Connect register fresh handlers through Inicializar.
            if (hubConnection?.State == HubConnectionState.Connected && MantenerConexion == false)
            {
                await hubConnection.StopAsync();
                await hubConnection.DisposeAsync();
                hubConnection = null;
            }
        }

        /// <summary>
        /// Does the same as MarcarComoLeido, but takes an int id and turns it into text before
        /// encrypting it.
        /// </summary>
        private static async Task MarkAsRead(int ID)
        {
            try
            {
                if (hubConnection != null)
                {
                    if (hubConnection?.State == HubConnectionState.Connected)
                    {
                        await hubConnection.InvokeAsync("MarcarComoLeido", Cryptography.Encrypt(ID.ToString(), Configuracion.Codigo));
                    }
                 }
            }
            catch (Exception)
            {
            }
        }


        public static async Task SendMessage(Message message, DateTime envio)
        {
            // Encrypting a clone keeps the caller's message body in plain text; a message already
            // flagged as encrypted is sent as is.
            var mensaje = message.Clone();

            if (!mensaje.isEncrypted)
            {
                mensaje.CUERPO = Cryptography.Encrypt(message.CUERPO, Configuracion.Codigo)!;
                mensaje.isEncrypted = true;
            }

            // A true server result raises SendSuccessful. A false result, a missing connection, a
            // state other than Connected or a thrown exception raises SendFailed.
            try
            {
                if (hubConnection != null)
                {
                    if (hubConnection?.State == HubConnectionState.Connected)
                    {
                        if (await hubConnection.InvokeAsync<bool>("SendTextToControl", mensaje))
                        {
                            SendSuccessful?.Invoke(null, true, message, envio);
                        }
                        else
                        {
                            SendFailed?.Invoke(null, false, message, envio);
                        }
                    }
                    else
                    {
                        SendFailed?.Invoke(null, false, message, envio);
                    }
                }
                else 
                    SendFailed?.Invoke(null, false, message, envio);
            }
            catch (Exception)
            {
                SendFailed?.Invoke(null, false, message, envio);
            }
        }

        /// <summary>
        /// In EsGoogle mode no hub call is made and Permisos is set locally. Otherwise GUID, Token
        /// and the app version and build go to UpdateGUID, and failures are ignored, for example
        /// when the connection has not started yet.
        /// </summary>
        private static async Task SendGUID()
        {
            if (Configuracion.EsGoogle)
            {
                Configuracion.Permisos = "10,11";
            }
            else
            {
                try
                {
                    if (hubConnection != null)
                        await hubConnection.InvokeAsync("UpdateGUID", Configuracion.GUID, Configuracion.Token, Microsoft.Maui.ApplicationModel.AppInfo.VersionString, Microsoft.Maui.ApplicationModel.AppInfo.BuildString);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Returns true only when the invocation completed on a Connected hub; no connection,
        /// another state or an exception all give false.
        /// </summary>
        public static async Task<bool> SendLog(string guid, string user, string level, string source, string message, string stackTrace)
        {
            bool valor = false;
            try
            {
                if (hubConnection != null)
                {
                    if (hubConnection.State == HubConnectionState.Connected)
                    {
                        await hubConnection.InvokeAsync("SendLog", guid, user, level, source, message, stackTrace);
                        valor = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return valor;
        }

        /// <summary>
        /// Encrypts the text id with Configuracion.Codigo before sending; nothing is sent unless
        /// the hub is Connected.
        /// </summary>
        public static async Task MarcarComoLeido(string idMsg)
        {
            try
            {
                if (hubConnection != null)
                {
                    if (hubConnection.State == HubConnectionState.Connected)
                    {
                        await hubConnection.InvokeAsync("MarcarComoLeido", Cryptography.Encrypt(idMsg, Configuracion.Codigo));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acknowledges with the caller's whole Message, unlike SendAck, which sends a new one
        /// holding only ID_MENSAJE. The state is not checked here, so InvokeAsync throws to the
        /// caller when the connection is not active.
        /// </summary>
        public static async Task EnviarRecibido(Message message)
        {
            if (hubConnection != null)
                await hubConnection.InvokeAsync("SendAck", message);
        }


    }
}
