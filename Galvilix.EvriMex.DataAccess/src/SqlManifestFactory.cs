/*
 * Turns a name and store type into an SqlManifest. Only "sqlite" is handled, by building an
 * SQLiteDelegate from the name, and any other type throws NotImplementedException. One connection
 * is opened with the create flag and closed at once, and then the manifest is built around the
 * same delegate. If that step fails, the failure is traced when verbose tracing is on and then
 * rethrown.
 */
using System;
using System.Diagnostics;

namespace Galvilix.EvriMex.DataAccess
{
    /// <summary>
    /// Creates Sql based IManifest implementations.
    /// </summary>
    public sealed class SqlManifestFactory : ManifestFactory
    {
        private SqlDelegate mSqlDelegate;
        public const string SQLITE_STORE_TYPE = "sqlite";
        /// <summary>
        /// Singleton.
        /// </summary>
        public static readonly SqlManifestFactory Instance = new SqlManifestFactory();

        private SqlManifestFactory()
        {
            
        }

        public override IManifest GetManifest(string name, string storeType, bool create)
        {
            switch (storeType)
            {
                case SQLITE_STORE_TYPE:
                    mSqlDelegate = null;
                    mSqlDelegate = new SQLiteDelegate(name);
                    break;
                default:
                    throw new NotImplementedException(String.Format("Store type {0} not implemented",storeType));
            }
            string cnStr = mSqlDelegate.GetConnectionString();
            try
            {
                // Opened only so that connection failures show up here, before any manifest
                // exists; the empty block disposes the connection straight away.
                using (var cn = mSqlDelegate.Connect(cnStr, create))
                {
                }
                var sqlManifest = new SqlManifest(mSqlDelegate);
                return sqlManifest;
            }
            catch (Exception)
            {
                Debug.WriteLineIf(AppGlobals.Instance.Tracer.TraceVerbose, "SqlManifest.GetManifest: persist connection error using " + cnStr);
                // The plain rethrow keeps the original exception and its stack for the caller.
                throw;
            }
        }
    }
}
