using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The online service already has a backup plan of that name.
    /// </summary>
    [Serializable]
    public class DuplicateBackupNameException : FileStoreException
    {
        public DuplicateBackupNameException() : base() { }
        public DuplicateBackupNameException(string message) : base(message) { }
        public DuplicateBackupNameException(string message, string logEntry) : base(message, logEntry) { }
        public DuplicateBackupNameException(string message, Exception inner) : base(message, inner) { }
        protected DuplicateBackupNameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
