/*
 * Contract to start and dispose location updates, read the current location, and raise
 * LocationChanged or GPSError events.
 */
using Microsoft.Maui.Devices.Sensors;

namespace CymeTec.Services
{
    internal interface ILocationUpdateService
    {
        Location GetUserLocation();
        void StartUserLocation();
        void DisposeUserLocation();
        event EventHandler<ILocationEventArgs> LocationChanged;
        event EventHandler<IGPSEventArgs> GPSError;
    }
}
