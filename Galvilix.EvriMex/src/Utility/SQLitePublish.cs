/*
 * Stores RSS items in one SQLite table keyed by link. The database file and table are created on
 * first use, and the file is marked as a system file. Each public method locks the instance and
 * opens a fresh connection through Connect; most then pass it to a private Do helper and dispose
 * it when the call ends. A cached row count (mCount) is set by the constructor, Add, Purge and
 * Cleanup, while GetCount queries the table. Add updates an item whose link already exists and
 * inserts any other item.
 */
namespace Galvilix.EvriMex.Utility
{
	using System;
	using System.Data;
	using System.IO;
	using System.Windows.Forms;
	using System.Resources;
	using System.ComponentModel;
	using System.Text;

	using Finisar.SQLite;
	
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain use one instance
	/// by reference rather than by a copy.
	/// </summary>
	public class SQLitePublish : MarshalByRefObject, ISQLitePublish
	{
		private		string					mDbPath;
		private		string					mConnectionString;
		private		string					mTableName								= "publish";
		/// <summary>
		/// Cached row count read by Count; it is adjusted in memory, not re-queried, except in the
		/// constructor and Cleanup.
		/// </summary>
		private		int						mCount;
		
		/// <summary>
		/// These names are spliced into SQL text with String.Format, while CreateTables hardcodes
		/// the same names, so renaming a field here also requires changing the CREATE TABLE
		/// statement.
		/// </summary>
		private		string					mTitleColumn							= "title";
		private		string					mLinkColumn								= "link";
		private		string					mDescriptionColumn						= "description";
		private		string					mEnclosureUrlColumn						= "enclosure_url";
		private		string					mEnclosureLengthColumn					= "enclosure_length";
		private		string					mEnclosureTypeColumn					= "enclosure_type";
		private		string					mPublishDateColumn						= "pubdate";
		/// <summary>
		/// -1 marks "not yet computed"; the first read of TotalFileSize replaces it with the summed
		/// enclosure lengths, and that value is reused until the setter assigns another.
		/// </summary>
		private		long					mTotalFileSize							= -1;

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
				if (mTotalFileSize == -1)
				{
					mTotalFileSize = CalculateTotalFileSize();
				}

				return mTotalFileSize;
			}
			set
			{
				mTotalFileSize = value;
			}
		}

		public SQLitePublish(string dbPath)
		{
			mDbPath = dbPath;
			// Synchronous=Off lets SQLite skip waiting for disk flushes, trading durability on
			// power loss for faster writes.
			mConnectionString = String.Format("Data Source={0};Version=3;Synchronous=Off", mDbPath);

			// isNew is true when the file is missing; it decides both the ";New=True" connect
			// option and whether the table must be created.
			bool									isNew									= !File.Exists(dbPath);
			Galvilix.Utility.DBG.INFO(String.Format("SQLiteSnapshot DB Exist: {0} file: {1} ", isNew, dbPath));

			// The connection is disposed at the end of this block, before the file attributes are
			// changed below.
			using(SQLiteConnection					connection								= Connect(mConnectionString, isNew))
			{
				if (isNew)
				{
					CreateTables(connection);
					mCount = 0;
				}
				else
				{
					mCount = (int)DoGetCount(connection);
				}
			}

			{
				FileInfo							fi										= new FileInfo(dbPath);
				// OR-ing keeps the file's existing attributes and adds System.
				fi.Attributes |= FileAttributes.System;
			}
		}

		private int CreateTables(SQLiteConnection conn)
		{
			int										result									= 0;

			try
			{
				using(SQLiteCommand					command									= conn.CreateCommand())
				{
					command.CommandText = "PRAGMA auto_vacuum = 1";
					command.ExecuteNonQuery();
					// link is the primary key, so inserting a second row with an existing link
					// fails.
					command.CommandText = "CREATE TABLE [publish] ("
						+	"  [title] text not null, "
						+	"[link] text primary key not null unique, "
						+	"[description] text, "
						+	"[enclosure_url] text, "
						+	"[enclosure_length] long, "
						+	"[enclosure_type] text, "
						+	"[pubdate] text not null)";

					// On an exception, result stays 0 and the error is only logged, so the
					// constructor carries on with mCount at 0.
					result = command.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR CreateTables - ErrCode: {0} Message: {1}", result, ex.ToString()));
			}

			return result;
		}

		private SQLiteConnection Connect(string connString, bool clean)
		{
			SQLiteConnection									connection								= new SQLiteConnection();
			if(clean == true)
			{
				// Used only when the constructor found no file, asking the provider to create a
				// new database.
				connString = connString + ";New=True";
				Galvilix.Utility.DBG.INFO("Connect string: " + connString);
			}
			
			connection.ConnectionString = connString;
			
			try
			{
				connection.Open();
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR("Connect Error: " + ex.ToString());
				// The half-opened connection is closed before the original exception is rethrown
				// with its stack trace intact.
				connection.Close();
				throw ;
			}
			// Open can return without throwing; this check turns a connection that is still not
			// open into a DataException.
			if(connection.State != System.Data.ConnectionState.Open)
			{
				throw new DataException(String.Format("failed to connect to '{0}'", connString));
			}

			return connection;
		}

		private void DropTables(SQLiteConnection conn)
		{
			using(SQLiteCommand command = conn.CreateCommand())
			{
				// Removes the table itself, schema included, unlike DoClear, which only deletes
				// rows.
				command.CommandText = String.Format("DROP TABLE [{0}]", mTableName);
				command.ExecuteNonQuery();
			}
		}

		
		public int Add(RssItem obj)
		{
			int											result									= 0;

			// Monitor locks are reentrant, so FindByFile below can lock this again on the same
			// thread; it opens a second connection while conn is still open.
			lock(this)
			{
				using(SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					// The item's link is the key. A null result, including one from a swallowed
					// lookup error, leads to an insert.
					if (FindByFile(obj.Link) != null)
					{
						result = DoUpdate(conn, obj);
					}
					else
					{
						result = DoAdd(conn, obj);

						// Keep count up-to-date as long as we're adding to the database.
						if (1 == result)
						{
							mCount++;
						}
					}
				}
			}
			return result;
		}

		private int DoAdd(SQLiteConnection conn, RssItem obj)
		{
			int											result									= 0;
			Galvilix.Utility.DBG.VERBOSE(String.Format("Add RSS Item: {0}", obj.Link));

			try
			{
				using(SQLiteCommand						command									= conn.CreateCommand())
				{
					// The object array fills {0} to {7} in order (table, then seven columns),
					// while the values travel as bound parameters, not as SQL text.
					command.CommandText = String.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) values (@b_Title, @b_Link, @b_Description, @b_EnclosureUrl, @b_EnclosureLength, @b_EnclosureType, @b_PublishDate)", new object[] {mTableName, mTitleColumn, mLinkColumn, mDescriptionColumn, mEnclosureUrlColumn, mEnclosureLengthColumn, mEnclosureTypeColumn, mPublishDateColumn});

					command.Parameters.Add("@b_Title", obj.Title.ToString());
					command.Parameters.Add("@b_Link", obj.Link.ToString());
					command.Parameters.Add("@b_Description", obj.Description.ToString());
					command.Parameters.Add("@b_EnclosureUrl",  obj.Enclosure.Url.ToString());
					command.Parameters.Add("@b_EnclosureLength", obj.Enclosure.Length);
					command.Parameters.Add("@b_EnclosureType",  obj.Enclosure.Type.ToString());
					command.Parameters.Add("@b_PublishDate", obj.Pubdate.ToString());

					// ExecuteNonQuery reports affected rows, 1 for a successful insert. Any
					// exception, such as a duplicate link, is caught and logged, and the method
					// returns 0, so Add does not bump mCount.
					result = command.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR DoAdd - ErrorCode: {0} Message: {1}", result, ex.ToString()));
			}
			return result;
		}

		public int Remove(string fileName)
		{
			int											result									= 0;

			lock (this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
				}
			}
			return result;
		}

		private int DoRemove(SQLiteConnection conn, string relPath)
		{
			Galvilix.Utility.DBG.VERBOSE(String.Format("Remove snapshoot: {0}", relPath));
			int											result									=0 ;

			try
			{
				using(SQLiteCommand						command									= conn.CreateCommand())
				{
					command.CommandText = String.Format("DELETE from snapshot where relPath = @b_relPath");
					command.Parameters.Add("@b_relPath", relPath.ToLower());
					result = command.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR DoRemove - ErrCode: {0} Message: {1}", result, ex.ToString()));
			}

			return result;
		}

		/// <summary>
		/// Unlike Add, Update never inserts and never changes mCount; an item whose link is absent
		/// affects 0 rows.
		/// </summary>
		public int Update(RssItem obj)
		{
			int											result									= 0;

			lock (this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					result = DoUpdate(conn, obj);
				}
			}
			return result;
		}

		private int DoUpdate(SQLiteConnection conn, RssItem obj)
		{
			Galvilix.Utility.DBG.VERBOSE(String.Format("Update snapshoot: {0}", obj.Link));
			int											result									= 0;

			try
			{
				using(SQLiteCommand						command									= conn.CreateCommand())
				{
					// Placeholder {2} appears twice, so the row is matched on link and link is
					// rewritten to the same value; only the other six columns change.
					command.CommandText = String.Format("UPDATE {0} SET {1} = @b_Title, {2} = @b_Link, {3} = @b_Description, {4} = @b_EnclosureUrl, {5} = @b_EnclosureLength, {6} = @b_EnclosureType, {7} = @b_PublishDate WHERE {2}= @b_Link", new object[] {mTableName, mTitleColumn, mLinkColumn, mDescriptionColumn, mEnclosureUrlColumn, mEnclosureLengthColumn, mEnclosureTypeColumn, mPublishDateColumn});
				
					command.Parameters.Add("@b_Title", obj.Title.ToString());
					command.Parameters.Add("@b_Link", obj.Link.ToString());
					command.Parameters.Add("@b_Description", obj.Description.ToString());
					command.Parameters.Add("@b_EnclosureUrl",  obj.Enclosure.Url.ToString());
					command.Parameters.Add("@b_EnclosureLength", obj.Enclosure.Length);
					command.Parameters.Add("@b_EnclosureType",  obj.Enclosure.Type.ToString());
					command.Parameters.Add("@b_PublishDate", obj.Pubdate.ToString());

					result = command.ExecuteNonQuery();
				
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR DoUpdate - ErrCode: {0} Message: {1}", result, ex.ToString()));
			}

			return result;
		}

		/// <summary>
		/// The argument is matched against the link column. Errors, including a failed Connect, are
		/// logged and yield null.
		/// </summary>
		public RssItem FindByFile(string fileName)
		{
			RssItem										result									= null;

			lock (this)
			{
				try
				{
					using (SQLiteConnection				conn									= Connect(mConnectionString, false))
					{
						result = DoFindByFile(conn, fileName);
					}
				}
				catch (Exception ex)
				{
					Galvilix.Utility.DBG.ERROR(String.Format("ERROR FindByFile - Message: {0}", ex.ToString()));
				}
			}
			return result;
		}

		private RssItem DoFindByFile(SQLiteConnection conn, string fileName)
		{
			RssItem										result									= null;
			try
			{
				using(SQLiteCommand						command									= conn.CreateCommand())
				{
					command.CommandText = String.Format("SELECT * FROM {0} WHERE {1}=@b_Link", mTableName, mLinkColumn);
					command.Parameters.Add("@b_Link", fileName);

					// Columns are read by position, which follows the CREATE TABLE order (title 0
					// to pubdate 6), so reordering the schema breaks these reads.
					IDataReader							reader									= command.ExecuteReader();

					// Each matching row replaces result. Because link is unique, at most one row
					// can match here.
					while (reader.Read()==true)
					{
						result = new RssItem();
						result.Title = reader.GetString(0);
						result.Link = reader.GetString(1);
						result.Description = reader.GetString(2);
						result.Enclosure.Url = reader.GetString(3);
						result.Enclosure.Length = reader.GetInt64(4);
						result.Enclosure.Type = reader.GetString(5);
						result.Pubdate = reader.GetString(6);

					}
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR DoFindByFile - Message: {0}", ex.ToString()));
			}

			return result;
		}

		/// <summary>
		/// Unlike FindByFile, this method has no outer try, so an exception from Connect reaches
		/// the caller.
		/// </summary>
		public RssItem FindByPublishDate(string date)
		{
			RssItem										result									= null;

			lock (this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					result = DoFindByPublishDate(conn, date);
				}
			}
			return result;
		}

		private RssItem DoFindByPublishDate(SQLiteConnection conn, string date)
		{
			RssItem										result									= null;
			try
			{
				using(SQLiteCommand						command									= conn.CreateCommand())
				{
					// pubdate is not unique; when several rows share a date, the loop leaves
					// result holding the last row read, and the query sets no order.
					command.CommandText = String.Format("SELECT * FROM {0} WHERE {1}=@b_PublishDate", mTableName, mPublishDateColumn);
					command.Parameters.Add("@b_PublishDate", date);

					IDataReader							reader									= command.ExecuteReader();

					while (reader.Read()==true)
					{
						result = new RssItem();
						result.Title = reader.GetString(0);
						result.Link = reader.GetString(1);
						result.Description = reader.GetString(2);
						result.Enclosure.Url = reader.GetString(3);
						result.Enclosure.Length = reader.GetInt64(4);
						result.Enclosure.Type = reader.GetString(5);
						result.Pubdate = reader.GetString(6);

					}
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.ERROR(String.Format("ERROR DoFindByPublishDate - Message: {0}", ex.ToString()));
			}

			return result;
		}

		public void Purge()
		{
			lock(this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					// Deletes every row and resets mCount.
					DoClear(conn);
					mCount = 0;
				}
			}
		}

		private void DoClear(SQLiteConnection conn)
		{
			using(SQLiteCommand command = conn.CreateCommand())
			{
				// DELETE keeps the table and its schema. An exception here propagates out of Purge
				// before mCount is reset.
				command.CommandText = String.Format("DELETE FROM [{0}]", mTableName);
				command.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// DoCleanup zeroes mCount as a side effect, so the count is read back from the table
		/// afterwards to restore it.
		/// </summary>
		public void Cleanup()
		{
			lock(this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					DoCleanup(conn);
					mCount = (int)DoGetCount(conn);
				}
			}
		}

		private void DoCleanup(SQLiteConnection conn)
		{
			using(SQLiteCommand command = conn.CreateCommand())
			{
				// VACUUM rebuilds the database file to reclaim free pages; errors propagate to the
				// caller.
				command.CommandText = "VACUUM";
				command.ExecuteNonQuery();
				mCount = 0;
			}
		}

		/// <summary>
		/// Queries the table on every call and leaves the cached mCount unchanged.
		/// </summary>
		public long GetCount()
		{
			long										result									= 0;

			lock(this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					result = DoGetCount(conn);
				}
			}
			return result;
		}

		private long DoGetCount(SQLiteConnection conn)
		{
			// -1 is returned if the scalar comes back null or DBNull; the constructor and Cleanup
			// would store that in mCount.
			long										result									= -1;

			using(SQLiteCommand							command									= conn.CreateCommand())
			{
				// link is declared not null, so COUNT(link) equals the number of rows.
				command.CommandText = String.Format("SELECT COUNT({0}) FROM {1}", mLinkColumn, mTableName);

				object									val										= command.ExecuteScalar();
				
				if (val != null && val != System.DBNull.Value)
				{
					result = (long)val;     
				}
			}

			return result;
		}

		/// <summary>
		/// Example: two rows with enclosure lengths 100 and 250 give 350. SUM over an empty table
		/// returns NULL, which is logged and reported as 0.
		/// </summary>
		private long CalculateTotalFileSize()
		{
			long										result									= 0;

			lock(this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					using(SQLiteCommand command = conn.CreateCommand())
					{
						command.CommandText = String.Format("SELECT SUM({0}) FROM {1}", mEnclosureLengthColumn, mTableName);
			
						object val = command.ExecuteScalar();
				
						if (val != null && val != System.DBNull.Value)
						{
							result = (long)val;     
						}
						else
						{
							Galvilix.Utility.DBG.ERROR("SQLiteSnapShot::CalculateTotalFileSize() - Unable to retrieve total queue size.");
						}
					}
				}
			}

			return result;
		}

		public RssItem Peek()
		{
			RssItem										result									= null;

			lock(this)
			{
				using (SQLiteConnection					conn									= Connect(mConnectionString, false))
				{
					result = DoPeek(conn);
				}
			}
			return result;
		}

		private RssItem DoPeek(SQLiteConnection conn)
		{
			RssItem										result									= null;

			using(SQLiteCommand							command									= conn.CreateCommand())
			{
				// Picks the row with the lowest link in sort order; on an empty table the loop
				// never runs and null is returned.
				command.CommandText = String.Format("SELECT * FROM {0} ORDER BY {1} LIMIT 1", mTableName, mLinkColumn);

				IDataReader								reader									= command.ExecuteReader();
				while (reader.Read() == true)
				{
					result = new RssItem();
				}
			}

			return result;
		}

	}
}
