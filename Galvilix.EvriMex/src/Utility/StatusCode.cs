using System;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// For provider status information.
	/// </summary>
	[Flags] public enum StatusCode
	{
		Stopped			= 0x00000001,
		Idle			= 0x00000002,
		Pending			= 0x00000004,
		Running			= 0x00000008,
		Suspended		= 0x00000010,
		Rebuilding		= 0x00000020,
		Initializing	= 0x00000040,
		Processing		= Running,
		BusyPending		= Running | Pending,
	
		/// <summary>
		/// 0x7F covers the seven state bits, 0x01 through 0x40.
		/// </summary>
		BaseStatus		= 0x0000007F,
	
		Waiting			= 0x00000080,
		Warning			= 0x00000100,
		UserInterventionRequired = 0x00000200,
	
		/// <summary>
		/// 0x380 is Waiting 0x80 | Warning 0x100 | UserInterventionRequired 0x200.
		/// </summary>
		ExtendedStatus	= 0x00000380,

		// a sync destination that is not there (NOOPBackupProviderNoManifest.ReadyToSyncProcess)
		DestNotExists	= 0x00000400,
		// what a sync provider's ReadyToSyncProcess reports (ObraNix's names, then FileCopySyncProvider's)
		Unknown = 0, Ready = 0x00000800, LeftSyncDriveBad = 0x00001000, RightSyncDriveBad = 0x00002000,
		RightSyncDriveConnectFailed = 0x00004000,
		JOB_NOT_READY = Unknown, JOB_READY = Ready, JOB_NEED_MOUNT_LEFT_DRIVE = LeftSyncDriveBad,
		JOB_NEED_MOUNT_RIGHT_DRIVE = RightSyncDriveBad, JOB_CONNECTION_FAILED = RightSyncDriveConnectFailed,

		// The names the monitor's plan panels and tray read: a plan's state as a category of its
		// base status (status & CategoryMask), and the engine-wide states.
		CategoryMask	= BaseStatus,
		COMPLETED		= Idle,
		PROCESSING		= Pending,
		BUSY			= Running,
		PAUSED			= Suspended,
		VERIFYING		= Rebuilding,
		SCANNING		= Initializing,
		USERINTERVENTION = UserInterventionRequired,
		CompletedMask	= ExtendedStatus,
		ACTIONREQUIRED	= UserInterventionRequired,
		ENGINEBUSY		= Waiting,
		_Error			= Stopped,

		// The states the plan information the monitor sends names (status & StateFilter); the
		// last two are states this engine does not have.
		StateFilter		= BaseStatus,
		Error			= Stopped,
		Active			= Running,
		PausedUser		= Suspended,
		NotConnected	= DestNotExists,
		Cancelled		= 0x00008000,
		PausedError		= 0x00010000

	}
}
