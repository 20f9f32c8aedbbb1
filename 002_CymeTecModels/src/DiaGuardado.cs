/*
 * Same shape as DiaFeriado, except that Fecha cannot be null; Dias also defaults to 1.
 */
using System;

namespace CymeTec.Models
{
    public class DiaGuardado
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string? Texto { get; set; }
        public float Dias { get; set; } = 1;
    }
}
