using System;

using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Progress of a RestoreCommand: which file, what the store answered, and the message shown in
	/// the restore summary (RestoreComplete).
	/// </summary>
	public class RestoreProgressEventArgs : ProgressEventArgs
	{
		private string mFileName;
		private ResultCode mResult;

		public RestoreProgressEventArgs(string fileName, ResultCode result, string message, int percent, EventType type)
			: base(message, percent, type)
		{
			mFileName = fileName;
			mResult = result;
		}

		public string FileName
		{
			get { return mFileName; }
		}

		public ResultCode Result
		{
			get { return mResult; }
		}
	}
}
