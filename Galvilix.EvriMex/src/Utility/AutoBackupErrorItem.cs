using System;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// One row of a plan's error log (error.db3, kept by SQLiteFileError): the file, when the
	/// error happened, its error code (see ErrorDefinitions) and the exception's message.
	/// </summary>
	[Serializable]
	public class AutoBackupErrorItem
	{
		private long mIndexID;
		private string mFileName;
		private DateTime mFileTimeStamp = DateTime.Now;
		private long mErrorID;
		private string mOriginalExceptionMessage = String.Empty;

		public long IndexID
		{
			get { return mIndexID; }
			set { mIndexID = value; }
		}

		public string FileName
		{
			get { return mFileName; }
			set { mFileName = value; }
		}

		public DateTime FileTimeStamp
		{
			get { return mFileTimeStamp; }
			set { mFileTimeStamp = value; }
		}

		public long ErrorID
		{
			get { return mErrorID; }
			set { mErrorID = value; }
		}

		public string OriginalExceptionMessage
		{
			get { return mOriginalExceptionMessage; }
			set { mOriginalExceptionMessage = value; }
		}

		public override string ToString()
		{
			return String.Format("{0}\r\n{1}", mFileName, mOriginalExceptionMessage);
		}
	}
}
