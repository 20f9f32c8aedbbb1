/*
 * Plain record of a group with an Id and a Descripcion; Novedad.DirigidoA holds a list of these.
 */
namespace CymeTec.Models
{
    public class GrupoDifusion
    {
        public int Id { get; set; }
        public string? Descripcion { get; set; }
    }
}
