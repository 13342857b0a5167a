using System;
using System.Collections;
using System.Data;
using System.IO;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// An IManifest kept in the tables SqlDelegate.CreateTables makes. A directory row per path
	/// segment (parent_id 0 for the top ones: a drive "C:", or "" for the root of "/home"), a file
	/// row per file, a file_instances row per version. Times are UTC file times; deleted and
	/// purgeable hold 'Y' when set. Names are looked up by lower_name, so letter case is ignored.
	/// </summary>
	public class SqlManifest : IManifest
	{
		private const string YES = "Y";
		private static readonly char[] kSeparators = new char[] { '\\', '/' };

		private SqlDelegate mSqlDelegate;
		private IDbConnection mConnection;

		public SqlManifest(SqlDelegate sqlDelegate)
		{
			mSqlDelegate = sqlDelegate;
		}

		#region IManifest Members

		public void AddFileInstance(string dirPath, FileInstance fileInstance)
		{
			long dirId = FindDir(dirPath, true);
			string name = fileInstance.Name;
			object fileId = FindFile(dirId, name);
			if (fileId == null)
			{
				Execute("INSERT INTO [files] ([name], [lower_name], [parent_id]) VALUES (@name, @lower, @parent)",
					"@name", name, "@lower", name.ToLower(), "@parent", dirId);
				fileId = Scalar("SELECT last_insert_rowid()");
			}
			else
			{
				Execute("UPDATE [files] SET [deleted] = NULL, [deleted_date] = NULL WHERE [id] = @id", "@id", fileId);
			}

			Execute("INSERT INTO [file_instances] ([file_id], [created_date], [modified_date], [attributes], [checksum], [length]) " +
				"VALUES (@file, @created, @modified, @attributes, @checksum, @length)",
				"@file", fileId,
				"@created", fileInstance.CreationTimeUtc.ToFileTimeUtc(),
				"@modified", fileInstance.LastWriteTimeUtc.ToFileTimeUtc(),
				"@attributes", (int)fileInstance.Attributes,
				"@checksum", fileInstance.Checksum,
				"@length", fileInstance.Length);
		}

		public void RemoveFile(string filePath)
		{
			object fileId = FindFile(filePath);
			if (fileId != null)
			{
				Execute("UPDATE [files] SET [deleted] = @yes, [deleted_date] = @date WHERE [id] = @id",
					"@yes", YES, "@date", DateTime.UtcNow.ToFileTimeUtc(), "@id", fileId);
			}
		}

		public string[] EnumDirectoriesForDirectory(string dirPath)
		{
			string[] names = Names("SELECT [name] FROM [dirs] WHERE [parent_id] = @parent ORDER BY [lower_name]", dirPath);
			// The root's row is listed as the root ("/"), so a walk from the top joins its folders to it.
			for (int i = 0; i < names.Length; i++)
				if (names[i].Length == 0)
					names[i] = Path.DirectorySeparatorChar.ToString();
			return names;
		}

		public string[] EnumFilesForDirectory(string dirPath)
		{
			return Names("SELECT [name] FROM [files] WHERE [parent_id] = @parent ORDER BY [lower_name]", dirPath);
		}

		public FSItem[] EnumFileItemsForDirectory(string dirPath)
		{
			string[] names = EnumFilesForDirectory(dirPath);
			FSItem[] items = new FSItem[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				items[i] = new FSItem(names[i]);
			}
			return items;
		}

		public FileInstance[] EnumInstancesForFile(string filePath, bool includePurgeable)
		{
			object fileId = FindFile(filePath);
			if (fileId == null)
				throw new ArgumentException("File doesn't exist: " + filePath);

			ArrayList instances = new ArrayList();
			lock (this)
			using (IDbCommand cmd = Command(
				"SELECT i.[id], i.[created_date], i.[modified_date], i.[attributes], i.[checksum], i.[length], f.[name], f.[deleted] " +
				"FROM [file_instances] i, [files] f WHERE f.[id] = @file AND i.[file_id] = f.[id] " +
				(includePurgeable ? "" : "AND (i.[purgeable] IS NULL OR i.[purgeable] <> @yes) ") +
				"ORDER BY i.[modified_date] DESC, i.[id] DESC",
				"@file", fileId, "@yes", YES))
			using (IDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					FileInstance instance = new FileInstance(
						reader.GetString(6),
						Uri.UriSchemeFile,
						reader.IsDBNull(4) ? null : reader.GetString(4),
						(FileAttributes)Convert.ToInt32(reader.GetValue(3)),
						DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetValue(1))),
						DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetValue(2))),
						Convert.ToInt64(reader.GetValue(5)),
						reader.GetInt64(0),
						Convert.ToInt64(fileId));
					instance.Deleted = !reader.IsDBNull(7) && reader.GetString(7) == YES;
					instances.Add(instance);
				}
			}
			return (FileInstance[])instances.ToArray(typeof(FileInstance));
		}

		public bool InstanceExists(string fileName)
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM [files] WHERE [lower_name] = @lower AND " + NotDeleted("[deleted]"),
				"@lower", fileName.ToLower(), "@yes", YES)) > 0;
		}

		public bool InstanceExists(string fileName, DateTime lastWriteTime)
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM [files] f, [file_instances] i " +
				"WHERE f.[lower_name] = @lower AND " + NotDeleted("f.[deleted]") + " AND i.[file_id] = f.[id] AND i.[modified_date] = @modified",
				"@lower", fileName.ToLower(), "@yes", YES, "@modified", lastWriteTime.ToFileTimeUtc())) > 0;
		}

		public long GetFileModifiedDate(string fileName)
		{
			object modified = Scalar("SELECT MAX(i.[modified_date]) FROM [files] f, [file_instances] i " +
				"WHERE f.[lower_name] = @lower AND " + NotDeleted("f.[deleted]") + " AND i.[file_id] = f.[id]",
				"@lower", fileName.ToLower(), "@yes", YES);
			return (modified == null || modified == DBNull.Value) ? -1 : Convert.ToInt64(modified);
		}

		public long GetLastMetadataUpdate(string filePath)
		{
			object time = Scalar("SELECT [metadata_update_time] FROM [metadata] WHERE [file] = @file ORDER BY [id] DESC LIMIT 1",
				"@file", filePath);
			return (time == null || time == DBNull.Value) ? 0 : Convert.ToInt64(time);
		}

		public void UpdateFileMetadata(string filePath, long metadataUpdateTime, string uploader)
		{
			if (Execute("UPDATE [metadata] SET [metadata_update_time] = @time, [uploader] = @uploader WHERE [file] = @file",
				"@time", metadataUpdateTime, "@uploader", uploader ?? String.Empty, "@file", filePath) == 0)
			{
				Execute("INSERT INTO [metadata] ([file], [metadata_update_time], [uploader]) VALUES (@file, @time, @uploader)",
					"@file", filePath, "@time", metadataUpdateTime, "@uploader", uploader ?? String.Empty);
			}
		}

		public long GetFileCount()
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM [files] WHERE " + NotDeleted("[deleted]"), "@yes", YES));
		}

		public Hashtable GetTotalFileTypesCount()
		{
			Hashtable counts = new Hashtable();
			lock (this)
			using (IDbCommand cmd = Command("SELECT [lower_name] FROM [files] WHERE " + NotDeleted("[deleted]"), "@yes", YES))
			using (IDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					string extension = Path.GetExtension(reader.GetString(0));
					counts[extension] = (counts.ContainsKey(extension) ? (long)counts[extension] : 0) + 1;
				}
			}
			return counts;
		}

		public void CloseDbConnection()
		{
			lock (this)
			if (mConnection != null)
			{
				mConnection.Close();
				mConnection.Dispose();
				mConnection = null;
			}
		}

		#endregion

		#region private helpers

		/// <summary>
		/// Opened on first use and kept until CloseDbConnection. Commands and the close take the
		/// manifest's lock, so a close waits for a command that runs on another thread.
		/// </summary>
		private IDbConnection Connection
		{
			get
			{
				if (mConnection == null)
					mConnection = mSqlDelegate.Connect(mSqlDelegate.GetConnectionString(), false);
				return mConnection;
			}
		}

		private static string NotDeleted(string column)
		{
			return String.Format("({0} IS NULL OR {0} <> @yes)", column);
		}

		/// <summary>
		/// Builds a command with its parameters given as name, value pairs.
		/// </summary>
		private IDbCommand Command(string sql, params object[] nameValues)
		{
			IDbCommand cmd = Connection.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				mSqlDelegate.AddParameter(cmd.Parameters, (string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
			}
			return cmd;
		}

		private int Execute(string sql, params object[] nameValues)
		{
			lock (this)
			using (IDbCommand cmd = Command(sql, nameValues))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		private object Scalar(string sql, params object[] nameValues)
		{
			lock (this)
			using (IDbCommand cmd = Command(sql, nameValues))
			{
				return cmd.ExecuteScalar();
			}
		}

		private string[] Names(string sql, string dirPath)
		{
			long dirId = FindDir(dirPath, false);
			if (dirId < 0)
				throw new ArgumentException("Directory doesn't exist: " + dirPath);

			ArrayList names = new ArrayList();
			lock (this)
			using (IDbCommand cmd = Command(sql, "@parent", dirId))
			using (IDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					names.Add(reader.GetString(0));
				}
			}
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>
		/// The id of the directory row for dirPath, 0 for the top, or -1 when a segment is
		/// missing and create is false.
		/// </summary>
		private long FindDir(string dirPath, bool create)
		{
			long parentId = 0;
			if (dirPath == null || dirPath.Length == 0)
				return parentId;

			string[] segments = dirPath.Split(kSeparators);
			for (int i = 0; i < segments.Length; i++)
			{
				// The first segment of a rooted path ("/home") is the root's row, named "" as a drive's
				// is "C:"; other empty segments come from doubled or trailing separators.
				string segment = segments[i];
				if (segment.Length == 0 && i > 0)
					continue;

				object id = Scalar("SELECT [id] FROM [dirs] WHERE [parent_id] = @parent AND [lower_name] = @lower",
					"@parent", parentId, "@lower", segment.ToLower());
				if (id == null)
				{
					if (!create)
						return -1;
					Execute("INSERT INTO [dirs] ([name], [lower_name], [parent_id]) VALUES (@name, @lower, @parent)",
						"@name", segment, "@lower", segment.ToLower(), "@parent", parentId);
					id = Scalar("SELECT last_insert_rowid()");
				}
				parentId = Convert.ToInt64(id);
			}
			return parentId;
		}

		private object FindFile(long dirId, string name)
		{
			return Scalar("SELECT [id] FROM [files] WHERE [parent_id] = @parent AND [lower_name] = @lower",
				"@parent", dirId, "@lower", name.ToLower());
		}

		/// <summary>
		/// The id of the file row for a full path, or null.
		/// </summary>
		private object FindFile(string filePath)
		{
			int split = filePath.LastIndexOfAny(kSeparators);
			long dirId = FindDir(filePath.Substring(0, split + 1), false);
			return dirId < 0 ? null : FindFile(dirId, filePath.Substring(split + 1));
		}

		#endregion
	}
}
