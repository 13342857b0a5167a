using System;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Text;

using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Raised by a backup provider before it sends one item to its store.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class BackupStartedEventArgs : ProviderEventArgs
	{
		public BackupStartedEventArgs(string file, string message) : base(file, ResultCode.Success, message)
		{
		}
	}

	/// <summary>
	/// Raised while one item goes to the store; a non-null Msg marks a download.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class BackupProcessingEventArgs : ProviderEventArgs
	{
		protected int mPercentComplete;

		public int PercentComplete
		{
			get
			{
				if (mPercentComplete <= 100)
				{
					return mPercentComplete;
				}
				else
				{
					return 100;
				}
			}
		}

		public BackupProcessingEventArgs(string file, int percentComplete, string message)
			: base(file, ResultCode.Success, message)
		{
			mPercentComplete = percentComplete;
		}
	}

	/// <summary>
	/// Raised when one item is done, with the result the provider got for it.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class BackupCompletedEventArgs : ProviderEventArgs
	{
		public BackupCompletedEventArgs(string file, ResultCode result, string message) : base(file, result, message)
		{
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2}", mFile, mResult, mMessage);
		}
	}
}
