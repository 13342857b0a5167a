/*
 * Opens SQLite database files through the Finisar provider behind the abstract SqlDelegate
 * contract, and makes sure each file has the expected schema. Connect is the entry point: a clean
 * connect, or one to a file without the files table, builds every table and index through
 * CreateTables. Any other file is upgraded in place, with UpdateTable adding the deleted_date
 * column and AddTable adding the metadata table. Two per-instance flags record finished upgrades,
 * so later Connect calls on the same instance skip those checks. The remaining members run single
 * statements (VACUUM, DROP, parameter add) or delete the database file.
 */
#region Using directives

using System;
using System.IO;

using System.Data;
using Finisar.SQLite;
using Galvilix.Utility;

#endregion

namespace Galvilix.EvriMex.DataAccess
{
    /// <summary>
    /// Every method that takes an IDbConnection expects one returned by the same implementation's
    /// Connect, because implementations cast it to their provider's connection type.
    /// </summary>
    public abstract class SqlDelegate
    {
        public abstract string GetConnectionString();
        public abstract IDbConnection Connect(string connString, bool clean);
        public abstract void Cleanup(IDbConnection conn);
        public abstract void DropTables(IDbConnection conn);
        public abstract void CreateTables(IDbConnection conn);
        public abstract void CreateTable(IDbConnection conn, string tableName);
        public abstract bool DoesTableExist(IDbConnection conn, string tableName);
        public abstract void AddParameter(IDataParameterCollection cmdParams, string name, object val);
        public abstract void Delete(string dbName);
    }

    /// <summary>
    /// Every method here casts its connection to SQLiteConnection, so passing another provider's
    /// connection throws InvalidCastException.
    /// </summary>
    public class SQLiteDelegate : SqlDelegate
    {
        /// <summary>
        /// Path of the database file, stored only by the one-argument constructor.
        /// </summary>
        private string mDBName;
        /// <summary>
        /// Stays null when the parameterless constructor is used, so GetConnectionString then
        /// returns null.
        /// </summary>
        private string mConnectionString;

        //new schema changes
        private bool bUpdateTable = false;
        /// <summary>
        /// Set once AddTable finds or creates the metadata table. Like bUpdateTable, it never
        /// resets, so only the first successful Connect on this instance pays for the check.
        /// </summary>
        private bool bAddTable = false;

        /// <summary>
        /// For dbName "data.db" the connection string becomes "Data Source=data.db;Version=3".
        /// </summary>
        public SQLiteDelegate(string dbName)
        {
            mDBName = dbName;
            mConnectionString =
                String.Format("Data Source={0};Version=3", mDBName);
        }

        /// <summary>
        /// Leaves both fields unset; Connect and Delete still work because they take the connection
        /// string or path as arguments.
        /// </summary>
        public SQLiteDelegate()
        {
        }


        public override string GetConnectionString()
        {
            return mConnectionString;

        }

        /// <summary>
        /// For "Data Source=data.db;Version=3" with clean true, the provider opens "Data
        /// Source=data.db;Version=3;New=True". The caller owns the returned open connection and
        /// must close it.
        /// </summary>
        public override IDbConnection Connect(string connString, bool clean)
        {
            SQLiteConnection conn = new SQLiteConnection();

            if (clean)
            {
                connString += ";New=True"; //This creates a new sqlite DB
            }

            conn.ConnectionString = connString;
            conn.Open();
            // Covers an Open call that returns without raising an error while the connection still
            // isn't open.
            if (conn.State != ConnectionState.Open)
            {
                throw new DataException(String.Format("failed to connect to '{0}'", connString));
            }

            // A clean connect builds every table and index in one pass, and so does a connect to a
            // file without the files table (one a reader opened first, which SQLite made empty), so
            // the upgrade steps below apply only to an existing manifest.
            if (clean || !DoesTableExist(conn, "files"))
            {
                CreateTables(conn);
            }
            else
            {
                // A failed upgrade leaves its flag false, so the next Connect on this instance
                // tries that upgrade again.
                if( !bUpdateTable )
                    UpdateTable(conn);

                if (!bAddTable)
                    AddTable(conn);
            }

            return conn;
        }

        /// <summary>
        /// VACUUM rebuilds the whole file to reclaim free pages. SQLite refuses to run it while a
        /// transaction is open on the connection.
        /// </summary>
        public override void Cleanup(IDbConnection conn)
        {
            SQLiteConnection myConn = (SQLiteConnection)conn;
            using (SQLiteCommand cmd = myConn.CreateCommand())
            {
                cmd.CommandText = "VACUUM";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only these four tables are dropped; selected_files and metadata stay. Their indexes go
        /// with them. A missing table makes its DROP throw, and the drops after it don't run.
        /// </summary>
        public override void DropTables(IDbConnection conn)
        {
            SQLiteConnection myConn = (SQLiteConnection)conn;
            using (SQLiteCommand cmd = myConn.CreateCommand())
            {
                cmd.CommandText = "DROP TABLE [properties]";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DROP TABLE [file_instances] ";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DROP TABLE [files] ";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DROP TABLE [dirs] ";
                cmd.ExecuteNonQuery();


            }
        }

        /// <summary>
        /// None of these statements uses IF NOT EXISTS, so an existing table or index makes the
        /// call throw midway. That is why Connect calls it only for a new file or one without the
        /// files table.
        /// </summary>
        public override void CreateTables(IDbConnection conn)
        {
            SQLiteConnection myConn = (SQLiteConnection)conn;
            using (SQLiteCommand cmd = myConn.CreateCommand())
            {
                // In exclusive mode the connection keeps its lock after its first write until it
                // closes, so no other connection can use the file meanwhile.
                cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE TABLE [properties] ([name] text primary key unique, [value] text NULL)";
                cmd.ExecuteNonQuery();

                // Rows here refer to files through file_id, while files and dirs form a tree
                // through parent_id. Dates are 8-byte integers and the deleted and purgeable flags
                // are single characters.
                cmd.CommandText =
                    "CREATE TABLE [file_instances] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[file_id] integer NOT NULL , [created_date] integer(8) NULL , [modified_date] integer(8) NULL , [attributes] integer NULL, [checksum] text NULL,  [length] integer(8) NULL, [purgeable] char (1) NULL )";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE TABLE [files] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[name] text NOT NULL , [lower_name] text, [parent_id] integer NOT NULL , [deleted] char (1) NULL, [deleted_date] integer(8) NULL)";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE TABLE [selected_files] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[name] text NOT NULL , [lower_name] text)";
                cmd.ExecuteNonQuery();


                cmd.CommandText =
                    "CREATE TABLE [dirs] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[name] text NOT NULL , [lower_name] text, [parent_id] integer NOT NULL , [deleted] char (1) NULL)";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE TABLE [metadata] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[file] text NOT NULL , [metadata_update_time] integer NOT NULL , [uploader] text NOT NULL)";
                cmd.ExecuteNonQuery();

                // These indexes serve lookups by file id, modification date, parent directory,
                // lower-cased name, deleted flag and metadata file or uploader.
                cmd.CommandText =
                    "CREATE INDEX ix_fi_fileId ON [file_instances] ([file_id])";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE INDEX ix_fi_modDate ON [file_instances] ([modified_date])";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE INDEX ix_dirs_parentId ON [dirs] ([parent_id])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_files_parentId ON [files] ([parent_id])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_dirs_lower ON [dirs] ([lower_name])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_files_lower ON [files] ([lower_name])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_dirs_deleted ON [dirs] ([deleted])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_files_deleted ON [files] ([deleted])";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE INDEX ix_metadata_file ON [metadata] ([file])";
                cmd.ExecuteNonQuery();
                cmd.CommandText =
                    "CREATE INDEX ix_metadata_uploader ON [metadata] ([uploader])";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The tableName argument is not used: the call always creates selected_files. It throws if
        /// that table already exists.
        /// </summary>
        public override void CreateTable(IDbConnection conn, string tableName)
        {
            SQLiteConnection myConn = (SQLiteConnection)conn;
            using (SQLiteCommand cmd = myConn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "CREATE TABLE [selected_files] " +
                    "( [id] integer primary key autoincrement not null unique, " +
                    "[name] text NOT NULL , [lower_name] text)";
                cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Files created before deleted_date existed get the column here. bUpdateTable becomes true
        /// only when the column is found or added, and errors are logged rather than thrown.
        /// </summary>
        public void UpdateTable(IDbConnection conn)
        {
            //First DB version doesn't support deleted_date in files table, so add it on the fly
            string tableName = "files";
            string fieldName = "deleted_date";
            string fieldType = "integer(8)";
            try
            {
                if (!IsColumnExist(conn, tableName, fieldName))
                {
                    if (AddFieldToTables(conn, tableName, fieldName, fieldType))
                    {
                        bUpdateTable = true;
                    }
                }
                else
                {
                    bUpdateTable = true;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SQLiteDelegate::UpdateTable: " + ex.ToString());
            }      
        }

        /// <summary>
        /// Same DDL as the metadata part of CreateTables. It returns false if the table or either
        /// index fails, after logging the error.
        /// </summary>
        bool AddMetadataTable(IDbConnection conn)
        {
            bool bResult = true;
            try{
                SQLiteConnection myConn = (SQLiteConnection)conn;
                using (SQLiteCommand cmd = myConn.CreateCommand())
                {
                   
                    cmd.CommandText =
                        "CREATE TABLE [metadata] " +
                        "( [id] integer primary key autoincrement not null unique, " +
                        "[file] text NOT NULL , [metadata_update_time] integer NOT NULL , [uploader] text NOT NULL)";
                    cmd.ExecuteNonQuery();

               
                    cmd.CommandText =
                        "CREATE INDEX ix_metadata_file ON [metadata] ([file])";
                    cmd.ExecuteNonQuery();
                  
                    cmd.CommandText =
                        "CREATE INDEX ix_metadata_uploader ON [metadata] ([uploader])";
                    cmd.ExecuteNonQuery();
                
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SQLiteDelegate::AddMetadataTable - Error Creating metadata table/index " + ex.ToString());
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// bAddTable becomes true only once the metadata table exists. A failure is logged and
        /// leaves the flag false.
        /// </summary>
        public void AddTable(IDbConnection conn)
        {
            //Older DB versions don't have the metadata table, so add it on the fly
            string tableName = "metadata";
            try
            {
                if (!DoesTableExist(conn,tableName))
                {
                    if (AddMetadataTable(conn))
                    {
                        bAddTable = true;
                    }
                }
                else
                {
                    bAddTable = true;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SQLiteDelegate::UpdateTable: " + ex.ToString());
            }
        }


        /// <summary>
        /// Returns true only when sqlite_master lists a table with exactly this name. A null name
        /// is treated as empty, which no table has.
        /// </summary>
        public override bool DoesTableExist(IDbConnection conn, string tableName)
        {
            //Check if table exists, if not return false
            bool ret = true;
            SQLiteConnection myConn = (SQLiteConnection)conn;
            using (SQLiteCommand cmd = myConn.CreateCommand())
            {
                // Doubling single quotes keeps the name inside the SQL literal: "a'b" becomes
                // 'a''b'.
                string safeName = (tableName ?? String.Empty).Replace("'", "''");
                cmd.CommandText = String.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}' LIMIT 1",safeName);
                // The reader is closed at once: left open, it keeps the file locked after the
                // connection closes, and another connection can't write to it.
                using (IDataReader DataReader = cmd.ExecuteReader())
                {
                    if (!DataReader.Read()) // the table does not exist
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds out whether a column exists by selecting it and treating any exception as absence.
        /// A missing table therefore also gives false. The names are put into the SQL unquoted.
        /// </summary>
        bool IsColumnExist(IDbConnection conn, string tableName, string fieldName)
        {
            bool bIsExist = true;
            try
            {
                SQLiteConnection myConn = (SQLiteConnection)conn;
                using (SQLiteCommand cmd = myConn.CreateCommand())
                {
                    cmd.CommandText = String.Format("select {0} from {1}", fieldName, tableName);
                    cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                bIsExist = false;
                DBG.WARNING(String.Format("DOES NOT EXIST: \"{0}\" field to \"{1}\" table in {2}", fieldName, tableName, conn.ConnectionString));
            }
            return bIsExist;
        }

        /// <summary>
        /// Runs, for example, "ALTER TABLE files ADD deleted_date integer(8)", which gives existing
        /// rows NULL in the new column. Returns false after logging if the statement throws.
        /// </summary>
        Boolean AddFieldToTables(IDbConnection conn, string tableName, string fieldName, string fieldType)
        {
            bool bIsAdded = false;
            try
            {
                SQLiteConnection myConn = (SQLiteConnection)conn;
                using (SQLiteCommand cmd = myConn.CreateCommand())
                {
                    cmd.CommandText = String.Format("ALTER TABLE {0} ADD {1} {2}", tableName, fieldName, fieldType);
                    cmd.ExecuteNonQuery();

                    bIsAdded = true;
                    DBG.INFO(String.Format("Add \"{0}\" field to \"{1}\" table in {2}", fieldName, tableName, conn.ConnectionString));
                }
            }
            catch (Exception ex)
             {
                DBG.ERROR(String.Format("SQLiteDelegate::AddFieldToTables - Adding \"{0}\" field to \"{1}\" table in {2} Msg: {3}", fieldName, tableName, conn.Database, ex.ToString()));
             }
            return bIsAdded;
        }

        /// <summary>
        /// Casts to the Finisar collection, so it accepts only the Parameters of a SQLiteCommand.
        /// </summary>
        public override void AddParameter(IDataParameterCollection cmdParams, string name, object val)
        {
            SQLiteParameterCollection paramCollection = (SQLiteParameterCollection)cmdParams;
            paramCollection.Add(name, val);
        }

        /// <summary>
        /// Deletes the file at dbName. File.Delete does nothing if the file is missing, but any
        /// connection still open on it should be closed first, or deletion can fail with an
        /// IOException on Windows.
        /// </summary>
        public override void Delete(string dbName)
        {
            File.Delete(String.Format("{0}", dbName));
        }
    }
}
