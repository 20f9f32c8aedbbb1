/*
 * Record of a request for an Elemento, with group, description, date, motive, observation and
 * state.
 */
using System;

namespace CymeTec.Models
{
    public class SolicitudElemento
    {
        /// <summary>
        /// This Id is a nullable string, while the referenced IdElemento is an int.
        /// </summary>
        public  string? Id { get; set; }
        public int IdElemento { get; set; }
        public  string? Grupo { get; set; } 
        public string? Descripcion { get; set; }
        public DateTime Fecha { get; set; }    
        public string? Motivo { get; set; }
        public string? Observacion { get; set; }
        public int Estado { get; set; }
    }
}
