using System;
using System.Runtime.Serialization;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The store was made by a version of the product whose store layout this one cannot use.
    /// </summary>
    [Serializable]
    public class VersionMismatchException : FileStoreException
    {
        public VersionMismatchException() : base() { }
        public VersionMismatchException(string message) : base(message) { }
        public VersionMismatchException(string message, string logEntry) : base(message, logEntry) { }
        public VersionMismatchException(string message, Exception inner) : base(message, inner) { }
        protected VersionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private Version mExpected;
        private Version mFound;
        public Version Expected { get { return mExpected; } }
        public Version Found { get { return mFound; } }

        public VersionMismatchException(string message, Version expected, Version found) : base(message)
        {
            mExpected = expected;
            mFound = found;
        }
    }
}
