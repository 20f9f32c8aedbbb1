/*
 * Event arguments carrying a GPS error description as a string.
 */
namespace CymeTec.Services
{
    public interface IGPSEventArgs
    {
        string Error { get; set; }
    }
}
