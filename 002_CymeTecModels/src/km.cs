/*
 * km holds one position sample: coordinates, DIV, a KM value, speed, time and direction. ListKms
 * wraps a list of them with an error text.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class km
    {
        public int ID { get; set; }
        public double LATITUD { get; set; }
        public double LONGITUD { get; set; }
        public string? DIV { get; set; }
        public double KM { get; set; }
        public double VELOCIDAD { get; set; }
        /// <summary>
        /// Defaults to local DateTime.Now at construction, and DIRECCION defaults to 1.
        /// </summary>
        public DateTime FECHA { get; set; } = DateTime.Now;
        public int DIRECCION { get; set; } = 1;
    }

    public class ListKms
    {
        public List<km> kms { get; set; } = new List<km>();
        /// <summary>
        /// Starts as an empty string rather than null, so callers can test it with a length or
        /// equality check.
        /// </summary>
        public string Error { get; set; } = string.Empty;
    }
}
