/*
 * Abstract base for sync-point implementations that only declares protected callback slots: a
 * per-item sync action plus the start, progress and completion delegates typed by SyncPair, none
 * of which is assigned or invoked here.
 */
using System.Security;
using System.Windows.Forms;
using Vista.Api;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Gartelix.Server.Providers
{
    #region == Class DefaultSyncPointImpl ==

    public abstract class DefaultSyncPointImpl
    {
        /// <summary>
        /// The second relative path is optional and arrives as null when the caller leaves it out.
        /// </summary>
        public delegate void SyncActionDelegate(CompareResult compareResult, string relPath, string otherRelPath = null);

        protected SyncActionDelegate syncActionDelegate;

        protected SyncPair.StartDelegate startDelegate;

        protected SyncPair.ProgressDelegate progressDelegate;

        protected SyncPair.CompletionDelegate completionDelegate;

        protected DefaultSyncPointImpl()
        {
        }
    }
    #endregion
}
