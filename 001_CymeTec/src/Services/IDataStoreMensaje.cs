/*
 * Contract for the messaging channel: initialize and disconnect, read and add messages and AUVs,
 * send text and logs, register, and accept, reject, release or delete AUVs. Changes and activation
 * results reach listeners through the two delegates declared here.
 */
using CymeTec.Models;

namespace CymeTec.Services
{
    public interface IDataStoreMensaje
    {
        /// <summary>
        /// Callers may omit tipo and message when invoking, so handlers receive null for them.
        /// </summary>
        public delegate void MessageHandler(object sender, string tipo = null, Message message = null);
        public delegate void ActivatedHandler(object sender, bool successful);

        event ActivatedHandler Activated;

        event MessageHandler MessagesChange;

        event MessageHandler AuvsChange;

        Task Inicializar();

        Task<IEnumerable<Message>> GetMensajes();

        Task<IEnumerable<AUV>> GetAuvsAsync();
        IEnumerable<AUV> GetAuvs();

        Task Desconectar();

        void BorrarHistorial();

        Task AgregarMensaje(Message msg, bool inicio = false);

        Task AgregarAUV(AUV auv, bool inicio = false, bool recarga = false, int id = 0);

        void EliminarAUV(AUV auv);
        void EliminarAUV(string idAuv);

        Task VerificarMensajesAEnviar();

        void Vincular_Procedimientos();

        Task VerificarAUVs(string auvVigentes);

        void Send(string mensaje);

        Task SendLog(LogData datos);

        Task<bool> Register(RegisterDetails datos);

        void LiberarAUV(AUV auv);
        Task AceptarAUV(AUV auv);
        void RechazarAUV(AUV auv);
        Task MarcarComoLeido(Message msg);
    }
}
