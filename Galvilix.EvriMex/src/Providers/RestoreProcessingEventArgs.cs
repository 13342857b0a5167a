/*
 * Carries the progress of one file restore: the path, the percentage done and an optional message,
 * always with ResultCode.Success. ToString builds a progress line from a format string held in the
 * assembly's resources.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Text;


namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Event Arguments for a file restore in process.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class RestoreProcessingEventArgs : ProviderEventArgs
	{
		/// <summary>
		/// Percentage completion of the restore
		/// </summary>
		protected int mPercentComplete;

		/// <summary>
		/// Percentage completion of the restore
		/// </summary>
		public int PercentComplete
		{
			get
			{
				// Values above 100 are clamped: a stored 120 reads as 100; negative values pass
				// through.
				if (mPercentComplete <= 100)
				{
					return mPercentComplete;
				}
				else
				{
					return 100;
				}
			} // get
		} // PercentComplete

		/// <summary>
		/// Constructor with file path and percent complete but without extra info message.
		/// </summary>
		/// <param name="file">File path relative to the provider instance.</param>
		/// <param name="percentComplete">Percentage complete.</param>
		public RestoreProcessingEventArgs(string file, int percentComplete)
			: base(file, ResultCode.Success, "")
		{
			// Stored as given; clamping happens only when PercentComplete is read.
			mPercentComplete = percentComplete;
		} // RestoreProcessingEventArgs()

		/// <summary>
		/// Constructor with file path, percent complete and extra info message.
		/// </summary>
		/// <param name="file">File path relative to the provider instance.</param>
		/// <param name="percentComplete">Percentage complete.</param>
		/// <param name="message">A string message.</param>
		public RestoreProcessingEventArgs(string file, int percentComplete, string message)
			: base(file, ResultCode.Success, message )
		{
			// Same as the constructor above, but the message is passed on to the base instead of
			// an empty one.
			mPercentComplete = percentComplete;
		} // RestoreProcessingEventArgs()

		/// <summary>
		/// Display this object in a readable format.
		/// </summary>
		/// <returns>String that readbly represents this object.</returns>
		public override string ToString()
		{
			// A new ResourceManager over the FormStrings resources of this assembly is created on
			// every call and looks the text up for the current UI culture.
			ResourceManager rm = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
			StringBuilder text = new StringBuilder();
			// The format string receives the inherited file path, the clamped percentage and the
			// inherited message, in that order; if the resource key is missing, GetString returns
			// null and AppendFormat throws ArgumentNullException.
			text.AppendFormat(rm.GetString("RestoreProgress.Text"), mFile, PercentComplete, mMessage);
			return (text.ToString());
		} // ToString()
	} // class RestoreProcessingEventArgs
} // namespace
