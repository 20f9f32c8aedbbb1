/*
 * Keeps documents and their ordered images in a local SQLite file whose name joins a fixed prefix
 * with the configured GUID, reached through one lazily created shared instance. Creating the store
 * removes other files with the same prefix and makes sure the DOCUMENTO and IMAGEN tables exist.
 * Each public method opens its own connection to that file. Writes replace a document and all its
 * IMAGEN rows by id, and reads rebuild each document with its images sorted by orden. IMAGEN rows
 * point at their document only through the documento column, so the delete paths remove both sets
 * of rows explicitly.
 */
using CymeTec.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;


namespace CymeTec.Services
{
    public class SQLiteDocumentsStore
    {

        /// <summary>
        /// Set on the first read of Instance and kept for the life of the process.
        /// </summary>
        static SQLiteDocumentsStore _instance;
        const string prefijo = "docs";
        /// <summary>
        /// Full path of this store's file: with a GUID of abc the file is docsabc.db inside the app
        /// data directory. CreateDatabase keeps only this file among those starting with docs.
        /// </summary>
        readonly string path = System.IO.Path.Combine(FileSystem.AppDataDirectory, prefijo + Configuracion.GUID + ".db");

        /// <summary>
        /// Returns the same object on every read after the first. The first read runs the
        /// constructor and so starts CreateDatabase.
        /// </summary>
        public static SQLiteDocumentsStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteDocumentsStore();
                }

                return _instance;
            }
        }

        public SQLiteDocumentsStore()
        {
            // The constructor does not wait for the returned task.
            CreateDatabase();
        }

        public async Task CreateDatabase()
        {
            // GetFiles returns full paths, which are compared with path as plain strings. A file
            // from another GUID, such as docsold.db lying next to docsnew.db, is deleted.
            string[] arch = System.IO.Directory.GetFiles(FileSystem.AppDataDirectory, prefijo + "*.db");
            foreach (string ar in arch)
            {
                if (ar != path)
                {
                    System.IO.File.Delete(ar);
                }
            }

            if (!System.IO.File.Exists(path))
            {
                // Create returns an open stream, which is disposed at once so the file is not held
                // when the connection opens it.
                System.IO.File.Create(path).Dispose();
            }
            using (SqliteConnection db =
              new SqliteConnection($"Filename={path}"))
            {
                db.Open();
                // Each CREATE runs in its own try, so an error on DOCUMENTO does not stop IMAGEN
                // from being created. Errors are discarded.
                try
                {
                    // IF NOT EXISTS leaves existing rows untouched on every start. vencimiento
                    // holds the tick text written by AddDocumentAsync.
                    String tableCommand = "CREATE TABLE IF NOT EXISTS DOCUMENTO " +
                                          "(   id INTEGER PRIMARY KEY,  " +
                                          "  icono TEXT NULL, " +
                                          "  tipo TEXT NULL, " +   
                                          "  vencimiento TEXT NULL)";
                    SqliteCommand createTable = new SqliteCommand(tableCommand, db);
                    await createTable.ExecuteNonQueryAsync();
                }
                catch (Exception)
                {
                }
                try
                {
                    // documento holds the owning DOCUMENTO id, and orden is the position
                    // GetImagenes sorts by. No foreign key ties the tables, so the writing and
                    // deleting methods clear matching rows themselves.
                    String tableCommand = "CREATE TABLE IF NOT EXISTS IMAGEN " +
                                          "(   id INTEGER PRIMARY KEY,  " +
                                          "  documento INTEGER NULL, " +
                                          "  orden INTEGER NULL, " +
                                          "  imagen TEXT NULL, " +
                                          "  version INTEGER NULL)";
                    SqliteCommand createTable = new SqliteCommand(tableCommand, db);
                    await createTable.ExecuteNonQueryAsync();
                }
                catch (Exception)
                {
                }
                await db.CloseAsync();
            }
        }

        /// <summary>
        /// Empties the store by dropping both tables, each in its own try so that a missing table
        /// does not skip the other. It then rebuilds them empty through CreateDatabase, which also
        /// repeats the stale-file cleanup.
        /// </summary>
        public async Task DeleteDatabase()
        {
            using (SqliteConnection db =
              new SqliteConnection($"Filename={path}"))
            {

                db.Open();

                try
                {
                    String tableCommand = "DROP TABLE DOCUMENTO";
                    SqliteCommand deleteTable = new SqliteCommand(tableCommand, db);
                    await deleteTable.ExecuteNonQueryAsync();
                }
                catch (Exception)
                {
                }

                try
                {
                    String tableCommand = "DROP TABLE IMAGEN";
                    SqliteCommand deleteTable = new SqliteCommand(tableCommand, db);
                    await deleteTable.ExecuteNonQueryAsync();
                }
                catch (Exception)
                {
                }
                await db.CloseAsync();
                // Runs after the close, so CreateDatabase works through a connection of its own.
                await CreateDatabase();
            }
        }

        /// <summary>
        /// Replaces the stored row of the document, then rewrites its images on the same
        /// connection.
        /// </summary>
        public async Task AddDocumentAsync(Documento item)
        {
            // A failure in any step is caught and discarded here, so a caller cannot tell whether
            // the document was saved.
            try
            {
                using (SqliteConnection db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();
                    // One transaction: a write that fails leaves the stored copy as it was.
                    using var transaccion = db.BeginTransaction();

                    // Deleting first turns the insert into a replace: a new id is simply added,
                    // and an existing id has its row rewritten.
                    SqliteCommand deleteCommand = new SqliteCommand
                    {
                        Connection = db,
                        Transaction = transaccion,
                        CommandText = "DELETE FROM DOCUMENTO WHERE id = @id;"
                    };
                    deleteCommand.Parameters.AddWithValue("@id", item.ID);
                    await deleteCommand.ExecuteNonQueryAsync();

                    SqliteCommand insertCommand = new SqliteCommand
                    {
                        Connection = db,
                        Transaction = transaccion,
                        CommandText = "INSERT INTO DOCUMENTO (id, icono, tipo, vencimiento) VALUES (@id, @icono, @tipo, @vencimiento);"
                    };
                    insertCommand.Parameters.AddWithValue("@id", item.ID);
                    insertCommand.Parameters.AddWithValue("@icono", item.ICONO);
                    insertCommand.Parameters.AddWithValue("@tipo", item.TIPO);
                    // The date is stored as a tick count in text, e.g. 2024-01-01 00:00 becomes
                    // "638396640000000000", or NULL when there is none. Kind and offset are lost.
                    insertCommand.Parameters.AddWithValue("@vencimiento", (object)item.VENCIMIENTO?.Ticks.ToString() ?? DBNull.Value);

                    await insertCommand.ExecuteNonQueryAsync();



                    // Old images are removed so that the stored set matches item.IMAGENES exactly.
                    // An empty list leaves the document with no images.
                    SqliteCommand deleteImagenesCommand = new SqliteCommand
                    {
                        Connection = db,
                        Transaction = transaccion,
                        CommandText = "DELETE FROM IMAGEN " +
                                        " WHERE documento = @id;"
                    };
                    deleteImagenesCommand.Parameters.AddWithValue("@id", item.ID);
                    await deleteImagenesCommand.ExecuteNonQueryAsync();

                    // If one image id already exists the loop stops there and nothing is committed.
                    // Image ids are global across documents.
                    foreach (ImagenDocumento imagen in item.IMAGENES)
                    {
                        SqliteCommand insertImagenCommand = new SqliteCommand
                        {
                            Connection = db,
                            Transaction = transaccion,
                            CommandText = "INSERT INTO IMAGEN (id, documento, orden, imagen, version) VALUES (@id, @documento, @orden, @imagen, @version);"
                        };
                        insertImagenCommand.Parameters.AddWithValue("@id", imagen.ID);
                        insertImagenCommand.Parameters.AddWithValue("@documento", item.ID);
                        insertImagenCommand.Parameters.AddWithValue("@orden", imagen.ORDEN);
                        insertImagenCommand.Parameters.AddWithValue("@imagen", imagen.IMAGEN);
                        insertImagenCommand.Parameters.AddWithValue("@version", imagen.VERSION);

                        await insertImagenCommand.ExecuteNonQueryAsync();
                    }

                    // Without this commit, disposing the transaction at the end of the using scope
                    // undoes every statement above.
                    transaccion.Commit();
                    await db.CloseAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        


        /// <summary>
        /// Reads every document in id order, each with its images. retorno is replaced only after
        /// ToList succeeds, so any exception ends the read and the method returns an empty list
        /// instead of throwing.
        /// </summary>
        public async Task<List<Documento>> GetDocumentosAsync()
        {
            List<Documento> retorno = new List<Documento>();
            try
            {
                using (SqliteConnection db =
                  new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    SqliteCommand selectCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "SELECT id, icono, tipo, vencimiento FROM DOCUMENTO ORDER BY id"
                    };

                    SqliteDataReader query = await selectCommand.ExecuteReaderAsync();

                    // The rows are copied into a DataTable, and the reader is disposed before
                    // GetImagenes issues its own commands on the same connection.
                    DataTable dt = new DataTable();
                    dt.Load(query);
                    query.Dispose();

                    // ToList forces the Select, and with it every GetImagenes call, to run here
                    // while db is still open. If it ran after CloseAsync, those calls would query
                    // a closed connection.
                    retorno = dt.AsEnumerable().Select(dr =>
                    new Documento

                    {
                        ID = Convert.ToInt32(dr["id"]),
                        ICONO = dr["icono"].ToString()??string.Empty,                          
                        TIPO = dr["tipo"].ToString()??string.Empty,
                        VENCIMIENTO = dr["vencimiento"] is DBNull ? null : new DateTime(Convert.ToInt64(dr["vencimiento"])),
                        IMAGENES = GetImagenes(db, Convert.ToInt32(dr["id"]))
                    }).ToList();

                    await db.CloseAsync();
                }
            }
            catch (Exception)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Helper for GetDocumentosAsync. It runs synchronously on the caller's already open
        /// connection and neither opens nor closes it. Images come sorted by orden, and rows with
        /// equal orden have no defined order among themselves. A NULL orden or version makes
        /// Convert.ToInt32 throw, and the caller's catch then leaves it with an empty result.
        /// </summary>
        List<ImagenDocumento> GetImagenes(SqliteConnection db,int id)
        {
            List<ImagenDocumento> retorno = new List<ImagenDocumento>();

            

            SqliteCommand selectCommand = new SqliteCommand
            {
                Connection = db,
                CommandText = "SELECT id, orden, imagen, version FROM IMAGEN WHERE documento = @id ORDER BY orden"
            };
            selectCommand.Parameters.AddWithValue("@id", id);

            SqliteDataReader query = selectCommand.ExecuteReader();

            DataTable dt = new DataTable();
            dt.Load(query);
            query.Dispose();

            retorno = dt.AsEnumerable().Select(dr =>
            new ImagenDocumento

            {
                ID = Convert.ToInt32(dr["id"]),
                ORDEN = Convert.ToInt32(dr["orden"]),
                VERSION = Convert.ToInt32(dr["version"]),
                IMAGEN = dr["imagen"].ToString()??string.Empty
   
            }).ToList();



            return retorno;
        }

        /// <summary>
        /// Deletes each listed document row and then its images, one statement at a time, with no
        /// transaction and no catch. An error stops the loop and propagates, and the documents
        /// handled before it stay deleted. Ids not in the table change nothing, and an empty list
        /// only opens and closes the connection.
        /// </summary>
        public async Task DeleteDocuments(List<Documento> lista)
        {
            using (SqliteConnection db =
              new SqliteConnection($"Filename={path}"))
            {
                db.Open();

                foreach (Documento item in lista)
                {
                    SqliteCommand deleteCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "DELETE FROM DOCUMENTO WHERE id = @id;"
                    };
                    deleteCommand.Parameters.AddWithValue("@id", item.ID);

                    await deleteCommand.ExecuteNonQueryAsync();

                    SqliteCommand deleteImagenesCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "DELETE FROM IMAGEN " +
                                        "WHERE documento = @id;"
                    };
                    deleteImagenesCommand.Parameters.AddWithValue("@id", item.ID);

                    await deleteImagenesCommand.ExecuteNonQueryAsync();

                }
                await db.CloseAsync();
            }
        }
    }
}
