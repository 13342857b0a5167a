using Galvilix.Utility;
using System;
using System.IO;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Wraps one file system change so it can be raised as its own event type; the wrapped change
	/// may be null.
	/// </summary>
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class FSWatcherEventArgs : EventArgs
	{
		#region Data member

		protected FileSystemEventArgs mChange;
		
		#endregion Data member

		#region Properties

		public FileSystemEventArgs Change
		{
			get { return mChange; }
		}

		#endregion Properties
		
		#region Constructor

		public FSWatcherEventArgs(FileSystemEventArgs change)
		{
			this.mChange = change;
		}

		#endregion // Constructor

	}
}
