using System;
using System.Data;
using System.Resources;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Gartelix.Client.DriveDetection;
using Gartelix.Client.UI;
using Gartelix.Client.UI.Backup;
using Gartelix.Utilities;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using Galvilix.Utility.Configuration;
using Galvilix.Interop;

namespace Galvilix.BMU.Tools
{
    public partial class BMUMonitorShell : Form
    {
        private enum IconAnimationState
        {
            NotRunning,
            Idle,
            Pending,
            Error,
            Warning,
            Running,
            ZeroCPU,
        }
        
        /// <summary>
        /// The wait handler for updation of backup plan information.
        /// </summary>
        static private EventWaitHandle mPlanInformationUpdateWaitHandler = new AutoResetEvent( false );


        #region Private

        /// <summary>
        /// Outside Container Backup Bootable(OCB) device initial launch
        /// Detect the drive when its monitor app is launched first time
        /// by Silent Install 
        /// </summary>
        /// <returns>boolean variable to invoke drive detection</returns>
        private bool NeedDetectDriveForOCB()
        {
            // Stays false unless every condition below holds, so any failed check leaves drive
            // detection off.
            bool flag = false;
            
            //get backup plan number
            mBackupPlans = mEngineController.EnumMessageSinkControllers().Length;
            
            //not error status of monitor app and backup plan is not configured yet
            if (Status > StatusCode._Error && mBackupPlans == 0)
            {
                //Show configuration window at startup flag in setting.xml: default is true
                bool configWindowAtStartUp = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(
                    ConfigManager.ConfigFile.Settings, "Setting", "ShowConfigAtStartup", bool.TrueString));               
                // Both the settings file and the registry must allow the startup configuration
                // screen; either one set to false suppresses detection. A missing value counts as
                // true.
                if (configWindowAtStartUp)
                {
                    //Show configuration window at startup flag in registry: default is true
                    bool configWindowAtStartUpRegistry = 
                        Convert.ToBoolean(RegistryConfigInfo.Instance.GetValue("DisplayConfigScreenAtStartup", bool.TrueString));
                    
                    if (configWindowAtStartUpRegistry)
                    {
                        flag = true;
                    }
                }
            }
            
            return flag;
        }
        
        /// <summary>
        /// Creates the detector for the full product name, then asks at once whether a device is
        /// already connected.
        /// </summary>
        private void DetectExternalDevices()
        {
            mDetectExternalDeviceManager.CreateDetectExternalDevice(mOEM, Branding.NameType.ProductFullName, true);
            mDetectExternalDeviceManager.IsConnected();
        }

        #endregion Private

    }
}
