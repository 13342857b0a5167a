/*
 * Keeps a manifest of synchronized files in a SQLite table keyed by lower-cased relative path,
 * with the full path, hash, last write time and length of each file. The public query and update
 * methods each take the instance lock, open their own connection through Connect, run a private Do
 * helper on it and dispose the connection before returning. Alongside the table the object caches
 * a row count and a total byte size. Add, Remove, Update, Purge and Cleanup keep these in step,
 * and the size stays at -1 until TotalFileSize first sums it. The constructor creates the file and
 * table when no file exists, and otherwise loads the existing count.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using Finisar.SQLite;
using System.Runtime.CompilerServices;
using System.Data;
using Galvilix.Utility;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets the instance be used across application-domain
	/// boundaries by reference instead of being copied.
	/// </summary>
	public class SQLiteSnapshot : MarshalByRefObject, ISQLiteSnapshot
	{
		#region Variables

		private string mDbPath;
		private string mConnectionString;
		/// <summary>
		/// These names are used to build the SELECT, DELETE FROM and DROP statements, while CREATE
		/// TABLE, INSERT, UPDATE and the single-row DELETE write them literally, so renaming a
		/// column or the table means changing both.
		/// </summary>
		private string mTableName = "snapshot";
		private string mRelPathColumn = "relPath";
		private string mFullPathColumn = "fullPath";
		private string mHashColumn = "hash";
		private string mLastWriteTimeColumn = "lastWriteTime";
		private string mLenghtColumn = "length";
		/// <summary>
		/// Cached row count: re-read with COUNT after inserts, removes, VACUUM and UpdateFileCount,
		/// set to 0 by Purge, and left alone by Update and RenameDir.
		/// </summary>
		private int mCount = 0;
		/// <summary>
		/// -1 marks the total byte size as not yet computed; Add, Remove and Update skip their
		/// incremental adjustments while it holds -1.
		/// </summary>
		private long mTotalFileSize = -1;

		#endregion

	    /// <summary>
	    /// Returns the cached value without querying the database or taking the lock; GetCount
	    /// reads the live count instead.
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
				// Add and Remove change the total incrementally only once it has been calculated;
				// while it is still -1 it is summed here on first read.
				if (mTotalFileSize == -1)
				{
					mTotalFileSize = CalculateTotalFileSize();
				}
				return mTotalFileSize;
			}
			// Setting -1 discards the cached sum so the next read recomputes it, while any other
			// value is kept and then adjusted by later changes.
			set
			{
				mTotalFileSize = value;
			}
		}

		#region SnapshotTable operations
		/// <summary>
		/// Create database that will store snapshot manifest
		/// </summary>
		/// <param name="dbPath">Path to database</param>
		public SQLiteSnapshot(string dbPath)
		{
			mDbPath = dbPath;
			// Synchronous=Off lets SQLite return from writes without waiting for them to reach
			// disk; every later call builds its connection from this string.
			mConnectionString = string.Format("Data Source={0};Version=3;Synchronous=Off", mDbPath);
			// dbExists is true when no file is at dbPath; in that case Connect adds New=True and
			// the table is created, otherwise the existing rows are counted.
			bool dbExists = !File.Exists(dbPath);
			DBG.INFO(string.Format("SQLiteSnapshot DB Exist: {0} file: {1} ", dbExists, dbPath));
			using (SQLiteConnection conn = Connect(mConnectionString, dbExists))
			{
				if (dbExists)
				{
					CreateTables(conn);
					mCount = 0;
				}
				else
				{
					mCount = (int)DoGetCount(conn);
				}
			}
			// The System attribute is set after the connection is disposed, and on every
			// construction, whether the file was new or already there.
			System.IO.FileInfo file = new System.IO.FileInfo(dbPath);
			file.Attributes |= FileAttributes.System;
		}

		/// <summary>
		/// Create a new table in snapshot db
		/// </summary>
		/// <returns>Number of rows affected</returns>
		private int CreateTables(SQLiteConnection conn)
		{
			int rowsAffected = 0;
			try
			{
				using (SQLiteCommand command = conn.CreateCommand())
				{
					command.CommandText = "PRAGMA auto_vacuum = 1";
					command.ExecuteNonQuery();

					// relPath is the primary key, so a second insert with the same lower-cased
					// path fails; the readers below read columns by index 0 to 4 in this order.
					command.CommandText = "CREATE TABLE [snapshot] ( [relPath] text primary key not null unique, [fullPath] text not null, [hash] text, [lastWriteTime] long, [length] long)";
					rowsAffected = command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				// A failure is logged and swallowed, the method returns the counter as it stands,
				// and the constructor carries on with the file.
				DBG.ERROR(string.Format("ERROR CreateTables - ErrCode: {0} Message: {1}", rowsAffected, e.ToString()));
			}
			return rowsAffected;
		}

		private SQLiteConnection Connect(string connString, bool clean)
		{
			SQLiteConnection conn = new SQLiteConnection();
			// clean adds New=True to the connection string; only the constructor passes true, when
			// no database file exists yet.
			if (clean)
			{
				connString += ";New=True";
				DBG.INFO("Connect string: " + connString);
			}
			conn.ConnectionString = connString;
			try
			{
				conn.Open();
			}
			catch (Exception e)
			{
				// A failed Open closes the connection and rethrows the original exception, so the
				// using blocks that call Connect never receive a connection.
				DBG.ERROR("Connect Error: " + e.ToString());
				conn.Close();
				throw;
			}

			// A connection that opened without an exception but is not in the Open state is
			// reported as a DataException that names the connection string.
			if (conn.State != ConnectionState.Open)
			{
				throw new DataException(string.Format("failed to connect to '{0}'", connString));
			}

			return conn;
		}

		private void DropTables(SQLiteConnection conn)
		{
			using (SQLiteCommand command = conn.CreateCommand())
			{
				command.CommandText = string.Format("DROP TABLE [{0}]", mTableName);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Add snapsot entry in snapshot manifest table
		/// </summary>
		/// <param name="obj">Snapshot entry</param>
		/// <returns>Number of rows affected</returns>
		public int Add(SyncSnapshotEntry obj)
		{
			// The whole check-then-write runs under the instance lock, so the existence test and
			// the insert or update cannot interleave with another call on this object.
			lock(this)
			{
				int rowsAffected = 0;
				SQLiteConnection conn;
				using (conn = Connect(mConnectionString, false))
				{
					// FindByRelPath takes the same lock again, which Monitor allows for the owning
					// thread, and it queries over a second connection of its own.
					SyncSnapshotEntry entry = FindByRelPath(obj.RelPath);
					if (entry != null)
					{
						// An existing path is updated in place; the count stays and the total
						// size takes the change of the file length.
						rowsAffected = DoUpdate(conn, obj);
						// Example: a cached total of 1000, a stored length of 200 and a new length
						// of 350 give 1000 + 350 - 200 = 1150.
						if (rowsAffected == 1 && mTotalFileSize != -1)
							mTotalFileSize += obj.Length - entry.Length;
					}
					else
					{
						// A new row raises the total by its length, and the count is then read
						// back from the table instead of being incremented.
						rowsAffected = DoAdd(conn, obj);
						if (rowsAffected == 1 && mTotalFileSize != -1)
							mTotalFileSize += obj.Length;
						mCount = (int)DoGetCount(conn);
					}
				}
				return rowsAffected;
			}
		}

		/// <summary>
		/// The guts of Add()
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="obj"></param>
		/// <returns>One if the item was added, zero otherwise</returns>
		private int DoAdd(SQLiteConnection conn, SyncSnapshotEntry obj)
		{
			int rowsAffected = 0;
			DBG.VERBOSE(string.Format("Add snapshoot: {0}", obj.FullPath));
			try
			{
				using (SQLiteCommand command = conn.CreateCommand())
				{
					command.CommandText = "INSERT INTO snapshot (relPath, fullPath, hash, lastWriteTime, length) values (@relPath, @fullPath, @hash, @lastWriteTime, @length)";
					// Both paths are lower-cased before they are stored, which is what lets every
					// lookup lower-case its argument and still match; the hash is stored as given.
					command.Parameters.Add("@relPath", obj.RelPath.ToLower().ToString());
					command.Parameters.Add("@fullPath", obj.FullPath.ToLower().ToString());
					command.Parameters.Add("@hash", obj.Hash.ToString());
					// The time is stored as Windows file-time ticks, and the readers turn it back
					// into a local DateTime with FromFileTime.
					command.Parameters.Add("@lastWriteTime", obj.LastWriteTime.ToFileTime());
					command.Parameters.Add("@length", obj.Length);
					rowsAffected = command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				// A failed insert, for example a duplicate relPath rejected by the primary key, is
				// logged and reported as 0 rows, so Add leaves the cached total unchanged.
				DBG.ERROR(string.Format("ERROR DoAdd - ErrorCode: {0} Message: {1}", rowsAffected, e.ToString()));
			}
			return rowsAffected;
		}

		/// <summary>
		/// Delete an item from snapshot manifest table
		/// </summary>
		/// <param name="relPath">Relative path</param>
		/// <returns>Number of rows affected</returns>
		public int Remove(string relPath)
		{
			lock(this)
			{
				int rowsAffected = 0;
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					// The entry is read before the delete because its length is needed afterwards
					// to shrink the cached total, for example 1150 - 350 = 800. An unknown path
					// deletes nothing and returns 0, but the count is still re-read.
					SyncSnapshotEntry entry = FindByRelPath(relPath);
					if (entry != null)
					{
						rowsAffected = DoRemove(conn, relPath);
						if (rowsAffected == 1 && mTotalFileSize != -1)
							mTotalFileSize -= entry.Length;
					}
					mCount = (int)DoGetCount(conn);
				}
				return rowsAffected;
			}
		}

		/// <summary>
		/// The guts of Remove()
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="relPath"></param>
		/// <returns>One if the item was removed, zero otherwise</returns>
		private int DoRemove(SQLiteConnection conn, string relPath)
		{
			DBG.VERBOSE(string.Format("Remove snapshoot: {0}", relPath));
			int rowsAffected = 0;
			try
			{
				using (SQLiteCommand command = conn.CreateCommand())
				{
					command.CommandText = "DELETE from snapshot where relPath = @b_relPath";
					command.Parameters.Add("@b_relPath", relPath.ToLower());
					rowsAffected = command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				DBG.ERROR(string.Format("ERROR DoRemove - ErrCode: {0} Message: {1}", rowsAffected, e.ToString()));
			}
			return rowsAffected;
		}

		/// <summary>
		/// Update snapshot manifest table based on SyncSnapshotEntry
		/// </summary>
		/// <param name="obj">SyncSnapshotEntry</param>
		/// <returns>Number of rows affected</returns>
		public int Update(SyncSnapshotEntry obj)
		{
			lock(this)
			{
				int rowsAffected = 0;
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					// The old entry supplies the previous length, so after one updated row the
					// total moves by the difference, as in Add.
					SyncSnapshotEntry entry = FindByRelPath(obj.RelPath);
					rowsAffected = DoUpdate(conn, obj);
					if (rowsAffected == 1 && mTotalFileSize != -1)
						mTotalFileSize += obj.Length - entry.Length;
				}
				return rowsAffected;
			}
		}

		/// <summary>
		/// The quts of Update()
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="obj">SyncSnapshotEntry</param>
		/// <returns></returns>
		private int DoUpdate(SQLiteConnection conn, SyncSnapshotEntry obj)
		{
			DBG.VERBOSE(string.Format("Update snapshoot: {0}", obj.FullPath));
			int rowsAffected = 0;
			try
			{
				using (SQLiteCommand command = conn.CreateCommand())
				{
					// This overload keeps relPath fixed and rewrites every other column of the row
					// with that lower-cased relPath; it returns 0 when no such row exists or when
					// the failure is logged.
					command.CommandText = "UPDATE snapshot SET fullPath = @b_fullPath, hash = @b_hash, lastWriteTime = @b_lastWriteTime, length = @b_length where relPath = @b_relPath ";
					command.Parameters.Add("@b_fullPath", obj.FullPath.ToLower().ToString());
					command.Parameters.Add("@b_hash", obj.Hash.ToString());
					command.Parameters.Add("@b_lastWriteTime", obj.LastWriteTime.ToFileTime());
					command.Parameters.Add("@b_length", obj.Length);
					command.Parameters.Add("@b_relPath", obj.RelPath.ToLower().ToString());
					rowsAffected = command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				DBG.ERROR(string.Format("ERROR DoUpdate - ErrCode: {0} Message: {1}", rowsAffected, e.ToString()));
			}
			return rowsAffected;
		}

		/// <summary>
		/// Update snapshot manifest table based on SyncSnapshotEntry
		/// </summary>
		/// <param name="obj">SyncSnapshotEntry</param>
		/// <returns>Number of rows affected</returns>
		private int DoUpdate(SQLiteConnection conn, SyncSnapshotEntry obj, string oldRelPath)
		{
			DBG.VERBOSE(string.Format("Update snapshoot: {0}", oldRelPath));
			int rowsAffected = 0;
			try
			{
				using (SQLiteCommand command = conn.CreateCommand())
				{
					// This overload moves a row to a new key: it matches on the old relative path
					// and writes the new one with all other columns. If the new relPath already
					// exists, the primary key rejects the update and 0 is returned.
					command.CommandText = "UPDATE snapshot SET relPath = @b_relPath, fullPath = @b_fullPath, hash = @b_hash, lastWriteTime = @b_lastWriteTime, length = @b_length where relPath = @b_oldrelPath ";
					command.Parameters.Add("@b_relPath", obj.RelPath.ToLower().ToString());
					command.Parameters.Add("@b_fullPath", obj.FullPath.ToLower().ToString());
					command.Parameters.Add("@b_hash", obj.Hash.ToString());
					command.Parameters.Add("@b_lastWriteTime", obj.LastWriteTime.ToFileTime());
					command.Parameters.Add("@b_length", obj.Length);
					command.Parameters.Add("@b_oldrelPath", oldRelPath.ToLower().ToString());
					Console.WriteLine("Update: " + command.CommandText);
					rowsAffected = command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				DBG.ERROR(string.Format("ERROR DoUpdate - ErrCode: {0} Message: {1}", rowsAffected, e.ToString()));
			}
			return rowsAffected;
		}

		/// <summary>
		/// Update the mCount variable from the database.
		/// </summary>
		public void UpdateFileCount()
		{
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					mCount = (int)DoGetCount(conn);
				}
			}
		}

		/// <summary>
		/// Find snapshot entry that macth a relative path
		/// </summary>
		/// <param name="relPath">Relative path</param>
		/// <returns>SyncSnapshotEntry if found, else null</returns>
		public SyncSnapshotEntry FindByRelPath(string relPath)
		{
			SyncSnapshotEntry entry = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					entry = DoFindByRelPath(conn, relPath);
				}
			}
			return entry;
		}

		private SyncSnapshotEntry DoFindByRelPath(SQLiteConnection conn, string relPath)
		{
			SyncSnapshotEntry entry = null;
			using (SQLiteCommand command = conn.CreateCommand())
			{
				command.CommandText = string.Format("SELECT * FROM {0} WHERE {1}=@b_relPath", mTableName, mRelPathColumn);
				// The argument is lower-cased to match the stored form; relPath is the primary
				// key, so at most one row is read, and null is returned when none matches.
				command.Parameters.Add("@b_relPath", relPath.ToLower());
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					entry = new SyncSnapshotEntry();
					entry.RelPath = rdr.GetString(0);
					entry.FullPath = rdr.GetString(1);
					entry.Hash = rdr.GetString(2);
                    entry.LastWriteTime = DateTime.FromFileTime(rdr.GetInt64(3));
					entry.Length = rdr.GetInt64(4);
				}

			}
			return entry;
		}

		/// <summary>
		/// Find snapshot entry that macth a full path
		/// </summary>
		/// <param name="fullPath">Full path</param>
		/// <returns>SyncSnapshotEntry if found, else null</returns>
		public SyncSnapshotEntry FindByFullPath(string fullPath)
		{
			SyncSnapshotEntry entry = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					entry = DoFindByFullPath(conn, fullPath);
				}			}
			return entry;
		}

		private SyncSnapshotEntry DoFindByFullPath(SQLiteConnection conn, string fullPath)
		{
			SyncSnapshotEntry entry = null;
			using (SQLiteCommand command = conn.CreateCommand())
			{
				command.CommandText = string.Format("SELECT * FROM {0} WHERE {1}=@b_fullPath", mTableName, mFullPathColumn);
				// fullPath is not unique, so when several rows match, each one overwrites entry
				// and the last row read is returned.
				command.Parameters.Add("@b_fullPath", fullPath.ToLower());
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					entry = new SyncSnapshotEntry();
					entry.RelPath = rdr.GetString(0);
					entry.FullPath = rdr.GetString(1);
					entry.Hash = rdr.GetString(2);
                    entry.LastWriteTime = DateTime.FromFileTime(rdr.GetInt64(3));
					entry.Length = rdr.GetInt64(4);
				}
			}
			return entry;
		}

		/// <summary>
		/// Update en entire set of lin when a directory is renamed
		/// </summary>
		/// <param name="oldRelPathDir">The old relative path</param>
		/// <param name="newRelPathDir">The new relative path</param>
		/// <returns>Number of rows affected by the last update</returns>
		public int RenameDir(string oldRelPathDir, string newRelPathDir)
		{
			int rowsAffected = 0;
			lock (this)
			{
				// The trailing backslash on both paths keeps the prefix match from catching
				// siblings such as docs2\a.txt when renaming docs, and makes the substring below
				// cut at a separator.
				if (!oldRelPathDir.EndsWith("\\"))
					oldRelPathDir += "\\";
				if (!newRelPathDir.EndsWith("\\"))
					newRelPathDir += "\\";

				Console.WriteLine("Rename Dir from \"{0}\" to \"{1}\"", oldRelPathDir, newRelPathDir);
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					// All matching entries are read into a list before any of them is updated, so
					// rows are not rewritten while a reader is walking them.
					ArrayList entries = DoGetEntries(conn, oldRelPathDir);
					foreach (SyncSnapshotEntry entry in entries)
					{
						if (entry != null)
						{
							// Example: fullPath c:\data\docs\a.txt with relPath docs\a.txt gives
							// rootPath c:\data\, and renaming docs\ to archive\ gives relPath
							// archive\a.txt and fullPath c:\data\archive\a.txt.
							string rootPath = entry.FullPath.Substring(0, entry.FullPath.Length - entry.RelPath.Length);
							string oldRelPath = entry.RelPath;
							// Only the leading directory part is replaced; the stored value is
							// lower-cased, so the new directory name is lower-cased first.
							string newRelPath = newRelPathDir.ToLower() + entry.RelPath.Substring(oldRelPathDir.Length);
							entry.RelPath = newRelPath;
							entry.FullPath = rootPath + newRelPath;
							// Each row is updated on its own and rowsAffected is overwritten each
							// time; it stays 0 when no row starts with the old prefix.
							rowsAffected = DoUpdate(conn, entry, oldRelPath);
						}
					}
				}
			}
			return rowsAffected;
		}

		/// <summary>
		/// Delete all items from snapshot manifest
		/// </summary>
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
			using (SQLiteCommand command = conn.CreateCommand())
			{
				// Because every row is deleted, the cached count and total can be set to 0
				// directly instead of being re-read.
				command.CommandText = string.Format("DELETE FROM [{0}]", mTableName);
				command.ExecuteNonQuery();
				mCount = 0;
				mTotalFileSize = 0;
			}
		}

		/// <summary>
		/// Finalize snapshot db operatons vacuum is done 
		/// </summary>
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
			using (SQLiteCommand command = conn.CreateCommand())
			{
				// VACUUM rebuilds the database file to reclaim free pages, on the caller's
				// connection and under its lock.
				command.CommandText = "VACUUM";
				command.ExecuteNonQuery();
				mCount = (int)DoGetCount(conn);
			}		
		}

		/// <summary>
		/// Get all elements in snapshot manifest order by relPath
		/// </summary>
		/// <returns>All elements in snapshot manifest</returns>
		public ArrayList GetAll()
		{
			ArrayList listsnap = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					listsnap = DoGetAll(conn);
				}
			}
			return listsnap;
		}

		private ArrayList DoGetAll(SQLiteConnection conn)
		{
			ArrayList list = new ArrayList();
			using (SQLiteCommand command = conn.CreateCommand())
			{
				// Rows are returned sorted by relative path; an empty table gives an empty list,
				// not null.
				command.CommandText = string.Format("SELECT * FROM {0} ORDER BY {1}", mTableName, mRelPathColumn);
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					SyncSnapshotEntry snapshoot = new SyncSnapshotEntry();
					snapshoot.RelPath = rdr.GetString(0);
					snapshoot.FullPath = rdr.GetString(1);
					snapshoot.Hash = rdr.GetString(2);
                    snapshoot.LastWriteTime = DateTime.FromFileTime(rdr.GetInt64(3));
					snapshoot.Length = rdr.GetInt64(4);
					list.Add(snapshoot);

				}
			}
			return list;
		}

		/// <summary>
		/// Get snapshoot entry list that start with relPathDir
		/// </summary>
		/// <param name="relPathDir">Relative Path</param>
		/// <returns>Snapshot entry list</returns>
		public ArrayList GetEntries(string relPathDir)
		{
			ArrayList listsnap = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					listsnap = DoGetEntries(conn, relPathDir);
				}			
			}
			return listsnap;
		}
		private ArrayList DoGetEntries(SQLiteConnection conn, string relPathDir)
		{
			ArrayList list = new ArrayList();
			using (SQLiteCommand command = conn.CreateCommand())
			{
				command.CommandText = string.Format("SELECT * FROM {0} WHERE {1} LIKE @b_relPathDir ", mTableName, mRelPathColumn);
				// The lower-cased prefix followed by % makes LIKE match every relPath that begins
				// with relPathDir.
				command.Parameters.Add("@b_relPathDir", relPathDir.ToLower() + "%");
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					SyncSnapshotEntry snapshoot = new SyncSnapshotEntry();
					snapshoot.RelPath = rdr.GetString(0);
					snapshoot.FullPath = rdr.GetString(1);
					snapshoot.Hash = rdr.GetString(2);
                    snapshoot.LastWriteTime = DateTime.FromFileTime(rdr.GetInt64(3));
					snapshoot.Length = rdr.GetInt64(4);
					list.Add(snapshoot);
				}
			}
			return list;
		}

		public SyncItemList GetMissingFiles(string rootPath)
		{

			SyncItemList list = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					list = DoGetMissingFiles(conn, rootPath);
				}
			}
			return list;
		}
		private SyncItemList DoGetMissingFiles(SQLiteConnection conn, string rootPath)
		{
			SyncItemList list = new SyncItemList();
			using (SQLiteCommand command = conn.CreateCommand())
			{
				// Only relPath is read; each path is joined to rootPath and checked on disk, and a
				// file that looks absent gets a second check before it is reported.
				command.CommandText = string.Format("SELECT relPath FROM {0}", mTableName);
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					string relPath = rdr.GetString(0);
					string fullPath = System.IO.Path.Combine(rootPath, relPath);
					// When File.Exists says the file is absent, full access is demanded and the
					// file is opened read-write. Only FileNotFoundException or
					// DirectoryNotFoundException from that open puts the path on the list; a
					// successful open or any other failure leaves it off, and such failures are
					// logged.
					if (!System.IO.File.Exists(fullPath))
					{
						System.Security.Permissions.FileIOPermission fip = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.AllAccess, fullPath);
						try
						{
							//does fip have the permissions demanded in fip (AllAccess)?
							fip.Demand();
							FileStream rt = null;
							// Try reading the file to quickly (permissions and re-cache the file on remote drives)
							rt = File.Open(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
							rt.Close();
						}
						catch (System.Security.SecurityException e)
						{
							DBG.ERROR(string.Format("### no permission to file {0} : {1}", e.Message.ToString(), fullPath));
						}
						catch (FileNotFoundException)
						{
							// The stored, lower-cased relPath is what is added, not the combined
							// full path.
							list.Add(rdr.GetString(0)); 
						}
						catch (DirectoryNotFoundException)
						{
							list.Add(rdr.GetString(0)); 
						}
						catch (Exception e)
						{
							DBG.ERROR(string.Format("### no read access to file {0} : {1}", e.Message.ToString(), fullPath));
						}

					}
				}
			}
			return list;
		}
		/// <summary>
		/// Get number of items in snapshot manifest
		/// </summary>
		/// <returns>Number of items in snapshot manifest</returns>
		public long GetCount()
		{
			long count = 0;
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
			// -1 is returned when the scalar is null or DBNull; callers cast the result to int for
			// mCount.
			long count = -1;
			using (SQLiteCommand command = conn.CreateCommand())
			{
				command.CommandText = string.Format("SELECT COUNT({0}) FROM {1}", mRelPathColumn, mTableName);
				object ourCount = command.ExecuteScalar();
				if (ourCount != null && ourCount != DBNull.Value)
				{
					count = (long)ourCount;
				}
			}
			return count;
		}

		private long CalculateTotalFileSize()
		{
			long totalFileSize = 0;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					using (SQLiteCommand command = conn.CreateCommand())
					{
						// Sum the file lengths
						command.CommandText = string.Format("SELECT SUM({0}) FROM {1}", mLenghtColumn, mTableName);
						object result = command.ExecuteScalar();
						// SUM over an empty table yields NULL, which takes the else branch: an
						// error is logged and 0 is returned, which TotalFileSize then caches.
						if (result != null && result != DBNull.Value)
						{
							totalFileSize = (long)result;
						}
						else
						{
							DBG.ERROR("SQLiteSnapShot::CalculateTotalFileSize() - Unable to retrieve total queue size.");
						}
					}
				}
			}
			return totalFileSize;
		}
		
		/// <summary>
		/// Get the first snapshot entry, but dont remove it
		/// </summary>
		/// <returns>SyncSnapshotEntry</returns>
		public SyncSnapshotEntry Peek()
		{
			SyncSnapshotEntry obj = null;
			lock (this)
			{
				using (SQLiteConnection conn = Connect(mConnectionString, false))
				{
					obj = DoPeek(conn);
				}
			}
			return obj;
		}

		private SyncSnapshotEntry DoPeek(SQLiteConnection conn)
		{
			SyncSnapshotEntry entry = null;
			using (SQLiteCommand command = conn.CreateCommand())
			{
				// ORDER BY relPath with LIMIT 1 selects the entry with the smallest relative path
				// without deleting it; an empty table leaves entry null.
				command.CommandText = string.Format("SELECT * FROM {0} ORDER BY {1} LIMIT 1", mTableName, mRelPathColumn);
				IDataReader rdr = command.ExecuteReader();
				while (rdr.Read())
				{
					 entry = new SyncSnapshotEntry();
					entry.RelPath = rdr.GetString(0);
					entry.FullPath = rdr.GetString(1);
					entry.Hash = rdr.GetString(2);
                    entry.LastWriteTime = DateTime.FromFileTime(rdr.GetInt64(3));
					entry.Length = rdr.GetInt64(4);
				}
			}

			return entry;
		}
		#endregion
	}
}
