/*
 * Stores DtoOperativo records in a per-device SQLite file named from the "ctg" prefix and
 * Configuracion.GUID, in one shared instance. The constructor starts CreateDatabase, which deletes
 * other "ctg*.db" files and creates the file and OPERATIVO table if missing. Each method opens its
 * own connection, runs its commands and closes it; exceptions are swallowed, so a failed write
 * leaves no sign and a failed read returns an empty list. Dates are kept as DateTime tick counts
 * in text, and every read first purges rows older than Configuracion.VencimientoCTG days.
 */
using CymeTec.Models;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CymeTec.Services
{
    public class SQLiteCTGStore
    {
        private static SQLiteCTGStore _instance;
        public static SQLiteCTGStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteCTGStore();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Fixed when the instance is created; a later change of Configuracion.GUID does not move
        /// it.
        /// </summary>
        private readonly string path = Path.Combine(FileSystem.AppDataDirectory, prefijo + Configuracion.GUID + ".db");
        private const string prefijo = "ctg";

        public SQLiteCTGStore()
        {
            // Not awaited: file cleanup and the open run synchronously, but the table creation may
            // finish after the constructor returns.
            CreateDatabase();
        }

        public async Task CreateDatabase()
        {
            var files = Directory.GetFiles(FileSystem.AppDataDirectory, prefijo + "*.db");
            foreach (var file in files)
            {
                // An exact string comparison, so a ctg file for any other GUID is deleted.
                if (file != path)
                {
                    File.Delete(file);
                }
            }

            if (!File.Exists(path))
            {
                // Dispose releases the handle from File.Create before SQLite opens the file.
                File.Create(path).Dispose();
            }

            using (SqliteConnection db = new($"Filename={path}"))
            {
                db.Open();

                try
                {
                    // No primary key; SaveOperativoAsync keeps one row per (id, ctg) by deleting
                    // before it inserts.
                    string tableCommand = "CREATE TABLE IF NOT EXISTS OPERATIVO (" +
                                          "   id INTEGER, " +
                                          "   fecha TEXT NULL, " +
                                          "   destino TEXT NULL, " +
                                          "   vagon INTEGER NULL, " +
                                          "   ctg INTEGER NULL, " +
                                          "   tbrutas INTEGER NULL, " +
                                          "   tienepdf INTEGER NULL, " +
                                          "   parametro TEXT NULL)";
                    SqliteCommand createTable = new(tableCommand, db);

                    await createTable.ExecuteNonQueryAsync();
                }
                catch (Exception ex)
                {
                }
                await db.CloseAsync();
            }
        }

        public async Task DeleteDatabase()
        {
            using (SqliteConnection db = new($"Filename={path}"))
            {
                db.Open();

                try
                {
                    string tableCommand = "DROP TABLE OPERATIVO";
                    SqliteCommand deleteTable = new(tableCommand, db);

                    await deleteTable.ExecuteNonQueryAsync();
                }
                catch (Exception ex)
                {
                }
                await db.CloseAsync();
                // Recreates an empty OPERATIVO table after the drop, even if the drop failed.
                await CreateDatabase();
            }
        }

        /// <summary>
        /// Replaces the row for the pair NROOPERATIVO and CTG: the delete clears any earlier copy,
        /// so saving the same pair twice leaves one row.
        /// </summary>
        public async Task SaveOperativoAsync(DtoOperativo item)
        {
            try
            {
                using (SqliteConnection db = new($"Filename={path}"))
                {
                    db.Open();
                    SqliteCommand deleteCommand = new()
                    {
                        Connection = db,
                        CommandText = "DELETE FROM OPERATIVO WHERE id = @nro AND ctg = @ctg"
                    };
                    deleteCommand.Parameters.AddWithValue("@nro", item.NROOPERATIVO);
                    deleteCommand.Parameters.AddWithValue("@ctg", item.CTG);
                    _ = await deleteCommand.ExecuteNonQueryAsync();

                    SqliteCommand insertCommand = new()
                    {
                        Connection = db,
                        CommandText = "INSERT INTO OPERATIVO (id, fecha, destino, vagon, ctg, tbrutas, tienepdf, parametro) VALUES (@id, @fecha, @destino, @vagon, @ctg, @tbrutas, @tienepdf, @parametro)"
                    };

                    insertCommand.Parameters.AddWithValue("@id", item.NROOPERATIVO);
                    // Stored as a tick string; a null FECHA throws here, after the earlier row was
                    // already deleted.
                    insertCommand.Parameters.AddWithValue("@fecha", item.FECHA.Value.Ticks.ToString());
                    // A null DESTINO becomes DBNull.Value so it is stored as SQL NULL.
                    insertCommand.Parameters.AddWithValue("@destino", (object)item.DESTINO ?? DBNull.Value);
                    insertCommand.Parameters.AddWithValue("@vagon", item.VAGON);
                    insertCommand.Parameters.AddWithValue("@ctg", item.CTG);
                    insertCommand.Parameters.AddWithValue("@tbrutas", item.TBRUTAS);
                    insertCommand.Parameters.AddWithValue("@tienepdf", item.TIENEPDF ? 1 : 0);
                    insertCommand.Parameters.AddWithValue("@parametro", item.PARAMETRO);
                    _ = await insertCommand.ExecuteNonQueryAsync();
                    await db.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                // Ignora el mensaje
            }
        }

        /// <summary>
        /// Deletes by PARAMETRO, so every row sharing that value goes, whatever its id or ctg.
        /// </summary>
        public async Task DeleteOperativoAsync(DtoOperativo item)
        {
            try
            {
                using (SqliteConnection db = new($"Filename={path}"))
                {
                    db.Open();
                    SqliteCommand deleteCommand = new()
                    {
                        Connection = db,
                        CommandText = "DELETE FROM OPERATIVO WHERE parametro = @resumen"
                    };
                    deleteCommand.Parameters.AddWithValue("@resumen", item.PARAMETRO);
                    _ = await deleteCommand.ExecuteNonQueryAsync();
                    await db.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                // Ignora el mensaje
            }
        }

        public async Task DeleteAsync(string resumen)
        {
            try
            {
                using (SqliteConnection db = new($"Filename={path}"))
                {
                    db.Open();
                    SqliteCommand deleteCommand = new()
                    {
                        Connection = db,
                        CommandText = "DELETE FROM OPERATIVO WHERE parametro = @resumen"
                    };
                    deleteCommand.Parameters.AddWithValue("@resumen", resumen);
                    _ = await deleteCommand.ExecuteNonQueryAsync();
                    await db.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                // Ignora el mensaje
            }
        }

        public async Task<List<DtoOperativo>> GetOperativosAsync()
        {
            List<DtoOperativo> retorno = new List<DtoOperativo>();
            try
            {
                using SqliteConnection db = new($"Filename={path}");
                db.Open();

                SqliteCommand deleteCommand = new()
                {
                    Connection = db,
                };

                // With VencimientoCTG 7, the cutoff is the tick count of now minus seven days.
                var desde = DateTime.Now.AddDays(-(Configuracion.VencimientoCTG)).Ticks.ToString();
                // fecha is TEXT, so both sides are cast to INTEGER to compare the ticks as
                // numbers.
                deleteCommand.CommandText = "DELETE FROM OPERATIVO WHERE CAST(fecha AS INTEGER) < CAST(@fecha AS INTEGER)";
                deleteCommand.Parameters.AddWithValue("@fecha", desde);
                await deleteCommand.ExecuteNonQueryAsync();

                SqliteCommand selectCommand = new()
                {
                    Connection = db,
                    CommandText = "SELECT id, fecha, destino, vagon, ctg, tbrutas, tienepdf, parametro FROM OPERATIVO ORDER BY id;"
                };

                SqliteDataReader query = await selectCommand.ExecuteReaderAsync();
                DataTable data = new DataTable();
                // Loading into a DataTable lets the reader be disposed before the rows are
                // projected.
                data.Load(query);
                query.Dispose();
                retorno = (from DataRow dr in data.AsEnumerable()
                           select new DtoOperativo
                           {
                               // A NULL vagon, ctg, tbrutas, tienepdf or fecha makes the Convert
                               // call throw, and the catch returns an empty list; a NULL destino
                               // or parametro becomes an empty string.
                               NROOPERATIVO = Convert.ToInt32(dr["id"]),
                               FECHA = new DateTime(Convert.ToInt64(dr["fecha"])),
                               DESTINO = dr["destino"].ToString(),
                               VAGON = Convert.ToInt32(dr["vagon"]),
                               CTG = Convert.ToInt64(dr["ctg"]),
                               TBRUTAS = Convert.ToInt32(dr["tbrutas"]),
                               TIENEPDF = Convert.ToInt32(dr["tienepdf"]) == 1,
                               PARAMETRO = dr["parametro"].ToString()
                           }).ToList();

                await db.CloseAsync();
            }
            catch (Exception ex)
            {
            }

            // Empty when the table is empty or anything above threw.
            return retorno;
        }
    }
}
