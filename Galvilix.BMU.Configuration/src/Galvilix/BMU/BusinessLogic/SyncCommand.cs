using System;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using Galvilix.BMU.Properties;
using System.Threading;
using Microsoft.Win32;
using System.Resources;
using System.Reflection;
using System.Security.Permissions;

namespace Galvilix.BMU.BusinessLogic
{
    /// <summary>
    /// Summary description for SyncCommand.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class SyncCommand : AsyncCommand
    {
        /// <summary>
        /// Message types for use in with ReportProgress
        /// </summary>
        public enum MessageTypes
        {
            /// <summary>
            /// Processing a task
            /// </summary>
            Processing = 1,
            /// <summary>
            /// Doing a sync
            /// </summary>
            Sync = 2,
            /// <summary>
            /// Skipping a task
            /// </summary>
            Skipped = 3,
            /// <summary>
            /// Error in task processing
            /// </summary>
            Error = 4,
            /// <summary>
            /// Done
            /// </summary>
            Done = 5,
            /// <summary>
            /// Cancelled
            /// </summary>
            Cancelled = 6
        };

        // member variables
        private ProcessingRules mRules;
        /// <summary>
        /// This provider is set only by the two-argument constructor; the parameterless one leaves
        /// it and the rules null.
        /// </summary>
        private ProviderInstance mpi;
        private Guid mProviderId;

        /// <summary>
        /// ProviderId is stored separately from the provider instance and is not read within this
        /// class.
        /// </summary>
        public Guid ProviderId
        {
            get { return mProviderId; }
            set { mProviderId = value; }
        }

        // accessors
        public ProcessingRules Rules
        {
            get { return mRules; }
        }

        /// <summary>
        /// Strings here come from the FormStrings resource set, not ReportProgress.
        /// </summary>
        ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());


        // constructors
        public SyncCommand()
        {
            Priority = ThreadPriority.Normal;
        }

        public SyncCommand(ProviderInstance pi, ProcessingRules backupRules)
        {
            mpi = pi;
            mRules = backupRules;
            Priority = ThreadPriority.Normal;
        }

        protected override void DoCommand()
        {
            try
            {
                // Reports an empty message at 100 percent with message type 2, which matches
                // MessageTypes.Sync.
                ProgressEventArgs pea = new ProgressEventArgs("", 100, 2);

                // Done before the report, as the other commands do: the listener ends the verify on it.
                mDone = true;

                ReportProgress(pea);
            }
            catch (ObjectDisposedException ode)
            {
                DBG.ERROR(ode.ToString());
                return;
            }
        }
    }
}
