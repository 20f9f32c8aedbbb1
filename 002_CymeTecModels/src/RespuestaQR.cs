/*
 * Response to a QR read, with a RESPUESTA text and a COLOR text.
 */
namespace CymeTec.Models
{
    public class RespuestaQR
    {
        public string? RESPUESTA { get; set; }
        public string? COLOR { get; set; }

    }
}
