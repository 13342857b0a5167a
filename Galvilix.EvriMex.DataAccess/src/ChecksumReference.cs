//=============================================================================
// Holds information about a checksum's reference count
//=============================================================================
using System;
using System.Collections;					// for ArrayList
using System.Configuration;			// for ConfigurationSettings
using System.Data;							// for CommandType
using System.Data.SqlClient;		// for SqlConnection, SqlCommand, SqlDataReader
using System.Diagnostics;				// for Trace

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// Descriptions and means of manipulating the ChecksumReference data
	/// </summary>
	public partial class ChecksumReference
	{
		//----------------------------------------------------------------------------
		// Public member functions
		//

		// access to member variables
		public string Checksum
		{
			get {return mChecksum;}
			set {mChecksum=value;}
		}

		public int ReferenceCount
		{
			get {return mReferenceCount;}
			set {mReferenceCount=value;}
		}


		// private constructor so that objects cannot be directly created, except
		// as specified below
		private ChecksumReference(string checksum, int refCount)
		{
			// None of the static methods here build an instance; they all read and change counts
			// in the database directly.
			mChecksum=checksum;
			mReferenceCount=refCount;
		}

		// gets reference count for the given checksum
		public static int GetCount(string checksum)
		{
			int count=0;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The count is the stored procedure's return value, not a column from a result
				// set.
				count=GetCount(connection, checksum);
				connection.Close();
			}
			return count;
		}

		// set reference count of checksum to new value
		public static void Set(string checksum, int references)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Set overwrites the stored count with the given value and returns nothing, while
				// AddReference and SubtractReference change the count inside stored procedures and
				// report the new value.
				Set(connection, checksum, references);
				connection.Close();
			}
		}

		// increments reference count and returns new reference count
		public static int AddReference(string checksum)
		{
			int refCount=0;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Each call uses a separate connection, so a read by GetCount followed by
				// AddReference is not atomic; only the procedure's own update is.
				refCount=AddReference(connection, checksum);
				connection.Close();
			}
			return refCount;
		}

		// decrements reference count and returns new count
		public static int SubtractReference(string checksum)
		{
			int refCount=0;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Throws InvalidChecksumException when the procedure reports -1.
				refCount=SubtractReference(connection, checksum);
				connection.Close();
			}
			return refCount;
		}

		// deletes the given checksum from the database
		public static void Delete(string checksum)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				Delete(connection, checksum);
				connection.Close();
			}
		}

		#region private stuff
		//----------------------------------------------------------------------------
		// Private implementation
		//
	
		private static int GetCount(SqlConnection connection, string checksum)
		{
			int count=0;
			try
			{
				// create and run SQL command
				// run stored procedure get_checksum_reference_count
				SqlCommand cmd=new SqlCommand("get_checksum_reference_count", connection);
				cmd.CommandType = CommandType.StoredProcedure;

				// The parameter named "result" (with no @) has Direction ReturnValue, so it
				// receives the procedure's integer RETURN value; the initial 0 only gives it the
				// int type.
				cmd.Parameters.Add("result", count);
				cmd.Parameters["result"].Direction=ParameterDirection.ReturnValue;

				cmd.Parameters.Add("@checksum", checksum);

				cmd.ExecuteNonQuery();

				// Read only after execution; the cast unboxes the procedure's int return value.
				count=(int)cmd.Parameters["result"].Value;
			}
			finally
			{
			}
			return count;
		}

		private static void Set(SqlConnection connection, string checksum, int references)
		{

			try
			{

				// create and run query
				SqlCommand update=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSetChecksumReference"],
					connection);
				update.Parameters.Add("@checksum", checksum);
				// The query text comes from the bmuDBSetChecksumReference setting and must use
				// @checksum and @referenceCount.
				update.Parameters.Add("@referenceCount", references);

				update.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// The message is written to the console and the bare throw passes the original
				// exception and its stack trace on to the caller.
				Console.WriteLine(e.Message);
				throw;
			}
			finally
			{
			}
		}

		private static int AddReference(SqlConnection connection, string checksum)
		{
			int refCount=0;
			try
			{
				// create and run SQL command
				// run stored procedure add_checksum_reference
				SqlCommand cmd=new SqlCommand("add_checksum_reference", connection);
				cmd.CommandType = CommandType.StoredProcedure;

				// As in GetCount, the return value of add_checksum_reference arrives through this
				// ReturnValue parameter.
				cmd.Parameters.Add("result", refCount);
				cmd.Parameters["result"].Direction=ParameterDirection.ReturnValue;

				cmd.Parameters.Add("@checksum", checksum);

				// run the command
				cmd.ExecuteNonQuery();

				refCount=(int)cmd.Parameters["result"].Value;
			}
			finally
			{
			}
			return refCount;
		}

		private static int SubtractReference(SqlConnection connection, string checksum)
		{
			// The starting value -1 only types the parameter; it is also the sentinel checked
			// after the call.
			int refCount=-1;
			try
			{
				// create and run SQL command
				// run stored procedure subtract_checksum_reference
				SqlCommand cmd=new SqlCommand("subtract_checksum_reference", connection);
				cmd.CommandType = CommandType.StoredProcedure;

				cmd.Parameters.Add("result", refCount);
				cmd.Parameters["result"].Direction=ParameterDirection.ReturnValue;

				cmd.Parameters.Add("@checksum", checksum);

				// run the command
				cmd.ExecuteNonQuery();

				refCount=(int)cmd.Parameters["result"].Value;

				// A return of -1 from subtract_checksum_reference becomes
				// InvalidChecksumException, and any other value, including 0, is returned to the
				// caller as the new count.
				if (refCount==-1)
					throw new InvalidChecksumException();
			}
			finally
			{
			}
			return refCount;
		}

		//----------------------------------------------------------------------------
		// Private member variables
		//
		private string mChecksum;
		private int mReferenceCount;
		#endregion
	}

	// exception for invalid checksum
	public class InvalidChecksumException : ApplicationException
	{
		public InvalidChecksumException()
			:base()
		{}
	}

}
