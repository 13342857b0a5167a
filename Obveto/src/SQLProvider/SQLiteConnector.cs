using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;

namespace Obveto.SQLProvider
{
	/// <summary>
	/// Wraps one SQLite connection. The constructor logs any error and leaves the connection null,
	/// so every later call then fails and is only logged.
	/// </summary>
	class SQLiteConnector
	{
		internal IDbConnection dbConnection;

		public SQLiteConnector(string dbPath)
		{
			try
			{
				dbConnection = CreateConnection(dbPath);
			}
			catch (Exception exc)
			{
				Logger.DBG.ERROR(exc.Message + exc.StackTrace);
			}
		}

		public IDbConnection CreateConnection(string dbPath)
		{
			SQLiteConnectionStringBuilder connectionStringBuilder = new SQLiteConnectionStringBuilder();
			connectionStringBuilder.DataSource = dbPath;
			// Normal sync mode flushes less often than Full, trading some durability on power loss
			// for faster writes.
			connectionStringBuilder.SyncMode = SynchronizationModes.Normal;
			return new SQLiteConnection(connectionStringBuilder.ToString());
		}

		public void OpenConnection()
		{

			try
			{
				// Open only when not already open, so repeated calls are harmless.
				if (dbConnection.State != System.Data.ConnectionState.Open)
					dbConnection.Open();

				// Create a stack trace for the current thread.
				StackTrace st = new StackTrace();
				// Get an array of StackFrame objects representing
				// the StackFrame objects in the stack trace.
				StackFrame[] stackFrames = st.GetFrames();
				// Iterate over the array of StackFrame objects.
				for (Int32 i = 0; i < stackFrames.Length; i++)
				{
					StackFrame stackFrame = stackFrames[i];
					// Walks up the stack to the first frame whose declaring type name lacks "sql",
					// taken as the caller outside the data layer.
					String declaringClass = stackFrame.GetMethod().DeclaringType.Name.ToLower();

					if (!declaringClass.Contains("sql"))
					{
						// The format string has no placeholders, so only "###" is printed.
						Console.WriteLine("###", stackFrame.GetFileName(), stackFrame.GetMethod());
						break;
					}
				}

			}
			catch (Exception exc)
			{
				Logger.DBG.ERROR(exc.Message + exc.StackTrace);
			}
		}

	

		/// <summary>
		/// Commit failures are logged and then rethrown, so callers are told a commit did not
		/// happen.
		/// </summary>
		public void Commit(IDbTransaction transaction)
		{
			try
			{
				transaction.Commit();
			}
			catch (Exception exc)
			{
				Logger.DBG.ERROR(exc.Message + exc.StackTrace);
				throw;
			}
		}

		public IDbCommand CreateCommand(string commandText)
		{
			IDbCommand dbCommand = this.dbConnection.CreateCommand();
			dbCommand.CommandText = commandText;
			return dbCommand;
		}

		public void CloseConnection()
		{
			try
			{
				dbConnection.Close();
			}
			catch (Exception exc)
			{
				Logger.DBG.ERROR(exc.Message + exc.StackTrace);
			}
		}

	}
}
