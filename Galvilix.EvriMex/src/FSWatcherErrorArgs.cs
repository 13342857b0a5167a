using Galvilix.Utility;
using System;
using System.IO;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Pairs a watcher error with the watched path spec. Path and SubFolders throw if the spec
	/// passed in was null.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class FSWatcherErrorArgs : EventArgs
	{
		#region Data member

		private PathSpec mPath;
		
		private ErrorEventArgs mErrorArgs;

		#endregion Data member

		#region Properties

		public string Path { 
			get { return mPath.Path; } 
		}

		public bool SubFolders {
			get { return mPath.SubFolders;}
		}

		public ErrorEventArgs Error { 
			get { return mErrorArgs; }
		}

		#endregion Properties
		
		#region Constructors

		public FSWatcherErrorArgs(ErrorEventArgs error, PathSpec path)
		{
			mErrorArgs = error;
			mPath = path;
		}

		#endregion // Constructors

	}
}
