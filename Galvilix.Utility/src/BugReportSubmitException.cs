using System;
using System.Runtime.Serialization;
using System.Resources;

namespace Galvilix.Utility
{
    /// <summary>
    /// Summary description for BugReportSubmitException.
    /// </summary>

    [Serializable()] 
    public class BugReportSubmitException : SystemException
    {
        /// <summary>
        /// Constructor needed for serialization 
        /// when exception propagates from a remoting server to the client
        /// </summary>
        /// <param name="info"> serialization info </param>
        /// <param name="context"> streaming context </param>
        protected BugReportSubmitException(SerializationInfo info, StreamingContext context) : base (info, context)
        { 
        }

        /// <summary>
        /// The message comes from resourceName in the resources tied to resourceSource. GetString
        /// returns null when the name is absent, and the base then supplies its default message.
        /// </summary>
        public BugReportSubmitException(Type resourceSource, string resourceName, Exception innerException)
            : base(new ResourceManager(resourceSource).GetString(resourceName), innerException)
        {
        }

        public BugReportSubmitException(Type resourceSource, string resourceName)
            : base(new ResourceManager(resourceSource).GetString(resourceName))
        {
        }

        public BugReportSubmitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BugReportSubmitException(string message)
            : base(message)
        {
        }

        public BugReportSubmitException( )
            : base()
        {
        }
	
    } // class BugReportSubmitException
}
