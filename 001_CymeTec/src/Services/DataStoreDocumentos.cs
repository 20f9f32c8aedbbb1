/*
 * Holds the driver's Documento list. It is loaded from SQLiteDocumentsStore at construction and
 * replaced by Refresh with the web API's answer. Refresh reuses image content already held for
 * images whose ID and VERSION are unchanged and downloads the rest. It saves each document and
 * raises DocumentosChanged both before and after the update.
 */
using CymeTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CymeTec.Helpers;

namespace CymeTec.Services
{
    public class DataStoreDocumentos : IDataStoreDocumentos
    {
        private static DataStoreDocumentos _instance;
        public static DataStoreDocumentos Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataStoreDocumentos();
                }
                return _instance;
            }
        }
        public event EventHandler DocumentosChanged;
        public DataStoreDocumentos() {
            // Cargar is not awaited, so the list starts empty and is swapped for the stored
            // documents whenever the SQLite load finishes.
            Cargar();
        }

        async Task Cargar() {
            documentos = await SQLiteDocumentsStore.Instance.GetDocumentosAsync();
        }

        List<Documento> documentos = new List<Documento>();
        public List<Documento> GetDocumentos()
        {
            return documentos;
        }

        public async Task Refresh()
        {

            // A separate copy, so clearing documentos below does not lose the images that can be
            // reused.
            var old = documentos?.ToList();
            DocumentosChanged?.Invoke(this, new EventArgs());

            string errorLocal = string.Empty;

            string parametros = "{\"Conductor\":\"" + Configuracion.Id.ToString() + "\"}";
            List<Documento> recibidos = null;
            try
            {
                recibidos = await ApiHelper.Instance.ExecuteQueryType<List<Documento>>("Documentos/ObtenerDocumentos", "POST", parametros, Configuracion.TokenWeb, false);
            }
            catch (Exception) { }
            try
            {
                errorLocal = recibidos == null ? "Error" : "";
            }
            catch (Exception) { }
            // After a failed request the current list is kept as it is. After a successful request
            // with zero documents, the list is left empty.
            if (string.IsNullOrEmpty(errorLocal) && documentos != null)
            {
                documentos.Clear();
                
                if (recibidos != null && recibidos.Count > 0)
                {
                    foreach(var doc in recibidos)
                    {
                        foreach (var imagen in doc.IMAGENES)
                        {
                            var anterior = old.Find(x => x.ID == doc.ID);

                            ImagenDocumento? guardada = null;
                            if(anterior != null) guardada =anterior.IMAGENES.Find(i => i.ID == imagen.ID);
                            // Example: a stored image with ID 7, VERSION 2 and content is reused
                            // when the server sends ID 7 with VERSION 2. It is downloaded again
                            // when the server sends VERSION 3, or when the stored content is empty
                            // or missing.
                            if(guardada == null || (guardada != null && (string.IsNullOrEmpty(guardada.IMAGEN) || imagen.VERSION != guardada.VERSION))) 
                                imagen.IMAGEN = await ApiHelper.Instance.GetFileDoc("Documentos/ObtenerImagen", "POST", "{\"Imagen\": " + imagen.ID.ToString() + "}", Configuracion.TokenWeb);
                            else
                                imagen.IMAGEN = guardada?.IMAGEN;
                        }

                        await SQLiteDocumentsStore.Instance.AddDocumentAsync(doc);
                    }
                    // The received objects, now carrying their image content, become the list.
                    documentos = recibidos;
                }
            }
            DocumentosChanged?.Invoke(this, new EventArgs());
        }

        public void Clear()
        {
            documentos?.Clear();
        }
    }
}
