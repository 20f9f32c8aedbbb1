/*
 * Contract with start, stop and refresh calls, Traza loading calls, and events for
 * DivisionesChanged and TrazaDescargada.
 */
using CymeTec.Services.EventsArgs;
using CymeTec.Models;

namespace CymeTec.Services
{
    public interface IDataStoreKms
    {
        event EventHandler<IDivisionesEventArgs> DivisionesChanged;
        Task<bool> GetTraza();
        Task<bool> TrazaCargada();
        event EventHandler<bool> TrazaDescargada;
        void Start();
        void Stop();
        Task Refresh();
    }
}
