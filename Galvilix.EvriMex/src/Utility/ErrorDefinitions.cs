using System;
using System.Data;
using System.IO;
using System.Configuration;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// This class contains a dataview of Error descriptions coming from ErrorDescriptions.xml
	/// </summary>
	public sealed class ErrorDefinitions
	{
		#region Singleton

		public static readonly ErrorDefinitions Instance = new ErrorDefinitions();

		#endregion Singleton

		#region File specific error codes

		/// <summary>
		/// File copy sync error codes
		/// </summary>
		public enum FileErrorResultCode
		{
			/// <summary>
			/// Not enough space on the destination
			/// </summary>
			OutOfSpaceError = 0x04, // 04

			/// <summary>
			/// Configuration error, don't retry
			/// </summary>
			ConfigurationError, // 05

			/// <summary>
			/// temporal error, file sync will be retried
			/// </summary>
			TransientError = 0x07,

			/// <summary>
			/// Perm error, file sync can't be completed
			/// </summary>
			RejectedError,

			/// <summary>
			/// Unknown
			/// </summary>
			UnknownError
		};

		#endregion

		/// <summary>
		/// Default file name for the xml file.
		/// </summary>
		private const string FILENAME = "ErrorDescriptions.xml";

		/// <summary>
		/// Columns of a definition: ErrorID, Severity (1 an error, else a warning), the index of its
		/// image in the error lists, a short and a long description ({0} the file).
		/// </summary>
		public const string ColumnImage = "Image";
		public const string ColumnDesc = "Desc";
		public const string ColumnLongDesc = "LongDesc";
		private static DataSet ds;
		private static DataView dv;

		/// <summary>
		/// constructor
		/// </summary>
		public ErrorDefinitions()
		{
			try
			{
				ds = new DataSet();
				dv = new DataView();

				// Any failure while loading is logged and swallowed, leaving an empty view;
				// lookups then return null rather than throwing.
				ds.Clear();

				// find the error descriptions in config subfolder
				string filePathName = ConfigManager.Instance.PathToConfig(@"config\ErrorDescriptions.xml");

				string culture = System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"];


				if (File.Exists(filePathName))
				{
					ds.ReadXml(filePathName, XmlReadMode.ReadSchema);

					// The culture from app settings selects the table; a missing or unknown
					// culture falls back to "en-US", which must exist in the file.
					if (ds.Tables.Contains(culture))
						dv = ds.Tables[culture].DefaultView;

					else // for defaults
						dv = ds.Tables["en-US"].DefaultView;
				}
				else
					DBG.ERROR(filePathName + " doesn't exist.");
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
		}

		/// <summary>
		/// Default view for the English strings
		/// </summary>
		public DataView DefaultView
		{
			get { return ds.Tables["en-US"].DefaultView;}
		}

		/// <summary>
		/// Used to retrieve a DataRow by ErrorID attribute
		/// </summary>
		public DataRow Select(string errorID)
		{
			DataRow retRow = null;
			// retrieve parent row for given ErrorID
			if (errorID != null)
			{
				// find the first parent
				lock (dv)
				{
					// Single quotes are doubled so an ID containing a quote stays inside the
					// filter literal, e.g. O'Neil becomes 'O''Neil'.
					dv.RowFilter = "ErrorID='" + errorID.Replace("'", "''") + "'";

					if (dv.Count > 0)
					{
						dv.Sort = "ErrorID";
						retRow = dv[0].Row;
					}
					// clear the filter
					dv.RowFilter = "";
				}
			}

			return retRow;
		}

		public string GetLongDescription(FileErrorResultCode code, string fileName)
		{
			DataRow row = Select(((int)code).ToString());
			if (row == null || row[ColumnLongDesc] == DBNull.Value)
			{
				return string.Empty;
			}
			return string.Format(row[ColumnLongDesc].ToString(), fileName);
		}

		public DataView GetDataView()
		{
			return dv;
		}

		public string GetErrorDBPath(string jobId)
		{
			string path = string.Empty;

			string appdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			string galvilixFolder = ConfigManager.Instance.GetAppDataSubDir();
			const string eventFolder = "FileCopySync";

			path = Path.Combine(appdata, galvilixFolder);
			path = Path.Combine(path, eventFolder);
			// Creates LocalApplicationData\<app subdir>\FileCopySync\<jobId> on demand; only the
			// folder is created, not the database file.
			path = Path.Combine(path, jobId);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			// Each job gets its own error.db3 inside that folder.
			path = Path.Combine(path, "error.db3");

			return path;
		}
	}
}
