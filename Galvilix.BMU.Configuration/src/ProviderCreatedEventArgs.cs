using System;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Raised by ConfigWizard when the wizard has created a provider instance, or has closed
	/// without one (InstanceID null).
	/// </summary>
	public delegate void ConfigWizardProviderCreatedEventHandler(object sender, ProviderCreatedEventArgs e);

	public class ProviderCreatedEventArgs : EventArgs
	{
		private string mInstanceID;

		public ProviderCreatedEventArgs(string instanceID)
		{
			mInstanceID = instanceID;
		}

		public string InstanceID
		{
			get { return mInstanceID; }
		}
	}
}
