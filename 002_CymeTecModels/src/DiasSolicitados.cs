/*
 * Record of a request made from a start date (Desde) for a Cantidad of days, with a motive, a
 * driver name and an integer state.
 */
using System;

namespace CymeTec.Models
{
    public class DiasSolicitados
    {
        public int Id { get; set; }
        public DateTime Desde { get; set; }
        public int Cantidad { get; set; }
        public string? Motivo { get; set; }
        public string? NombreConductor { get; set; }
        public int Estado { get; set; }
        /// <summary>
        /// Defaults to DateTime.Now in local time, taken when each instance is constructed rather
        /// than when it is saved.
        /// </summary>
        public DateTime fechaSolicitud { get; set; } = DateTime.Now;
    }
}
