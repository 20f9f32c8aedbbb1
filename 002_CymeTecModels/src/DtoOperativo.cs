/*
 * Flat transfer record for one operativo row: date, operativo number, destination, wagon, CTG,
 * gross tonnage, a PDF flag and a parameter text.
 */
using System;

namespace CymeTec.Models
{
    public class DtoOperativo
    {
        public DateTime? FECHA { get; set; }
        public long NROOPERATIVO { get; set; }
        public string? DESTINO { get; set; }
        public int VAGON { get; set; }
        public long CTG { get; set; }
        /// <summary>
        /// Held as an int here, while Cpe.TBrutas and Operativo.TBrutas are doubles.
        /// </summary>
        public int TBRUTAS { get; set; }
        public bool TIENEPDF {  get; set; }
        public string? PARAMETRO { get; set; }
    }
}
