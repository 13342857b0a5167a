using System;

namespace Galvilix.EvriMex.Utility
{
	public enum CommandStatus
	{
		eInfo
	}

	/// <summary>
	/// Base of the events a utility command raises while it runs.
	/// </summary>
	[CLSCompliant(false)]
	public class StatusEventArgs : EventArgs
	{
		protected CommandStatus m_Status;

		public StatusEventArgs(CommandStatus status)
		{
			m_Status = status;
		}

		public CommandStatus Status
		{
			get { return m_Status; }
		}
	}
}
