/*
 * Model of a message with identifiers, type, encryption flag, body, state, direction and three
 * timestamps. MessageDetails extends it with device, token, user and sending fields.
 */
using System;

namespace CymeTec.Models
{
    public class Message
    {
        public int ID_MENSAJE { get; set; }
        public int ID_MENSAJE_MOBILE { get; set; }
        public int ID_TIPO_MENSAJE { get; set; }
        public bool isEncrypted { get; set; }
        public string? CUERPO { get; set; }
        public int ESTADO { get; set; }
        public string? DIRECCION { get; set; }
        public DateTime FECHA_ALTA { get; set; }
        public DateTime FECHA_ENVIO { get; set; }
        public DateTime FECHA_LECTURA { get; set; }
        public AUVTable? auv { get; set; }


        /// <summary>
        /// Copies the field values into a new Message. The body string and the auv reference are
        /// shared with the original, not duplicated. Called on a MessageDetails, it still returns a
        /// base Message, so ID_EQUIPO, TOKEN, isSend and the other derived fields are not carried
        /// over.
        /// </summary>
        public Message Clone()
        {
            Message clon = new Message()
            {
                ID_MENSAJE = this.ID_MENSAJE,
                ID_MENSAJE_MOBILE = this.ID_MENSAJE_MOBILE,
                ID_TIPO_MENSAJE = this.ID_TIPO_MENSAJE,
                isEncrypted = this.isEncrypted,
                CUERPO = this.CUERPO,
                ESTADO = this.ESTADO,
                DIRECCION = this.DIRECCION,
                FECHA_ALTA = this.FECHA_ALTA,
                FECHA_ENVIO = this.FECHA_ENVIO,
                FECHA_LECTURA = this.FECHA_LECTURA,
                auv = this.auv
            };
            return clon;
        }



    }

    /// <summary>
    /// Adds device id, token, creating and reading users, an application message id, type, NP and
    /// an isSend flag on top of Message.
    /// </summary>
    public class MessageDetails : Message
    {
        public int ID_EQUIPO { get; set; }
        public string? TOKEN { get; set; }
        public int USUARIO_ALTA { get; set; }
        public int USUARIO_LECTURA { get; set; }
        public int ID_MENSAJE_Aplicacion { get; set; }
        public int TIPO { get; set; }
        public int NP { get; set; }
        public bool isSend { get; set; }
    }
}
