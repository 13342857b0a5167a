/*
 * Verifies one folder as an asynchronous command: DoCommand passes the stored path and the command
 * itself to VerifyLogic.Verify, then marks the command done and sends a final 100 percent progress
 * report.
 */
using System.Text;
using Galvilix.EvriMex;
using Galvilix.Utility;
using Galvilix.BMU.Properties;
using System.Threading;
using Microsoft.Win32;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Security.Permissions;


namespace Galvilix.BMU.BusinessLogic
{
    /// <summary>
    /// Summary description for VerifyFolderCommand.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class VerifyFolderCommand : AsyncCommand
    {
        // member variables
        private string mPath;

        ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());
        public VerifyFolderCommand(string folder)
        {
            mPath = folder;
            this.Priority = ThreadPriority.Normal;
        }

        protected override void DoCommand()
        {
            // The done flag and final report follow only if this call returns normally; an
            // exception here leaves mDone unset.
            VerifyLogic.Verify(this, mPath);
            // Set before the report so a listener reacting to it already sees the command
            // finished.
            mDone = true;
            this.ReportProgress(resourcesReportProgress.GetString("Done.Text"), 100, 3);
        }
    }
}
