/*
 * Holds raw image bytes together with a header string, both optional.
 */
namespace CymeTec.Models
{
    public class ImageDetails
    {
        public byte[]? ImageBinary { get; set; }
        public string? ImageHeaders { get; set; }
    }
}
