using System;
using System.Text;
using System.Reflection;                // (Assembly.GetExecutingAssembly())
using System.Resources;
using System.Security.Permissions;

namespace Galvilix.EvriMex.Providers
{
    /// <summary>
    /// StoreProvider event args which report that a restore has started.
    /// </summary>
    [Serializable]
    [PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
    [PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
    public class RestoreStartedEventArgs : ProviderEventArgs
    {
        /// <summary>
        /// Constructor with minimal initialization.
        /// </summary>
        /// <param name="file">The relative path of the backup file.</param>
        public RestoreStartedEventArgs( string file)
            : base(file, ResultCode.Success, "")
        {
        }
        
        /// <summary>
        /// Constructor specifying results.
        /// </summary>
        /// <param name="file">The relative backup file path.</param>
        /// <param name="result">Was the operation successful? <see cref="ResultCode"/></param>
        /// <param name="message">The message returned by the operation.</param>
        public RestoreStartedEventArgs( string file, ResultCode result, string message)
            : base(file, result, message)
        {
        }
        
        /// <summary>
        /// String Override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format string is looked up by key on every call. It receives three placeholders:
            // the file, the result text and the message.
            ResourceManager rm = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
            StringBuilder sb = new StringBuilder();
            
            sb.AppendFormat(rm.GetString("RestoreStartResult.Text"),
                this.mFile, this.mResult.ToString(), this.mMessage);
            
            return sb.ToString();
        }
    }
}
