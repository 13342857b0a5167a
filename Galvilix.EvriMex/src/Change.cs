using System;
using System.Security.Permissions;
using System.IO;
using System.Runtime.CompilerServices;
using Galvilix.Utility;


namespace Galvilix.EvriMex
{
	/// <summary>
	/// The kind of a change; the values are those of System.IO.WatcherChangeTypes, which
	/// FSWatcherChangeManager casts from.
	/// </summary>
	[ Flags ]
	public enum ChangeType
	{
		Created = 1,
		Deleted = 2,
		Changed = 4,
		Renamed = 8,
		All = 15
	}

	public delegate void ChangeManagerEventHandler( object sender, ChangeManagerEventArgs e );

	/// <summary>
	/// The ChangeMessage class is used to notify the ProcessorListeners of a change.
	/// </summary>
	[ Serializable ]
	[ PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" ) ]
	[ PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" ) ]
	public class ChangeMessage
	{
		// Constructors
		// ======================
		public ChangeMessage( )
		{
		} // Default Constructor

		// Property Itemization
		// ======================

		// ----------------------
		// ChangeType - R/W.
		// ----------------------
		public	ChangeType	ChangeType
		{
			get
			{
				return mChangeType;
			}
			set
			{
				mChangeType = value ;
			}
		}
		private	ChangeType	mChangeType;

		// ----------------------
		// Path - R/W.
		// The Absolute Path
		// ----------------------
		public	string	Path
		{
			get
			{
				return mPath;
			}
			set
			{
				mPath			=	value ;
			}
		}
		private	string	mPath;

		// ----------------------
		// Name - R/O.
		// The filename
		// ----------------------
		public string Name
		{
			get
			{
				return System.IO.Path.GetFileName( mPath );
			}
		}

		// ----------------------
		// AdditionalInfo - R/W.
		// Additional Info
		// ----------------------
		public	string	AdditionalInfo
		{
			get
			{
				return mAdditionalInfo;
			}
			set
			{
				mAdditionalInfo	=	value ;
			}
		}
		private	string	mAdditionalInfo;

	}

	/// <summary>
	/// The EventArgs for ChangeManager's -Notify-
	/// </summary>
	[ Serializable ]
	[ PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" ) ]
	[ PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" ) ]
	public class ChangeManagerEventArgs : EventArgs
	{
		// Constructors
		// ======================
		#region Constructor(s)
		public	ChangeManagerEventArgs( ChangeMessage message )
		{
			mMessage = message;
		} // Constructor

		/// <summary>
		/// Leaves ChangeMessage null. It must be set before ToString is called, since ToString
		/// reads through it.
		/// </summary>
		public	ChangeManagerEventArgs( ) { } // Default Constructor
		#endregion

		// Property Itemization
		// ======================

		// ----------------------
		// ChangeMessage - R/W.
		// ----------------------
		public	ChangeMessage	ChangeMessage
		{
			get
			{
				return mMessage;
			}
			set
			{
				mMessage	=	value;
			}
		}
		private ChangeMessage mMessage;

		// Overridden Methods
		// =============================
		#region OverRidden Methods
		public override string ToString()
		{
			// Formats as the path, one space, then the ChangeType name. This is the text the
			// watcher's logging handler writes for each change.
			return string.Format( "{0} {1}", mMessage.Path, mMessage.ChangeType );
		}
		#endregion

	}
}
