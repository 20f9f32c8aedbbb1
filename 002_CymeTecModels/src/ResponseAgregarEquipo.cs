/*
 * Response holding an id_equipo and an integer codigo.
 */
namespace CymeTec.Models
{
    public class ResponseAgregarEquipo
    {
        public int id_equipo { get; set; }  
        public int codigo { get; set; }
    }
}
