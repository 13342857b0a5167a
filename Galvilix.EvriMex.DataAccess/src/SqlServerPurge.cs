//=============================================================================
// The connection-level purge and delete steps of the legacy SQL Server classes,
// which their public MarkPurgeable and Delete call. Like the rest of those
// classes, the SQL comes from the bmuDB* application settings.
//=============================================================================
using System;
using System.Configuration;			// for ConfigurationSettings
using System.Data.SqlClient;		// for SqlConnection, SqlCommand

namespace Galvilix.EvriMex.DataAccess
{
	public partial class BackupSet
	{
		private static void MarkPurgeable(SqlConnection connection, long backupSetID)
		{
			SqlCommand command=new SqlCommand(
				ConfigurationSettings.AppSettings["bmuDBMarkBackupSetPurgeable"],
				connection);
			command.Parameters.Add("@backupSetID", backupSetID);

			command.ExecuteNonQuery();
		}
	}

	public partial class BackupSetItem
	{
		private static void MarkPurgeable(SqlConnection connection, long backupItemID)
		{
			SqlCommand command=new SqlCommand(
				ConfigurationSettings.AppSettings["bmuDBMarkBackupSetItemPurgeable"],
				connection);
			command.Parameters.Add("@backupItemID", backupItemID);

			command.ExecuteNonQuery();
		}
	}

	public partial class ChecksumReference
	{
		private static void Delete(SqlConnection connection, string checksum)
		{
			SqlCommand command=new SqlCommand(
				ConfigurationSettings.AppSettings["bmuDBDeleteChecksumReference"],
				connection);
			command.Parameters.Add("@checksum", checksum);

			command.ExecuteNonQuery();
		}
	}
}
