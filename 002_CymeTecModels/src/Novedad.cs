/*
 * News item that can nest child items in Hijos, giving a tree. It also carries a title, sources,
 * date, validity, URL, image and the groups it is addressed to.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class Novedad
    {
        public Novedad()
        {
            // The constructor creates Hijos so cantHijos can count without a null check. Only
            // DirigidoA starts as null.
            Hijos = new List<Novedad>();
        }
        public int cantHijos
        {
            // Counts the item itself plus its direct children. Example: two children give 3.
            // Grandchildren are not counted.
            get { return Hijos.Count + 1; }
        }
        public int Id { get; set; }
        public string? Ruta { get; set; }
        public string? Titulo { get; set; }
        public string? Src { get; set; }
        public DateTime Fecha { get; set; }
        public int Vigencia { get; set; }
        public string? Url { get; set; }
        public List<GrupoDifusion>? DirigidoA { get; set; }
        public string? Imagen { get; set; }
        public List<Novedad> Hijos { get; set; }
    }
}
