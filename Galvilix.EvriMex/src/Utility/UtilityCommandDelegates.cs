using System;

using Galvilix.Utility;


namespace Galvilix.EvriMex.Utility
{
	#region Class QuickFileTallyEventArgs : StatusEventArgs

    /// <summary>
    /// Manages the event arguments when a QuickFileTallyEvent is raised.
    /// </summary>
    [CLSCompliant(false)]
	public class QuickFileTallyEventArgs : StatusEventArgs
	{
		/// <summary>
		/// Always reported with eInfo status, since a tally update is progress and not an error.
		/// </summary>
		public QuickFileTallyEventArgs( ulong total ) : base(CommandStatus.eInfo)
		{
			m_Total = total;
		}

		/// <summary>
		/// This is a snapshot of the running total at the moment the event was raised; later files
		/// do not change it.
		/// </summary>
		protected ulong m_Total;

		public ulong Total
		{
			get{ return m_Total; }
		}

		/// <summary>
		/// Returns the plain byte count with no units.
		/// </summary>
		override public string ToString()
		{
			return m_Total.ToString();
		}
	}

	#endregion // Class QuickFileTallyEventArgs : StatusEventArgs


	#region Delegate QuickFileTallyEventHandler

    /// <summary>
    /// The definition of a delegate to handle a QuickFileTallyEvent.
    /// </summary>
    [CLSCompliant(false)]
	public delegate void QuickFileTallyEventHandler( object sender, QuickFileTallyEventArgs args );

	#endregion // Delegate QuickFileTallyEventHandler
}
