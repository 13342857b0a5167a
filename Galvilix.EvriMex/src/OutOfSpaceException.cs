using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The destination has no room left for the file being stored.
    /// </summary>
    [Serializable]
    public class OutOfSpaceException : FileStoreException
    {
        public OutOfSpaceException() : base() { }
        public OutOfSpaceException(string message) : base(message) { }
        public OutOfSpaceException(string message, string logEntry) : base(message, logEntry) { }
        public OutOfSpaceException(string message, Exception inner) : base(message, inner) { }
        protected OutOfSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
