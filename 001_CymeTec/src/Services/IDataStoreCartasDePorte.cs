/*
 * Store contract for DtoOperativo items looked up by CTG: list, refresh, remove, clear, check
 * existence and fetch a file. It also has a CPChanged event.
 */
using CymeTec.Models;

namespace CymeTec.Services
{
    public interface IDataStoreCartasDePorte
    {
        event EventHandler CPChanged;
        List<DtoOperativo> GetOperativos();
        Task<bool> GetArchivo(string CTG, bool open = true);
        Task<List<DtoOperativo>> Remove(string parametro);
        Task<bool> Refresh(string parametro = null);
        void RefreshExternal();
        void Clear();
        bool Existe(string CTG);
    }
}
