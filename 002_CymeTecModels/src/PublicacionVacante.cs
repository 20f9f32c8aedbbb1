/*
 * Describes a posting open between Desde and Hasta, with a name, a description, a Respuestas text
 * and a list of selectable options.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class PublicacionVacante
    {
        public int Id { get; set; }
        public string? Nombre { get; set; }
        public string? Descripcion { get; set; }
        public DateTime Desde { get; set; }
        public DateTime Hasta { get; set; }
        
        public string? Respuestas { get; set;}

        /// <summary>
        /// Starts as an empty list so options can be added directly.
        /// </summary>
        public List<PublicacionVacanteOpcion> Opciones { get; set; } = new List<PublicacionVacanteOpcion>();
    }

    /// <summary>
    /// One option of a posting, with its position (Orden), a Cantidad, its text and an Exclusivo
    /// flag.
    /// </summary>
    public class PublicacionVacanteOpcion
    {
        public int Id { get; set; }   
        public int Orden { get; set; }  
        public int Cantidad { get; set; }   
        public string? Opcion { get; set; }
        public bool Exclusivo { get; set; }
    }

}
