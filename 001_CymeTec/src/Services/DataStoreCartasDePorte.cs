/*
 * Keeps an in-memory list of DtoOperativo records mirrored in SQLiteCTGStore and fetches the ones
 * for a missing search key from the web API; it also caches one PDF per CTG in the app cache
 * folder. Refresh first reloads the list from SQLite, then fills in a missing key from the API and
 * saves each received record. It then raises CPChanged so listeners can reread GetOperativos.
 * Remove and Clear act on the same list, and after Clear the list stays null until the next
 * Refresh.
 */
using CymeTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CymeTec.Helpers;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using System.IO;

namespace CymeTec.Services
{
    internal class DataStoreCartasDePorte : IDataStoreCartasDePorte
    {
        private static DataStoreCartasDePorte _instance;
        public static DataStoreCartasDePorte Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataStoreCartasDePorte();
                }
                return _instance;
            }
        }
        private string Directorio
        {
            get { return Path.Combine(FileSystem.CacheDirectory, "CTGs"); }
        }
        public event EventHandler CPChanged;
        /// <summary>
        /// Null until the first Refresh and again after Clear, so callers of GetOperativos must
        /// handle null.
        /// </summary>
        List<DtoOperativo> operativos;
        public DataStoreCartasDePorte() {
            
        }

        public async Task<bool> Refresh(string resumen = null)
        {
            if (operativos == null) operativos = new List<DtoOperativo>();
            else operativos.Clear();
            // The SQLite copy replaces the list on each call, so a record from an earlier Refresh
            // survives only if it was saved there.
            operativos = await SQLiteCTGStore.Instance.GetOperativosAsync();

            string errorLocal = string.Empty;
            DtoOperativo operativo = operativos.Find(x => x.PARAMETRO == resumen);
            // A key already present locally skips the network. With resumen null or empty, only
            // the local reload runs and the result is true.
            if (operativo == null && !string.IsNullOrEmpty(resumen))
            {
                // Stored rows for this key are removed before refetching, so the new answer does
                // not sit next to old ones.
                await SQLiteCTGStore.Instance.DeleteAsync(resumen); 
                string parametros = "{\"numero\":\"" + resumen + "\"}";
                List<DtoOperativo> recibidos = null;
                try
                {
                    recibidos = await ApiHelper.Instance.ExecuteQueryType<List<DtoOperativo>>("CTG/ObtenerDatos", "POST", parametros, Configuracion.TokenWeb, false);
                }
                catch (Exception)
                {
                }

                try
                {
                    // Request exceptions are swallowed above, so a null list is the only failure
                    // signal. An empty list counts as success and adds nothing.
                    errorLocal = recibidos == null ? "Error" : "";
                }
                catch (Exception) { }
                if (string.IsNullOrEmpty(errorLocal))
                {
                    foreach (DtoOperativo recibido in recibidos)
                    {
                        // Each record is tagged with the key it was fetched for; the lookup in
                        // Refresh and the filter in Remove match on this value.
                        recibido.PARAMETRO = resumen;
                        recibido.FECHA = DateTime.Now;
                        operativos.Add(recibido);
                        await SQLiteCTGStore.Instance.SaveOperativoAsync(recibido);
                    }
                }
            }
            CPChanged?.Invoke(this, new EventArgs());
            return string.IsNullOrEmpty(errorLocal);
        }
        public void RefreshExternal()
        {
            try
            {
                CPChanged?.Invoke(this, new EventArgs());
            }
            catch (Exception) { }
        }
        public List<DtoOperativo> GetOperativos()
        {
            return operativos;
        }
        public bool Existe(string CTG)
        {
            // PDFs are stored as CTG plus ".pdf" in the CTGs folder under the cache directory, so
            // this checks only the local copy.
            return File.Exists(Path.Combine(Directorio, CTG + ".pdf"));
        }
        public async Task<bool> GetArchivo(string CTG, bool open = true)
        {
            if (!Directory.Exists(Directorio))  Directory.CreateDirectory(Directorio);
            string path = Path.Combine(Directorio, CTG + ".pdf");
            // Downloads only when no cached copy exists; a cached file is never replaced here.
            if (!File.Exists(path))
            {
                await ApiHelper.Instance.GetPDF("CTG/ObtenerPDF", "POST", CTG, path, Configuracion.TokenWeb, false);
            }
            if (open && File.Exists(path))
            {
                try
                {
                    await Launcher.Default.OpenAsync(new OpenFileRequest("Abrir PDF", new ReadOnlyFile(path)));
                }
                catch (Exception) { }
            }
            // Reports whether the file exists after the attempt, so a failed download gives false
            // without reading GetPDF's own result.
            return File.Exists(path); 
        }
        public async Task<List<DtoOperativo>> Remove(string parametro)
        {
            await SQLiteCTGStore.Instance.DeleteOperativoAsync(new DtoOperativo() { PARAMETRO = parametro }).ConfigureAwait(false);
            // Returns null when the list was never loaded.
            operativos = operativos?.Where(x => x.PARAMETRO != parametro).ToList();
            return operativos;
        }
        public void Clear()
        {
            operativos?.Clear();
            operativos = null;
        }
    }
}
