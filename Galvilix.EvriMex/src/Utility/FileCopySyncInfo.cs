/*
 * Carries one sync notification: the kind of sync, the stage it reached, and an arbitrary attached
 * object. All three are set in the constructor and only read back afterwards through SyncType,
 * EventType and GetAttachObject. The class also holds string constants naming folders, sections
 * and drive-type keys.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Summary description for FileCopySyncInfo.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class FileCopySyncInfo
	{
		public const string ROOT_FOLDER								= "_Gartelix";
		public const string RECYCLE_BIN								= "RecycleBin";
		public const string PRODUCT_FOLDER							= "AutoSync";
		public const string LEFT_SECTION							= "LeftSection";
		public const string RIGHT_SECTION							= "RightSection";
		public const string LEFT_FOLDER								= "LeftFolder";
		public const string RIGHT_FOLDER							= "RightFolder";
		public const string LEFT_DRIVE_TYPE							= "LeftDriveType";
		public const string RIGHT_DRIVE_TYPE						= "RightDriveType";

		#region Enums

		/// <summary>
		/// The aliases share values with Full and Single: FCS_FULL, FullSync and Full are all 0,
		/// and FCS_UNIDIRECTIONAL, SingleFileSync and Single are all 1. Because of this, a switch
		/// cannot list two aliases of the same value as separate cases.
		/// </summary>
		public enum FCS_SyncTypes
		{
			Full,
			Single,
			// the sync providers' names
			FCS_FULL = Full, FullSync = Full, FCS_UNIDIRECTIONAL = Single, SingleFileSync = Single
		}

		/// <summary>
		/// Aliased the same way: FCS_UNKNOWN is Start (0), FCS_PROGRESS and Progress are Process
		/// (1), and FCS_COMPLETE and Complete are Finish (2).
		/// </summary>
		public enum FCS_EventTypes
		{
			Start,
			Process,
			Finish,
			// the sync providers' names
			FCS_UNKNOWN = Start, FCS_PROGRESS = Process, Progress = Process, FCS_COMPLETE = Finish, Complete = Finish
		}
		#endregion

		public FileCopySyncInfo(FCS_SyncTypes syncType, FCS_EventTypes eventType, Object obj)
		{
			this.mSyncType  = syncType;
			this.mEventType = eventType;
			this.mObject    = obj;
		}

		/// <summary>
		/// Returns the object given to the constructor, which is not checked and may be null;
		/// callers must cast it to whatever type the sender attached.
		/// </summary>
		public Object GetAttachObject()
		{
			return mObject;
		}

		private FCS_SyncTypes		mSyncType;
		private FCS_EventTypes		mEventType;
		private Object				mObject;

		public FCS_SyncTypes  SyncType
		{
			get{ return mSyncType; }
		}

		public FCS_EventTypes EventType
		{
			get{ return mEventType; }
		}

	}

}
