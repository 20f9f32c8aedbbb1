/*
 * Flat record of one conductor row, with ordering, base, residence, group, rest-day, service and
 * shift fields. Most date and time values (FECHA_DISPONIBILIDAD, FECHA_FRANCO, INICIO, FIN) are
 * kept as strings, so any parsing or formatting happens outside this type.
 */
using System;

namespace CymeTec.Models
{
    public class Conductor
    {
        public int ORDEN { get; set; }
        public int ID_CONDUCTOR { get; set; }
        public string? BASE_OPERATIVA { get; set; }
        public string? RESIDENCIA { get; set; }
        public string? GRUPO_CONDUCTOR { get; set; }
        public int NRO_DESCANSOS_FUERA { get; set; }
        public string? FECHA_DISPONIBILIDAD { get; set; }
        public string? CONDUCTOR { get; set; }
        public string? CATEGORIA { get; set; }
        public string? FECHA_FRANCO { get; set; }
        public string? FRANCO_TIPO { get; set; }
        public string? COD_SERVICIO { get; set; }
        public string? ORIGEN { get; set; }
        public string? DESTINO { get; set; }
        public string? INICIO { get; set; }
        public string? FIN { get; set; }
        public int HORAS_JORNADA { get; set; }
        public bool NEGRITA { get; set; }
        public int RESIDENCIA_ORIGEN { get; set; }
        /// <summary>
        /// Unlike the string date fields, this is a real DateTime. It defaults to DateTime.MinValue
        /// rather than the current time, so an unset value stays distinguishable from a real one.
        /// </summary>
        public DateTime FECHA_GENERACION { get; set; } = DateTime.MinValue;
    }
}
