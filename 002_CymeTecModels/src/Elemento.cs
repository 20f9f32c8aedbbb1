/*
 * Plain record of an item with an Id, a Grupo and a Descripcion.
 */
namespace CymeTec.Models
{
    public class Elemento
    {
        public int Id { get; set; }
        public string? Grupo { get; set; }
        public string? Descripcion { get; set; }
    }
}
