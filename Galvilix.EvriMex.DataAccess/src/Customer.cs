//=============================================================================
// Holds information about a customer/client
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
	/// Descriptions of the Customer table and means of interacting with the database
	/// </summary>
	public class Customer
	{
	#region public members
		//----------------------------------------------------------------------------
		// Public member functions
		//
		// access to member variables

		public enum StatusCode { Current='C', Inactive='I', PastDue='P', Unknown='U' };

		public long CustomerID
		{
			get {return mCustomerID;}
			set {mCustomerID=value;}
		}

		public string EmailAddress
		{
			get {return mEmailAddress;}
			set {mEmailAddress=value;}
		}

		/// <summary>
		/// This holds the form produced by EncryptPassword when the row was written, read back from
		/// column 2.
		/// </summary>
		public string Password
		{
			get {return mPassword;}
			set {mPassword=value;}
		}

		public string Name
		{
			get {return mName;}
			set {mName=value;}
		}

		/// <summary>
		/// The enum values are the status characters themselves, so casting a character read from
		/// the database gives the matching member; a character other than C, I, P or U still casts
		/// but yields an undefined value.
		/// </summary>
		public StatusCode AccountStatus
		{
			get {return mStatus;}
			set {mStatus=value;}
		}

		// private constructor so that objects cannot be directly created, except
		// as specified below
		private Customer(long customerID, string emailAddress, string encryptedPassword,
			string name, StatusCode statusCode)
		{
			mCustomerID=customerID;
			mEmailAddress=emailAddress;
			mPassword=encryptedPassword;
			mName=name;
			mStatus=statusCode;
		}

		// login type query
		public static Customer Get(string emailAddress, string encryptedPassword)
		{
			Customer customer=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// Throws InvalidCustomerException when no row matches the email and password pair,
				// so the result is never null.
				customer=Get(connection, emailAddress, encryptedPassword);
				connection.Close();
			}
			return customer;
		}

		// general purpose/internal function
		public static Customer Get(long customerID)
		{
			Customer customer=null;
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				customer=Get(connection, customerID);
				connection.Close();
			}
			return customer;
		}
		
		// add a new customer
		public static void Add(string emailAddress, string password, string name, StatusCode status)
		{
			string cs=ConfigurationSettings.AppSettings["bmuDBConnectString"];
			using (SqlConnection connection=new SqlConnection(cs))
			{
				connection.Open();
				// The private Add runs the password through EncryptPassword before storing it.
				Add(connection, emailAddress, password, name, status);
				connection.Close();
			}
		}

		// passwords are currently stored as given
		public static string EncryptPassword(string password)
		{
			// Returns the argument unchanged. Add passes the password through this method, but
			// Get(email, password) uses its argument as given, so a caller must apply
			// EncryptPassword before Get for both to compare the same form.
			return password;
		}
		#endregion

		#region private section
		
		//----------------------------------------------------------------------------
		// Private implementation
		//

		private static Customer Get(SqlConnection connection, string emailAddress, string encryptedPassword)
		{
			Customer customer=null;
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectCustFromEmailPassword"],
					connection);
				sqlSelectCommand.Parameters.Add("@emailAddress", emailAddress);
				// The SQL from the bmuDBSelectCustFromEmailPassword setting matches on both
				// @emailAddress and @password.
				sqlSelectCommand.Parameters.Add("@password", encryptedPassword);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read result
					if (sqlDataReader.HasRows)
					{
						sqlDataReader.Read();
						// The first character of column 4 becomes the status code; an empty string
						// makes ToCharArray(0, 1) throw ArgumentOutOfRangeException, and a null
						// column throws in GetString.
						char sc = sqlDataReader.GetString(4).ToCharArray(0, 1)[0];
						// A null name in column 3 becomes an empty string, while columns 1 and 2
						// are read as email and password with no null check.
						customer=new Customer(sqlDataReader.GetInt64(0),
							sqlDataReader.GetString(1),
							sqlDataReader.GetString(2),
							(sqlDataReader.IsDBNull(3))? "" : sqlDataReader.GetString(3),
							(StatusCode)sc);
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			if (customer==null)
				throw new InvalidCustomerException("Invalid login: "+emailAddress);
			Trace.Assert(customer!=null);
			return customer;
		}

		private static Customer Get(SqlConnection connection, long customerID)
		{
			Customer customer=null;
			try
			{
				// create and run SQL command
				SqlCommand sqlSelectCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBSelectCustomerByID"],
					connection);
				sqlSelectCommand.Parameters.Add("@customerID", customerID);

				using (SqlDataReader sqlDataReader = sqlSelectCommand.ExecuteReader())
				{
					// read result
					if (sqlDataReader.HasRows)
					{
						sqlDataReader.Read();
						// This uses the same mapping as the login lookup, so both must change
						// together if the selected columns change.
						char sc = sqlDataReader.GetString(4).ToCharArray(0, 1)[0];
						customer=new Customer(sqlDataReader.GetInt64(0),
							sqlDataReader.GetString(1),
							sqlDataReader.GetString(2),
							(sqlDataReader.IsDBNull(3))? "" : sqlDataReader.GetString(3),
							(StatusCode)sc);
					}

					sqlDataReader.Close();
				}

			}
			finally
			{
			}
			// An unknown ID ends in InvalidCustomerException instead of returning null.
			if (customer==null)
				throw new InvalidCustomerException("Could not load customer "+customerID.ToString());
			Trace.Assert(customer!=null);
			return customer;
		}

		private static void Add(SqlConnection connection, string emailAddress, string password, string name,
			StatusCode status)
		{
			try
			{
				// create and run SQL command
				SqlCommand sqlAddCommand=new SqlCommand(
					ConfigurationSettings.AppSettings["bmuDBCreateCustomer"],
					connection);
				sqlAddCommand.Parameters.Add("@emailAddress", emailAddress);
				// Encryption is applied only here, so code that reaches this private Add always
				// stores the EncryptPassword form.
				sqlAddCommand.Parameters.Add("@password", EncryptPassword(password));
				sqlAddCommand.Parameters.Add("@name", name);
				sqlAddCommand.Parameters.Add("@statusCode", status);

				sqlAddCommand.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// The error is logged to the console and rethrown unchanged, so a failed insert,
				// such as one rejected by the database, still reaches the caller.
				Console.WriteLine(e.Message);
				throw;
			}
			finally
			{
			}
		}

		//----------------------------------------------------------------------------
		// Private member variables
		//
		private long mCustomerID;
		private string mEmailAddress;
		private string mPassword;
		private string mName;
		private StatusCode mStatus;
		#endregion
	}

	// exception for invalid customers (login, ...)
	public class InvalidCustomerException : ApplicationException
	{
		public InvalidCustomerException(string message)
			:base(message)
		{}
	}

}
