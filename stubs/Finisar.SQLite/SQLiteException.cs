// Stand-in for Finisar.SQLite's SQLiteException (the library is served by no registry), written from the
// callers' use in 012, 014 and 030: they catch it when a database can't be opened, created or read.
using System;
using System.Data.Common;

namespace Finisar.SQLite
{
    /// <summary>Raised for every error System.Data.SQLite reports; the original is the inner exception.</summary>
    [Serializable]
    public class SQLiteException : DbException
    {
        public SQLiteException(string message) : base(message) { }

        public SQLiteException(Exception inner) : base(inner.Message, inner) { }
    }
}
