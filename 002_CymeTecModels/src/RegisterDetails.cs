/*
 * Registration payload with GUID, first and last names, an integer COMPANIA, a phone number and an
 * APPHK string.
 */
namespace CymeTec.Models
{
    public class RegisterDetails
    {
        public string? GUID { get; set; }
        public string? NOMBRE { get; set; }
        public string? APELLIDO { get; set; }
        public int COMPANIA { get; set; }
        public string? CELULAR { get; set; }
        public string? APPHK { get; set; }
    }
}
