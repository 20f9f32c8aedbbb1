/*
 * Keeps messages and AUV entries in a local SQLite database and writes diagnostics to a second
 * SQLite log database. Both file paths come from filling the Configuracion.DBPath format string,
 * with "mensajes." for messages and "log" for logs. The constructor starts CreateDatabase without
 * awaiting it; that method removes other message database files and creates the MENSAJE, AUV and
 * LOGS tables if they are absent. Each operation opens its own short-lived connection, and a
 * shared SemaphoreSlim serializes schema work, message reads and most AUV operations. Most methods
 * catch failures and record them through AddLog instead of throwing.
 */
using CymeTec.Models;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Linq;

namespace CymeTec.Services
{
    public class SQLiteMensajeStore
    {

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static SQLiteMensajeStore _instance;

        /// <summary>
        /// Creates a store on first access and returns that same object afterwards; the constructor
        /// is public, so other instances can also be created directly.
        /// </summary>
        public static SQLiteMensajeStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteMensajeStore();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Filled into the DBPath format string to name the message database, and also used as the
        /// file-name prefix when CreateDatabase searches for other message databases.
        /// </summary>
        private const string prefijo = "mensajes.";

        /// <summary>
        /// An initial and maximum count of 1 makes it an async mutex: one holder at a time, and
        /// every WaitAsync must be paired with exactly one Release or later callers wait forever.
        /// </summary>
        System.Threading.SemaphoreSlim semaforo = new(1, 1);

        /// <summary>
        /// Null when DBPath is null at construction; CreateDatabase and GetMessagesAsync then
        /// return early.
        /// </summary>
        private readonly string path = Configuracion.DBPath != null 
                                ? string.Format(Configuracion.DBPath, prefijo)
                                : null;

        public SQLiteMensajeStore()
        {
            // The returned task is discarded, so the constructor returns before the tables are
            // created and any exception stays inside that task.
            _ = CreateDatabase();
        }

        /// <summary>
        /// Repeatable: CREATE TABLE IF NOT EXISTS leaves existing tables and rows alone, so it can
        /// run again after DeleteDatabase drops tables.
        /// </summary>
        public async Task CreateDatabase()
        {
            if (path is null)
                return;

            // Held across file deletion and table creation so GetMessagesAsync and the AUV methods
            // that wait on the semaphore cannot run in the meantime.
            await semaforo.WaitAsync();
            try
            {
            
                // Lists app-data files named with the message prefix and ending in ".db"; each one
                // whose full path differs from path is deleted, so the current message database is
                // the one that remains.
                foreach (string file in Directory.GetFiles(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, prefijo + "*.db"))
                {
                    if (file != path)
                    {
                        File.Delete(file);
                   
                    }
                }

           


                if (!File.Exists(path))
                {
                    // Creates a zero-length file and closes the handle at once; SQLite treats an
                    // empty file as a new database.
                    File.Create(path).Dispose();
                }

           
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    // A failed CREATE is logged, and later queries fail against missing tables.
                    try
                    {
                        // Composite key (id, id_server): the same pair cannot be stored twice,
                        // while either value alone may repeat.
                        String tableCommand = "CREATE TABLE IF NOT " +
                            "EXISTS MENSAJE ( " +
                            "  id INTEGER,  " +
                            "  id_server INTEGER,  " +
                            "  id_tipo INTEGER NULL,  " +
                            "  cuerpo TEXT NULL,  " +
                            "  estado INTEGER NULL,  " +
                            "  direccion TEXT NULL,  " +
                            "  fecha_alta INTEGER NULL, " +
                            " fecha_envio INTEGER NULL, " +
                            " fecha_lectura INTEGER NULL, " +
                            "  PRIMARY KEY (id, id_server) " +
                            ")";
                        // Dates go into INTEGER columns as tick counts; SaveMessageAsync writes
                        // them and GetMessagesAsync reads them back.
                        await new SqliteCommand(tableCommand, db).ExecuteNonQueryAsync();

                        // The AUV id is the integer primary key, so AddAuvAsync fails for an id
                        // that is already present.
                        tableCommand = "CREATE TABLE IF NOT " +
                              "EXISTS AUV ( " +
                              "  id INTEGER PRIMARY KEY,  " +
                              "  auv TEXT NULL, " +
                              " estado INTEGER NULL " +
                              ")";
                        await new SqliteCommand(tableCommand, db).ExecuteNonQueryAsync();
                    }
                    catch (Exception ex)
                    {
                        // AddLog is not awaited; it opens the separate log database and does not
                        // wait on the semaphore, so it can run while this method holds it.
                        AddLog(new Log()
                        {
                            funcion = "CreateDatabase",
                            descripcion = ex.Message,
                            fecha = DateTime.Now
                        });
                    }




                    await db.CloseAsync();
                }

                // The log database uses the same format string with "log" filled in where the
                // message database uses the prefix.
                if (Configuracion.DBPath != null)
                {
                    using (var db = new SqliteConnection($"Filename={String.Format(Configuracion.DBPath, "log")}"))
                    {
                        db.Open();

                        try
                        {
                            // Same statement as in AddLog; errors here are ignored because AddLog
                            // creates the table again before every insert.
                            String tableCommand = "CREATE TABLE IF NOT " +
                                "EXISTS LOGS ( " +
                                "  fecha INTEGER,  " +
                                "  funcion VARCHAR(200) NULL,  " +
                                "  descripcion TEXT NULL " +
                                ")";
                            await new SqliteCommand(tableCommand, db).ExecuteNonQueryAsync();
                        }
                        catch (Exception ex)
                        {

                        }





                        await db.CloseAsync();
                    }
                }



            }
            finally
            {
                // Released in finally so a thrown deletion or connection error does not leave the
                // semaphore taken.
                semaforo.Release();
            }

            return;

        }

        /// <summary>
        /// With conAUV false only MENSAJE is dropped and the stored AUV rows are kept;
        /// CreateDatabase then recreates the dropped tables empty. A missing table makes DROP TABLE
        /// throw, and that exception reaches the caller.
        /// </summary>
        public async Task DeleteDatabase(bool conAUV = true)
        {
            using (var db = new SqliteConnection($"Filename={path}"))
            {
                db.Open();

                await new SqliteCommand("DROP TABLE MENSAJE", db).ExecuteNonQueryAsync();

                if (conAUV)
                    await new SqliteCommand("DROP TABLE AUV", db).ExecuteNonQueryAsync();

                await db.CloseAsync();

                // Runs after the connection is closed; CreateDatabase takes the semaphore itself,
                // and this method does not hold it, so the call does not wait on itself.
                await this.CreateDatabase();
            }
        }

        /// <summary>
        /// Upserts one message: a COUNT looks for an existing row, then one UPDATE or one INSERT
        /// runs. Returns true on success and false after logging any exception.
        /// </summary>
        public async Task<bool> SaveMessageAsync(Message item)
        {
            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    bool esta = false;
                    using (var selectCommand = new SqliteCommand())
                    {
                        // Message identity depends on direction: 'E' rows match on the mobile id,
                        // 'S' rows on the server id. For DIRECCION 'S' and ID_MENSAJE 42 it counts
                        // 'S' rows with id_server 42; any other direction value never matches, so
                        // such a message is always inserted.
                        selectCommand.Connection = db;

                        // Use parameterized query to prevent SQL injection attacks
                        selectCommand.CommandText = "SELECT COUNT(*) FROM MENSAJE WHERE direccion = @direccion AND ((direccion = 'E' AND id = @id) OR (direccion = 'S' AND id_server = @id_server));";
                        selectCommand.Parameters.AddWithValue("@direccion", item.DIRECCION);
                        selectCommand.Parameters.AddWithValue("@id", item.ID_MENSAJE_MOBILE);
                        selectCommand.Parameters.AddWithValue("@id_server", item.ID_MENSAJE);

                        var query = await selectCommand.ExecuteReaderAsync();

                        var dt = new DataTable();
                        dt.Load(query);
                        query.Dispose();

                        // COUNT(*) yields a single row, so esta is true when at least one stored
                        // row matches.
                        if (dt.Rows.Count > 0)
                        {
                            esta = Convert.ToInt32(dt.Rows[0][0]) > 0;
                        }
                    }

                    if (esta)
                    {
                        using (var updateCommand = new SqliteCommand())
                        {
                            // An encrypted message leaves the stored cuerpo untouched, so a body
                            // saved earlier is not overwritten; neither update changes fecha_alta.
                            updateCommand.Connection = db;

                            // Use parameterized query to prevent SQL injection attacks
                            if (item.isEncrypted)
                            {
                                updateCommand.CommandText = "UPDATE MENSAJE SET id = @id, id_server = @id_server, id_tipo = @id_tipo, estado = @estado, fecha_envio = @fecha_envio, fecha_lectura = @fecha_lectura WHERE direccion = @direccion AND (direccion = 'E' AND id = @id OR direccion = 'S' AND id_server = @id_server);";
                            }
                            else
                            {
                                updateCommand.CommandText = "UPDATE MENSAJE SET id = @id, id_server = @id_server, id_tipo = @id_tipo, cuerpo = @cuerpo, estado = @estado, fecha_envio = @fecha_envio, fecha_lectura = @fecha_lectura WHERE direccion = @direccion AND (direccion = 'E' AND id = @id OR direccion = 'S' AND id_server = @id_server);";
                                updateCommand.Parameters.AddWithValue("@cuerpo", item.CUERPO);
                            }

                            updateCommand.Parameters.AddWithValue("@id", item.ID_MENSAJE_MOBILE);
                            updateCommand.Parameters.AddWithValue("@id_server", item.ID_MENSAJE);
                            updateCommand.Parameters.AddWithValue("@id_tipo", item.ID_TIPO_MENSAJE);
                            updateCommand.Parameters.AddWithValue("@direccion", item.DIRECCION);

                            updateCommand.Parameters.AddWithValue("@estado", item.ESTADO);
                            // Dates are written as DateTime.Ticks in text form; the INTEGER column
                            // affinity stores the numeric text as an integer, which
                            // GetMessagesAsync turns back into a DateTime with Convert.ToInt64.
                            // DateTime.MinValue, for example, is stored as 0.
                            updateCommand.Parameters.AddWithValue("@fecha_envio", item.FECHA_ENVIO.Ticks.ToString());
                            updateCommand.Parameters.AddWithValue("@fecha_lectura", item.FECHA_LECTURA.Ticks.ToString());

                            await updateCommand.ExecuteNonQueryAsync();
                        }
                    }
                    else
                    {
                        using (var insertCommand = new SqliteCommand())
                        {
                            insertCommand.Connection = db;

                            // Use parameterized query to prevent SQL injection attacks
                            insertCommand.CommandText = "INSERT INTO MENSAJE (id, id_server, id_tipo, cuerpo, estado, direccion, fecha_alta, fecha_envio, fecha_lectura) VALUES (@id, @id_server, @id_tipo, @cuerpo, @estado, @direccion, @fecha_alta, @fecha_envio, @fecha_lectura);";
                            // The insert writes cuerpo whether or not isEncrypted is set, unlike
                            // the update path.
                            insertCommand.Parameters.AddWithValue("@id", item.ID_MENSAJE_MOBILE);
                            insertCommand.Parameters.AddWithValue("@id_server", item.ID_MENSAJE);
                            insertCommand.Parameters.AddWithValue("@id_tipo", item.ID_TIPO_MENSAJE);

                            insertCommand.Parameters.AddWithValue("@cuerpo", item.CUERPO);
                            insertCommand.Parameters.AddWithValue("@estado", item.ESTADO);
                            insertCommand.Parameters.AddWithValue("@direccion", item.DIRECCION);
                            insertCommand.Parameters.AddWithValue("@fecha_alta", item.FECHA_ALTA.Ticks.ToString());
                            insertCommand.Parameters.AddWithValue("@fecha_envio", item.FECHA_ENVIO.Ticks.ToString());
                            insertCommand.Parameters.AddWithValue("@fecha_lectura", item.FECHA_LECTURA.Ticks.ToString());

                            await insertCommand.ExecuteNonQueryAsync();
                        }

                    }

                    await db.CloseAsync();

                    return true;
                }


            }
            catch (Exception e)
            {
                AddLog(new Log()
                {
                    funcion = "SaveMessageAsync",
                    descripcion = e.Message,
                    fecha = DateTime.Now
                });

                return false;
            }



        }

        /// <summary>
        /// Trims the table to the newest Configuracion.CantidadMensajes rows, then returns what
        /// remains, oldest first. Returns null when path is null and an empty list if the read
        /// fails.
        /// </summary>
        public async Task<List<Message>> GetMessagesAsync()
        {
            if (path is null)
                return null;

            // Held for both the delete and the read, and released in finally even on the return
            // inside the try.
            await semaforo.WaitAsync();

            List<Message> retorno = new List<Message>();
            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    using (var deleteCommand = new SqliteCommand())
                    {
                        deleteCommand.Connection = db;

                        // Ranks rows newest first by fecha_alta, breaking ties by id and then
                        // id_server, and deletes every row ranked past the limit. With a limit of
                        // 100 and 105 stored rows, ranks 101 to 105, the five oldest, are removed.
                        deleteCommand.CommandText = "DELETE FROM MENSAJE WHERE (id, id_server) IN (SELECT id, id_server FROM (SELECT id, id_server, ROW_NUMBER() OVER (ORDER BY fecha_alta DESC, id DESC, id_server DESC) AS row_num FROM MENSAJE) where row_num > @cantidad);";
                        deleteCommand.Parameters.AddWithValue("@cantidad", Configuracion.CantidadMensajes);

                        // Runs synchronously, unlike the other commands here.
                        deleteCommand.ExecuteNonQuery();
                    }


                    using (var selectCommand = new SqliteCommand())
                    {
                        selectCommand.Connection = db;

                        // Ascending fecha_alta, so the oldest kept message comes first.
                        selectCommand.CommandText = "SELECT id, id_server, id_tipo, cuerpo, estado, direccion, fecha_alta, fecha_envio, fecha_lectura FROM MENSAJE ORDER BY fecha_alta";

                        var query = await selectCommand.ExecuteReaderAsync();

                        var dt = new DataTable();
                        dt.Load(query);
                        query.Dispose();

                        // retorno is replaced only after ToList finishes, so a NULL column that
                        // makes Convert.ToInt32 or Convert.ToInt64 throw leaves the empty list in
                        // place, and that list is returned after logging.
                        retorno = dt.AsEnumerable().Select(dr => new Message
                        {
                            ID_MENSAJE = Convert.ToInt32(dr["id_server"]),
                            ID_MENSAJE_MOBILE = Convert.ToInt32(dr["id"]),
                            ID_TIPO_MENSAJE = Convert.ToInt32(dr["id_tipo"]),
                            FECHA_ALTA = new DateTime(Convert.ToInt64(dr["fecha_alta"])),
                            FECHA_ENVIO = new DateTime(Convert.ToInt64(dr["fecha_envio"])),
                            FECHA_LECTURA = new DateTime(Convert.ToInt64(dr["fecha_lectura"])),
                            CUERPO = dr["cuerpo"].ToString(),
                            ESTADO = Convert.ToInt32(dr["estado"]),
                            DIRECCION = dr["direccion"].ToString(),
                            isEncrypted = false
                        }).ToList();

                    }



                    // The finally block releases the semaphore after this return.
                    return retorno;
                }


            }
            catch (Exception e)
            {
                AddLog(new Log()
                {
                    funcion = "GetMessagesAsync",
                    descripcion = e.Message,
                    fecha = DateTime.Now
                });
            }
            finally
            {
                semaforo.Release();
            }


            // Reached only after a caught exception, returning the empty list.
            return retorno;
        }

        
        /// <summary>
        /// Inserts a new AUV row; a duplicate id violates the primary key, and the error is logged,
        /// not thrown.
        /// </summary>
        public async Task AddAuvAsync(long id, string item, int estado)
        {
            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    var insertCommand = new SqliteCommand()
                    {
                        Connection = db,
                        CommandText = "INSERT INTO AUV (id, auv, estado) VALUES (@id, @auv, @estado);"
                    };
                    insertCommand.Parameters.AddWithValue("@id", id);
                    insertCommand.Parameters.AddWithValue("@auv", item);
                    insertCommand.Parameters.AddWithValue("@estado", estado);

                    await insertCommand.ExecuteNonQueryAsync();

                    await db.CloseAsync();

                    return;
                }


            }
            catch (Exception e)
            {
                AddLog(new Log()
                {
                    funcion = "AddAuvAsync",
                    descripcion = e.Message,
                    fecha = DateTime.Now
                });
            }



        }

        
        /// <summary>
        /// Replaces the text and state of the row with the given id; when no row matches, nothing
        /// changes and no error is raised.
        /// </summary>
        public async Task UpdateAuvAsync(long id, string item, int estado)
        {
            await semaforo.WaitAsync();

            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    var updateCommand = new SqliteCommand()
                    {
                        Connection = db,
                        CommandText = "UPDATE AUV SET auv = @auv, estado=@estado WHERE id = @id;"
                    };
                    updateCommand.Parameters.AddWithValue("@id", id);
                    updateCommand.Parameters.AddWithValue("@auv", item);
                    updateCommand.Parameters.AddWithValue("@estado", estado);
                    await updateCommand.ExecuteNonQueryAsync();

                    await db.CloseAsync();
                }


            }
            catch (Exception e)
            {
                AddLog(new Log()
                {
                    funcion = "UpdateAuvAsync",
                    descripcion = e.Message,
                    fecha = DateTime.Now
                });
            }

            // The catch handles any exception from the body and AddLog's failures stay inside its
            // task, so this release is still reached.
            semaforo.Release();

        }

       
        /// <summary>
        /// Removes the AUV row with the given id; an absent id deletes nothing and raises no error.
        /// </summary>
        public async Task DeleteAuvAsync(long id)
        {
            await semaforo.WaitAsync();

            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();



                    var deleteCommand = new SqliteCommand()
                    {
                        Connection = db,
                        CommandText = "DELETE FROM AUV WHERE id = @id;"
                    };
                    deleteCommand.Parameters.AddWithValue("@id", id);
                    await deleteCommand.ExecuteNonQueryAsync();

                    await db.CloseAsync();
                }


            }
            catch (Exception e)
            {
                AddLog(new Log()
                {
                    funcion = "DeleteAuvAsync",
                    descripcion = e.Message,
                    fecha = DateTime.Now
                });
            }

            semaforo.Release();

        }
        
        /// <summary>
        /// Returns all AUV entries sorted by the auv text. There is no catch, so any failure
        /// reaches the caller, while finally still releases the semaphore.
        /// </summary>
        public async Task<List<AUVTable>> GetAUVAsync()
        {
            await semaforo.WaitAsync();
            var list = new List<AUVTable>();
            try
            {
                using (var db = new SqliteConnection($"Filename={path}"))
                {
                    db.Open();

                    var selectCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "SELECT id, auv, estado FROM AUV ORDER BY auv"
                    };

                    var query = await selectCommand.ExecuteReaderAsync();

                    var dt = new DataTable();
                    dt.Load(query);
                    query.Dispose();

                    // Convert.ToInt32 throws OverflowException for an id beyond the Int32 range
                    // and throws on a NULL estado; either exception leaves this method.
                    return dt.AsEnumerable().Select(dr => new AUVTable
                    {
                        ID = Convert.ToInt32(dr["id"]),
                        AUV = dr["auv"].ToString(),
                        ESTADO = Convert.ToInt32(dr["estado"])
                    }).ToList();
                }
            }
            finally
            {
                semaforo.Release();
            }
        }

        /// <summary>
        /// Reads every log entry, oldest first. Any exception, including String.Format receiving a
        /// null DBPath, is swallowed, and the empty list is returned.
        /// </summary>
        public async Task<List<Log>> GetLog()
        {
            var log = new List<Log>();
            try
            {
                using (var db = new SqliteConnection($"Filename={String.Format(Configuracion.DBPath, "log")}"))
                {
                    db.Open();

                    var selectCommand = new SqliteCommand
                    {
                        Connection = db,
                        CommandText = "SELECT fecha, funcion, descripcion FROM LOGS ORDER BY fecha"
                    };

                    var query = await selectCommand.ExecuteReaderAsync();

                    var dt = new DataTable();
                    dt.Load(query);
                    query.Dispose();

                    // fecha holds the tick count written by AddLog.
                    return dt.AsEnumerable().Select(dr => new Log
                    {
                        fecha = new DateTime(Convert.ToInt64(dr["fecha"])),
                        funcion = dr["funcion"].ToString(),
                        descripcion = dr["descripcion"].ToString()
                    }).ToList();
                }
            }
            catch (Exception e)
            {
            }

            return log;
        }

        /// <summary>
        /// Callers do not await it; a failure, such as a failed INSERT or no DBPath, stays in the
        /// returned task.
        /// </summary>
        public async Task AddLog(Log item)
        {
            // A null item is ignored without touching the database.
            if (item == null)
                return;

            using (var db = new SqliteConnection($"Filename={String.Format(Configuracion.DBPath, "log")}"))
            {
                db.Open();

                try
                {
                    // The table is created here as well, so logging works even before
                    // CreateDatabase has run or after it failed.
                    String tableCommand = "CREATE TABLE IF NOT " +
                        "EXISTS LOGS ( " +
                        "  fecha INTEGER,  " +
                        "  funcion VARCHAR(200) NULL,  " +
                        "  descripcion TEXT NULL " +
                        ")";
                    await new SqliteCommand(tableCommand, db).ExecuteNonQueryAsync();
                }
                catch (Exception ex)
                {

                }

                var insertCommand = new SqliteCommand()
                {
                    Connection = db,
                    CommandText = "INSERT INTO LOGS (fecha, funcion, descripcion) VALUES (@fecha, @funcion, @descripcion)"
                };
                // Stored as a long tick count, which GetLog turns back into a DateTime.
                insertCommand.Parameters.AddWithValue("@fecha", item.fecha.Ticks);
                insertCommand.Parameters.AddWithValue("@funcion", item.funcion);
                insertCommand.Parameters.AddWithValue("@descripcion", item.descripcion);


                // Synchronous insert inside the async method.
                insertCommand.ExecuteNonQuery();

                await db.CloseAsync();
            }





        }
    }
}
