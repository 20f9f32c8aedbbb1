/*
 * Describes one image in a Documento: its order, path, name, rotation angle, extension and version
 * number. It can also carry the file contents in memory.
 */
using System.IO;

namespace CymeTec.Models
{
    public class ImagenDocumento
    {
        public int ID { get; set; }
        public int ORDEN { get; set; }
        public string? RUTA { get; set; }
        public string? IMAGEN { get; set; }
        public int ANGULO { get; set; }
        public string? EXTENSION { get; set; }
        public int VERSION { get; set; }
        /// <summary>
        /// When set, the whole file content is held in this MemoryStream for as long as the object
        /// lives.
        /// </summary>
        public MemoryStream? ARCHIVO { get; set; }
    }
}
