// Stand-in for Finisar.SQLite's SQLiteCommand and SQLiteParameterCollection (the library is served by no
// registry), written from the callers' use in 012, 014, 028, 029 and 030. Every call is handed on to
// System.Data.SQLite; its errors come back as Finisar.SQLite.SQLiteException.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Real = System.Data.SQLite;

namespace Finisar.SQLite
{
    public class SQLiteCommand : DbCommand
    {
        private readonly Real.SQLiteCommand mInner = new Real.SQLiteCommand();
        private readonly SQLiteParameterCollection mParameters;
        private SQLiteConnection mConnection;

        public SQLiteCommand() : this(null, null) { }

        public SQLiteCommand(string commandText) : this(commandText, null) { }

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            mParameters = new SQLiteParameterCollection(mInner.Parameters);
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText
        {
            get { return mInner.CommandText; }
            set { mInner.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return mInner.CommandTimeout; }
            set { mInner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return mInner.CommandType; }
            set { mInner.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return mInner.UpdatedRowSource; }
            set { mInner.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public new SQLiteConnection Connection
        {
            get { return mConnection; }
            set
            {
                mConnection = value;
                mInner.Connection = value == null ? null : value.Inner;
            }
        }

        protected override DbConnection DbConnection
        {
            get { return mConnection; }
            set { Connection = (SQLiteConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return mInner.Transaction; }
            set { mInner.Transaction = (Real.SQLiteTransaction)value; }
        }

        public new SQLiteParameterCollection Parameters { get { return mParameters; } }

        protected override DbParameterCollection DbParameterCollection { get { return mParameters; } }

        protected override DbParameter CreateDbParameter() { return mInner.CreateParameter(); }

        public override int ExecuteNonQuery()
        {
            try { return mInner.ExecuteNonQuery(); }
            catch (Real.SQLiteException e) { throw new SQLiteException(e); }
        }

        public override object ExecuteScalar()
        {
            try { return mInner.ExecuteScalar(); }
            catch (Real.SQLiteException e) { throw new SQLiteException(e); }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            try { return mInner.ExecuteReader(behavior); }
            catch (Real.SQLiteException e) { throw new SQLiteException(e); }
        }

        public override void Prepare() { mInner.Prepare(); }

        public override void Cancel() { mInner.Cancel(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mInner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The parameters of one command; Add(name, value) binds a value to "@name" in the SQL.</summary>
    public class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly Real.SQLiteParameterCollection mInner;

        internal SQLiteParameterCollection(Real.SQLiteParameterCollection inner) { mInner = inner; }

        public IDbDataParameter Add(string parameterName, object value)
        {
            return mInner.AddWithValue(parameterName, value);
        }

        public override int Add(object value) { return mInner.Add(value); }
        public override void AddRange(Array values) { mInner.AddRange(values); }
        public override void Clear() { mInner.Clear(); }
        public override bool Contains(object value) { return mInner.Contains(value); }
        public override bool Contains(string value) { return mInner.Contains(value); }
        public override void CopyTo(Array array, int index) { mInner.CopyTo(array, index); }
        public override int Count { get { return mInner.Count; } }
        public override IEnumerator GetEnumerator() { return mInner.GetEnumerator(); }
        public override int IndexOf(object value) { return mInner.IndexOf(value); }
        public override int IndexOf(string parameterName) { return mInner.IndexOf(parameterName); }
        public override void Insert(int index, object value) { mInner.Insert(index, value); }
        public override void Remove(object value) { mInner.Remove(value); }
        public override void RemoveAt(int index) { mInner.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { mInner.RemoveAt(parameterName); }
        public override object SyncRoot { get { return mInner.SyncRoot; } }
        protected override DbParameter GetParameter(int index) { return mInner[index]; }
        protected override DbParameter GetParameter(string parameterName) { return mInner[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { mInner[index] = (Real.SQLiteParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { mInner[parameterName] = (Real.SQLiteParameter)value; }
    }
}
