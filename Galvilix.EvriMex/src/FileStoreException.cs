using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Base of the errors a file store raises; the stores map IO and FTP failures onto it and
    /// its subclasses. LogEntry carries text meant for the log rather than the user.
    /// </summary>
    [Serializable]
    public class FileStoreException : GalvilixException
    {
        private string mLogEntry;
        public string LogEntry { get { return mLogEntry; } }

        public FileStoreException() : base() { }
        public FileStoreException(string message) : base(message) { }
        public FileStoreException(string message, string logEntry) : base(message) { mLogEntry = logEntry; }
        public FileStoreException(string message, Exception inner) : base(message, inner) { }
        protected FileStoreException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            mLogEntry = info.GetString("LogEntry");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LogEntry", mLogEntry, typeof(string));
            base.GetObjectData(info, context);
        }
    }
}
