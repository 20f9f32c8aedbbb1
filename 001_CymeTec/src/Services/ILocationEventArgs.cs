/*
 * Event arguments carrying one MAUI Location for a location update.
 */
using Microsoft.Maui.Devices.Sensors;

namespace CymeTec.Services
{
    public interface ILocationEventArgs
    {
        Location location { get; set; }
    }
}
