/*
 * Plain record holding an integer Id, a DateTime Fecha, an optional Motivo text and an integer
 * Estado.
 */
using System;

namespace CymeTec.Models
{
    public class Anticipo
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string? Motivo { get; set; }
        public int Estado { get; set; }
    }
}
