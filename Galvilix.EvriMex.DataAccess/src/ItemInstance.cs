/*
 * Reads and writes item-instance records in a SQL Server database. Each public static method reads
 * the connection string from the "bmuDBConnectString" app setting, opens a connection, and passes
 * it to a private overload of the same job. It then closes the connection, and the using block
 * disposes it even when the overload throws. The query text comes from app settings, except in
 * Add, which calls the stored procedure "insert_item_instance" by name. Read results become
 * objects through the private constructor, and CompareTo orders instances by client last-modified
 * date.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace Galvilix.EvriMex.DataAccess{
	/// <summary>
	/// Summary description for ItemInstance.
	/// </summary>
	[ Serializable ]
	public class ItemInstance : IComparable
	{		
		//////////////////////////////////////////////////////////////////////
		// Constructor
		//////////////////////////////////////////////////////////////////////

		// private constructor the ItemInstance class should no be called directly.
		// Call GetByBackupSetItemID or GetByItemInstanceID instead
		private ItemInstance( long itemInstanceID, 
			long backupSetItemID, 
			DateTime clientLastModifiedDate,
			string checksum,
			byte[] attributesBlob)		// note: can be null
		{
			// The blob array is stored as given. A null blob means the attributes column was NULL
			// when read.
			mItemInstanceID = itemInstanceID;
			mBackupSetItemID = backupSetItemID;
			mClientLastModifiedDate = clientLastModifiedDate;
			mAttributesBlob = attributesBlob;
			mChecksum = checksum;
		}

		/// <summary>
		/// All fields keep their defaults: zero ids, DateTime.MinValue, and a null checksum and
		/// blob.
		/// </summary>
		public ItemInstance()
		{
		}

		//////////////////////////////////////////////////////////////////////
		// Properties
		//////////////////////////////////////////////////////////////////////

		public long ItemInstanceID
		{ 
			get{ return( this.mItemInstanceID ); }
			set{ this.mItemInstanceID = value; }
		}

		public long BackupSetItemID
		{
			get{ return( this.mBackupSetItemID ); }
			set{ this.mBackupSetItemID = value; }
		}

		public DateTime ClientLastModifiedDate
		{
			get{ return( this.mClientLastModifiedDate ); }
			set{ this.mClientLastModifiedDate = value; }
		}

		public byte[] AttributesBlob
		{
			get{ return( this.mAttributesBlob ); }
			set{ this.mAttributesBlob = value; }
		}

		public string Checksum
		{
			get{ return( this.mChecksum ); }
			set{ this.mChecksum = value; }
		}

		//////////////////////////////////////////////////////////////////////
		// static member functions
		//////////////////////////////////////////////////////////////////////

		public static ItemInstance[] GetByBackupSetItemID( long backupSetItemID )
		{
			// The private overload always returns the result of ToArray, so a set item with no
			// instances gives an empty array, not null.
			ItemInstance[] retVal = null;

			string connectString = ConfigurationSettings.AppSettings["bmuDBConnectString"];

			using( SqlConnection connection = new SqlConnection( connectString ) )
			{
				connection.Open();

				retVal = GetByBackupItemID( connection, backupSetItemID);

				connection.Close();
			}

			return retVal;
		}

		public static ItemInstance Get( long itemInstanceID )
		{
			ItemInstance retVal = null;

			string connectString = ConfigurationSettings.AppSettings["bmuDBConnectString"];

			using( SqlConnection connection = new SqlConnection( connectString ) )
			{
				connection.Open();

				// When no row matches, the private Get throws InvalidBackupItemInstanceException,
				// so this method never returns null.
				retVal = Get( connection, itemInstanceID );

				connection.Close();
			}

			return retVal;
		}

		public static bool InstanceExists( long itemID, string checksum )
		{
			string connectString = ConfigurationSettings.AppSettings["bmuDBConnectString"];

			using( SqlConnection connection = new SqlConnection( connectString ) )
			{
				connection.Open();
				
				// The method returns from inside the using block, so the connection is still
				// disposed on the way out.
				bool retVal = InstanceExists( connection, itemID, checksum );
					
				connection.Close();

				return retVal;
			}
		}

		/// <summary>
		/// Returns the id the stored procedure reports through its output parameter.
		/// </summary>
		public static long Add( long backupSetItemID, DateTime clientLastModifiedDate, byte[] attributesBlob, string checksum )
		{
			long retVal = 0;
			
			string connectString = ConfigurationSettings.AppSettings["bmuDBConnectString"];

			using( SqlConnection connection = new SqlConnection( connectString ) )
			{
				connection.Open();

				retVal = Add( connection, backupSetItemID, clientLastModifiedDate, attributesBlob, checksum );

				connection.Close();
			}

			return retVal;
		}

		/// <summary>
		/// The record is changed by whatever command the "bmuDBMarkItemInstancePurgeable" setting
		/// holds, using only the instance id.
		/// </summary>
		public static void MarkPurgeable( long itemInstanceID )
		{

			string connectString = ConfigurationSettings.AppSettings["bmuDBConnectString"];

			using( SqlConnection connection = new SqlConnection( connectString ) )
			{
				connection.Open();

				MarkPurgeable(connection, itemInstanceID );
			
				connection.Close();
			}
		}

		//////////////////////////////////////////////////////////////////////
		// local functions, stored procs
		//////////////////////////////////////////////////////////////////////
		private static ItemInstance[] GetByBackupItemID( SqlConnection connection, long backupSetItemID )
		{
			ArrayList instances = new ArrayList();	
			// This buffer is replaced on every row, either by null or by an array sized to the
			// stored value.
			Byte[] attributesBlob = new Byte[kMaxAttributeBlobSize];

			try
			{
				// execute the query
				SqlCommand command = new SqlCommand( ConfigurationSettings.AppSettings["bmuDBSelectItemInstancesFromBackupSetItemID"], connection );
				command.Parameters.Add( "@backupSetItemID", backupSetItemID);

				using( SqlDataReader reader = command.ExecuteReader() )
				{
					while( reader.Read() )
					{
						// Reset for each row, so a NULL column never carries over the previous
						// row's blob.
						attributesBlob = null;

						int length = 0;
						// The blob passed on has the stored length, and is null when the column is NULL.
						if( !reader.IsDBNull(4) )
						{
							// Passing a null buffer makes GetBytes return the total length. A
							// 120-byte value gives length 120, and the second call then copies all
							// 120 bytes.
							length = (int)reader.GetBytes( 4, 0, null, 0, 0 );
							attributesBlob = new Byte[length];
							reader.GetBytes( 4, 0, attributesBlob, 0, length );
						}
		
						// Columns are read by position: 0 instance id, 2 date, 3 checksum, 4 blob.
						// The set item id comes from the argument, not from column 1.
						ItemInstance instance= new ItemInstance( 
							reader.GetInt64(0), 
							backupSetItemID, 
							reader.GetDateTime(2), 
							reader.GetString(3), 
							attributesBlob );

						instances.Add( instance );
					}

					reader.Close();
				}
			}
			finally
			{
			}

			return (ItemInstance[])instances.ToArray( typeof( ItemInstance ) );
		}

		private static ItemInstance Get( SqlConnection connection, long itemInstanceID )
		{
			ItemInstance instance = null;
			byte[] attributesBlob = new Byte[kMaxAttributeBlobSize];

			try
			{
				// execute the query
				SqlCommand command = new SqlCommand( ConfigurationSettings.AppSettings["bmuDBSelectItemInstanceByID"], connection );
				command.Parameters.Add( "@itemInstanceID", itemInstanceID );
	
				using( SqlDataReader reader = command.ExecuteReader() )
				{
					// Only the first row is read; any further rows the query returns are ignored.
					if( reader.HasRows )
					{
						reader.Read();

						int length = 0;
						attributesBlob = null;
						if( !reader.IsDBNull(4) )
						{
							length = (int)reader.GetBytes( 4, 0, null, 0, 0 );
							attributesBlob = new Byte[length];
							reader.GetBytes( 4, 0, attributesBlob, 0, length );
						}
						instance= new ItemInstance( 
							itemInstanceID, 
							reader.GetInt64(1), 
							reader.GetDateTime(2), 
							reader.GetString(3), 
							attributesBlob );
					}

					reader.Close();
				}
			}
			finally
			{
			}

			// A missing row turns into this exception, so the assert below can only see a non-null
			// instance.
			if( instance == null ) throw new InvalidBackupItemInstanceException();
			System.Diagnostics.Trace.Assert( instance != null );

			return instance;
		}

		private static bool InstanceExists( SqlConnection connection, 
			long itemID,
			string checksum )
		{
			bool retVal = false;

			try
			{
				// execute the query
				SqlCommand command = new SqlCommand( ConfigurationSettings.AppSettings["bmuDBItemInstanceExists"], connection );
				// The item id is bound to a parameter named @itemInstanceID, so the query text
				// must use that name.
				command.Parameters.Add( "@itemInstanceID", itemID);
				command.Parameters.Add( "@checksum", checksum);

				

				using( SqlDataReader reader = command.ExecuteReader() )
				{
					// Existence means the query returned at least one row; the column values are
					// never read.
					if( reader.HasRows ) retVal = true;
					
					reader.Close();
				}
			}
			catch( Exception exception )
			{
				// The message goes to the console, and a bare throw rethrows with the original
				// stack trace.
				Console.WriteLine( exception.Message );
				throw;
			}
			finally
			{
			}

			return retVal;
		}

		private static long Add( SqlConnection connection, 
			long backupSetItemID, 
			DateTime clientLastModifiedDate,
			byte[] attributesBlob, 
			string checksum )
		{
			long retVal = 0;
			// A one-byte array is sent in place of a null blob, so the attributes parameter is
			// never null.
			byte[] dummyBlob = new Byte[1];  // used for storing null byte array in db.  ADO doesn't want to insert a
			// string with length zero.

			try
			{
				SqlCommand command = new SqlCommand( "insert_item_instance", connection );
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.Add( "@backup_set_item_id", backupSetItemID );
				command.Parameters.Add( "@client_last_modified_date", clientLastModifiedDate  );
				command.Parameters.Add( "@checksum", checksum  );
				command.Parameters.Add( "@attributes", attributesBlob == null ? dummyBlob : attributesBlob );
				// The output parameter is created from a long, so it is typed as a 64-bit integer
				// before its direction is set.
				command.Parameters.Add( "@item_instance_id", retVal );
				command.Parameters[ "@item_instance_id" ].Direction = ParameterDirection.Output;

				command.ExecuteNonQuery();

				// Unboxing requires the procedure to set an Int64 value. A DBNull output would
				// make this cast throw InvalidCastException.
				retVal = (long)command.Parameters[ "@item_instance_id" ].Value;
			}
			finally
			{
			}

			return retVal;
		}

		private static void MarkPurgeable( SqlConnection connection, long itemInstanceID )
		{
			try
			{
				// execute the query
				SqlCommand command = new SqlCommand( ConfigurationSettings.AppSettings["bmuDBMarkItemInstancePurgeable"], connection );
				command.Parameters.Add( "@itemInstanceID", itemInstanceID);

				command.ExecuteNonQuery();
			}
			finally
			{
			}
		}

		//////////////////////////////////////////////////////////////////////
		// interface IComparable
		//////////////////////////////////////////////////////////////////////
		public int CompareTo(object obj)
		{
			int retVal;

			if( obj is ItemInstance )
			{
				ItemInstance instance = (ItemInstance)obj;

				// Only the client modification dates are compared, so Array.Sort puts the oldest
				// first and equal dates compare as 0.
				retVal = ClientLastModifiedDate.CompareTo( instance.ClientLastModifiedDate );
			}
			else
			{
				// A null argument fails the is test too, so it also lands here.
				throw new ArgumentException("object is not an ItemInstance");
			}

			return retVal;
		}

		//////////////////////////////////////////////////////////////////////
		// private member variables
		//////////////////////////////////////////////////////////////////////
		private long mItemInstanceID;
		/// <summary>
		/// Set only by the constructors or property setters. Instances built by
		/// GetByBackupSetItemID take it from the query argument.
		/// </summary>
		private long mBackupSetItemID;
		private DateTime mClientLastModifiedDate;
		private string mChecksum;
		private byte[] mAttributesBlob;

		//////////////////////////////////////////////////////////////////////
		// private static variables
		//////////////////////////////////////////////////////////////////////
		private static int kMaxAttributeBlobSize = 500;
	}
}
