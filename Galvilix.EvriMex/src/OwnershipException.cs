using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The store belongs to another owner token than the one connecting.
    /// </summary>
    [Serializable]
    public class OwnershipException : FileStoreException
    {
        public OwnershipException() : base() { }
        public OwnershipException(string message) : base(message) { }
        public OwnershipException(string message, string logEntry) : base(message, logEntry) { }
        public OwnershipException(string message, Exception inner) : base(message, inner) { }
        protected OwnershipException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
