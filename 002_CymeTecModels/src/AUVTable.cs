/*
 * Plain record pairing a long ID with an optional AUV text and an integer ESTADO.
 */
namespace CymeTec.Models
{
    public class AUVTable
    {
        public long ID { get; set; }
        public string? AUV { get; set; }
        public int ESTADO { get; set; }
    }
}
