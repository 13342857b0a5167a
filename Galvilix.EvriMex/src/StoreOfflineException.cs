using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Exception indicating that the store is offline.
    /// </summary>
    /// <remarks>
    /// <para>If stores are put offline or go online, this exception may be encountered.</para>
    /// </remarks>
    /// <threadsafety static="false" instance="false"/>
    [PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
    [PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]    
    [Serializable()]
    public class StoreOfflineException : FileStoreException 
    {
        #region Constructors and Destructors
        
        /// <summary>
        /// Constructor with default error message.
        /// </summary>
        public StoreOfflineException ( ) 
            : base() 
        {
        }
        
        /// <summary>
        /// Constructor with caller-defined message.
        /// </summary>
        /// <param name="message">The Exception message.</param>
        public StoreOfflineException ( string message ) 
            : base(message) 
        {
        }
        
        /// <summary>
        /// Constructor for setting message and logentry.
        /// </summary>
        /// <param name="message">The visible error string to the caller.</param>
        /// <param name="logEntry">The text to be logged.</param>
        public StoreOfflineException ( string message, string logEntry ) 
            : base(message, logEntry) 
        {
        }
        
        /// <summary>
        /// Constructor for setting message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner exception.</param>
        public StoreOfflineException ( string message, System.Exception inner ) 
            : base(message, inner) 
        {
        }
        
        /// <summary>
        /// Constructor for setting Serialization information.
        /// </summary>
        /// <param name="info">An implementation of ISerializable.</param>
        /// <param name="context">A streaming context object.</param>
        public StoreOfflineException( SerializationInfo info, 
            StreamingContext context ) 
            : base(info, context) 
        {
        }
        
        #endregion // Constructors and Destructors

    }
}
