using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The store holds data that cannot be read back as written (a missing or broken ReadMe, metadata or instance).
    /// </summary>
    [Serializable]
    public class StoreCorruptedException : FileStoreException
    {
        public StoreCorruptedException() : base() { }
        public StoreCorruptedException(string message) : base(message) { }
        public StoreCorruptedException(string message, string logEntry) : base(message, logEntry) { }
        public StoreCorruptedException(string message, Exception inner) : base(message, inner) { }
        protected StoreCorruptedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
