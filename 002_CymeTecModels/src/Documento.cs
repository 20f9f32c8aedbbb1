/*
 * Record of one document owned by a conductor, with icon, type, name, optional expiry date and its
 * attached images.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class Documento
    {
        public int ID { get; set; }

        public int CONDUCTOR { get; set; }  

        public string? ICONO { get; set; }

        public string? TIPO { get; set; }

        public string? NOMBRE { get; set; }

        public DateTime? VENCIMIENTO { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add ImagenDocumento entries without first
        /// checking for null.
        /// </summary>
        public List<ImagenDocumento> IMAGENES { get; set; } = new List<ImagenDocumento>();
    }
}
