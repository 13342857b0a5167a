using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The password given does not open the store's encryption key.
    /// </summary>
    [Serializable]
    public class PasswordException : FileStoreException
    {
        public PasswordException() : base() { }
        public PasswordException(string message) : base(message) { }
        public PasswordException(string message, string logEntry) : base(message, logEntry) { }
        public PasswordException(string message, Exception inner) : base(message, inner) { }
        protected PasswordException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
