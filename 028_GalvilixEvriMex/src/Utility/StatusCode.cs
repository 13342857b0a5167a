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
		DestNotExists	= 0x00000400

	}
}
