//=============================================================================
// Holds information about a backup set
//=============================================================================
using System;
using System.Collections;					// for ArrayList
using System.Configuration;			// for ConfigurationSettings
using System.Data;							// for CommandType
using System.Data.SqlClient;		// for SqlConnection, SqlCommand, SqlDataReader
using System.Diagnostics;				// for Trace

namespace Galvilix.EvriMex.DataAccess
{
	// entry in BackupSet table - specifies a set of files and directories that should go
	// together
	[Serializable]
	public partial class BackupSet
	{
		//----------------------------------------------------------------------------
		// Public member functions
		//

		// access to member variables
		public long BackupSetID
		{
			get {return mBackupSetID;}
			set {mBackupSetID=value;}
		}

		/// <summary>
		/// CustomerID is left out of XML serialization, so an instance rebuilt by XmlSerializer
		/// through the parameterless constructor keeps CustomerID at 0 until code sets it.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public long CustomerID
		{
			get {return mCustomerID;}
			set {mCustomerID=value;}
		}

		public string Name
		{
			get {return mName;}
			set {mName=value;}
		}

		/// <summary>
		/// The loaders store DateTime.MinValue here when the date column is null, so callers test
		/// against MinValue rather than null to find a missing date.
		/// </summary>
		public DateTime LastBackupDate
		{
			get {return mLastBackupDate;}
			set {mLastBackupDate=value;}
		}
	
		public int TransactionID
		{
			get {return mTransactionID;}
			set {mTransactionID=value;}
		}

		/// <summary>
		/// This is also left out of XML; the loaders set it true only when column 6 is non-null and
		/// exactly "Y", so "y", "N" or a null column all give false.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool IsPurgeable
		{
			get {return mIsPurgeable;}
			set {mIsPurgeable=value;}
		}

		/// <summary>
		/// The loaders default this to 3 when column 3 is null.
		/// </summary>
		public short RevisionsKept
		{
			get {return mRevisionsKept;}
			set {mRevisionsKept=value;}
		}

		// normally the items are not loaded
		public BackupSetItem[] Items
		{
			// None of the loaders in this class assign the array, so it stays null until a caller
			// fills it.
			get {return mItems;}
			set {mItems=value;}
		}

		// private constructor so that objects cannot be directly created, except
		// as specified below
		private BackupSet(long BackupSetID, long customerID, string name, DateTime lastBackupDate,
			int transactionID, bool isPurgeable, short revisionsKept)
		{
			// The parameter order differs from the column order the loaders read: revisions kept
			// comes last here but is column 3 in the result rows.
			mBackupSetID=BackupSetID;
			mCustomerID=customerID;
			mName=name;
			mLastBackupDate=lastBackupDate;
			mTransactionID=transactionID;
			mIsPurgeable=isPurgeable;
			mRevisionsKept=revisionsKept;
		}

		// for xml Serialization
		public 	BackupSet()
		{
		}

		// get all backupsets of the given customer
		public static BackupSet[] GetByCustomerID(long customerID)
		{
			BackupSet[] items=null;
			// Each public call reads the bmuDBConnectString app setting and opens its own
			// connection, so separate calls never share a connection or transaction; the using
			// block disposes the connection even if the private overload throws.
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The result is an empty array, not null, when the customer has no sets.
				items=GetByCustomerID(connection, customerID);
				connection.Close();
			}
			return items;
		}

		public static BackupSet Get(long backupSetID)
		{
			BackupSet item=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Throws InvalidBackupSetException rather than returning null when no row has this
				// ID.
				item=Get(connection, backupSetID);
				connection.Close();
			}
			return item;
		}

		public static long Add(long customerID, string name, short revisionsKept)
		{
			long id=0;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The returned value is the new BackupSetID that the insert_backup_set stored
				// procedure writes to its output parameter.
				id=Add(connection, customerID, name, revisionsKept);
				connection.Close();
			}
			return id;
		}

		// change the backup's associated transaction id
		public static void SetTransactionID(long backupSetID, int transactionID)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				SetTransactionID(connection, backupSetID, transactionID);
				connection.Close();
			}
		}

		// queues backupset for later deletion
		public static void MarkPurgeable(long backupSetID)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				MarkPurgeable(connection, backupSetID);
				connection.Close();
			}
		}


		//----------------------------------------------------------------------------
		// Private implementation
		//

		// use connection to get all backupsets of the given customer
		private static BackupSet[] GetByCustomerID(SqlConnection connection, long customerID)
		{
			ArrayList arrayList=new ArrayList();
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
						ConfigurationSettings.AppSettings["bmuDBSelectBackupSetsFromCustID"],
						connection);
				// The SQL text comes from the bmuDBSelectBackupSetsFromCustID app setting, runs as
				// CommandType.Text (the default), and must reference @customerID.
				sqlSelectCommand.Parameters.Add("@customerID", customerID);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read results and add them to the arrayList one at a time
					BackupSet item = null;
					while (sqlDataReader.Read())
					{
						// Columns map as 0 set ID, 1 customer ID, 2 name, 4 last backup date (null
						// becomes DateTime.MinValue), 5 transaction ID, 6 purgeable flag, and 3
						// revisions kept (null becomes 3); GetString on column 2 throws if the
						// name is null.
						item=new BackupSet(sqlDataReader.GetInt64(0),
							sqlDataReader.GetInt64(1),
							sqlDataReader.GetString(2),
							(sqlDataReader.IsDBNull(4)==false)? sqlDataReader.GetDateTime(4): DateTime.MinValue,
							sqlDataReader.GetInt32(5),
							((sqlDataReader.IsDBNull(6)==false) && (sqlDataReader.GetString(6)=="Y")),
							sqlDataReader.IsDBNull(3)==false ? sqlDataReader.GetInt16(3) : (short) 3);
						arrayList.Add(item);
					}

					sqlDataReader.Close();
				}
			}
			finally
			{
			}
			// ToArray with the element type gives a typed BackupSet[]; with no rows it is a
			// zero-length array.
			return (BackupSet[])arrayList.ToArray(typeof(BackupSet));
		}

		// use connection to get the backupSet of given BackupSetID
		private static BackupSet Get(SqlConnection connection, long backupSetID)
		{
			BackupSet item=null;
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectBackupSetByID"],
					connection);
				sqlSelectCommand.Parameters.Add("@backupSetID", backupSetID);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read result
					if (sqlDataReader.HasRows)
					{
						// HasRows guards this single Read, so only the first row becomes a
						// BackupSet and any further rows are ignored.
						sqlDataReader.Read();
						// This uses the same column mapping as GetByCustomerID, so a change to the
						// query's column order must be made in both places.
						item=new BackupSet(sqlDataReader.GetInt64(0),
								sqlDataReader.GetInt64(1),
								sqlDataReader.GetString(2),
								(sqlDataReader.IsDBNull(4)==false)? sqlDataReader.GetDateTime(4): DateTime.MinValue,
								sqlDataReader.GetInt32(5),
								((sqlDataReader.IsDBNull(6)==false) && (sqlDataReader.GetString(6)=="Y")),
								sqlDataReader.IsDBNull(3)==false ? sqlDataReader.GetInt16(3) : (short) 3);
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			// A missing row is reported by exception, so callers of Get never receive null.
			if (item==null)
				throw new InvalidBackupSetException();
			Trace.Assert(item!=null);
			return item;
		}


		// use connection to add a new backupSet for this customer
		private static long Add(SqlConnection connection, long customerID, string name, short revisionsKept)
		{
			long id=0;
			
			try
			{
				// create and run SQL command
				// run stored procedure insert_backup_set
				SqlCommand cmd=new SqlCommand("insert_backup_set", connection);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@customer_id", customerID);
				cmd.Parameters.Add("@name", name);
				// The initial 0 only gives the parameter a 64-bit integer type; the next line
				// makes it an Output parameter, which the procedure fills in.
				cmd.Parameters.Add("@backup_set_id", id);
				cmd.Parameters["@backup_set_id"].Direction=ParameterDirection.Output;
				cmd.Parameters.Add("@revisions_kept", revisionsKept);
				
				cmd.ExecuteNonQuery();

				// This is read after ExecuteNonQuery; the unboxing cast needs the procedure to set
				// a bigint, and a DBNull output makes it throw InvalidCastException.
				id=(long)cmd.Parameters["@backup_set_id"].Value;
			}
			finally
			{
			}
			return id;
		}


		private static void SetTransactionID(SqlConnection connection, long backupSetID, int transactionID)
		{
			try
			{
				// create and run SQL command
				SqlCommand sqlUpdateCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSetBackupSetTransactionID"],
					connection);
				// The SQL comes from the bmuDBSetBackupSetTransactionID setting; the affected row
				// count is not checked, so an unknown backupSetID updates nothing and raises no
				// error.
				sqlUpdateCommand.Parameters.Add("@backupSetID", backupSetID);
				sqlUpdateCommand.Parameters.Add("@transactionID", transactionID);

				sqlUpdateCommand.ExecuteNonQuery();
			}
			finally
			{
			}
		}



		//----------------------------------------------------------------------------
		// Private member variables
		//
		private long mBackupSetID;
		private long mCustomerID;
		private string mName;
		private DateTime mLastBackupDate;
		private int mTransactionID;
		private bool mIsPurgeable;
		private short mRevisionsKept;
		/// <summary>
		/// This is set only through the Items property.
		/// </summary>
		private BackupSetItem[] mItems;

	}

	// exception for invalid backupsets (e.g. if queried by non-existent ID value)
	public class InvalidBackupSetException : ApplicationException
	{
		public InvalidBackupSetException()
			:base()
		{}
	}
}
