//=============================================================================
// Holds information about a backup item (file or folder)
//=============================================================================
using System;
using System.Collections;					// for ArrayList
using System.Configuration;			// for ConfigurationSettings
using System.Data;							// for CommandType
using System.Data.SqlClient;		// for SqlConnection, SqlCommand, SqlDataReader
using System.Diagnostics;				// for Trace

namespace Galvilix.EvriMex.DataAccess
{
	// entry in BackupSetItem table - specifies a file or directory that should go 
	// with others of its backupSet
	[Serializable]
	public partial class BackupSetItem
	{
		//----------------------------------------------------------------------------
		// Public member functions
		//

		// access to member variables
		public long BackupItemID
		{
			get {return mBackupSetItemID;}
			set {mBackupSetItemID=value;}
		}

		public long BackupSetID
		{
			get {return mBackupSetID;}
			set {mBackupSetID=value;}
		}

		public string Path
		{
			get {return mPath;}
			set {mPath=value;}
		}

		public ItemInstance[] Instances
		{
			// Every loader in this class leaves this null through the private constructor; it is
			// filled only when a caller assigns it.
			get {return mInstances;}
			set {mInstances=value;}
		}

		// private constructor so that objects cannot be directly created, except
		// as specified below
		private BackupSetItem(long backupItemID, long backupSetID,
			string path)
		{
			mBackupSetItemID=backupItemID;
			mBackupSetID=backupSetID;
			mPath=path;
			// Set to null here so that items returned by the Get methods carry no instances.
			mInstances=null;
		}

		// for xml Serialization
		public BackupSetItem()
		{
		}

		// get all items in backup set (empty instances list)
		public static BackupSetItem[] GetBySetID(long backupSetID)
		{
			BackupSetItem[] items=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Zero matching rows give an empty array, never null.
				items=GetBySetID(connection, backupSetID);
				connection.Close();
			}
			return items;
		}

		// get all items in backup set and base path (empty instances list)
		public static BackupSetItem[] GetBySetIDAndBasePath(long backupSetID, string basePath)
		{
			BackupSetItem[] items=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The SQL in the bmuDBSelectBackupSetItemsFromBackupSetIDBasePath setting decides
				// which rows match basePath; this code only passes it as @basePath.
				items=GetBySetIDAndBasePath(connection, backupSetID, basePath);
				connection.Close();
			}
			return items;
		}

		// get item in backup set and full path
		public static BackupSetItem GetBySetIDAndFullPath(long backupSetID, string fullPath)
		{
			BackupSetItem item=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Unlike Get, this returns null when no item in the set has the path, and it
				// throws DatabaseIntegrityException when more than one does.
				item=GetBySetIDAndFullPath(connection, backupSetID, fullPath);
				connection.Close();
			}
			return item;
		}

		// get regardless of backup set
		public static BackupSetItem Get(long backupSetItemID)
		{
			BackupSetItem item=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Throws InvalidBackupItemException for an unknown ID instead of returning null.
				item=Get(connection, backupSetItemID);
				connection.Close();
			}
			return item;
		}
		
		// add a new backup item in given set
		public static long Add(long backupSetID, string path)
		{
			long id=0;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The returned value is the new item ID that insert_backup_set_item writes to its
				// output parameter.
				id=Add(connection, backupSetID, path);
				connection.Close();
			}
			return id;
		}

		// queues backup set item for later deletion
		public static void MarkPurgeable(long backupItemID)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The call opens a connection of its own, like the other public methods, and
				// passes it to the overload that takes a connection.
				MarkPurgeable(connection, backupItemID);
				connection.Close();
			}
		}

		//----------------------------------------------------------------------------
		// Private implementation
		//
	
		// as described above, minus the instances array
		private static BackupSetItem[] GetBySetID(SqlConnection connection, long backupSetID)
		{
			ArrayList arrayList=new ArrayList();
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectBackupSetItemsFromBackupSetID"],
					connection);
				// The query text comes from the bmuDBSelectBackupSetItemsFromBackupSetID setting
				// and must use @backupSetID.
				sqlSelectCommand.Parameters.Add("@backupSetID", backupSetID);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read results and add them to the arrayList one at a time
					BackupSetItem item = null;
					while (sqlDataReader.Read())
					{
						// Column 0 supplies the item ID and column 2 the path; column 1 is not
						// read, and the set ID comes from the backupSetID argument, which the
						// query's filter keeps equal to the rows' set.
						item=new BackupSetItem(sqlDataReader.GetInt64(0),
							backupSetID,
							sqlDataReader.GetString(2));
						arrayList.Add(item);
					}

					sqlDataReader.Close();
				}
			}
			finally
			{
			}
			return (BackupSetItem[])arrayList.ToArray(typeof(BackupSetItem));
		}

		// as described above
		private static BackupSetItem[] GetBySetIDAndBasePath(SqlConnection connection, long backupSetID, string basePath)
		{
			ArrayList arrayList=new ArrayList();
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectBackupSetItemsFromBackupSetIDBasePath"],
					connection);
				sqlSelectCommand.Parameters.Add("@backupSetID", backupSetID);
				sqlSelectCommand.Parameters.Add("@basePath", basePath);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read results and add them to the arrayList one at a time
					BackupSetItem item = null;
					while (sqlDataReader.Read())
					{
						// This uses the same mapping as GetBySetID: column 0 gives the ID, column
						// 2 the path, and the set ID comes from the argument.
						item=new BackupSetItem(sqlDataReader.GetInt64(0),
							backupSetID,
							sqlDataReader.GetString(2));
						arrayList.Add(item);
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			return (BackupSetItem[])arrayList.ToArray(typeof(BackupSetItem));
		}

		// get all items with same fullpath
		private static BackupSetItem GetBySetIDAndFullPath(SqlConnection connection, long backupSetID, string fullPath)
		{
			// Rows are collected into a list instead of reading only one, so the number of matches
			// can be checked after the reader closes.
			ArrayList arrayList=new ArrayList();
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectBackupSetItemsFromBackupSetIDFullPath"],
					connection);
				sqlSelectCommand.Parameters.Add("@backupSetID", backupSetID);
				sqlSelectCommand.Parameters.Add("@fullPath", fullPath);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read results and add them to the arrayList one at a time
					BackupSetItem item = null;
					while (sqlDataReader.Read())
					{
						item=new BackupSetItem(sqlDataReader.GetInt64(0),
							backupSetID,
							sqlDataReader.GetString(2));
						arrayList.Add(item);
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			// could/should not happen, as database should not allow two items with the same fullpath in the same backupSet
			if (arrayList.Count>1)
				throw new DatabaseIntegrityException("Multiple items found for backupSet "+backupSetID.ToString()+" and path "+fullPath);

			// For example, zero rows return null and one row returns that item; two or more rows
			// never get here because the check above throws.
			return arrayList.Count==0 ? null : (BackupSetItem) arrayList[0];
		}

		// as described above
		public static BackupSetItem Get(SqlConnection connection, long backupSetItemID)
		{
			// Unlike the other overloads that take a connection, this one is public, so a caller
			// that already holds an open SqlConnection can look up an item without opening
			// another.
			BackupSetItem item=null;
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectBackupSetItemByID"],
					connection);
				sqlSelectCommand.Parameters.Add("@backupSetItemID", backupSetItemID);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read result
					if (sqlDataReader.HasRows)
					{
						sqlDataReader.Read();
						// The item ID comes from the argument rather than from the row, and
						// columns 1 and 2 give the set ID and the path.
						item=new BackupSetItem(backupSetItemID, sqlDataReader.GetInt64(1),
							sqlDataReader.GetString(2));
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			// A missing row becomes an exception whose message carries the ID, so this method
			// never returns null.
			if (item==null)
				throw new InvalidBackupItemException("No backupSetItem with id "+backupSetItemID.ToString());
			Trace.Assert(item!=null);
			return item;
		}


		// as described above
		private static long Add(SqlConnection connection, long backupSetID, string path)
		{
			long id=0;
			
			try
			{
				// create and run SQL command
				// run stored procedure insert_backup_set_item
				SqlCommand cmd=new SqlCommand("insert_backup_set_item", connection);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@backup_set_id", backupSetID);
				cmd.Parameters.Add("@path", path);
				// As in BackupSet.Add, the value 0 only gives the parameter a bigint type, and
				// after the next line the procedure fills it in as an output.
				cmd.Parameters.Add("@backup_set_item_id", id);
				cmd.Parameters["@backup_set_item_id"].Direction=ParameterDirection.Output;

				cmd.ExecuteNonQuery();

				// The unboxing cast to long needs the procedure to set the output, because a
				// DBNull value would throw InvalidCastException.
				id=(long)cmd.Parameters["@backup_set_item_id"].Value;
			}
			finally
			{
			}
			return id;
		}

		//----------------------------------------------------------------------------
		// Private member variables
		//
		private long mBackupSetItemID;
		private long mBackupSetID;
		private string mPath;
		private ItemInstance[] mInstances;

	}

	// exception for invalid backup item id
	public class InvalidBackupItemException : ApplicationException
	{
		public InvalidBackupItemException(string message)
			:base(message)
		{}
	}

	// should not happen
	public class DatabaseIntegrityException : ApplicationException
	{
		/// <summary>
		/// GetBySetIDAndFullPath raises this when several rows share one set and path, and its
		/// message names both.
		/// </summary>
		public DatabaseIntegrityException(string message)
			:base(message)
		{}
	}
}
