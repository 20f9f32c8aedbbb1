using System;

namespace CymeTec.Models
{
    /// <summary>
    /// Entrada del log local: cuándo, en qué función y qué pasó.
    /// </summary>
    public class Log
    {
        public DateTime fecha { get; set; } = DateTime.Now;
        public string? funcion { get; set; }
        public string? descripcion { get; set; }

        public Log()
        {
        }

        public Log(string funcion, string descripcion)
        {
            this.funcion = funcion;
            this.descripcion = descripcion;
        }
    }
}
