/*
 * Keeps the chat's in-memory message list and AUV list in one shared instance, mirrors changes to
 * SQLiteMensajeStore, and raises MessagesChange, AuvsChange and Activated so the pages can
 * refresh. Outgoing messages from Send, AceptarAUV, LiberarAUV and RechazarAUV are added to
 * Mensajes and then enqueued in mensajesAEnviar. The Enqueued handler starts
 * VerificarMensajesAEnviar, and the queue head leaves only when ChatClient reports success or the
 * message expires, so enviandoMsj keeps one send in flight. Incoming messages and AUVs reach
 * AgregarMensaje and AgregarAUV through the ChatClient handlers hooked by Vincular_Procedimientos,
 * while Inicializar wires connection events and connects. After each change the unread and pending
 * counters are recomputed from the lists.
 */
using CymeTec.Models;
using CymeTec.Pages;

namespace CymeTec.Services
{
    public class DataStoreMensaje : IDataStoreMensaje
    {
        private static DataStoreMensaje _instance;
        /// <summary>
        /// Created on first read, so every caller shares the same lists, queues and flags.
        /// </summary>
        public static DataStoreMensaje Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataStoreMensaje();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Read by the pages and changed in place; the public Get methods hand out this same list.
        /// </summary>
        public readonly List<Message> Mensajes = new();
        public readonly List<AUV> Auvs = new();
        /// <summary>
        /// Logs waiting to go out; a log whose send fails goes back to the tail.
        /// </summary>
        private readonly Lista<LogData> logsAEnviar = new();
        /// <summary>
        /// The head is the message being sent and stays at the front until SignalR_SendSuccessful
        /// or an expiry dequeues it.
        /// </summary>
        private readonly Lista<Message> mensajesAEnviar = new();
        /// <summary>
        /// True while the head's send awaits its outcome; it stops VerificarMensajesAEnviar from
        /// starting a second send.
        /// </summary>
        private bool enviandoMsj;
        /// <summary>
        /// Set when the head was dropped for expiry; the next Enqueued event then restarts sending
        /// even if enviandoMsj is still true, and clears it.
        /// </summary>
        private bool expiradoMsj;

        public event IDataStoreMensaje.ActivatedHandler Activated;
        public event IDataStoreMensaje.MessageHandler MessagesChange;
        public event IDataStoreMensaje.MessageHandler AuvsChange;

        /// <summary>
        /// Count of "S" messages whose FECHA_LECTURA formats as "010101", which an unset DateTime
        /// (0001-01-01) does.
        /// </summary>
        public int MensajesSinLeer { get; set; }
        public int AuvsAAceptar { get; set; }
        public int LastVisible { get; set; }

        /// <summary>
        /// With TiempoReenvio 60, a message created 90 seconds ago is expired and one created 30
        /// seconds ago is not.
        /// </summary>
        private static bool MensajeExpirado(DateTime envio)
        {
            return envio.AddSeconds(Configuracion.TiempoReenvio) < DateTime.Now;
        }

        /// <summary>
        /// Inserts or replaces an AUV by IdAUV. inicio skips the store write and the sound, recarga
        /// keeps the incoming Estado, and id &gt; 0 marks a server delivery that prunes and is
        /// acknowledged.
        /// </summary>
        public async Task AgregarAUV(AUV? auv, bool inicio = false, bool recarga = false, int id = 0)
        {
            try
            {
                // A null auv throws here, and the catch ends the call without raising AuvsChange.
                AUV? existe = Auvs.FirstOrDefault(x => x.IdAUV == auv.IdAUV);
                if (existe == null)
                {
                    if (!recarga)
                    {
                        auv.Estado = 0;
                    }

                    // A new AUV gets Estado 0 unless listado[24].habilitado, which sets 1 even
                    // when recarga is true.
                    if (auv.listado[24].habilitado)
                    {
                        auv.Estado = 1;
                    }

                    Auvs.Add(auv);
                    if (!inicio)
                    {
                        await SQLiteMensajeStore.Instance.AddAuvAsync(auv.IdAUV, auv.auvTexto, auv.Estado).ConfigureAwait(false);
                    }

                    if (!inicio && !recarga)
                    {
                        App.PlaySound();
                    }
                }
                else
                {
                    if (!recarga)
                    {
                        // The existing Estado is kept, so a resent AUV does not lose its
                        // acceptance.
                        auv.Estado = existe.Estado;
                    }

                    // The new object replaces the old one, which moves it to the end of the list.
                    Auvs.Remove(existe);
                    Auvs.Add(auv);
                    if (!inicio)
                    {
                        await SQLiteMensajeStore.Instance.UpdateAuvAsync(auv.IdAUV, auv.auvTexto, auv.Estado).ConfigureAwait(false);
                    }
                }

                // An AUV that arrives from the server (id > 0) prunes those not listed in its
                // AUVVigentes; an acceptance or the start-up reload prunes nothing.
                if (id > 0)
                {
                    await VerificarAUVs(auv.AUVVigentes);
                }

                AuvsAAceptar = Auvs.Where(x => x.Estado == 0).Count();
                MensajesSinLeer = Mensajes.Where(x => x.DIRECCION == "S" && x.FECHA_LECTURA.ToString("yyMMdd") == "010101").Count();

                // The acknowledgement goes only after the local update and pruning, and only for
                // server-delivered AUVs.
                if (id > 0)
                {
                    await ChatClient.SendAck(id);
                }

                AuvsChange?.Invoke(this, null);
            }
            catch (Exception ex)
            {
            }
        }

        public void FinCargaMensajes()
        {
            MessagesChange?.Invoke(this, "CC");
        }

        /// <summary>
        /// Merges a message into Mensajes. Outgoing ("E") messages match on ID_MENSAJE_MOBILE and
        /// incoming ("S") ones on ID_MENSAJE. The finally block runs even after an exception: it
        /// recounts unread messages and, outside start-up, raises "AM" and acknowledges ID_MENSAJE.
        /// </summary>
        public async Task AgregarMensaje(Message? msg, bool inicio = false)
        {
            try
            {
                try
                {
                    if (inicio)
                    {
                        // At start-up, an unsent outgoing type-20 message older than TiempoReenvio
                        // is marked 4, as the send-expiry paths do.
                        if (msg.ESTADO < 2 && msg.DIRECCION == "E" && msg.ID_TIPO_MENSAJE == 20 && MensajeExpirado(msg.FECHA_ALTA))
                        {
                            msg.ESTADO = 4;
                        }
                    }

                    if (msg.ID_MENSAJE_MOBILE == 0 && msg.DIRECCION == "E")
                    {
                        // The key is assigned before the lookup below, so a new local message is
                        // matched by its own new id.
                        msg.ID_MENSAJE_MOBILE = Configuracion.SiguienteId;
                    }

                    Message? existe = Mensajes.FirstOrDefault(x => (msg.DIRECCION == "E" && x.ID_MENSAJE_MOBILE == msg.ID_MENSAJE_MOBILE) || (msg.DIRECCION == "S" && x.ID_MENSAJE == msg.ID_MENSAJE));

                    if (existe != null)
                    {
                        // A state never moves backwards: if the stored message has ESTADO 2, a
                        // repeat with ESTADO 1 is ignored.
                        if (existe.ESTADO <= msg.ESTADO)
                        {
                            var indice = Mensajes.IndexOf(existe);

                            // An encrypted incoming body does not replace the stored body.
                            if (!msg.isEncrypted) existe.CUERPO = msg.CUERPO;
                            existe.ESTADO = msg.ESTADO;
                            existe.ID_MENSAJE = msg.ID_MENSAJE;
                            // An unset read date does not erase one already recorded.
                            if (msg.FECHA_LECTURA.ToString("yyMMdd") != "010101")
                            {
                                existe.FECHA_LECTURA = msg.FECHA_LECTURA;
                            }
                            if (!inicio)
                            {
                                // Not awaited, so the save runs on while the list is updated.
                                _ = SQLiteMensajeStore.Instance.SaveMessageAsync(existe).ConfigureAwait(false);
                            }
                            Mensajes[indice] = existe;
                        }
                    }
                    else
                    {
                        if (msg.ESTADO <= 3 && msg.DIRECCION == "S")
                        {
                            // A new incoming message is stored with ESTADO 3 even during start-up;
                            // outside start-up it is saved again below, and EnviarRecibido goes
                            // out only if that save returns true.
                            msg.ESTADO = 3;
                            _ = SQLiteMensajeStore.Instance.SaveMessageAsync(msg).ConfigureAwait(false);
                        }

                        Mensajes.Add(msg);

                        if (!inicio)
                        {
                            if (await SQLiteMensajeStore.Instance.SaveMessageAsync(msg).ConfigureAwait(false))
                            {
                                await ChatClient.EnviarRecibido(msg);
                            }

                            // The sound plays only for incoming messages, with sound enabled, when
                            // the messaging page is not showing.
                            if (msg.DIRECCION == "S" && Configuracion.Sonido && Shell.Current.CurrentPage is not MensajeriaPage)
                            {
                                App.PlaySound();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            finally
            {
                MensajesSinLeer = Mensajes.Where(x => x.DIRECCION == "S" && x.FECHA_LECTURA.ToString("yyMMdd") == "010101").Count();

                if (!inicio)
                {
                    MessagesChange?.Invoke(this, "AM", msg);

                    // Every call outside start-up acknowledges msg.ID_MENSAJE, whatever its
                    // direction.
                    await ChatClient.SendAck(msg.ID_MENSAJE);
                }
            }
        }

        /// <summary>
        /// Clears only the in-memory list and counter; the shown code does not touch the store.
        /// </summary>
        public void BorrarHistorial()
        {
            try
            {
                Mensajes.Clear();
                MensajesSinLeer = 0;
                MessagesChange?.Invoke(this, "C");
            }
            catch (Exception ex)
            {
            }
        }

        public async Task Desconectar()
        {
            // Cleared first so that SignalR_ConnectionChanged does not reconnect after this
            // disconnect.
            ChatClient.MantenerConexion = false;
            await ChatClient.Disconnect();
        }

        public void EliminarAUV(AUV auv)
        {
            Auvs.Remove(auv);
            _ = SQLiteMensajeStore.Instance.DeleteAuvAsync(auv.IdAUV).ConfigureAwait(false);
            AuvsAAceptar = Auvs.Where(x => x.Estado == 0).Count();
            AuvsChange?.Invoke(this, null);
        }

        public void EliminarAUV(string idAuv)
        {
            // A non-numeric id makes Convert.ToInt32 throw out of this method; an id not in the
            // list still raises AuvsChange.
            AUV? auv = Auvs.FirstOrDefault(x => x.IdAUV == Convert.ToInt32(idAuv));
            if (auv != null)
            {
                Auvs.Remove(auv);
                _ = SQLiteMensajeStore.Instance.DeleteAuvAsync(Convert.ToInt64(idAuv)).ConfigureAwait(false);
            }
            AuvsAAceptar = Auvs.Where(x => x.Estado == 0).Count();
            AuvsChange?.Invoke(this, null);
        }

        /// <summary>
        /// Sends the queue head when no send is in flight. An expired type-20 head is dropped as
        /// ESTADO 4 instead, and the next message waits for another Enqueued event or a reconnect.
        /// On an exception the flag is reset so a later call retries the same head.
        /// </summary>
        public async Task VerificarMensajesAEnviar()
        {
            try
            {
                if (!enviandoMsj && mensajesAEnviar.Count > 0)
                {
                    enviandoMsj = true;
                    Message? msg = mensajesAEnviar.Peek();
                    if (MensajeExpirado(msg.FECHA_ALTA) && msg.ID_TIPO_MENSAJE == 20)
                    {
                        expiradoMsj = true;
                        mensajesAEnviar.Dequeue();
                        msg.ESTADO = 4;
                        msg.auv = null;
                        // AgregarMensaje runs without awaiting, synchronously up to its first
                        // await.
                        AgregarMensaje(msg);
                        enviandoMsj = false;
                    }
                    else
                    {
                        // The outcome arrives later through SignalR_SendSuccessful or
                        // SignalR_SendFailed, which clear enviandoMsj.
                        await ChatClient.SendMessage(msg, msg.FECHA_ALTA);
                    }
                }
            }
            catch (Exception ex)
            {
                enviandoMsj = false;
            }
        }

        /// <summary>
        /// Sends at most one log per call; a false result moves it to the tail for a later call.
        /// </summary>
        public async Task VerificarLogsAEnviar()
        {
            try
            {
                if (logsAEnviar.Count > 0)
                {
                    LogData datos = logsAEnviar.Dequeue();
                    if (!await ChatClient.SendLog(Configuracion.GUID, $"{Configuracion.Apellido}, {Configuracion.Nombre}", datos.level, datos.source, datos.message, datos.stackTrace).ConfigureAwait(false))
                    {
                        logsAEnviar.Enqueue(datos);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public async Task<IEnumerable<AUV>> GetAuvsAsync()
        {
            // Returns the live list, so enumerating it while another call adds or removes items
            // throws InvalidOperationException.
            return await Task.FromResult(Auvs);
        }

        public IEnumerable<AUV> GetAuvs()
        {
            return Auvs;
        }

        public async Task<IEnumerable<Message>> GetMensajes()
        {
            return await Task.FromResult(Mensajes);
        }

        public async Task Inicializar()
        {
            try
            {
                // Removing the handlers before adding them keeps repeated calls from hooking them
                // twice.
                ChatClient.ConnectionChanged -= SignalR_ConnectionChanged;
                ChatClient.Activated -= SignalR_ActivatedChanged;
            }
            catch (Exception ex)
            {
            }
            ChatClient.ConnectionChanged += SignalR_ConnectionChanged;
            ChatClient.Activated += SignalR_ActivatedChanged;

            if (Configuracion.Token == null)
            {
                await App.GetToken();
            }

            if (!ChatClient.IsConnected)
            {
                ChatClient.MantenerConexion = true;
                await ChatClient.Connect();
            }
            else
            {
                // Already connected means no ConnectionChanged will fire, so Activated is raised
                // here.
                Activated?.Invoke(this, true);
            }

            // Messages queued before this call leave the queue but stay in Mensajes.
            mensajesAEnviar.Clear();
        }

        /// <summary>
        /// Acts only on incoming messages with ESTADO up to 3 that are not yet read. The counter is
        /// recomputed before the save, "ML" is raised only if the save returns true, and the server
        /// is told either way.
        /// </summary>
        public async Task MarcarComoLeido(Message msg)
        {
            if (msg.ESTADO <= 3 && msg.DIRECCION == "S")
            {
                if (msg.FECHA_LECTURA.ToString("yyMMdd") == "010101")
                {
                    msg.ESTADO = 3;
                    msg.FECHA_LECTURA = DateTime.Now;

                    MensajesSinLeer = Mensajes.Where(x => x.DIRECCION == "S" && x.FECHA_LECTURA.ToString("yyMMdd") == "010101").Count();

                    if (await SQLiteMensajeStore.Instance.SaveMessageAsync(msg).ConfigureAwait(false))
                    {
                        MessagesChange?.Invoke(this, "ML", msg);
                    }

                    await ChatClient.MarcarComoLeido(msg.ID_MENSAJE.ToString());
                }
            }
        }

        public async Task AceptarAUV(AUV? auv)
        {
            auv.Estado = 1;
            // id defaults to 0, so this update writes the store but neither prunes nor
            // acknowledges.
            await AgregarAUV(auv);

            Message msg = new()
            {
                ID_TIPO_MENSAJE = 20,
                FECHA_ALTA = DateTime.Now,
                CUERPO = "AUV " + auv.IdAUV.ToString() + " aceptada",
                ESTADO = 1,
                DIRECCION = "E",
                isEncrypted = false,
                auv = null
            };
            await AgregarMensaje(msg);
            mensajesAEnviar.Enqueue(msg);
        }

        public void LiberarAUV(AUV? auv)
        {
            EliminarAUV(auv);

            Message msg = new()
            {
                ID_TIPO_MENSAJE = 20,
                FECHA_ALTA = DateTime.Now,
                CUERPO = "AUV " + auv.IdAUV.ToString() + " liberada",
                ESTADO = 1,
                DIRECCION = "E",
                isEncrypted = false,
                auv = null
            };

            // Because AgregarMensaje runs synchronously until the store save, the message is
            // already in Mensajes with its mobile id when it is enqueued.
            AgregarMensaje(msg);
            mensajesAEnviar.Enqueue(msg);
        }

        public void RechazarAUV(AUV? auv)
        {
            EliminarAUV(auv);

            Message msg = new()
            {
                ID_TIPO_MENSAJE = 20,
                FECHA_ALTA = DateTime.Now,
                CUERPO = "AUV " + auv.IdAUV.ToString() + " rechazada",
                ESTADO = 1,
                DIRECCION = "E",
                isEncrypted = false,
                auv = null
            };

            AgregarMensaje(msg);
            mensajesAEnviar.Enqueue(msg);
        }

        public async Task<bool> Register(RegisterDetails datos)
        {
            // Posts the serialized details to "Equipo/AgregarEquipo" and returns ApiHelper's
            // result.
            return await Helpers.ApiHelper.Instance.ExecuteNonQuery("Equipo/AgregarEquipo", "POST", System.Text.Json.JsonSerializer.Serialize(datos));
        }

        public void Send(string mensaje)
        {
            Message msg = new()
            {
                ID_TIPO_MENSAJE = 20,
                FECHA_ALTA = DateTime.Now,
                CUERPO = mensaje,
                ESTADO = 1,
                DIRECCION = "E",
                isEncrypted = false,
                auv = null
            };

            AgregarMensaje(msg);
            mensajesAEnviar.Enqueue(msg);
        }

        public async Task SendLog(LogData datos)
        {
            logsAEnviar.Enqueue(datos);
            await VerificarLogsAEnviar();
        }

        /// <summary>
        /// Keeps the AUVs whose whole id is one of the comma-separated ids of auvVigentes.
        /// auvVigentes null throws and is swallowed.
        /// </summary>
        public async Task VerificarAUVs(string auvVigentes)
        {
            try
            {
                foreach (AUV auv in Auvs.ToList())
                {
                    // With auvVigentes "3, 17", AUV 17 stays because " 17" trims to "17", while
                    // AUVs 1 and 7 are removed.
                    if (!auvVigentes.Split(',').Any(x => x.Trim() == auv.IdAUV.ToString()))
                    {
                        Auvs.Remove(auv);
                        await SQLiteMensajeStore.Instance.DeleteAuvAsync(auv.IdAUV).ConfigureAwait(false);
                    }
                }

                // Raised even when nothing was removed.
                AuvsChange?.Invoke(this, null);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each call adds the handlers again, so a second call would run every handler twice per
        /// event.
        /// </summary>
        public void Vincular_Procedimientos()
        {
            ChatClient.NewMessageReceived += SignalR_MessageReceived;
            ChatClient.AUVReceived += SignalR_AUVReceived;
            ChatClient.SendSuccessful += SignalR_SendSuccessful;
            ChatClient.SendFailed += SignalR_SendFailed;
            ChatClient.AUVVigentes += ChatClient_AUVVigentes;
            ChatClient.EliminarAUV += ChatClient_EliminarAUV;

            mensajesAEnviar.Enqueued += MensajesAEnviar_Enqueued;
        }

        private void ChatClient_EliminarAUV(object sender, string auvs, int id = 0)
        {
            // Not awaited beyond this line, so the acknowledgement follows the in-memory removal.
            EliminarAUV(auvs);
            if (id > 0)
            {
                ChatClient.SendAck(id);
            }
        }

        private void ChatClient_AUVVigentes(object sender, string auvs, int id = 0)
        {
            // VerificarAUVs is not awaited, so the acknowledgement may go out while its store
            // deletes still run.
            VerificarAUVs(auvs);
            if (id > 0)
            {
                ChatClient.SendAck(id);
            }
        }

        private void MensajesAEnviar_Enqueued(object? sender, EventArgs e)
        {
            // Starts a send when none is in flight or when the last head was dropped for expiry.
            if (!enviandoMsj || expiradoMsj)
            {
                expiradoMsj = false;
                VerificarMensajesAEnviar();
            }
        }

        private void SignalR_MessageReceived(object? sender, Message message)
        {
            AgregarMensaje(message);
        }

        private void SignalR_AUVReceived(object? sender, Message message)
        {
            // The AUV is built from the body, and ID_MENSAJE is passed as id so the AUV prunes and
            // is acknowledged.
            AgregarAUV(new AUV(message.CUERPO), false, false, message.ID_MENSAJE);
        }

        private void SignalR_ActivatedChanged(object sender, bool success)
        {
            Activated?.Invoke(sender, success);
        }

        private async void SignalR_ConnectionChanged(object sender, bool success, string message)
        {
            // With MantenerConexion set, a failure waits 5 seconds and reconnects before Activated
            // is raised.
            if (!success && ChatClient.MantenerConexion)
            {
                await Task.Delay(5000);
                await ChatClient.Connect();
            }
            Activated?.Invoke(sender, success);

            // Queued messages and logs are flushed only when a registration code is set and equals
            // Configuracion.Codigo; both calls are started without awaiting.
            if (success && !string.IsNullOrEmpty(Configuracion.CodigoRegistracion) && Configuracion.Codigo == Configuracion.CodigoRegistracion)
            {
                try
                {
                    VerificarMensajesAEnviar();
                    VerificarLogsAEnviar();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Marks the head sent: ESTADO 2 updates the listed copy, matched by mobile id, because 2
        /// is at least its stored 1. The next queued message waits for another trigger.
        /// </summary>
        private void SignalR_SendSuccessful(object sender, bool successful, Message message, DateTime envio)
        {
            enviandoMsj = false;
            mensajesAEnviar.Dequeue();
            message.ESTADO = 2;
            AgregarMensaje(message);
        }

        private void SignalR_SendFailed(object sender, bool successful, Message message, DateTime envio)
        {
            // Unlike VerificarMensajesAEnviar, this expiry check applies to any message type; a
            // message not yet expired stays at the head for the next attempt.
            if (MensajeExpirado(envio))
            {
                enviandoMsj = false;
                mensajesAEnviar.Dequeue();
                message.ESTADO = 4;
                message.auv = null;
                AgregarMensaje(message);
            }
            else
            {
                enviandoMsj = false;
            }
        }
    }
}
