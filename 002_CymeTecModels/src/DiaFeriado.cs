/*
 * Plain record with an Id, an optional nullable Fecha, a Texto and a Dias count that defaults to
 * 1.
 */
using System;

namespace CymeTec.Models
{
    public class DiaFeriado
    {
        public int Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Texto { get; set; }
        public float Dias { get; set; } = 1;
    }
}
