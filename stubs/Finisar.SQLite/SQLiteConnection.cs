// Stand-in for Finisar.SQLite's SQLiteConnection (the library is served by no registry), written from the
// callers' use in 012, 014, 028, 029 and 030. Every call is handed on to System.Data.SQLite.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Real = System.Data.SQLite;

namespace Finisar.SQLite
{
    /// <summary>
    /// A connection that takes the Finisar connection-string form ("Data Source=f;Version=3;New=True;
    /// Compress=True;Synchronous=Off"). New=True starts a fresh database file; Compress and UTF8Encoding
    /// have no counterpart and are dropped; the other keys go to System.Data.SQLite as they are.
    /// </summary>
    public class SQLiteConnection : DbConnection
    {
        private readonly Real.SQLiteConnection mInner = new Real.SQLiteConnection();
        private string mConnectionString = "";
        private bool mNew;
        private string mFile;

        public SQLiteConnection() { }

        public SQLiteConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal Real.SQLiteConnection Inner { get { return mInner; } }

        public override string ConnectionString
        {
            get { return mConnectionString; }
            set
            {
                mConnectionString = value ?? "";
                DbConnectionStringBuilder given = new DbConnectionStringBuilder();
                given.ConnectionString = mConnectionString;
                Real.SQLiteConnectionStringBuilder real = new Real.SQLiteConnectionStringBuilder();
                mNew = false;
                mFile = null;
                foreach (string key in given.Keys)
                {
                    string val = Convert.ToString(given[key]);
                    switch (key.ToLowerInvariant())
                    {
                        case "new":
                            mNew = String.Equals(val, "true", StringComparison.OrdinalIgnoreCase);
                            break;
                        case "compress":
                        case "utf8encoding":
                            break;
                        case "data source":
                            if (Path.DirectorySeparatorChar == '/')
                                val = val.Replace('\\', '/');
                            mFile = val;
                            real.DataSource = val;
                            break;
                        default:
                            real[key] = val;
                            break;
                    }
                }
                mInner.ConnectionString = real.ConnectionString;
            }
        }

        public override void Open()
        {
            if (mNew && !String.IsNullOrEmpty(mFile) && mFile != ":memory:" && File.Exists(mFile))
                File.Delete(mFile);
            try
            {
                mInner.Open();
            }
            catch (Real.SQLiteException e)
            {
                throw new SQLiteException(e);
            }
        }

        public override void Close() { mInner.Close(); }

        public override ConnectionState State { get { return mInner.State; } }

        public override string Database { get { return mInner.Database; } }

        public override string DataSource { get { return mInner.DataSource; } }

        public override string ServerVersion { get { return mInner.ServerVersion; } }

        public override void ChangeDatabase(string databaseName) { mInner.ChangeDatabase(databaseName); }

        public new SQLiteCommand CreateCommand() { return new SQLiteCommand(null, this); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return mInner.BeginTransaction(isolationLevel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mInner.Dispose();
            base.Dispose(disposing);
        }
    }
}
