using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The online service refuses the backup plan name.
    /// </summary>
    [Serializable]
    public class IllegalBackupNameException : FileStoreException
    {
        public IllegalBackupNameException() : base() { }
        public IllegalBackupNameException(string message) : base(message) { }
        public IllegalBackupNameException(string message, string logEntry) : base(message, logEntry) { }
        public IllegalBackupNameException(string message, Exception inner) : base(message, inner) { }
        protected IllegalBackupNameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
