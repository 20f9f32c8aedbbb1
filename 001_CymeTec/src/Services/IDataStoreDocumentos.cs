/*
 * Store contract for Documento items: read, refresh and clear, with a DocumentosChanged event.
 */
using CymeTec.Models;

namespace CymeTec.Services
{
    public interface IDataStoreDocumentos
    {
        event EventHandler DocumentosChanged;
        List<Documento> GetDocumentos();
        Task Refresh();
        void Clear();
    }
}
