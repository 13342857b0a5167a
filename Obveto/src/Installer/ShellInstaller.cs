/*
 * Runs as an installer class that the install framework picks up because of RunInstaller(true).
 * Install sets up a file logger under the installing account's application-data folder, runs the
 * base install and then registers this assembly's types with COM. Any failure in that second step
 * is logged and rethrown so the install rolls back. Commit grants the current Windows user full
 * control of the runtime log file, and Rollback and Uninstall unregister the assembly from COM
 * after their base step. Failures while preparing logging or permissions only show an error dialog
 * and do not stop the install.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using Obveto.ContextMenuExt;
using Obveto.Resources;
using Obveto.Util;
using System.Windows.Forms;
using Settings = Obveto.Properties.Settings;

namespace Obveto.Installer
{
    [RunInstaller(true)]
    public class ShellInstaller : System.Configuration.Install.Installer
    {
        public ShellInstaller()
            : base()
        {
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            try
            {
                // ObvetoResources.LogsFolder is joined by plain concatenation, so it must supply
                // its own separators, for example a leading and a trailing backslash.
                string LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ObvetoResources.LogsFolder + "LogObveto.txt";

                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                SecurityIdentifier sid = identity.User;
                FileSecurity fSecurity = File.GetAccessControl(LogFilePath);
                // The Allow rule is added to the file's current security descriptor, so existing
                // rules are kept and FullControl is granted to the SID of the account running the
                // installer.
                FileSystemAccessRule fAccessRules = new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow);

                fSecurity.AddAccessRule(fAccessRules);
                File.SetAccessControl(LogFilePath, fSecurity);
            }
            catch (Exception Error)
            {
                // The message box is given an owner window looked up by exact title; FindWindow
                // yields IntPtr.Zero when no window matches, and the exception is swallowed so
                // Commit still succeeds.
                IntPtr window = User32.FindWindow(null, "Gartelix LifeAgent Explorer Extension");
                MessageBox.Show(new WindowWrapper(window), Settings.Current.AdminRequiredDialogText + Error.Message, ObvetoResources.AdminRequiredDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                string LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ObvetoResources.LogsFolder;

                if (!Directory.Exists(LogFilePath))
                {
                    // The folder is created first because the StreamWriter below does not create
                    // missing directories.
                    Directory.CreateDirectory(LogFilePath);
                }
                 
                // This StreamWriter constructor overwrites any existing installer log rather than
                // appending to it.
                Logger.DBG.AddListener(new StreamWriter(LogFilePath + "InstallerLogObveto.txt"));
                Logger.DBG.Level = TraceLevel.Verbose;
                Logger.DBG.INFO("Logger initialized, version: " + ObvetoResources.ExtensionProductVersion);
            }
            catch (Exception Error)
            {
                // A failure while setting up logging only informs the user; installation still
                // continues with the block below.
                IntPtr window = User32.FindWindow(null, "Gartelix LifeAgent Explorer Extension");
                MessageBox.Show(new WindowWrapper(window), Settings.Current.AdminRequiredDialogText + Error.Message, ObvetoResources.AdminRequiredDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
           }

            try
            {
                // Errors here, including RegisterAssembly's ApplicationException, are logged and rethrown.
                // The install therefore fails and rolls back because of them.
                base.Install(stateSaver);

                //Registering the assembly should come after the file is copied
                RegisterAssembly();
            }
            catch (Exception Error)
            {
                Logger.DBG.ERROR(Error.Message + Error.StackTrace);
                throw;
            }  
        }


        public override void Rollback(IDictionary savedState)
        {
            // The base rollback runs first; UnregisterAssembly is then called even if registration
            // never happened, which is harmless because it swallows its own errors.
            base.Rollback(savedState);
            try
            {
                UnregisterAssembly();
            }
            catch (Exception Error)
            {
                Logger.DBG.ERROR(Error.Message + Error.StackTrace);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            // As in Rollback, base work happens before the COM registration is removed.
            base.Uninstall(savedState);
            try
            {
                UnregisterAssembly();
            }
            catch (Exception Error)
            {
                Logger.DBG.ERROR(Error.Message + Error.StackTrace);
            }
        }

        /// <summary>
        /// Silently (/s) unregisters and then registers dsofile.dll from this assembly's folder.
        /// The unregister process is waited on before the register process starts.
        /// </summary>
        public void RegisterDSO()
        {
            // Both regsvr32 runs share one ProcessStartInfo and only swap Arguments; the dll path
            // is quoted so a folder containing spaces stays one argument.
            ProcessStartInfo procStartInfo = new ProcessStartInfo();
            procStartInfo.FileName = Environment.SystemDirectory + "\\regsvr32.exe";
            procStartInfo.Arguments = " /s /u \""
          + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\dsofile.dll\"";

            try
            {
                Process unregProcess = Process.Start(procStartInfo);
                if (unregProcess != null)
                    unregProcess.WaitForExit();

                procStartInfo.Arguments = " /s \""
              + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\dsofile.dll\"";

                // The register run is started but not awaited, so the method can return before
                // registration finishes and the exit code is not inspected.
                Process.Start(procStartInfo);

            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed start of regsvr32 does not reach the caller.
                Logger.DBG.ERROR(ex.Message + ex.StackTrace);
            }

        }



        /// <summary>
        /// Registers the COM-visible types of the running assembly through RegistrationServices;
        /// with AssemblyRegistrationFlags.None no CodeBase value is written. A false result,
        /// returned when no types were registered, becomes an ApplicationException that Install
        /// logs and rethrows.
        /// </summary>
        public void RegisterAssembly()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            ImageFileMachine imgfilemachine;
            PortableExecutableKinds pekind;
            myAssembly.ManifestModule.GetPEKind(out pekind, out imgfilemachine);

            RegistrationServices regAsm = new RegistrationServices();

            bool regResult = regAsm.RegisterAssembly(myAssembly, AssemblyRegistrationFlags.None);
            if (!regResult)
                throw new ApplicationException(string.Format("Failed to register {0} with COM.", myAssembly.Location));

        }

        /// <summary>
        /// Removes the COM registration of the running assembly; the empty catch swallows every
        /// exception, including the ApplicationException raised for a false result, so callers
        /// never see a failure.
        /// </summary>
        public void UnregisterAssembly()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();

                ImageFileMachine imgfilemachine;
                PortableExecutableKinds pekind;
                myAssembly.ManifestModule.GetPEKind(out pekind, out imgfilemachine);

                RegistrationServices regAsm = new RegistrationServices();

                bool regResult = regAsm.UnregisterAssembly(myAssembly);
                if (!regResult)
                    throw new ApplicationException(string.Format("Failed to unregister {0} from COM.", myAssembly.Location));
            }
            catch { }
        }

    }
}
