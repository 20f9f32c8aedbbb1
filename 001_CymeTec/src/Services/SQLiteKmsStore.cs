/*
 * Stores points, each with an id, a latitude, a longitude, a div text and a km value, in a SQLite
 * file. The file path comes from the configured DBPath pattern filled with a fixed prefix, and
 * access goes through one lazily created shared instance. When no pattern is configured, path is
 * null and CreateDatabase does nothing. Each public method opens its own connection, and inserts
 * and updates are separate calls keyed by id. The add, update, box-query and count methods catch
 * every exception, while GetKmAsync by id lets exceptions reach the caller.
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
    public class SQLiteKmsStore
    {

        /// <summary>
        /// Set on the first read of Instance and kept for the life of the process.
        /// </summary>
        static SQLiteKmsStore _instance;
        const string prefijo = "kms";
        /// <summary>
        /// string.Format puts kms into the {0} placeholder of DBPath. For example, a pattern ending
        /// in {0}data.db gives kmsdata.db. A null pattern leaves path null.
        /// </summary>
        readonly string? path = Configuracion.DBPath!= null ? string.Format(Configuracion.DBPath, prefijo): null;

        public static SQLiteKmsStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteKmsStore();
                }

                return _instance;
            }
        }

        public SQLiteKmsStore()
        {
            // The constructor does not wait for the returned task.
            CreateDatabase();
        }

        public async Task CreateDatabase()
        {
            // Without a path, no file is cleaned up or created.
            if (path == null)
            {
                return;
            }
            // The search always runs in the app data directory, wherever path points. Every
            // kms*.db file there whose full path differs from path is deleted.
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
                System.IO.File.Create(path).Dispose();
            }
            using (SqliteConnection db =
              new SqliteConnection($"Filename={path}"))
            {
                db.Open();
                try
                {
                    // The column names here are mixed case while the queries use lower case.
                    // SQLite matches identifiers without regard to case.
                    String tableCommand = "CREATE TABLE IF NOT EXISTS KMS " +
                                          "(   Id INTEGER PRIMARY KEY,  " +
                                          "  Latitud REAL NULL, " +
                                          "  Longitud REAL NULL, " +
                                          "  Div TEXT NULL, " +
                                          "  Km REAL NULL)";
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
        /// Drops KMS, ignoring any error such as a missing table, then recreates the table empty
        /// through CreateDatabase.
        /// </summary>
        public async Task DeleteDatabase()
        {
            using (SqliteConnection db =
              new SqliteConnection($"Filename={path}"))
            {

                db.Open();

                try
                {
                    String tableCommand = "DROP TABLE KMS";
                    SqliteCommand deleteTable = new SqliteCommand(tableCommand, db);
                    await deleteTable.ExecuteNonQueryAsync();
                }
                catch (Exception)
                {
                }

                await db.CloseAsync();
                await CreateDatabase();
            }
        }

        /// <summary>
        /// Plain insert. An id that already exists violates the primary key, the exception is
        /// caught and discarded, and the stored row stays unchanged. Use UpdateKmAsync to change an
        /// existing point.
        /// </summary>
        public async Task AddKmAsync(km item)
        {
            try
            {
                using (SqliteConnection db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    SqliteCommand insertCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "INSERT INTO KMS (id, latitud, longitud, div, km) VALUES (@id, @latitud, @longitud, @div, @km);"
                    };
                    insertCommand.Parameters.AddWithValue("@id", item.ID);
                    insertCommand.Parameters.AddWithValue("@latitud", item.LATITUD);
                    insertCommand.Parameters.AddWithValue("@longitud", item.LONGITUD);
                    insertCommand.Parameters.AddWithValue("@div", item.DIV);
                    insertCommand.Parameters.AddWithValue("@km", item.KM);

                    await insertCommand.ExecuteNonQueryAsync();

                    await db.CloseAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overwrites every column of the row with item.ID. If no row has that id, nothing changes
        /// and nothing is inserted. Errors are discarded.
        /// </summary>
        public async Task UpdateKmAsync(km item)
        {
            try
            {
                using (SqliteConnection db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    SqliteCommand updateCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "UPDATE KMS SET latitud = @latitud, " +
                        "longitud =  @longitud, " +
                        "div =  @div, " +
                        "km = @km WHERE id = @id;"
                    };
                    updateCommand.Parameters.AddWithValue("@id", item.ID);
                    updateCommand.Parameters.AddWithValue("@latitud", item.LATITUD);
                    updateCommand.Parameters.AddWithValue("@longitud", item.LONGITUD);
                    updateCommand.Parameters.AddWithValue("@div", item.DIV);
                    updateCommand.Parameters.AddWithValue("@km", item.KM);

                    await updateCommand.ExecuteNonQueryAsync();

                    await db.CloseAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the points inside the inclusive box lat1 &lt;= latitud &lt;= lat2 and long1
        /// &lt;= longitud &lt;= long2, sorted by id. For example, bounds -35, -34, -59, -58 return
        /// a point at (-34.5, -58.2) but not one at (-33.9, -58.2). Reversed bounds, such as lat1
        /// greater than lat2, match nothing.
        /// </summary>
        public async Task<List<km>> GetKmAsync(double lat1, double lat2, double long1, double long2)
        {
            List<km> retorno = new List<km>();
            try
            {
                using (SqliteConnection db =
                  new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    SqliteCommand selectCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "SELECT id, latitud, longitud, div, km FROM KMS WHERE latitud >= @lat1 AND " +
                        "Latitud <= @lat2 AND " +
                        "longitud >= @long1 AND " +
                        "longitud <= @long2 ORDER BY id"
                    };
                    selectCommand.Parameters.AddWithValue("@lat1", lat1);
                    selectCommand.Parameters.AddWithValue("@lat2", lat2);
                    selectCommand.Parameters.AddWithValue("@long1", long1);
                    selectCommand.Parameters.AddWithValue("@long2", long2);

                    SqliteDataReader query = await selectCommand.ExecuteReaderAsync();

                    DataTable dt = new DataTable();
                    dt.Load(query);
                    query.Dispose();

                    retorno = dt.AsEnumerable().Select(dr =>
                    new km
                    {
                        ID = Convert.ToInt32(dr["id"]),
                        LATITUD = Convert.ToDouble(dr["latitud"]),
                        LONGITUD = Convert.ToDouble(dr["longitud"]),
                        DIV = dr["div"].ToString() + string.Empty,
                        KM = Convert.ToDouble(dr["km"])
                    }).ToList();
                }
            }
            catch (Exception)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Returns the point with this id, or null when none exists. Because id is the primary key,
        /// at most one row matches. There is no catch here, so open or query errors reach the
        /// caller.
        /// </summary>
        public async Task<km?> GetKmAsync(int id)
        {
            km? retorno = null;
            using (SqliteConnection db = new SqliteConnection($"Filename={path}"))
            {
                db.Open();

                SqliteCommand selectCommand = new SqliteCommand
                {
                    Connection = db,
                    CommandText = "SELECT id, latitud, longitud, div, km FROM KMS WHERE id = @id"
                };
                selectCommand.Parameters.AddWithValue("@id", id);

                SqliteDataReader query = await selectCommand.ExecuteReaderAsync();

                DataTable dt = new DataTable();
                dt.Load(query);
                query.Dispose();

                retorno = dt.AsEnumerable().Select(dr =>
                new km
                {
                    ID = Convert.ToInt32(dr["id"]),
                    LATITUD = Convert.ToDouble(dr["latitud"]),
                    LONGITUD = Convert.ToDouble(dr["longitud"]),
                    DIV = dr["div"].ToString() + string.Empty,
                    KM = Convert.ToDouble(dr["km"])
                }).ToList().FirstOrDefault();
            }
            return retorno;
        }

        /// <summary>
        /// Reports whether KMS holds at least one row. COUNT yields a single row, so a count of 0
        /// gives false and 12 gives true. Any error, such as the table not existing yet, leaves the
        /// result false.
        /// </summary>
        public async Task<bool> TrazaCargadaAsync()
        {
            bool salida = false;
            try
            {
                using (SqliteConnection db =
                  new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    SqliteCommand selectCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "SELECT COUNT(id) cantidad FROM KMS"

                    };

                    SqliteDataReader query = await selectCommand.ExecuteReaderAsync();
                    DataTable dt = new DataTable();
                    dt.Load(query);
                    query.Dispose();
                    try
                    {
                        salida = Convert.ToInt32(dt.Rows[0].ItemArray[0])>0;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {

            }
            return salida;
        }
    }
}
