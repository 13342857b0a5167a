/*
 * Event data for one backup, delete or rename of a file: the file, the operation, whether that
 * step started, succeeded or failed, and a destination name, all fixed at construction and read
 * through getters. ToString fills the localized AppendFormat.Message.Text resource with operation,
 * file and result, in that order as placeholders 0 to 2, so the destination name never appears in
 * that text.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;

using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU
{
	
	[Serializable]
	public class BackupControllerBackupEventArgs : EventArgs
	{
		private string mFile;
		private OperationCode mOperation;
		private ResultCode mResult;
		private string mDestinationName;

		private ResourceManager resources = new ResourceManager(typeof(BackupControllerBackupEventArgs));
		
		public BackupControllerBackupEventArgs(string file, OperationCode operation, ResultCode result, string destinationName)
		{
			// Changes the UI culture of whichever thread builds the args to the CurrentUICulture
			// app setting, which is also the culture the resource lookup in ToString then uses on
			// that thread.
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
			mFile = file;
			mOperation = operation;
			mResult = result;
			mDestinationName = destinationName;
		}

		public enum OperationCode
		{
			Backup,
			Delete,
			Rename
		}

		public enum ResultCode
		{
			Started,
			Succeeded,
			Failed
		}

		public string File
		{
			get
			{
				return mFile;
			}
		}

		public OperationCode Operation
		{
			get
			{
				return mOperation;
			}
		}

		public ResultCode Result
		{
			get
			{
				return mResult;
			}
		}

		public string DestinationName
		{
			get
			{
				return mDestinationName;
			}
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat(resources.GetString("AppendFormat.Message.Text"), mOperation, mFile, mResult);
			return text.ToString();
		}
	}
}
