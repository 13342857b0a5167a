using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Runtime.Remoting;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Specialized;
using System.IO;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.Interop;
using Galvilix.Interop.Structs;
using Galvilix.Utility;
using Galvilix.Utility.Configuration;
using Gartelix.Client.UI;
using Gartelix.Client.UI.Backup;
using Gartelix.Client.UI.Dialogs;
using Gartelix.Client.UI.SplashPages;

namespace Galvilix.BMU.Tools
{
  /// <summary>
  /// LinkDemand makes every caller that links to this class need full trust.
  /// </summary>
  [PermissionSetAttribute( SecurityAction.LinkDemand, Name = "FullTrust" )]
  public sealed class BMUMonitorApp
  {
    private static BMUMonitorShell mBMUMonitorShell;
    private static string productName;
    
    private static readonly object SplashFormLockObject = new object();
    private static BackupSplashForm mSplashForm = null;
    private static Thread mSplashFormThread = null;

    
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      try
      {
        // The name is set only if none was given, because a thread name can be assigned just once.
        if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
        {
          Thread.CurrentThread.Name = "BMUMonitorApp";
        }

        //Defined strings in resource file
        ResourceManager rm = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());

        //
        // Initialize DBG with listener and turn on the PrintHeader property.
        //

        string cppLogFileName = Path.GetFileName(Application.ExecutablePath) + ".log";
        // The log file is named after the executable, for example a program file "X.exe" logs to
        // "X.exe.log".
        DBG.AddListener(cppLogFileName);
        DBG.PrintHeader = true;

        try
        {
          // Both handlers are hooked before any branding or configuration work, so failures from
          // that point on are logged and reported.
          AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
          Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

          //
          // Localization feature supported
          // product name is used to construct any text string (ex: "Backup is running"
          //

          productName = Path.GetFileName(Path.GetDirectoryName(Application.ExecutablePath));
          // productName starts as the install folder name and is replaced by the branded name only
          // if branding loads; later launch messages rely on it being set.
          try
          {
            productName = Branding.Instance.GetName(Branding.NameType.ProductFullName);
          }
          catch
          {
            //If fails, pick directory name - should never happen
          }

          // A failure here is fatal: the message names the config file and Main returns without
          // starting the UI.
          try
          {
            //
            // Set Current culture to localized language. Applies to forms.
            // Throws exception if Branding.Instance is not valid
            //
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);
          }
          catch (Exception exc)
          {
            
            //
            // A fatal error occurred. The product is installed incorrectly and this error must result in a crash.
            //
            DBG.ERROR("### BMUMonitorApp::Main() - Error reading .config file - " + exc.ToString());

            //
            // Tell the user that this app failed to launch, include productName in message
            //
            MsgBox.ShowMsg(
              null,
              String.Format(rm.GetString("LaunchErrorCaption.Text"), productName),
              String.Format(rm.GetString("LaunchErrorMsg.Text"), productName) + "  (GalleVia.exe.config)",
              MsgBox.MsgIcons.Error,
              MsgBox.MsgButtons.OK);
            return;
          }

          //
          // Determine OS Version - app only supports 2K and later
          //
          String osType = OSVersion.GetOSVersion().ToString();
          DBG.INFO("BMUMonitorApp::Main() - OS Type = " + osType);

          // Unsupported systems are refused before any data folders are created.
          if (!OSVersion.IsSupportedOS())
          {
            DBG.ERROR("### BMUMonitorApp::Main() - Unsupported OS = " + osType);

            MsgBox.ShowMsg(
              null,
              rm.GetString("UnsupportedOperatingSystemCaption.Text"), //title
              String.Format(rm.GetString("UnsupportedOperatingSystemMsg.Text"), productName),
              MsgBox.MsgIcons.Error,
              MsgBox.MsgButtons.OK);
            return;
          }

          #region create folders, files for Bizz Model Update

          //
          // Create folders, if needed, for Bizz Model Update
          // Copy rssuserprefs.xml file from executable folder, if needed, for Bizz Model Update
          //

          string dataPath = Branding.GetProductDataPath();

          // These folders are created only when missing, so repeated launches leave existing data
          // alone.
          string instancePath = Path.Combine(dataPath, "instances");
          string usageDataPath = Path.Combine(dataPath, "logs");

          if (!Directory.Exists(instancePath))
          {
            Directory.CreateDirectory(instancePath);
            DBG.INFO("BMUMonitorApp::Main() - Created " + instancePath);
          }

          if (!Directory.Exists(usageDataPath))
          {
            Directory.CreateDirectory(usageDataPath);
            DBG.INFO("BMUMonitorApp::Main() - Created " + usageDataPath);
          }

          //
          // Create rssuserprefs.xml, if needed, for Bizz Model Update
          //

          string configPath = Path.Combine(dataPath, "rssuserprefs.xml");

          // The file is copied only when absent, so user edits survive restarts. A failed copy is
          // logged but does not stop startup.
          if (!File.Exists(configPath))
          {
            try
            {
              string exePath = Path.GetDirectoryName(Application.ExecutablePath);

              File.Copy(Path.Combine(exePath, "rssuserprefs.xml"), configPath);

              DBG.INFO("BMUMonitorApp::Main() - Created " + configPath);
            }
            catch (Exception exc)
            {
              DBG.ERROR("### BMUMonitorApp::Main() - Error copying " + configPath + " - " + exc.ToString());
            }
          }

          #endregion create folders, files for Bizz Model Update

          try
          {
            // The identifier from app settings names the single-instance lock, so instances with
            // different identifiers do not block each other.
            string uniqueId = ConfigurationManager.AppSettings["ApplicationIdentifier"];

            DBG.INFO("BMUMonitorApp::Main() - Application Identifier: " + uniqueId);

            // The using block holds the instance lock for the whole DoMain run and releases it
            // only after the app loop ends.
            using (SingleInstance instance = new SingleInstance(uniqueId))
            {

              if (instance.IsSingleInstance)
              {
                DoMain(args);
              }
              else
              {
                DBG.WARNING("*** BMUMonitorApp::Main() - Another instance of AutoBackup is already running.");
                //
                // Check whether another instance of the application is currently displayed.
                // Can be the case if user launched AB and RSS at the same time.  In
                // this case, the other instance was launched in another user session, 
                // so our mutex doesn't work and we should notify the user about it.
                //
                int hWnd = User32.FindWindow(null, typeof(BMUMonitorShell).Name);
                // A window found under the shell class name means the other instance runs in this
                // session and can be raised. Otherwise it is assumed to run in a different
                // session.
                if (hWnd > 0)
                {
                  DBG.WARNING("*** BMUMonitorApp::Main() - BMUMonitorShell window found in current session. Opening the other instance.");
                  instance.RaiseOtherProcess();
                }
                else
                {
                  DBG.ERROR("### BMUMonitorApp::Main() - Unable to acquire single-instance mutex. There is another instance running in a different user session.");

                  //
                  // Tell the user that this app supports only a single instance (across multiple sessions)
                  //
                  MsgBox.ShowMsg(
                    null,
                    String.Format(rm.GetString("SingleInstanceCaption.Text"), productName),
                    String.Format(rm.GetString("SingleInstanceMsg.Text"), productName),
                    MsgBox.MsgIcons.Warning,
                    MsgBox.MsgButtons.OK);
                }
              }

            }  // Close the SingleInstance mutex
          }
          catch (Exception exc)
          {
            // ApplicationException or UnauthorizedAccessException here is read as the lock being
            // held from another session; every other exception is reported as a general launch
            // failure.
            if (exc is ApplicationException || exc is UnauthorizedAccessException)
            {
              DBG.ERROR("### BMUMonitorApp::Main() - Unable to acquire single-instance mutex. There is another instance running in a different user session.");

              //
              // Tell the user that this app supports only a single instance, include productName in message
              //
              MsgBox.ShowMsg(
                null,
                String.Format(rm.GetString("SingleInstanceCaption.Text"), productName),
                String.Format(rm.GetString("SingleInstanceMsg.Text"), productName),
                MsgBox.MsgIcons.Warning,
                MsgBox.MsgButtons.OK);
            }
            else
            {
              DBG.ERROR("### BMUMonitorApp::Main() - Unable to launch app, displaying message to user - " + exc.ToString());

              //
              // Tell the user that this app failed to launch, include productName in message
              //
              MsgBox.ShowMsg(
                null,
                String.Format(rm.GetString("LaunchErrorCaption.Text"), productName),
                String.Format(rm.GetString("LaunchErrorMsg.Text"), productName),
                MsgBox.MsgIcons.Error,
                MsgBox.MsgButtons.OK);
            }
          }
        }
        catch (Exception ex)
        {
          // Catching exceptions that were not handled inside Main because an Exception form auto-opened!!!
          try
          {
            //
            // Tell the user that this app failed to launch, include productName in message
            //
            MsgBox.ShowMsg(
              null,
              String.Format(rm.GetString("LaunchErrorCaption.Text"), productName),
              String.Format(rm.GetString("LaunchErrorMsg.Text"), productName),
              MsgBox.MsgIcons.Error,
              MsgBox.MsgButtons.OK);
            // Showing the message and logging share one try, so a failure in the message box also
            // skips the log line.
            DBG.ERROR("### BMUMonirotApp::Main() - Error launching app " + ex.ToString());
          }
          catch
          {
          }

        }

        // If we get through the application, forcefully wipe us out of memory
        try
        {
          // The process is killed once Main is done, whatever the outcome, so leftover foreground
          // threads cannot keep it alive.
          Process process = Process.GetCurrentProcess();
          process.Kill();
        }
        catch
        {
          // If that doesn't work, we are pretty much dead anyway
        }
      
      }
      catch
      {
      }
    }

    //
    // Do the main business logic
    //
    static void DoMain(string[] args)
    {
      // Defined strings in resource file
      ResourceManager rm = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());

      // Culture is set again because DoMain can run separately from the check in Main.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);

      // Turn on visual styles for XP and later if they have common controls 6.0+ installed
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        // Visual styles are enabled only for NT version 5.1 and later, for example 5.1 or 6.0 but
        // not 5.0.
        if ((Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 0) || Environment.OSVersion.Version.Major > 5)
        {
          Application.EnableVisualStyles();
        }
      }

      //
      // Register Application restart for Windows Vista only. Windows XP doesnt support this API.
      // API is only used to detect shutdown for Vista.
      //

      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        // Restart registration happens only for major version 6; later systems with a higher major
        // number skip it.
        if (Environment.OSVersion.Version.Major == 6)
        {
          DBG.INFO("BMUMonitorApp::DoMain() - Vista detected. Registering for application restart.");
          // After a restart the app is relaunched with "--silent", which skips the startup windows
          // further down.
          Shell32.RegisterApplicationRestart("--silent", 0);
        }
      }

      Application.DoEvents();

      try
      {
        //
        // Parse command line args
        //
        foreach (string arg in args)
        {
          DBG.INFO("BMUMonitorApp::DoMain() - args = " + arg);
        }

        // The same args are parsed twice: options answers the "silent" check, and argsParser
        // provides named values.
        HybridDictionary options = ArgumentsParser.Parse(args);
        ArgumentsParser argsParser = new ArgumentsParser(args);

        string[] blacklist = Blacklist.LoadFromFile(ConfigManager.Instance.PathToConfig("config\\blacklist.txt"));
        Blacklist.Instance.Set(blacklist);

        //
        // Set up our user interface
        //
        mBMUMonitorShell = new BMUMonitorShell(options);
        // These delegates must be set before Show, since startup work in the shell can already
        // drive the splash screen.
        mBMUMonitorShell.ShowSplashForm = new ShowSplashForm(ShowSplashScreen);
        mBMUMonitorShell.CloseSplashForm = new CloseSplashForm(CloseSplashScreen);
        mBMUMonitorShell.OnSetStatusToSplashWindow = new NotifyStatusHandler(SetSplashStatusMessage);
        mBMUMonitorShell.OnSetPercentageToSplashWindow = new NotifyPercentageHandler(SetSplashPercentage);

        // Show the main window, but hide it before it becomes visible.
        mBMUMonitorShell.Show();
        // Show then Hide creates the window handle, which FindWindow in another launch depends on,
        // without displaying the form.
        mBMUMonitorShell.Hide();

        // Find out how many backup plans we have
        mBMUMonitorShell.BackupPlans = mBMUMonitorShell.EngineController.EnumMessageSinkControllers().Length;
        // NoExistingBackupPlans is simply the inverse of a zero plan count.
        if (mBMUMonitorShell.BackupPlans == 0)
        {
          mBMUMonitorShell.NoExistingBackupPlans = true;
        }
        else
        {
          mBMUMonitorShell.NoExistingBackupPlans = false;
        }

        //If there are backup plans and shortcut is not present, put short cut in start up folder
        if (!mBMUMonitorShell.NoExistingBackupPlans && VersionInfo.GetBuildType() == "tb" && !mBMUMonitorShell.ShortCutInStartupFolderExists())
        {
          mBMUMonitorShell.CreateShortCutInStartupFolder();
        }

        // Check to see if we are supposed to configure a drive (after the config drive tool launches us)
        string driveToConfigure = String.Empty;
        // For this build type, the drive comes from the command line first and then from the
        // registry. The registry value is deleted after it is read, so it is used only once.
        if (VersionInfo.GetBuildType() == "dalvetia")
        {
          driveToConfigure = argsParser["configureDrive"];
          if (driveToConfigure == null || driveToConfigure.Length == 0)
          {
            RegistryConfigInfo myData = RegistryConfigInfo.Instance;
            driveToConfigure = (string)myData.GetValue("DriveToConfigure", String.Empty);
            myData.DeleteValue("DriveToConfigure");
          }

          // A drive is configured only when no backup plan exists yet. Only its first character is
          // used, upper-cased.
          if (driveToConfigure != null && driveToConfigure.Length > 0 && mBMUMonitorShell.BackupPlans == 0)
          {
            char configureDrive = driveToConfigure.ToUpper()[0];
            // A leading backslash marks a UNC network path, which has no drive letter to
            // configure.
            if (configureDrive != '\\')
            {
              DBG.INFO("BMUMonitorApp::DoMain() - Launching ConfigDrive for drive: " + configureDrive);
              mBMUMonitorShell.ConfigDrive(configureDrive);
            }
            else
            {
              DBG.INFO("BMUMonitorApp::DoMain() - Setup was launched from network drive. Skipping auto-configure...");
            }
          }
        }
        else if (mBMUMonitorShell.FirstTimeLaunch || Convert.ToBoolean(argsParser["no_ui"]) == false)
        {
          mBMUMonitorShell.ConfigureIfNecessary();
        }

        // A missing Update argument counts as false, so no update alert is shown.
        if (Convert.ToBoolean(argsParser["Update"]) == true)
        {
          mBMUMonitorShell.ShowUpdateAlert(argsParser["Desc"], argsParser["URL"], argsParser["Ver"]);
          mBMUMonitorShell.UpdateVersionItem.URL = argsParser["URL"];
          mBMUMonitorShell.UpdateAvailable = true;

          DBG.INFO("BMUMonitorApp::DoMain() - Update is available: " + argsParser["URL"]);
        }

        // "--silent", including the restart-registration relaunch, suppresses every startup window
        // below.
        if (!options.Contains("silent"))
        {
          // Show the user who we are
          if (mBMUMonitorShell.FirstTimeLaunch || Convert.ToBoolean(argsParser["no_ui"]) == false)
          {
            if (VersionInfo.GetBuildType() == "ixtanix")
            {
              mBMUMonitorShell.ShowBMUWelcomePage();
            }
            else
            {
              //If we are shutting down, do not show Backup Monitor.
              if (mBMUMonitorShell.ShuttingDown == true)
              {
                // Exit only ends message loops that are already running. Application.Run is still
                // entered later in this method.
                Application.Exit();
              }
              else
              {
                mBMUMonitorShell.ShowBackupMonitor();
              }
            }
          }
        }

        // Register anything we want to in the registry
        mBMUMonitorShell.RegisterQuitMessage();

        // Figure out if we are allowed to pause or resume
        if (mBMUMonitorShell.GetProductLevel() == "33E4843A-9FFD-4696-B776-17479D844DC4")
        {
          DBG.INFO("BMUMonitorApp::DoMain() - Checking Pause/Resume Status");
          mBMUMonitorShell.CheckPause(false);
        }

        //
        // Check to see if this program has expired
        //
        mBMUMonitorShell.NotifyIfExpired();

        //
        // Present any out of band messages to the user
        //
        mBMUMonitorShell.DoAlertsAtStartup();

        //
        // Start the user interface
        //
        DBG.INFO("BMUMonitorApp::DoMain() - Starting application");
        // Run has no main form, so the loop ends only on an explicit Application.Exit.
        Application.Run();
      }
      catch (TypeInitializationException te)
      {
        DBG.ERROR("### BMUMonitorApp::DoMain() - TypeInitializationException - " + te.ToString());
        // If the shell constructor threw, mBMUMonitorShell is still null and the product name
        // set in Main is used instead.
        MsgBox.ShowMsg(null, rm.GetString("MessageBoxMissingComponentCaption.Text"), String.Format(rm.GetString("MessageBoxMissingComponent.Text"), mBMUMonitorShell != null ? mBMUMonitorShell.ProductName : productName), MsgBox.MsgIcons.Error, MsgBox.MsgButtons.OK);
      }
      catch (InstallationException ie)
      {
        DBG.ERROR("### BMUMonitorApp::DoMain() - InstallationException - " + ie.ToString());
        MsgBox.ShowMsg(null, rm.GetString("MessageBoxMissingComponentCaption.Text"), String.Format(rm.GetString("MessageBoxMissingComponent.Text"), mBMUMonitorShell != null ? mBMUMonitorShell.ProductName : productName), MsgBox.MsgIcons.Error, MsgBox.MsgButtons.OK);
      }
      catch (ObjectDisposedException e)
      {
        DBG.ERROR("### BMUMonitorApp::DoMain() - ObjectDisposedException - " + e.ToString());
      }
      finally
      {
        // The shell is disposed on every exit path, including after a caught exception.
        if (mBMUMonitorShell != null)
        {
          DBG.INFO("BMUMonitorApp::Main() - Disposing BMUMonitorShell");
          mBMUMonitorShell.Dispose();
        }
        DBG.INFO("BMUMonitorApp::Main() - Exiting...");
      }
    }
    
    private static void ShowSplashScreen()
    {
        // A second call while the splash form exists does nothing. Between thread start and form
        // creation, the field is still null, so a second thread can start.
        if (mSplashForm != null)
        {
            return;
        }

        // The splash gets its own STA thread and message loop so it keeps painting while the main
        // thread is busy. The thread is a background thread, so it cannot keep the process alive.
        mSplashFormThread = new Thread(ShowSplashForm);
        mSplashFormThread.IsBackground = true;
        mSplashFormThread.SetApartmentState(ApartmentState.STA);
        mSplashFormThread.Start();                
    }

    /// <summary>
    /// The lock covers only the assignment; Application.Run then blocks this thread until the form
    /// closes.
    /// </summary>
    private static void ShowSplashForm()
    {
        lock (SplashFormLockObject)
        {
            mSplashForm = new BackupSplashForm();
        }

        //Wait for splash screen to close
        Application.Run(mSplashForm);            
    }


    /// <summary>
    /// The fields are cleared under the lock so that later status updates find no form and do
    /// nothing.
    /// </summary>
    private static void CloseSplashScreen()
    {
        lock (SplashFormLockObject)
        {
            if (mSplashForm != null)
            {
                mSplashForm.CloseForm();
                mSplashForm = null;
                mSplashFormThread = null;                              
            }
        }
    }

    /// <summary>
    /// Calls from other threads are moved to the splash thread through Invoke. Invoke is made while
    /// the lock is held, so the splash thread must not take this lock itself.
    /// </summary>
    private static void SetSplashStatusMessage(String message, int current, int total)
    {
        lock (SplashFormLockObject)
        {
            if (mSplashForm != null && !mSplashForm.IsDisposed)
            {
                if (mSplashForm.InvokeRequired == true)
                {
                    mSplashForm.Invoke(new MethodInvoker(
                                                        delegate 
                                                        {
                                                          mSplashForm.OnSetStatusMessage(message, current, total); 
                                                        }));
                }
                else
                {
                    mSplashForm.OnSetStatusMessage(message, current, total);
                }
            }
        }        
    }

    private static void SetSplashPercentage(int current, int total)
    {
        lock (SplashFormLockObject)
        {
            if (mSplashForm != null && !mSplashForm.IsDisposed)
            {
                if (mSplashForm.InvokeRequired == true)
                {
                    mSplashForm.Invoke(new MethodInvoker(
                                                        delegate 
                                                        {
                                                            mSplashForm.OnSetPercentage(current, total); 
                                                        }));
                }
                else
                {
                    mSplashForm.OnSetPercentage(current, total);
                }
            }          
        }
    }

    /// <summary>
    /// Handles exceptions from the Windows Forms UI thread. Ignored types return early; all others
    /// offer an error report and then shut the app down.
    /// </summary>
    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      DBG.ERROR("### BMUMonitorApp::Application_ThreadException() - " + e.Exception.ToString());

      //       
      // Check if exception is benign in which case continue operating
      //

      if (e.Exception is System.Runtime.InteropServices.ExternalException)
      {
          DBG.INFO("BMUMonitorApp::Application_ThreadException() - Ignoring System.Runtime.InteropServices.ExternalException");

          try
          {
              string errMsg = string.Format(mBMUMonitorShell.GetString("BadRequest.Text"), mBMUMonitorShell.ProductName);

              MsgBox.ShowMsg(null, errMsg, mBMUMonitorShell.GetString("Error.Text"), MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);

          }
          catch
          { }

          // Vista bad request errors are benign so continue with app.
          return;
      }

      if (e.Exception is ArithmeticException)
      {
          DBG.INFO("BMUMonitorApp::Application_ThreadException() - Arithmetic exception: spyware installed?");

          // Ignore arithmetic exception - not our problem, continue with app
          return;
      }

      if (e.Exception is ObjectDisposedException)
      {
          DBG.INFO("BMUMonitorApp::Application_ThreadException() - ObjectDisposed exception: Trying to access a non-existent item");
          // Ignore, continue with app.
          return;
      }

      //
      // Notify user about the error
      //
      if (e.Exception is System.IO.DirectoryNotFoundException)
      {
          DBG.ERROR("### BMUMonitorApp::Application_ThreadException() - Directory not found - " + e.ToString());

          MsgBox.ShowMsg(
              null,
              mBMUMonitorShell.GetString("MessageBoxMissingComponentCaption.Text"), //title
              String.Format(mBMUMonitorShell.GetString("MessageBoxMissingComponent.Text"), mBMUMonitorShell.ProductName),
              MsgBox.MsgIcons.Error,
              MsgBox.MsgButtons.OK);
      }

      //
      // Allow user to send error report
      // 
      ErrorReportForm mErrorReportForm;

      try
      {
        mErrorReportForm = new ErrorReportForm(e.Exception);

        // The report dialog is registered as the shell's open modal form and is always reset in
        // finally, even if sending fails.
        mBMUMonitorShell.SetOpenModalForm(mErrorReportForm, String.Empty);

        DialogResult result;

        result = mErrorReportForm.ShowDialog();

        if (result == DialogResult.OK)
        {
          // Display wait cursor until done.
          Cursor.Current = Cursors.WaitCursor;

          //no longer collecting emails
          mErrorReportForm.Report.UserDescription = mErrorReportForm.Report.Description;

          DBG.VERBOSE("BMUMonitorApp::Application_ThreadException() - Sending error report - " +
                    String.Format(
                     "User description = {0}", String.IsNullOrEmpty(mErrorReportForm.Report.UserDescription) ? "<none>" : mErrorReportForm.Report.UserDescription));

          mErrorReportForm.Report.Submit();

          Cursor.Current = Cursors.Default;
        }
      }
      catch
      {
        DBG.ERROR("### BMUMonitorApp::Application_ThreadException() - Unable to send error report");
      }
      finally
      {
        mErrorReportForm = null;
        mBMUMonitorShell.ResetOpenModalForm();
      }

      // Exit app
      DBG.ERROR("### BMUMonitorApp::Application_ThreadException() - Do shutdown");

      // Every exception that reaches this point ends the app, whether or not a report was sent.
      ExitApp();
    }

    /// <summary>
    /// Tries a normal shutdown first. If that throws, it marks the shell as shutting down and exits
    /// the message loops directly.
    /// </summary>
    private static void ExitApp()
    {
      try
      {
        DBG.ERROR("### BMUMonitorApp::ExitApp() - Do shutdown");
        mBMUMonitorShell.DoShutdown();
      }
      catch
      {
        DBG.ERROR("### BMUMonitorApp::ExitApp() - Error trying to shut down gracefully, exitting app");
        mBMUMonitorShell.ShuttingDown = true;
        Application.Exit();
      }
    }
     
    /// <summary>
    /// Handles exceptions from any thread. Only BadImageFormat and AccessViolation exceptions lead
    /// to shutdown; other types that are not ignored only offer a report.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      bool fileWatchError = false;

      DBG.ERROR("### BMUMonitorApp::CurrentDomain_UnhandledException() - " + e.ExceptionObject.ToString());

      if (e.ExceptionObject is System.Threading.ThreadAbortException)
      {
        DBG.INFO("BMUMonitorApp::CurrentDomain_UnhandledException() - A thread is aborting: " + e.ExceptionObject.ToString());        

        // Part of normal operations, such as ICSharpLib.  Don't need to send an error report or exit BMU.
        return;
      }

      if (e.ExceptionObject is ArithmeticException)
      {
        DBG.INFO("BMUMonitorApp::CurrentDomain_UnhandledException() - ArithmeticException: spyware installed?");

        // Ignore ArithmeticException. Part of a code segment was encrypted maliciously. Don't exit BMU.
        return;
      }

      // IOExceptions are only logged; they get no report dialog and do not shut down the app.
      if (e.ExceptionObject is System.IO.IOException)
      {
          DBG.INFO("BMUMonitorApp::CurrentDomain_UnhandledException() - IOException: " + e.ExceptionObject.ToString());

          return;
      }
      
      if (e.ExceptionObject is ObjectDisposedException)
      {
          DBG.INFO("BMUMonitorApp::CurrentDomain_UnhandledException() - ObjectDisposed exception: Trying to access a non-existent item");
          // Ignore, continue with app.
          return;
      }

      //
      // File system filter driver is causing exceptions - BSOD has been known to occur and exit BMU is not always possible
      //
      if (e.ExceptionObject is BadImageFormatException || e.ExceptionObject is AccessViolationException)
      {
        // This flag alone decides whether the app shuts down after the report dialog.
        fileWatchError = true;

        DBG.INFO("BMUMonitorApp::CurrentDomain_UnhandledException() - " + e.ExceptionObject.ToString());

        try
        {
            String tempString = mBMUMonitorShell.GetString("VerifyAllBackups.Text");

            string text = String.Format(mBMUMonitorShell.GetString("FileWatcherErrorMsg.Text"), mBMUMonitorShell.ProductName, tempString);

            MsgBox.ShowMsg(
              null,
              text,
              mBMUMonitorShell.GetString("ErrorOccurred.Text"),
              MsgBox.MsgIcons.Warning,
              MsgBox.MsgButtons.OK);
        }
        catch
        {
        }
      }

      //
      // Allow user to send error report
      // 
      ErrorReportForm mErrorReportForm;

      try
      {
        // The cast fails for a thrown object that is not an Exception. The catch below only logs
        // that case.
        mErrorReportForm = new ErrorReportForm((Exception)e.ExceptionObject);

        mBMUMonitorShell.SetOpenModalForm(mErrorReportForm, String.Empty);

        DialogResult result;

        result = mErrorReportForm.ShowDialog();

        if (result == DialogResult.OK)
        {
          // Display wait cursor until done.
          Cursor.Current = Cursors.WaitCursor;

          //no longer collecting emails
          mErrorReportForm.Report.UserDescription = mErrorReportForm.Report.Description;

          DBG.VERBOSE("BMUMonitorApp::CurrentDomain_UnhandledException() - Sending error report - " +
                        String.Format(
                         "User description = {0}", String.IsNullOrEmpty(mErrorReportForm.Report.UserDescription) ? "<none>" : mErrorReportForm.Report.UserDescription));

          mErrorReportForm.Report.Submit();

          Cursor.Current = Cursors.Default;
        }
      }
      catch
      {
        DBG.ERROR("### BMUMonitorApp::CurrentDomain_UnhandledException() - Unable to send error report");
      }
      finally
      {
        mErrorReportForm = null;
        mBMUMonitorShell.ResetOpenModalForm();
      }

      if (fileWatchError == true)
      {
        // Exit app
        DBG.ERROR("### BMUMonitorApp::CurrentDomain_UnhandledException() - Do shutdown");

        ExitApp();
      }
    }
  }
}
