using System;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Summary description for NotifyDestinationStatusEventArgs.
	/// </summary>
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, 
	  Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, 
	  Name="FullTrust")]
	[Serializable]
	public class NotifyDestinationStatusEventArgs : EventArgs
	{
		/// <summary>
		/// the different reasons for which the delegate may be called, either we've determined
		/// the destination to be available or unavailable for a particular operation
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Unavail is 0, so it is the default value of State.
			/// </summary>
			Unavail				= 0,
			Avail				= 1,
		}

		// internal member variables
		private NotifyDestinationStatusEventArgs.State mStatus;

		// public properties
		public NotifyDestinationStatusEventArgs.State Status				{ get { return this.mStatus; } }

		// public methods
		public NotifyDestinationStatusEventArgs( NotifyDestinationStatusEventArgs.State status )
		{
			// The value is not checked, so any integer cast to State is kept as it is.
			this.mStatus = status;
		}

		public override string ToString()
		{
			// This returns the member name, for example "Avail", so renaming a member changes this
			// text.
			return mStatus.ToString();
		}
	}
}
