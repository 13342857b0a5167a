/*
 * Keeps a snapshot of synchronized files in one SQLite table, keyed by the lower-cased relative
 * path and holding the full path, hash, last write time and length of each file. Each public
 * method locks the instance, opens a new connection through Connect, hands it to a private Do
 * method that runs one parameterized statement, and disposes the connection on return. The row
 * count and the total byte size are cached in fields. The constructor loads the count, and Add,
 * Remove, Purge and Cleanup keep both values in step; the total size is first computed lazily from
 * a SUM query. Besides single-entry edits, the class renames directory prefixes, lists entries
 * under a directory, reports snapshot entries whose files no longer exist in a file store, and
 * peeks at the entry with the lowest relative path.
 */
using System;
using System.Collections;
using System.Data;
using Finisar.SQLite;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Activation;

using Galvilix.Utility;
using Galvilix.EvriMex;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// Because lock(this) is reentrant, public methods that call other public methods (Add calling
	/// FindByRelPath) do not deadlock, though each nested call opens a second connection.
	/// </summary>
	public class SQLiteSnapshotFS : MarshalByRefObject, ISQLiteSnapshot
	{
		/// <summary>
		/// These names are used in the SELECT, COUNT, SUM, LIKE and DELETE queries, while
		/// CreateTables, DoAdd and both DoUpdate overloads spell the same names literally, so a
		/// rename must change both places.
		/// </summary>
		private string mTableName = "snapshot";
		private string mRelPathColumn = "relPath";
		private string mFullPathColumn = "fullPath";
		private string mHashColumn = "hash";
		private string mLastWriteTimeColumn = "lastWriteTime";
		private string mLenghtColumn = "length";

		private string mDbPath;
		private string mConnectionString;
		/// <summary>
		/// Cached row count returned by Count, kept up to date by the mutating methods instead of
		/// being queried each time.
		/// </summary>
		private int mCount;
		/// <summary>
		/// -1 means the total has not been calculated yet; TotalFileSize then fills it from a SUM
		/// query, and Add, Update and Remove only adjust it once it holds a real value.
		/// </summary>
		private long mTotalFileSize = -1;

		public SQLiteSnapshotFS(string dbPath)
		{
			mDbPath = dbPath;
			mConnectionString = String.Format("Data Source={0};Version=3;Synchronous=Off", mDbPath);
			// create is true when the database file is missing, which selects both the New=True
			// connection option and table creation.
			bool create = !File.Exists(dbPath);
			DBG.INFO(String.Format("SQLiteSnapshot DB Exist: {0} file: {1} ", create, dbPath));

			using (SQLiteConnection conn = Connect(mConnectionString, create))
			{
				if (create)
				{
					CreateTables(conn);

					mCount = 0;
				}
				else
				{
					// An existing database is counted once here, and afterwards the count is
					// maintained in memory.
					mCount = (int)DoGetCount(conn);
				}
			}

			//Hide sqlite database
			FileInfo dbFile = new FileInfo(dbPath);
			// The System attribute is set again on every construction, whether the file was just
			// created or already existed.
			dbFile.Attributes |= FileAttributes.System;
		}

		private SQLiteConnection Connect(string connString, bool clean)
		{
			SQLiteConnection conn = new SQLiteConnection();
			if (clean)
			{
				// New=True is added only when the file is being created, so opening an existing
				// snapshot does not ask for a new database.
				connString +=";New=True";
				DBG.INFO("Connect string: " + connString);
			}

			conn.ConnectionString = connString;
			try
			{
				conn.Open();
			}
			catch (Exception ex)
			{
				DBG.ERROR("Connect Error: " + ex.ToString());
				// A failed Open is logged and rethrown, so callers never receive a half-opened
				// connection.
				conn.Close();
				throw;
			}

			if (conn.State != System.Data.ConnectionState.Open)
			{
				throw new System.Data.DataException(String.Format("failed to connect to '{0}'", connString));
			}

			return conn;
		}

		/// <summary>
		/// Returns the ExecuteNonQuery result of the CREATE TABLE statement; any exception is
		/// logged and swallowed, so the constructor continues even if creation fails.
		/// </summary>
		private int CreateTables(SQLiteConnection conn)
		{
			int ret = 0;
			SQLiteCommand cmd = null;
			try
			{
				cmd = conn.CreateCommand();

				//Set auto vaccum to true
				cmd.CommandText = "PRAGMA auto_vacuum = 1";
				cmd.ExecuteNonQuery();

				//Create the snapshot table
				cmd.CommandText = "CREATE TABLE [snapshot] ( " +
					"[relPath] text primary key not null unique, " +
					"[fullPath] text not null, " +
					"[hash] text, " +
					"[lastWriteTime] long, " +
					"[length] long)";

				// The column order relPath, fullPath, hash, lastWriteTime, length is what every
				// reader depends on when it reads fields by index 0 to 4.
				ret = cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("ERROR CreateTables - ErrCode: {0} Message: {1}", ret, ex.ToString()));
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			return ret;
		}

		private void DropTables(SQLiteConnection conn)
		{
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = String.Format("DROP TABLE [{0}]", mTableName);
				cmd.ExecuteNonQuery();
			}
		}

		public int Add(SyncSnapshotEntry obj)
		{
			int ret = 0;
			lock (this)
			{
				using( SQLiteConnection conn = Connect(mConnectionString, false))
				{
					// An existing key is updated instead of inserted because relPath is the
					// primary key and a second insert would fail. An update leaves mCount
					// unchanged and adds the change of the length to mTotalFileSize.
					SyncSnapshotEntry entry = FindByRelPath(obj.RelPath);
					if (entry != null)
					{
						ret = DoUpdate(conn, obj);
						if (ret == 1 && mTotalFileSize != -1)
							mTotalFileSize += obj.Length - entry.Length;
					}
					else
					{
						ret = DoAdd(conn, obj);
						if (ret == 1)
						{
							mCount++;
							// While mTotalFileSize is still -1 (not yet calculated), the marker is
							// kept so the total is calculated on the next read.
							if (mTotalFileSize != -1)
								mTotalFileSize += obj.Length;		// keep track of the total size of all the files in the snapshot
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the affected row count, 1 on success; an exception such as a duplicate primary
		/// key is logged and yields 0, so callers change the cached totals only when the result is
		/// 1.
		/// </summary>
		private int DoAdd(SQLiteConnection conn, SyncSnapshotEntry obj)
		{
			int ret = 0;
			DBG.VERBOSE(String.Format("Add snapshoot: {0}", obj.FullPath));

			try
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "INSERT INTO snapshot (relPath, fullPath, hash, lastWriteTime, length) values (@relPath, @fullPath, @hash, @lastWriteTime, @length)";

					// Both paths are stored lower-cased, and every lookup lower-cases its argument
					// too, so matching ignores case.
					cmd.Parameters.Add("@relPath", obj.RelPath.ToLower().ToString());
					cmd.Parameters.Add("@fullPath", obj.FullPath.ToLower().ToString());
					cmd.Parameters.Add("@hash", obj.Hash.ToString());
					// The timestamp is stored as a Windows file time, a count of 100-nanosecond
					// ticks, and the readers turn it back with DateTime.FromFileTime.
					cmd.Parameters.Add("@lastWriteTime", obj.LastWriteTime.ToFileTime());
					cmd.Parameters.Add("@length", obj.Length);

					ret = cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("ERROR DoAdd - ErrorCode: {0} Message: {1}", ret, ex.ToString()));
			}

			return ret;
		}

		public int Remove(string relPath)
		{
			int ret = 0;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					SyncSnapshotEntry entry = FindByRelPath(relPath);

					if (entry != null)
					{
						// Remove does nothing and returns 0 when the path is not found; otherwise
						// the stored length is subtracted, not a length supplied by the caller.
						ret = DoRemove(conn, relPath);
						if (ret == 1)
						{
							mCount--;
							if (mTotalFileSize != -1)
								mTotalFileSize -= entry.Length;		// keep track of the total size of all the files in the snapshot
						}
					}
				}
			}

			return ret;
		}

		private int DoRemove(SQLiteConnection conn, string relPath)
		{
			DBG.VERBOSE(String.Format("Remove snapshoot: {0}", relPath));

			int ret = 0;
			try
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "DELETE from snapshot where relPath = @b_relPath";

					cmd.Parameters.Add("@b_relPath", relPath.ToLower());

					ret = cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("ERROR DoRemove - ErrCode: {0} Message: {1}", ret, ex.ToString()));
			}

			return ret;
		}

		public int Update(SyncSnapshotEntry obj)
		{
			int ret = 0;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					SyncSnapshotEntry entry = FindByRelPath(obj.RelPath);
					// If no row matches, the UPDATE affects 0 rows, so entry, which is null in
					// that case, is dereferenced only when ret is 1. Update never changes mCount.
					ret = DoUpdate(conn, obj);
					if (ret == 1 && mTotalFileSize != -1)
						mTotalFileSize += obj.Length - entry.Length;
				}
			}

			return ret;
		}

		private int DoUpdate(SQLiteConnection conn, SyncSnapshotEntry obj)
		{
			DBG.VERBOSE(String.Format("Update snapshoot: {0}", obj.FullPath));

			int ret = 0;
			try
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "UPDATE snapshot SET fullPath = @b_fullPath, hash = @b_hash, lastWriteTime = @b_lastWriteTime, length = @b_length where relPath = @b_relPath ";

					cmd.Parameters.Add("@b_fullPath", obj.FullPath.ToLower().ToString());
					cmd.Parameters.Add("@b_hash", obj.Hash.ToString());
					cmd.Parameters.Add("@b_lastWriteTime", obj.LastWriteTime.ToFileTime());
					cmd.Parameters.Add("@b_length", obj.Length);
					cmd.Parameters.Add("@b_relPath", obj.RelPath.ToLower().ToString());

					ret = cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("ERROR DoUpdate - ErrCode: {0} Message: {1}", ret, ex.ToString()));
			}

			return ret;
		}

		/// <summary>
		/// This overload also rewrites the primary key. If the new relPath already exists, the
		/// constraint error is logged and 0 is returned.
		/// </summary>
		private int DoUpdate(SQLiteConnection conn, SyncSnapshotEntry obj, string oldRelPath)
		{
			DBG.VERBOSE(String.Format("Update snapshoot: {0}", oldRelPath));

			int ret = 0;
			try
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "UPDATE snapshot SET relPath = @b_relPath, fullPath = @b_fullPath, hash = @b_hash, lastWriteTime = @b_lastWriteTime, length = @b_length where relPath = @b_oldrelPath ";

					cmd.Parameters.Add("@b_relPath", obj.RelPath.ToLower().ToString());
					cmd.Parameters.Add("@b_fullPath", obj.FullPath.ToLower().ToString());
					cmd.Parameters.Add("@b_hash", obj.Hash.ToString());
					cmd.Parameters.Add("@b_lastWriteTime", obj.LastWriteTime.ToFileTime());
					cmd.Parameters.Add("@b_length", obj.Length);
					cmd.Parameters.Add("@b_oldrelPath", oldRelPath.ToLower().ToString());

					Console.WriteLine("Update: " + cmd.CommandText);
					ret = cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("ERROR DoUpdate - ErrCode: {0} Message: {1}", ret, ex.ToString()));
			}

			return ret;
		}

		public SyncSnapshotEntry FindByRelPath(string relPath)
		{
			SyncSnapshotEntry item = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					item = DoFindByRelPath(conn, relPath);
				}
			}

			return item;
		}

		private SyncSnapshotEntry DoFindByRelPath(SQLiteConnection conn, string relPath)
		{
			SyncSnapshotEntry item = null;
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				// relPath is unique, so the loop sees at most one row and returns null when there
				// is none.
				cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1}=@b_relPath", mTableName, mRelPathColumn);
				cmd.Parameters.Add("@b_relPath", relPath.ToLower());
				IDataReader reader = cmd.ExecuteReader();

				while( reader.Read())
				{
					item = new SyncSnapshotEntry();
					item.RelPath = reader.GetString(0);
					item.FullPath = reader.GetString(1);
					item.Hash = reader.GetString(2);
					item.LastWriteTime = DateTime.FromFileTime(reader.GetInt64(3));
					item.Length = reader.GetInt64(4);
				}
			}

			return item;
		}

		public SyncSnapshotEntry FindByFullPath(string fullPath)
		{
			SyncSnapshotEntry item = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					item = DoFindByFullPath(conn, fullPath);
				}
			}

			return item;
		}

		private SyncSnapshotEntry DoFindByFullPath(SQLiteConnection conn, string fullPath)
		{
			SyncSnapshotEntry item = null;
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				// fullPath is not unique; if several rows match, the last row read wins.
				cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1}=@b_fullPath", mTableName, mFullPathColumn);
				cmd.Parameters.Add("@b_fullPath", fullPath.ToLower());
				IDataReader reader = cmd.ExecuteReader();

				while( reader.Read())
				{
					item = new SyncSnapshotEntry();
					item.RelPath = reader.GetString(0);
					item.FullPath = reader.GetString(1);
					item.Hash = reader.GetString(2);
					item.LastWriteTime = DateTime.FromFileTime(reader.GetInt64(3));
					item.Length = reader.GetInt64(4);
				}
			}

			return item;
		}

		/// <summary>
		/// Rename the relpath of all the entries prefixed with oldRelPathDir with newRelPathDir
		/// </summary>
		/// <param name="oldRelPathDir"></param>
		/// <param name="newRelPathDir"></param>
		/// <returns></returns>
		public int RenameDir(string oldRelPathDir, string newRelPathDir)
		{
			int ret = 0;

			lock(this)
			{
				// The trailing backslash limits the match to whole directory names; for example,
				// "docs" becomes "docs\" and so skips "docs2\a.txt".
				if (!oldRelPathDir.EndsWith(@"\"))
				{
					oldRelPathDir = oldRelPathDir + @"\";
				}

				if (!newRelPathDir.EndsWith(@"\"))
				{
					newRelPathDir = newRelPathDir + @"\";
				}

				Console.WriteLine("Rename Dir from \"{0}\" to \"{1}\"", oldRelPathDir, newRelPathDir);
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					// Entries come from a LIKE prefix match on the old directory, each lower-cased
					// as stored.
					ArrayList items = DoGetEntries(conn, oldRelPathDir);

					foreach( object itemA in items)
					{
						SyncSnapshotEntry item = (SyncSnapshotEntry)itemA;
						if (item != null)
						{
							// This assumes fullPath ends with relPath. For example, fullPath
							// "c:\data\docs\a.txt" with relPath "docs\a.txt" gives the root
							// "c:\data\"; renaming "docs\" to "files\" then yields relPath
							// "files\a.txt" and fullPath "c:\data\files\a.txt".
							string fullPathRoot = item.FullPath.Substring(0, item.FullPath.Length - item.RelPath.Length);
							string oldRelPath = item.RelPath;
							// Only the leading directory part is replaced; the stored value is
							// lower-cased, so the new directory name is lower-cased first.
							string newRelPath = newRelPathDir.ToLower() + item.RelPath.Substring(oldRelPathDir.Length);
							
							item.RelPath = newRelPath;
							item.FullPath = fullPathRoot + newRelPath;

							// ret holds only the last row's result, and stays 0 when nothing
							// matched. Count and total size are unchanged because renaming keeps
							// every row and its length.
							ret = DoUpdate(conn, item, oldRelPath);
						}
					}
				}
			}

			return ret;
		}

		public void Purge()
		{
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					DoClear(conn);
				}
			}
		}

		private void DoClear(SQLiteConnection conn)
		{
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Deletes all rows and resets mCount and mTotalFileSize.
                cmd.CommandText = String.Format("DELETE FROM [{0}]", mTableName);
                cmd.ExecuteNonQuery();
                mCount = 0;
                // The total is set to 0 rather than -1, since an empty table's size is known and
                // needs no SUM query.
                mTotalFileSize = 0;
            }
        }

		public void Cleanup()
		{
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					DoCleanup(conn);
					// VACUUM only compacts the file and removes no rows, so the row count is
					// read again.
					mCount = (int)DoGetCount(conn);
				}
			}
		}

		private void DoCleanup(SQLiteConnection conn)
		{
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = "VACUUM";
				cmd.ExecuteNonQuery();
				// Rows are counted after VACUUM on the same connection; Cleanup then counts them a
				// second time.
				mCount = (int)DoGetCount(conn);
			}
		}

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
				// Entries come back sorted by relPath, and the list is empty, not null, when the
				// table has no rows.
				cmd.CommandText = String.Format("SELECT * FROM {0} ORDER BY {1}", mTableName, mRelPathColumn);
				IDataReader reader = cmd.ExecuteReader();

				while( reader.Read())
				{
					SyncSnapshotEntry item = new SyncSnapshotEntry();
					item.RelPath = reader.GetString(0);
					item.FullPath = reader.GetString(1);
					item.Hash = reader.GetString(2);
					item.LastWriteTime = DateTime.FromFileTime(reader.GetInt64(3));
					item.Length = reader.GetInt64(4);

					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Unlike Count, this queries the database on every call, and returns -1 if the scalar
		/// comes back null.
		/// </summary>
		public long GetCount()
		{
			long count = -1;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					count = DoGetCount(conn);
				}
			}

			return count;
		}

		private long DoGetCount(SQLiteConnection conn)
		{
			long count = -1;
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				// COUNT(relPath) equals the row count because relPath is declared not null.
				cmd.CommandText = String.Format("SELECT COUNT({0}) FROM {1}", mRelPathColumn, mTableName);
				object result = cmd.ExecuteScalar();
				if (result != null && result != DBNull.Value)
				{
					count = (long)result;
				}
			}

			return count;
		}

		/// <summary>
		/// Called lazily by TotalFileSize. SUM over an empty table yields NULL, so an empty
		/// snapshot takes the error branch and returns 0.
		/// </summary>
		private long CalculateTotalFileSize()
		{
			long lTotalBytes = 0;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					using (SQLiteCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = String.Format("SELECT SUM({0}) FROM {1}", mLenghtColumn, mTableName);
						object result = cmd.ExecuteScalar();
						if (result != null && result != DBNull.Value)
						{
							lTotalBytes = (long)result;
						}
						else
						{
							DBG.ERROR("SQLiteSnapShot::CalculateTotalFileSize() - Unable to retrieve total queue size.");
						}
					}
				}
			}

			return lTotalBytes;
		}

		public ArrayList GetEntries(string relPathDir)
		{
			ArrayList items = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					items = DoGetEntries(conn, relPathDir);
				}
			}

			return items;
		}

		private ArrayList DoGetEntries(SQLiteConnection conn, string relPathDir)
		{
			ArrayList items = new ArrayList();
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = String.Format("SELECT * FROM {0} WHERE {1} LIKE @b_relPathDir ", mTableName, mRelPathColumn);
				// The directory gets "%" appended for a prefix match, so "docs\" becomes the
				// pattern "docs\%". A directory passed without a trailing separator also matches
				// siblings such as "docs2\".
				cmd.Parameters.Add("@b_relPathDir", relPathDir.ToLower() + "%");
				IDataReader reader = cmd.ExecuteReader();

				while( reader.Read())
				{
					SyncSnapshotEntry item = new SyncSnapshotEntry();
					item.RelPath = reader.GetString(0);
					item.FullPath = reader.GetString(1);
					item.Hash = reader.GetString(2);
					item.LastWriteTime = DateTime.FromFileTime(reader.GetInt64(3));
					item.Length = reader.GetInt64(4);

					items.Add(item);
				}
			}

			return items;
		}

		public SyncItemList GetMissingFiles(string rootPath, IFileStoreSync fileStore, MDriveType driveType)
		{
			SyncItemList items = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					items = DoGetMissingFiles(conn, rootPath, fileStore, driveType);
				}
			}

			return items;
		}

		private SyncItemList DoGetMissingFiles(SQLiteConnection conn, string rootPath, IFileStoreSync fileStore, MDriveType driveType)
		{
			SyncItemList items = new SyncItemList();
			
			// When the root directory itself is missing, the result holds only rootPath and not
			// the relative paths, so callers must tell the two kinds of result apart.
			if (fileStore.ExistsDirectory(rootPath, driveType))
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = String.Format("SELECT relPath FROM {0}", mTableName);
					IDataReader reader = cmd.ExecuteReader();

					while( reader.Read())
					{
						string relPath = reader.GetString(0);
						// Each stored relative path is joined to the root given by the caller, not
						// to the stored fullPath, to test whether the file still exists.
						string fullPath = Path.Combine(rootPath, relPath);

						if (!fileStore.ExistsFile(fullPath, driveType))
						{
							items.Add(reader.GetString(0));
						}
					}
				}
			}
			else
			{
				items.Add(rootPath);
			}

			return items;
		}

		#region Queue functions
		/// <summary>
		/// Returns the entry with the lowest relPath without removing it, or null when the snapshot
		/// is empty.
		/// </summary>
		public SyncSnapshotEntry Peek()
		{
			SyncSnapshotEntry item = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					item = DoPeek(conn);
                }
			}

			return item;
		}

		private SyncSnapshotEntry DoPeek(SQLiteConnection conn)
		{
			SyncSnapshotEntry item = null;
			using (SQLiteCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = String.Format("SELECT * FROM {0} ORDER BY {1} LIMIT 1", mTableName, mRelPathColumn);
				IDataReader reader = cmd.ExecuteReader();

				while( reader.Read())
				{
					item = new SyncSnapshotEntry();
					item.RelPath = reader.GetString(0);
					item.FullPath = reader.GetString(1);
					item.Hash = reader.GetString(2);
					item.LastWriteTime = DateTime.FromFileTime(reader.GetInt64(3));
					item.Length = reader.GetInt64(4);
				}
			}

			return item;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the cached value without locking or querying, so it reflects only changes made
		/// through this instance.
		/// </summary>
		public int Count
		{
			get
			{
				return mCount;
			}
		}

		public long TotalFileSize
		{
			get
			{
				// The first read after construction, or after the setter stores -1, runs the SUM
				// query and caches the result.
				if (mTotalFileSize == -1)
				{
					mTotalFileSize = CalculateTotalFileSize();
				}

				return mTotalFileSize;
			}
			set
			{
				// Stores the value as given; assigning -1 forces a recalculation on the next read.
				mTotalFileSize = value;
			}
		}

		#endregion

	}
}
