using System;


namespace Obveto.Configuration
{
	/// <summary>
	/// Util class - one backed up instance of a file
	/// </summary>
	internal class TimeStamp
	{
		/// <summary>
		/// Plain holder. FileInfo stores an instance id in nrID, while GetThumbInfo's first entry
		/// stores a file id there.
		/// </summary>
		private DateTime timestamp;
		private int id;
		private int parentId;
		private BackupPlan plan;

		public DateTime Time
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		public int nrID
		{
			get { return id; }
			set { id = value; }
		}

		public int parentNrId
		{
			get { return parentId; }
			set { parentId = value; }
		}

		public BackupPlan backupPlan
		{
			get { return plan; }
			set { plan = value; }
		}
	}
}
