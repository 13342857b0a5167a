/*
 * Reports a finished restore through the provider event base and turns its fields into a localized
 * sentence for display.
 */
using System;
using System.Text;
using System.Security.Permissions;
using Galvilix.Utility;
using System.Resources;

namespace Galvilix.EvriMex.Providers
{
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class RestoreCompletedEventArgs : ProviderEventArgs
	{
		#region	Class	Constructors	
		/// <summary>
		/// With no message given, the base gets an empty string, which still fills the third
		/// placeholder of the format in ToString.
		/// </summary>
		public RestoreCompletedEventArgs(string file, ResultCode result) : base(file, result, "")
		{
		}
		
		public RestoreCompletedEventArgs(
			string file, ResultCode result, string message) : base(file, result, message)
		{
		}
		#endregion
		#region	Class Methods
		public override string ToString()
		{
			ResourceManager resourcesFormStrings	=	resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
			StringBuilder sb		=	new StringBuilder();
			// The FormStrings resource for the current UI culture supplies the pattern; file,
			// result name and message fill placeholders 0, 1 and 2.
			sb.AppendFormat( resourcesFormStrings.GetString("RestoreCompleteResult.Text"), mFile, mResult.ToString() ,mMessage );
			return sb.ToString();
		}
		#endregion
	}
}
