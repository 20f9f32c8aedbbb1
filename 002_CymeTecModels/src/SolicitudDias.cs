/*
 * A day request by one conductor, with start date, motive, state and request date. It also holds
 * the saved days available and a history of earlier requests.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class SolicitudDias
    {
        public int Id { get;set; }
        public DateTime Desde { get;set; }
        public string? Motivo { get; set; }
        public int IdConductor { get;set; }
        public string? NombreConductor { get; set; }
        public int Estado { get; set; }
        /// <summary>
        /// No initializer here, so it stays at default(DateTime), unlike
        /// DiasSolicitados.fechaSolicitud, which defaults to DateTime.Now.
        /// </summary>
        public DateTime fechaSolicitud { get; set; }  
        /// <summary>
        /// Both lists start empty so they can be filled without null checks.
        /// </summary>
        public List<DiaGuardado> Dias { get; set; } = new List<DiaGuardado>();  
        public List<DiasSolicitados> Historico { get; set; } = new List<DiasSolicitados>();

    }
}
