/*
 * Runs a Windows Forms restore wizard. Main sets up logging, the UI culture, handlers for
 * unhandled exceptions and a per-user single-instance guard, then builds RestoreWizard from the
 * parsed arguments and runs it. The form brands itself, stores the arguments on its navigation
 * frame and sets a RestoreSelection4 page as home. On Load it registers an IPC remoting channel
 * and attaches to an engine controller at a configured URL, and only then shows the home page. Two
 * buttons move through the frame's pages, and FixupButtons relabels them after each move. Both
 * exception handlers log the error, skip some exception types, and otherwise gather instance XML
 * files, processing rules and two log files into an error report the user may choose to submit.
 */
using System;
using System.Configuration;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;          //CultureInfo
using System.Reflection;             //Assembly
using System.Data.SqlClient;         //SqlConnection
using System.Runtime.Remoting.Channels;                     //Need in Framework 2.0 for shared-memory READ/WRITE by EXPLORER
using System.Runtime.Remoting.Channels.Ipc;                 //Need in Framework 2.0 for shared-memory READ/WRITE by EXPLORER
using System.Runtime.Serialization.Formatters;              //Need in Framework 2.0 for shared-memory READ/WRITE by EXPLORER
using Microsoft.Windows.Forms.Navigation;
using LinkLabel = System.Windows.Forms.LinkLabel;
using IO = System.IO;
using Galvilix.Interop;
using Galvilix.Utility;
using Galvilix.EvriMex;
using System.Security.Principal;    //SecurityIdentifier


namespace Restore
{
	/// <summary>
	/// Summary description for RestoreWizard.
	/// </summary>
	[CLSCompliant(false)]
	public class RestoreWizard : System.Windows.Forms.Form
	{
		/// <summary>
		/// Reads the form strings. Load replaces it with an equal new instance, and FixupButtons
		/// reads the button labels through it using ci.
		/// </summary>
		ResourceManager resources = new ResourceManager("Restore.FormStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Built from the CurrentCulture app setting with user overrides turned off. As a field
		/// initializer it runs before the constructor body, so a missing or unknown culture name
		/// throws while the form is being constructed.
		/// </summary>
		CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

		/// <summary>
		/// Set by DoBranding. Used in the service-not-running message in Load and in the Dispose
		/// log line.
		/// </summary>
		string mProductName;
		string mRestoreApp;
		/// <summary>
		/// Stays null until Load calls AttachToRemoteController. It is assigned before the status
		/// check, so it can be non-null even when attaching failed.
		/// </summary>
		IEngineController mEngineController = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructor, Destructor

		/// <summary>
		/// The UI culture is set before InitializeComponent because ApplyResources picks localized
		/// layout and text by the current UI culture.
		/// </summary>
		public RestoreWizard(ArgumentsParser cmd)
		{
			Thread.CurrentThread.CurrentUICulture = ci;

			//Required for Designer support
			InitializeComponent();

			//Add Branding to the wizard
			DoBranding();

			// The parsed arguments go under the key "Arguments" in a hashtable on the frame's Tag,
			// where anything that holds the frame can read them.
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			hashtable["Arguments"] = cmd;
			mFrame.Tag = hashtable;

			// Setting the home page does not display it. Load calls GoHome only after the engine
			// controller has been reached.
			mFrame.HomePage = new RestoreSelection4();
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			DBG.INFO("RestoreWizard::Dispose() - Exiting " + mRestoreApp);
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Constructor, Destructor

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreWizard));
			this.mTopPanel = new System.Windows.Forms.Panel();
			this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
			this.mCompanyLogo = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.mFrame = new Microsoft.Windows.Forms.Navigation.Frame();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTopPanel
			// 
			this.mTopPanel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mTopPanel, "mTopPanel");
			this.mTopPanel.Controls.Add(this.mPoweredByGartelixPic);
			this.mTopPanel.Controls.Add(this.mCompanyLogo);
			this.mTopPanel.Name = "mTopPanel";
			// 
			// mPoweredByGartelixPic
			// 
			resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
			this.mPoweredByGartelixPic.BackColor = System.Drawing.Color.Transparent;
			this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
			this.mPoweredByGartelixPic.TabStop = false;
			// 
			// mCompanyLogo
			// 
			resources.ApplyResources(this.mCompanyLogo, "mCompanyLogo");
			this.mCompanyLogo.BackColor = System.Drawing.Color.Transparent;
			this.mCompanyLogo.ErrorImage = null;
			this.mCompanyLogo.InitialImage = null;
			this.mCompanyLogo.Name = "mCompanyLogo";
			this.mCompanyLogo.TabStop = false;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.BackColor = System.Drawing.Color.Transparent;
			this.mButtonPanel.Controls.Add(this.mHelpLinkLabel);
			this.mButtonPanel.Controls.Add(this.button1);
			this.mButtonPanel.Controls.Add(this.button3);
			resources.ApplyResources(this.mButtonPanel, "mButtonPanel");
			this.mButtonPanel.Name = "mButtonPanel";
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.BackColor = System.Drawing.SystemColors.Control;
			this.button1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.FlatAppearance.BorderSize = 0;
			this.button1.ForeColor = System.Drawing.Color.Black;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = false;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.BackColor = System.Drawing.SystemColors.Control;
			this.button3.Cursor = System.Windows.Forms.Cursors.Hand;
			this.button3.FlatAppearance.BorderSize = 0;
			this.button3.ForeColor = System.Drawing.Color.Black;
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = false;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// mFrame
			// 
			this.mFrame.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.mFrame, "mFrame");
			this.mFrame.Name = "mFrame";
			// 
			// mHelpLinkLabel
			// 
			resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
			this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.mHelpLinkLabel.Cursor = System.Windows.Forms.Cursors.Help;
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.TabStop = true;
			this.mHelpLinkLabel.UseCompatibleTextRendering = true;
			this.mHelpLinkLabel.Click += new System.EventHandler(this.mHelpLinkLabel_Click);
			// 
			// RestoreWizard
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mFrame);
			this.Controls.Add(this.mTopPanel);
			this.Controls.Add(this.mButtonPanel);
			this.Name = "RestoreWizard";
			this.Load += new System.EventHandler(this.RestoreWizard_Load);
			this.mTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.mButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

		#region Branding
		/// <summary>
		/// The controls are created in InitializeComponent. As FixupButtons labels them, button1 is
		/// the Cancel/Back button and button3 is the Next/Restore/Done button.
		/// </summary>
		private Panel mButtonPanel;
		private Frame mFrame;
		private Button button1;
		private Button button3;
		private PictureBox pictureBox1;
		private Panel mTopPanel;
		private PictureBox mCompanyLogo;
		private PictureBox mPoweredByGartelixPic;
		private LinkLabel mHelpLinkLabel;

		/// <summary>
		/// Applies branding images, names and button styles. The product and restore-app names
		/// stored here are later formatted into the message that Load shows when it cannot reach
		/// the service.
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;

			// Set the fonts (always do this FIRST)
			branding.SetFont(this);
			branding.SetWindowName(this, Branding.NameType.RestoreApp);
			branding.SetWindowIcon(this, Branding.IconType.Application);
			branding.SetWindowBackground(this, Branding.ImageType.Background);
			branding.SetImage(mTopPanel, Branding.ImageType.TransparentTopBar);
			branding.SetAppLogo(mCompanyLogo);
			branding.SetImage(mPoweredByGartelixPic, Branding.ImageType.PoweredByLogo);
			branding.SetButton(button1);
			branding.SetButton(button3);

			mProductName = branding.GetName(Branding.NameType.Product);
			mRestoreApp = branding.GetName(Branding.NameType.RestoreApp);
			Color help = branding.GetColor(Branding.ColorType.RestoreHelpLink);
			// When branding supplies no help-link color, the color set by the designer resources
			// stays in place.
			if (help != Color.Empty)
			{
				mHelpLinkLabel.LinkColor = help;
			}
		}
		#endregion

		/// <summary>
		/// Registers remoting and then attaches to the engine. If attaching fails, a message is
		/// shown and the method returns, so the form stays open with no page shown, and
		/// FixupButtons, which returns early on a null current page, leaves the button labels
		/// unchanged.
		/// </summary>
		private void RestoreWizard_Load(object sender, System.EventArgs e)
		{
			// Skips background erasing and paints everything in WM_PAINT through a double buffer.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			resources = new ResourceManager("Restore.FormStrings", Assembly.GetExecutingAssembly());
			InitializeRemoting();

			string controllerUrl = ConfigurationManager.AppSettings["Gartelix.Client.GartelixEngineUrl"];

			if (!AttachToRemoteController(controllerUrl) ) 
			{
				MessageBox.Show(this, String.Format(resources.GetString("ServiceNotRunning.Text"), mProductName, mRestoreApp) , String.Format (resources.GetString("ServiceNotRunningCaption.Text"), mProductName));
				return;
			}

			mFrame.GoHome();
			FixupButtons();
		}

		/// <summary>
		/// Does nothing in design mode. Registers one IPC channel that can both call out (client
		/// provider) and receive calls (server provider) on a named port. Channel registration is
		/// process-wide, so registering a second channel with the same name throws.
		/// </summary>
		private void InitializeRemoting()
		{
			if (!DesignMode) 
			{
				BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
				// Full lets incoming calls deserialize any serializable type, including object
				// references passed back for callbacks. The Low level would reject these.
				serverProvider.TypeFilterLevel = TypeFilterLevel.Full;		//gotta give it the green light to remote full on
				BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

				System.Collections.IDictionary properties = new System.Collections.Hashtable();
				// The channel name and the IPC port name are set to the same string. The port name
				// is the one callers connect to.
				properties["name"] = "BriroZo";		//name of port
				properties["portName"] = "BriroZo";	//name of port

				//Create a IpcChannel with a well-known port name, giving the backup service (Local System), which calls back into it, right to this shared-memory IPC port
				SecurityIdentifier sidService = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
				// Translating the SID yields the localized account name, for example NT
				// AUTHORITY\SYSTEM on an English system. Translate throws if the SID cannot be
				// mapped.
				string s_serviceAccountName = sidService.Translate(typeof(NTAccount)).ToString();
				properties["authorizedGroup"] = s_serviceAccountName;
				// Lets the named port be opened without claiming exclusive ownership of it.
				properties["exclusiveAddressUse"] = false;

				DBG.INFO("RestoreWizard::InitializeRemoting() - Remoting channel/port name = " + properties["name"].ToString() + ", Account name = " + s_serviceAccountName);

				IpcChannel chan = new IpcChannel(properties, clientProvider, serverProvider);
				ChannelServices.RegisterChannel(chan, false);
			}
		}

		/// <summary>
		/// The proxy is obtained outside the try block, so a failure in the factory goes back to
		/// Load. The status call is the first real contact with the engine, and any exception from
		/// it is logged and reported as false.
		/// </summary>
		private bool AttachToRemoteController (string controllerURL) {
			mEngineController = ProxyEngineControllerFactory.Instance.GetEngineController(controllerURL);

			try 
			{
				// The mask keeps the low seven bits, and a result of 1 counts as failure. For
				// example, status 129 masks to 1 and returns false, while 130 masks to 2 and
				// returns true.
				int state = (int)mEngineController.GetStatus() & 127;

				if (state == 1)
					return false;

			} 
			catch (Exception e)
			{
				DBG.ERROR ("### RestoreWizard::AttachToRemoteController() - " + e.ToString ());
				return false;
			}

			return true;
		}

		#region Accessors

		/// <summary>
		/// Returns whatever AttachToRemoteController stored, which is null before Load has run.
		/// </summary>
		public IEngineController EngineController
		{
			get {
				return mEngineController;
			}
		}

		/// <summary>
		/// The getter swallows every exception, including its own ObjectDisposedException, and
		/// returns null. The setter lets that exception escape. After disposal, comparing
		/// CurrentPage with HomePage therefore compares against null.
		/// </summary>
		public Page HomePage
		{
			get {
				Page homePage = null;
				try {
					if (IsDisposed)
						throw new ObjectDisposedException(this.ToString());

					homePage = mFrame.HomePage;
				}
				catch (Exception) {
					homePage = null;
				}
				return homePage;
			}
			set {
				if (IsDisposed)
					throw new ObjectDisposedException(this.ToString());

				mFrame.HomePage = value;
			}
		}
		#endregion

		#region Navigation

		/// <summary>
		/// Does nothing without a current page. The left button reads Cancel on the home page and
		/// Back elsewhere. The right button ends up as Done on a last page and Restore otherwise.
		/// RestoreComplete overrides both labels, so a middle page reads Back/Restore and
		/// RestoreComplete reads BackToRestore/Exit.
		/// </summary>
		private void FixupButtons()
		{
			if ( mFrame.CurrentPage == null ) 
			{
				return;
			}

			if ( mFrame.CurrentPage == HomePage ) {
				button1.Text = resources.GetString("button1Cancel.Text", ci);
				button3.Text = resources.GetString("button3Next.Text", ci);
			} else {
				button1.Text = resources.GetString("button1Back.Text", ci);
				button3.Text = resources.GetString("button3Next.Text", ci);
			}

			if ( mFrame.CurrentPage.IsLastPage ) {
				button3.Text = resources.GetString("button3Done.Text", ci);
			} else {
				button3.Text = resources.GetString("button3Restore.Text", ci);
			}

			//Last page is so special we'll just hardcode...
			if ( mFrame.CurrentPage.GetType() == typeof(RestoreComplete) ) {
				button1.Text = resources.GetString("button1BackToRestore.Text", ci);
				button3.Text = resources.GetString("button3Exit.Text", ci);
			}
		}
		#endregion

		#region Main App Code

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for COM-based features such as the
		/// clipboard and drag and drop.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
			// A local manager is needed because Main is static and runs before any form exists.
			ResourceManager resources = new ResourceManager("Restore.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

			//Find the current file name and add the ".log" extension
			string logFileName = IO.Path.GetFileName(Application.ExecutablePath) + ".log";
			// The log is named after the executable, so Restore.exe writes Restore.exe.log.
			DBG.AddListener(logFileName);
			DBG.PrintHeader = true;	//"build" line

			// Get the title of the app
			string productName = IO.Path.GetFileName(IO.Path.GetDirectoryName(Application.ExecutablePath)) + " Restore";
			try {
				productName = Branding.Instance.GetName(Branding.NameType.RestoreApp);
			} catch {
			}

			try
			{
				// A missing or unknown CurrentUICulture setting throws here. Main then logs it,
				// shows a launch error that names the config file, and exits before the exception
				// handlers are installed.
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			}
			catch ( Exception Exc )
			{
				DBG.ERROR("### RestoreWizard::Main() - Error reading .config file - " + Exc.ToString());
				MessageBox.Show(String.Format(resources.GetString("LaunchErrorMsg.Text"), productName)+ "  (BriroZo.exe.config)", String.Format(resources.GetString("LaunchErrorCaption.Text"), productName), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// UnhandledException sees exceptions on any thread. ThreadException catches those
			// escaping UI event handlers inside Application.Run and keeps them from reaching the
			// default dialog.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			try 
			{
				// Next make sure we're running on NT4sp6 or greater 
				// This is basically a waste since <supportedOS> in the app manifest will cause the app to refuse to run on 9X, but I'm putting a nice-looking alert in just in case
				bool bIsSupportedOS = Win32Native.IsSupportedOS();
				if (!bIsSupportedOS)
				{
					// Missing Support
					MessageBox.Show(String.Format(resources.GetString("UnsupportedOperatingSystemMsg.Text"), productName), resources.GetString("UnsupportedOperatingSystemCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// Enable single instance per user
				// This will fail with an ApplicationException if another user is running an instance
				try 
				{
					// Disposing the guard at the end of the using block, after Application.Run
					// returns, keeps it held for the whole lifetime of the wizard.
					using (SingleInstance singleInstance = new SingleInstance("Galvilix.BMU.Tools.Restore"))
					{
						// go ahead and set up our single instance tracking so we can later determine if another instance in this session is already running
						if (singleInstance.IsSingleInstance) 
						{
							ArgumentsParser parser = new ArgumentsParser(Args);
							// Visual styles are enabled only on NT 5.1 or later: 5.0 fails the
							// minor-version test, 5.1 passes, and any 6.x passes.
							if ((System.Environment.OSVersion.Platform == PlatformID.Win32NT) && ((System.Environment.OSVersion.Version.Major > 5) || ((System.Environment.OSVersion.Version.Major == 5) && (System.Environment.OSVersion.Version.Minor > 0)))) 
							{
								Application.EnableVisualStyles();
							}
							RestoreWizard restoreWizard = new RestoreWizard(parser);
							Application.Run(restoreWizard);
						}
						else 
						{
							DBG.WARNING ("*** RestoreWizard::Main() - Another instance of the Restore Wizard is already running.");
							// FindWindow searches by the exact title "RestoreWizard" and returns a
							// nonzero handle on a match. A match is treated as an instance in this
							// session and raised; no match is treated as an instance in another
							// user session.
							if (User32.FindWindow (null, "RestoreWizard") > 0)
							{
								// There was an existing instance of explorer, so focus that instance
								DBG.WARNING ("*** RestoreWizard::Main() - RestoreWizard window found in current session. Exiting.");
								singleInstance.RaiseOtherProcess();
							}
							else
							{
								// There isn't a user session window, so some other user session is open
								DBG.ERROR ("### RestoreWizard::Main() - Unable to acquire single-instance mutex. There is another instance running in a different user session.");
								MessageBox.Show(String.Format(resources.GetString("SingleInstanceMsg.Text"), productName), String.Format(resources.GetString("SingleInstanceCaption.Text"), productName));
							}
						}
					}
				}
				catch (ApplicationException) 
				{
					// There is probably another instance in another user session, focus that instance
					DBG.ERROR ("### RestoreWizard::Main() - Unable to acquire single-instance mutex. There is another instance running in a different user session.");
					MessageBox.Show(String.Format(resources.GetString("SingleInstanceMsg.Text"), productName), String.Format(resources.GetString("SingleInstanceCaption.Text"), productName));
				}

				catch (Exception Exc)
				{
					DBG.ERROR("### RestoreWizard::Main() - Exception creating SingleInstance, launching app - " + Exc.ToString());
					MessageBox.Show(String.Format(resources.GetString("LaunchErrorMsg.Text"), productName), String.Format(resources.GetString("LaunchErrorCaption.Text"), productName), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception exc)
			{
				try {
					DBG.ERROR ("### RestoreWizard::Main() - Error launching app " + exc.ToString());
				}
				catch {  }
				MessageBox.Show(String.Format(resources.GetString("LaunchErrorMsg.Text"), productName), String.Format (resources.GetString("LaunchErrorCaption.Text"), productName), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Logs every exception. ExternalException (including its COM and Win32 subclasses),
		/// ArithmeticException and ObjectDisposedException are then ignored and the app keeps
		/// running. For any other exception a report is built, each attachment in its own try so
		/// one failure does not drop the others, and the app exits whether or not the report was
		/// sent.
		/// </summary>
		private static void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
		{
			DBG.ERROR("### RestoreWizard::Application_ThreadException() - " + e.Exception.ToString());

			// Don't report some specific types of common bugs
			if (e.Exception is System.Runtime.InteropServices.ExternalException)
			{
				DBG.INFO ("RestoreWizard::Application_ThreadException() - Ignoring System.Runtime.InteropServices.ExternalException");
				return;
			}

			// Don't report some specific types of common bugs
			if (e.Exception is System.ArithmeticException)
			{
				DBG.INFO ("RestoreWizard::Application_ThreadException() - Arithmetic exception: spyware installed?");
				return;
			}

			// Don't report some specific types of common bugs
			if (e.Exception is System.ObjectDisposedException)
			{
				DBG.INFO ("RestoreWizard::Application_ThreadException() - ObjectDisposed exception: Trying to access a non-existent item");
				return;
			}

			ErrorReportForm form = null;
			try 
			{
				form = new ErrorReportForm(e.Exception);

				//Add the logs
				try
				{
					//add instance xml files
					int i;
					DBG.INFO ("RestoreWizard::Application_threadException() - Looking for instances in " + ConfigManager.Instance.InstanceDir);
					// Collects XML files from all subfolders and labels each one by its name
					// without extension, so a file named a.xml becomes "Instance a".
					string[] fileEntries = IO.Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", IO.SearchOption.AllDirectories);
					for (i=0; i<fileEntries.Length; i++)
					{
						string fileName = fileEntries[i];
						using (IO.StreamReader sr = new IO.StreamReader(fileName))
						{
							form.AddInfo("Instance " + IO.Path.GetFileNameWithoutExtension (fileName), sr.ReadToEnd());
						}
					}
				}
				catch (Exception e2)
				{
					DBG.ERROR("### RestoreWizard::Application_ThreadException() - Error getting/reading instance xml files - " + e2.ToString());
				}

				//Add the backup rules
				try
				{
					using (IO.StreamReader sr3 = new IO.StreamReader(ProcessingRulesManager.PathToRules))
					{
						form.AddInfo("Processing Rules", sr3.ReadToEnd());
					}
				}
				catch (Exception e3)
				{
					DBG.ERROR("### RestoreWizard::Application_ThreadException() - Error getting backup rules - " + e3.ToString());
				}

				//Add the log file (may be locked exclusive; copy to temp first, then open it)
				try
				{
					// GetTempFileName already creates an empty file, which is why Copy is called
					// with overwrite set to true.
					string tempPath = IO.Path.GetTempFileName();
					// CurrentLogFileName picks the rolling log name for the current time. Both
					// logs share one try block, so if the first copy fails the second log is never
					// added.
					IO.File.Copy(IO.Path.Combine(ConfigManager.Instance.AppDataPath("logs"), RollingTextWriterTraceListener.CurrentLogFileName("GartelixBackup.exe.log", DateTime.Now)), tempPath, true);
					using (IO.StreamReader sr2 = new IO.StreamReader(tempPath))
					{
						form.AddInfo("GartelixBackup Log", sr2.ReadToEnd());
					}
					tempPath = IO.Path.GetTempFileName();
					IO.File.Copy(IO.Path.Combine(ConfigManager.Instance.AppDataPath("logs"), RollingTextWriterTraceListener.CurrentLogFileName("BriroZo.exe.log", DateTime.Now)), tempPath, true);
					using (IO.StreamReader sr2 = new IO.StreamReader(tempPath))
					{
						form.AddInfo("BriroZo Log", sr2.ReadToEnd());
					}
				}
				catch (Exception e3)
				{
					DBG.ERROR("### RestoreWizard::Application_ThreadException() - Error getting logs - " + e3.ToString());
				}

				//Show the send dialog
				DialogResult dlgResult = form.ShowDialog(null);
				// Submits only when the user confirms with OK, showing a wait cursor while it
				// runs. If Submit throws, the outer catch logs the failure.
				if (dlgResult == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;
					form.Report.Submit();
					Cursor.Current = Cursors.Default;
				}
			}
			catch
			{
				DBG.ERROR ("### RestoreWizard::Application_ThreadException() - Unable to send error report");
			}
			finally
			{
				form = null;
			}
			DBG.INFO("RestoreWizard::Application_ThreadException() - Exiting Restore app");
			// Ends the message loop, so the wizard closes after any reported error.
			Application.Exit();
		}

		/// <summary>
		/// Follows the same report flow as Application_ThreadException, with these differences: it
		/// also ignores ThreadAbortException and IOException, it does not ignore ExternalException,
		/// and it never calls Application.Exit. If ExceptionObject is not an Exception, the cast
		/// throws, and the outer catch logs that no report could be sent.
		/// </summary>
		private static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
		{
			DBG.ERROR("### RestoreWizard::CurrentDomain_UnhandledException() - " + e.ExceptionObject.ToString());

			// Don't report some specific types of common bugs

			if (e.ExceptionObject is System.Threading.ThreadAbortException)
			{
				DBG.INFO ("RestoreWizard::CurrentDomain_UnhandledException() - A thread is aborting: " + e.ExceptionObject.ToString ());
				return;
			}

			if (e.ExceptionObject is System.ArithmeticException)
			{
				DBG.INFO ("RestoreWizard::CurrentDomain_UnhandledException() - ArithmeticException: spyware installed?");
				return;
			}

			if (e.ExceptionObject is System.IO.IOException)
			{
				DBG.INFO ("RestoreWizard::CurrentDomain_UnhandledException() - IOException: " + e.ExceptionObject.ToString ());
				return;
			}

			if (e.ExceptionObject is System.ObjectDisposedException)
			{
				DBG.INFO ("RestoreWizard::CurrentDomain_UnhandledException() - ObjectDisposed exception: Trying to access a non-existent item");
				return;
			}

			ErrorReportForm form = null;
			try 
			{
				form = new ErrorReportForm((Exception)e.ExceptionObject);

				//Add the logs
				try
				{
					//add instance xml files
					int i;
					DBG.INFO ("RestoreWizard::CurrentDomain_UnhandledException() - Looking for instances in " + ConfigManager.Instance.InstanceDir);
					string[] fileEntries = IO.Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", IO.SearchOption.AllDirectories);
					for (i=0; i<fileEntries.Length; i++)
					{
						string fileName = fileEntries[i];
						using (IO.StreamReader sr = new IO.StreamReader(fileName))
						{
							form.AddInfo("Instance " + IO.Path.GetFileNameWithoutExtension (fileName), sr.ReadToEnd());
						}
					}
				}
				catch (Exception e2)
				{
					// Here a failure to read the instance files is logged as a warning, not an
					// error.
					DBG.WARNING("*** RestoreWizard::CurrentDomain_UnhandledException() - Error getting/reading instance xml files - " + e2.ToString());
				}

				//Add the backup rules
				try
				{
					using (IO.StreamReader sr3 = new IO.StreamReader(ProcessingRulesManager.PathToRules))
					{
						form.AddInfo("Processing Rules", sr3.ReadToEnd());
					}
				}
				catch (Exception e3)
				{
					DBG.ERROR("### RestoreWizard::CurrentDomain_UnhandledException() - Error getting backup rules - " + e3.ToString());
				}

				//Add the log file (may be locked exclusive; copy to temp first, then open it)
				try
				{
					string tempPath = IO.Path.GetTempFileName();
					IO.File.Copy(IO.Path.Combine(ConfigManager.Instance.AppDataPath("logs"), RollingTextWriterTraceListener.CurrentLogFileName("GartelixBackup.exe.log", DateTime.Now)), tempPath, true);
					using (IO.StreamReader sr2 = new IO.StreamReader(tempPath))
					{
						form.AddInfo("GartelixBackup Log", sr2.ReadToEnd());
					}
					tempPath = IO.Path.GetTempFileName();
					IO.File.Copy(IO.Path.Combine(ConfigManager.Instance.AppDataPath("logs"), RollingTextWriterTraceListener.CurrentLogFileName("BriroZo.exe.log", DateTime.Now)), tempPath, true);
					using (IO.StreamReader sr2 = new IO.StreamReader(tempPath))
					{
						form.AddInfo("BriroZo Log", sr2.ReadToEnd());
					}
				}
				catch (Exception e3)
				{
					DBG.ERROR("### RestoreWizard::CurrentDomain_UnhandledException() - Error getting logs - " + e3.ToString());
				}

				//Show the send dialog
				DialogResult dlgResult = form.ShowDialog(null);
				if (dlgResult == DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;
					form.Report.Submit();
					Cursor.Current = Cursors.Default;
				}
			}
			catch
			{
				DBG.ERROR ("### RestoreWizard::CurrentDomain_UnhandledException() - Unable to send error report");
			}
			finally
			{
				form = null;
			}
		}

		#endregion

		private void mHelpLinkLabel_Click(object sender, System.EventArgs e)
		{
			// Opens the help file found under the docs folder next to the config, at the
			// "RestoreBackup" topic.
			CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName()), "RestoreBackup");
		}

		/// <summary>
		/// Ignored when there is no page. On a last page the form closes; otherwise the page moves
		/// itself forward and the labels are refreshed.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			if ( mFrame.CurrentPage == null ) {
				return;
			}
			if ( mFrame.CurrentPage.IsLastPage ) {
				Close();
			} else {
				mFrame.CurrentPage.GoNextPage();
				FixupButtons();
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// With no page, or on the home page, the form closes. From RestoreComplete it jumps
			// straight home instead of stepping back one page.
			if ( (mFrame.CurrentPage == null) || (mFrame.CurrentPage == this.HomePage) ) {
				Close();
			} else if ( mFrame.CurrentPage.GetType() == typeof(RestoreComplete) ) {
				mFrame.GoHome();
				FixupButtons();
			} else {
				mFrame.GoBack();
				FixupButtons();
			}
		}

		/// <summary>
		/// Returns true when at least one .xml file exists anywhere under the instance folder.
		/// GetFiles throws if that folder is missing, and this method does not catch it.
		/// </summary>
		private bool AnyExistingConfiguration()
		{
			bool bReturn = false;

			string[] fileEntries = System.IO.Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", System.IO.SearchOption.AllDirectories);
			if (fileEntries.Length > 0)
			{
				bReturn = true;
			}
			return bReturn;
		}

	}
}
