using System;
using System.Collections;
using System.Data;
using System.IO;

using Finisar.SQLite;

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// <b>SQLiteFileError</b> interfaces with a SQLite database to record errors in displaying files in the Restore dialog box. 
    /// This class uses Finisar.SQLite, and the public members lock on the instance.
    /// </summary>
    /// <threadsafety static="false" instance="true"/>
	/// <seealso cref="Galvilix.EvriMex.Utility.ErrorDefinitions"/>
    public class SQLiteFileError : MarshalByRefObject
    {
        /// <summary>
        /// Only the path is kept, not a live connection. Every public call opens its own connection
        /// and disposes it before returning.
        /// </summary>
        private string mDbPath;
        private string mConnectionString;

        /// <summary>
        /// These in-memory tallies are a cache of the per-severity counts over all rows.
        /// GetErrorCount and GetWarningCount rebuild them whenever their sum differs from COUNT(*)
        /// on the table.
        /// </summary>
        private int mErrorCount;
        private int mWarningCount;

        private string mTableName = "FileErrorTable";

        private string mIndexIDColumn = "IndexID";       
        private string mFileNameColumn = "FileName";
        private string mFileTimeStampColumn = "FileTimeStamp";
        private string mErrorIDColumn = "ErrorID";
        private string mExceptionMessageColumn = "ExceptionMessage";

        /// <summary>
        /// This error code marks a row whose path was recorded as missing. DoRemove(string) matches
        /// on it to clear entries lying under a removed file name.
        /// </summary>
        private int RulePathMissing = 0x0B;

        /// <summary>
        /// Add compares this cap with the error count plus the warning count, not with the row
        /// count. Rows whose code has no severity entry are not counted, so the table can grow past
        /// the cap.
        /// </summary>
        private int MaxRecords = 1000; // enough records to show all cold files in Restore Dialog



        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dbPath">Path to the SQLite database file. The file will be created if it does not exist.</param>
        public SQLiteFileError(string dbPath)
        {
            mDbPath = dbPath;
            mConnectionString = (string.Format("Data Source={0};Version=3;Synchronous=Full", mDbPath));
            // Whether the file exists decides everything below. A missing file means a new
            // database gets its table created, while an existing file is trusted to already
            // contain it.
            bool toClean = File.Exists(dbPath) == false;

            // log this out
            Console.WriteLine("SQLiteError DB file: " + dbPath);

            // Connect to the database - clean it or load it as-is

            using (SQLiteConnection conn = Connect(mConnectionString, toClean))
            {
                // A new database starts with zero counts. An existing one has them rebuilt by
                // reading every row and looking up each code's severity.
                if (toClean == true)
                {
                    // Create a statically sized table to store all the items in
                    CreateTables(conn);
                    mErrorCount = 0;
                    mWarningCount = 0;
                }
                else
                {
                    DoGetCounts(conn);
                }
            }
            // Failing to mark the file as a System file only gets logged. The instance is still
            // usable.
            try
            {
                FileInfo fi = new FileInfo(dbPath);
                fi.Attributes |= FileAttributes.System;
            }
            catch (Exception)
            {
                Galvilix.Utility.DBG.VERBOSE("Unable to set System file attribute on SQLiteFileError database.");
            }
        }


        /// <summary>
        /// CreateTables
        /// </summary>
        /// <param name="conn"></param>
        private void CreateTables(SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                
                // hold an exclusive lock on the database file
                cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
                cmd.ExecuteNonQuery();

                // compact the database to reclaim deleted space
                cmd.CommandText = "PRAGMA auto_vacuum = 1";
                // auto_vacuum has to be set before the first table exists, so it must come ahead
                // of CREATE TABLE.
                cmd.ExecuteNonQuery();

                // Create a statically sized table to store all the data in
                cmd.CommandText =
                    "CREATE TABLE [" + mTableName + "] " +
                    "( [" + mIndexIDColumn + "] integer primary key, " +
                    "[" + mFileNameColumn + "] text not null unique, " +
                    "[" + mFileTimeStampColumn + "] long, " +
                    "[" + mErrorIDColumn + "] long, " +
                    "[" + mExceptionMessageColumn + "] text)";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Connect to the database.
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="clean"></param>
        /// <returns></returns>
        private SQLiteConnection Connect(string connString, bool clean)
        {
            SQLiteConnection conn = new SQLiteConnection();
            if (clean)
            {
                // New=True is only added for a file that did not exist. Reconnecting to an
                // existing database never passes it.
                connString += ";New=True"; // SQLite3 new database
            }
            conn.ConnectionString = connString;
            try
            {
                conn.Open();
            }
            catch (System.Exception e)
            {
                Galvilix.Utility.DBG.ERROR("Connect Error: " + e.ToString());
                // The failed connection is closed before rethrowing, and the original exception is
                // preserved by the bare throw.
                conn.Close();
                throw;
            }
            if (conn.State != System.Data.ConnectionState.Open)
            {
                throw new System.Data.DataException(string.Format(@"failed to connect to '{0}'", connString));
            }
            return conn;
        }

 

        /// <summary>
        /// DropTables
        /// </summary>
        /// <param name="conn"></param>
        private void DropTables(SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("DROP TABLE [{0}]", mTableName);
                cmd.ExecuteNonQuery();
            }
        }

       


        /// <summary>
        /// <b>Add</b> an item to the database, or update it if it already exists. Removes the oldest record when the table is full.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(AutoBackupErrorItem item)
        {
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    // Find and RemoveOldestRecord open connections of their own while this one is
                    // still open. That works because lock(this) is reentrant on the same thread.
                    AutoBackupErrorItem existing = Find(item.FileName);
                    if (existing != null)
                    {
                        // the item already exists in the table, so we're going to update instead!
                        DoUpdate(conn, item, item.FileName);
                        UpdateErrorCount(existing, item);
                    }
                    else
                    {
                        // check and see if we can add it
                        int nTotalCount = (GetErrorCount() + GetWarningCount());
                        // When the table is full, the oldest row by timestamp is evicted before
                        // inserting. For example, 600 errors plus 400 warnings is 1000, so one row
                        // goes first.
                        if (nTotalCount >= MaxRecords)
                        {
                            this.RemoveOldestRecord();
                        }

                        DoAdd(conn, item);
                    }
                }
            }
        }
        
        private void DoAdd(SQLiteConnection conn, AutoBackupErrorItem item)
        {
            // An insert failure, such as a unique violation on FileName, is logged and swallowed.
            // Add does not report it, and the counts are left unchanged.
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("INSERT INTO {0} (FileName, FileTimeStamp, ErrorID, ExceptionMessage) values (@FileName, @FileTimeStamp, @ErrorID, @ExceptionMessage)", mTableName);
                    // The name is stored exactly as given. Find, Update and Remove lower-case
                    // their argument and match it against the lower-cased stored name.
                    cmd.Parameters.Add("@FileName", item.FileName.ToString());
                    cmd.Parameters.Add("@FileTimeStamp", item.FileTimeStamp.ToFileTime());
                    cmd.Parameters.Add("@ErrorID", item.ErrorID);
                    cmd.Parameters.Add("@ExceptionMessage", item.OriginalExceptionMessage);
                    cmd.ExecuteNonQuery();

                    // Counting happens only after ExecuteNonQuery returns, so a failed insert does
                    // not change the tallies.
                    AddErrorCount(item);
                }
            }
            catch (System.Exception e)
            {
                Galvilix.Utility.DBG.ERROR("Error in SQLiteFileError::DoAdd - " + e.ToString());
            }
        }


        /// <summary>
        /// This calls the public Peek and Remove, which take the lock themselves, so the whole
        /// sequence is not atomic against other callers.
        /// </summary>
        public int RemoveOldestRecord()
        {
            AutoBackupErrorItem item = this.Peek(this.mFileTimeStampColumn);
            if (item == null)
                return (0);
            // The return value is the number of rows deleted, which is 0 when the table is empty.
            return (this.Remove(item.IndexID));
        }








        /// <summary>
        /// <b>Remove</b> an item from the database based on IndexID.
        /// </summary>
        /// <param name="indexID">The IndexID to remove.</param>
        public int Remove(long indexID)
        {
            int rowsRemoved = 0;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    rowsRemoved = DoRemove(conn, indexID);
                }
            }

            return rowsRemoved;

        }


        private int DoRemove(SQLiteConnection conn, long indexID)
        {
            int numRowsRemoved = 0;
            AutoBackupErrorItem item;

            // The row is read before it is deleted, because its ErrorID decides which count to
            // decrement.
            item = this.Find(indexID);

            if (item != null)
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("DELETE from {0} where {1}=\"{2}\" ", mTableName, mIndexIDColumn, indexID);
                    numRowsRemoved = cmd.ExecuteNonQuery();
                    this.DecreaseErrorCount(item);
                }
            }
           
            return numRowsRemoved;
        }

        /// <summary>
        /// <b>Remove</b> an item from the database based on file name.  Also deletes child records.
        /// <remarks>If no item matches, items recorded as missing paths under which the file name lies are removed.</remarks>
        /// </summary>
        /// <param name="relPath">The file name to remove.</param>
        public int Remove(string relPath)
        {
            int rowsRemoved = 0;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    rowsRemoved = DoRemove(conn, relPath);
                }
            }
          return rowsRemoved;
        }

        private int DoRemove(SQLiteConnection conn, string fileName)
        {
            int numRowsRemoved = 0;
            // The lookup and the delete ignore letter case: both sides are lower-cased.
            fileName = fileName.ToLower();
            AutoBackupErrorItem item;

            item = this.Find(fileName);
            if (item != null)
            {
           

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = String.Format("DELETE from {0} where lower({1})=@FileName ", mTableName, mFileNameColumn);
                cmd.Parameters.Add("@FileName", fileName);
                numRowsRemoved = cmd.ExecuteNonQuery();
                // The count is decremented once, no matter how many rows ExecuteNonQuery reports
                // as deleted.
                this.DecreaseErrorCount(item);
            }
            }
            else // root was made cold, remove child items recursively  
            {
                ArrayList deletedItems = new ArrayList();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    
                    cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = {2}", this.mTableName, this.mErrorIDColumn, this.RulePathMissing);
                    using (IDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        long indexID = r.GetInt64(0);
                        string lastv = r.GetString(1).ToLower();

                        // The stored path must be a prefix ending at a path separator (\ or /). For
                        // example, a stored "a\b" matches the name "a\b\c.txt", but not "a\bc".
                        if (fileName.StartsWith(lastv) && (fileName.Length == lastv.Length || lastv.EndsWith("\\") || lastv.EndsWith("/") || fileName[lastv.Length] == '\\' || fileName[lastv.Length] == '/'))
                        {
                            deletedItems.Add(indexID);
                        }
                    }
                }
                
                // remove outside of the Execute operation or database might lock
                foreach (long index in deletedItems)
                {
                    this.Remove(index);
                }
                
            }
           
            return numRowsRemoved;
        }


        /// <summary>
        /// <b>Update</b> an item in the database.
        /// </summary>
        /// <param name="item">The item to update.</param>
        /// <param name="fileName">The file name of the record to update.</param>
        public int Update(AutoBackupErrorItem item, string fileName)
        {
            int rowsChanged = 0;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    rowsChanged = DoUpdate(conn, item, fileName);
                }
            }
            return rowsChanged;
        }


        private int DoUpdate(SQLiteConnection conn, AutoBackupErrorItem item, string fileName)
        {            
            int rowsChanged = 0;

            // The stored name is lower-cased for the match, so a name stored with upper-case
            // letters is still updated.
            fileName = fileName.ToLower();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("UPDATE {0} SET FileTimeStamp=@b_FileTimeStamp, ErrorID=@b_ErrorID, ExceptionMessage=@b_ExceptionMessage where lower(FileName)=@b_FileName", mTableName);
                cmd.Parameters.Add("@b_FileTimeStamp", item.FileTimeStamp.ToFileTime());
                cmd.Parameters.Add("@b_ErrorID", item.ErrorID);
                cmd.Parameters.Add("@b_ExceptionMessage", item.OriginalExceptionMessage);
                cmd.Parameters.Add("@b_FileName", fileName);
                rowsChanged = cmd.ExecuteNonQuery();
            }
            return rowsChanged;
        }


        /// <summary>
        /// Find a <b>SQLiteFileError</b> item.
        /// </summary>
        /// <param name="indexID"></param>
        /// <returns></returns>
        public AutoBackupErrorItem Find(long indexID)
        {
            AutoBackupErrorItem item = null;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    item = DoFind(conn, indexID);
                }
            }
            return item;
        }

        private AutoBackupErrorItem DoFind(SQLiteConnection conn, long indexID)
        {
            AutoBackupErrorItem item = null;

            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}=\"{2}\"", mTableName, mIndexIDColumn, indexID);
                using (IDataReader r = cmd.ExecuteReader())
                // The IndexID is the primary key, so at most one row is read.
                while (r.Read())
                {
                    item = new AutoBackupErrorItem();
                    item.IndexID = r.GetInt64(0);
                    item.FileName = r.GetString(1);
                    // The timestamp is stored as a Windows file time, a long produced by
                    // ToFileTime. FromFileTime turns it back into local time.
                    item.FileTimeStamp = DateTime.FromFileTime(r.GetInt64(2));
                    item.ErrorID = r.GetInt64(3);
                    // GetString on column 4 expects text. A row with a null message is not handled
                    // here.
                    item.OriginalExceptionMessage = r.GetString(4);
                }
            }
            return item;
        }



        /// <summary>
        /// Find a <b>SQLiteFileError</b> item.
        /// </summary>
        /// <param name="relPath"></param>
        /// <returns></returns>
        public AutoBackupErrorItem Find(string relPath)
        {
            AutoBackupErrorItem item = null;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    item = DoFind(conn, relPath);
                }
            }
            return item;
        }

        private AutoBackupErrorItem DoFind(SQLiteConnection conn, string fileName)
        {
            AutoBackupErrorItem item = null;

            fileName = fileName.ToLower();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT * FROM {0} WHERE lower({1})=@FileName", mTableName, mFileNameColumn);
                cmd.Parameters.Add("@FileName", fileName);
                using (System.Data.IDataReader r = cmd.ExecuteReader())

                while (r.Read())
                {
                    item = new AutoBackupErrorItem();
                    item.IndexID = r.GetInt64(0);
                    item.FileName = r.GetString(1);
                    item.FileTimeStamp = DateTime.FromFileTime(r.GetInt64(2));
                    item.ErrorID = r.GetInt64(3);
                    item.OriginalExceptionMessage = r.GetString(4);
                }
            }
            return item;
        }



     
        /// <summary>
        /// Purge all records.
        /// </summary>
        public void Purge()
        {
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    // Clearing the table does not reset mErrorCount or mWarningCount. The next
                    // GetErrorCount or GetWarningCount sees the mismatch and recounts.
                    DoClear(conn);
                }
            }
        }


        private void DoClear(SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("DELETE FROM [{0}]", mTableName);
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Cleanup the database (SQLite only).
        /// </summary>
        public void Cleanup()
        {
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    DoCleanup(conn);
                }
            }
        }

        private void DoCleanup(SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "VACUUM";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Get all the items in the database.
        /// </summary>
        /// <returns>An <b>ArrayList</b> of all the AutoBackupErrorItems in the database.</returns>
        public ArrayList GetAll()
        {
            ArrayList items = null;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    items = DoGetAll(conn);
                }
            }
            return items;
        }


        private ArrayList DoGetAll(SQLiteConnection conn)
        {
            ArrayList items = new ArrayList();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT * FROM {0}", mTableName);
                using (System.Data.IDataReader r = cmd.ExecuteReader())

                while (r.Read())
                {
                    AutoBackupErrorItem item = new AutoBackupErrorItem();
                    item.IndexID = r.GetInt64(0);
                    item.FileName = r.GetString(1);
                    item.FileTimeStamp = DateTime.FromFileTime(r.GetInt64(2));
                    item.ErrorID = r.GetInt64(3);
                    item.OriginalExceptionMessage = r.GetString(4);
                    items.Add(item);
                }
            }
            return items;
        }

        private long DoGetCount(SQLiteConnection conn)
        {
            // A result of -1 means COUNT returned nothing usable. Because it can never equal the
            // sum of two counts that start at zero, it forces a recount.
            long count = -1;
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT COUNT(*) FROM {0} ", mTableName);

                object result = cmd.ExecuteScalar();
                if (result != null && result != System.DBNull.Value)
                {
                    count = (long)result;
                }
            }
            return count;
        }

        /// <summary>
        /// Get the number of items whose error code has error severity.
        /// </summary>
        /// <returns>The count of errors.</returns>
        public int GetErrorCount()
        {
            long count = 0;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    count = DoGetCount(conn);
                    
                    // If the counts have drifted, they are rebuilt from every row, each of which
                    // costs a severity lookup.
                    if (count != (mErrorCount + mWarningCount))
                    {
                        // The counts have somehow gotten out of sync
                        // We must recalc
                        DoGetCounts(conn);
                    }
                }
            }
            return mErrorCount;
        }

        /// <summary>
        /// Get the number of items whose error code has warning severity.
        /// </summary>
        /// <returns>The count of warnings.</returns>
        public int GetWarningCount()
        {
            long count = 0;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    count = DoGetCount(conn);
                    if (count != (mErrorCount + mWarningCount))
                    {
                        // The counts have somehow gotten out of sync
                        // We must recalc
                        DoGetCounts(conn);
                    }
                }
            }
            return mWarningCount;
        }

        private void DoGetCounts(SQLiteConnection conn)
        {
            mErrorCount = 0;
            mWarningCount = 0;

            ArrayList items = DoGetAll(conn);
            foreach (AutoBackupErrorItem item in items)
            {
                AddErrorCount(item);
            }
        }

        private void AddErrorCount(AutoBackupErrorItem item)
        {

            System.Data.DataRow row = null;

            try
            {
                row = ErrorDefinitions.Instance.Select(item.ErrorID.ToString());
                if (row != null)
                {
                    // Column 1 of the definition row holds the severity. A value of 1 counts as an
                    // error and anything else as a warning. An unknown code yields no row and is
                    // not counted.
                    int severity = (int)row[1];
                    if (severity == 1)
                        this.mErrorCount++;
                    else
                        this.mWarningCount++;

                }
                
            }
            catch (Exception e)
            {
                Galvilix.Utility.DBG.ERROR("AddErrorCount: " + e.ToString());
            }
        }

        private void DecreaseErrorCount(AutoBackupErrorItem item)
        {
            System.Data.DataRow row = null;
            try
            {
                row = ErrorDefinitions.Instance.Select(item.ErrorID.ToString());
            }
            catch (Exception e)
            {
                Galvilix.Utility.DBG.ERROR("DecreaseErrorCount: " + e.ToString());
            }

            // An unknown code is skipped here just as it is in AddErrorCount, which keeps adds and
            // removes balanced.
            if (row == null)
                return;

            int severity = (int)row[1];
            if (severity == 1)
                this.mErrorCount--;
            else
                this.mWarningCount--;
        }

        private void UpdateErrorCount(AutoBackupErrorItem oldItem, AutoBackupErrorItem newItem)
        {
            System.Data.DataRow row = null;
            try
            {
                row = ErrorDefinitions.Instance.Select(oldItem.ErrorID.ToString());
                // If either code is unknown, the exception thrown here gets logged and neither
                // count changes.
                int oldSev = (int)row[1];
                row = ErrorDefinitions.Instance.Select(newItem.ErrorID.ToString());
                int newSev = (int)row[1];
                if (oldSev != newSev)
                {
                    if (oldSev == 1)
                    {
                        this.mErrorCount--;
                        this.mWarningCount++;
                    }
                    else
                    {
                        this.mErrorCount++;
                        this.mWarningCount--;

                    }
                }
                
            }
            catch (Exception e)
            {
                Galvilix.Utility.DBG.ERROR("UpdateErrorCount: " + e.ToString());
            }
        }


        /// <summary>
        /// Peek on the first item ordered by file name.
        /// </summary>
        /// <returns></returns>
        public AutoBackupErrorItem Peek() 
        {
            AutoBackupErrorItem item = null;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    item = DoPeek(conn, mFileNameColumn);
                }
            }
            return item;
        }

        /// <summary>
        /// Peek on an item
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public AutoBackupErrorItem Peek(string columnName)
        {
            AutoBackupErrorItem item = null;
            lock (this)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    item = DoPeek(conn, columnName);
                }
            }

            return item;
        }

        private AutoBackupErrorItem DoPeek(SQLiteConnection conn, string columnName) 
        {           
            AutoBackupErrorItem item = null;
            // A null, empty or unrecognised column name falls back to FileName. The name is
            // formatted straight into ORDER BY, so only the five known columns can reach the SQL.
            if ((columnName == null) || (columnName == string.Empty))
                    columnName = mFileNameColumn;
            if (columnName != mIndexIDColumn && columnName != mFileNameColumn && columnName != mFileTimeStampColumn &&
                columnName != mErrorIDColumn && columnName != mExceptionMessageColumn)
                    columnName = mFileNameColumn;
            using (SQLiteCommand cmd = conn.CreateCommand())
            {                
                // Ascending order with LIMIT 1 returns the smallest value. For FileTimeStamp, that
                // is the oldest entry.
                cmd.CommandText = string.Format("SELECT * FROM {0} ORDER BY {1} LIMIT 1", mTableName, columnName);
                using (System.Data.IDataReader r = cmd.ExecuteReader())

                while (r.Read())
                {
                    item = new AutoBackupErrorItem();
                    item.IndexID = r.GetInt64(0);
                    item.FileName = r.GetString(1);
                    item.FileTimeStamp = DateTime.FromFileTime(r.GetInt64(2));
                    item.ErrorID = r.GetInt64(3);
                    item.OriginalExceptionMessage = r.GetString(4);
                }
            }
            return item;
        }
    }

}
