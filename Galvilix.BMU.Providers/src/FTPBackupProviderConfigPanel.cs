/*
 * Lets a user enter an FTP server, folder, login and version options for a backup rule, and moves
 * those values between the form, a Settings file and the static methods of FTPBackupProvider.
 * Initialize fills the controls from the ProviderSettings section. ValidateSettings checks the
 * input and may contact the server so the user can pick an existing backup set to restore.
 * SerializeSettings writes the controls into a temporary copy of the settings file.
 * CommitConfiguration hands that section to the provider as a key/value table. The fields
 * mUserName and mJobName carry state from one call to the next.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Configuration;
using System.Threading;
using System.Globalization;
using System.Reflection;

using DevComponents.DotNetBar;
using Microsoft.Samples.DPAPI;
using XMLSettings;

using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	///		User interface for the FTPBackupProvider
	/// </summary>
	public class FTPBackupProviderConfigPanel : System.Windows.Forms.UserControl, IProviderConfigPanel
	{

		// member variables
		private int						mPort = 21;
		/// <summary>
		/// Filled from the user name box during validation. Every server call uses this field, not
		/// the box text.
		/// </summary>
		private string					mUserName;
		/// <summary>
		/// The name of the backup set on the server. It is read from usermachine in Initialize and
		/// replaced by the set picked in ValidateSettings, or else by the instance name. It is
		/// saved back as usermachine and as provider_instance_name.
		/// </summary>
		private string					mJobName = string.Empty;
		/// <summary>
		/// The settings given to Initialize. Its XML file is the source that SerializeSettings
		/// copies, and null means it starts from a new file.
		/// </summary>
		private Settings				mInitialSettings;
		private Label					mServerURLLabel;
		private Label label5;
		private TextBox mPasswordTextBox;
		private Label label6;
		private TextBox mServerTextBox;
		private TextBox mUserNameTextBox;
		private TextBox mDirectoryTextBox;
		private Label label1;
		/// <summary>
		/// Holds the localized message strings from FormStrings. The ResourceManager inside
		/// InitializeComponent is a separate local that reads the panel's layout resources.
		/// </summary>
		private ResourceManager			resources;
		/// <summary>
		/// The culture comes from the CurrentCulture app setting. If that key is missing, the
		/// CultureInfo constructor throws and the panel cannot be created.
		/// </summary>
		private CultureInfo ci = new CultureInfo(
			ConfigurationSettings.AppSettings["CurrentCulture"], false);
		/// <summary>
		/// Hidden together with mOptionsPanel by HideOptionsPanel.
		/// </summary>
		private Label mOptionalLabel;
		private CheckBox mNumVersionsCheckBox;
		private CheckBox mEncryptionCheckBox;
		private PanelEx mOptionsPanel;
		/// <summary>
		/// Shows the count of kept versions, one lower than the stored revisions value.
		/// </summary>
		private TextBox mVersionCountTextBox;
		/// <summary>
		/// label3 and label4 are enabled and disabled together with the count box by the versioning
		/// checkbox handler.
		/// </summary>
		private Label label3;
		private Label label4;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;	// base from Component

		#region Setup

		/// <summary>
		/// Loads FormStrings, applies the configured UI culture, builds the controls, then turns
		/// versioning on. Initialize may later replace that checked state with the stored one.
		/// </summary>
		public FTPBackupProviderConfigPanel() 
		{
			resources = new ResourceManager(
				"Galvilix.BMU.Providers.FormStrings", Assembly.GetExecutingAssembly());
			// Set before InitializeComponent so the designer resources and ResourceManager lookups
			// load the configured culture.
			Thread.CurrentThread.CurrentUICulture = ci;

			// Required designer code
			InitializeComponent();

			// always start with versioning on
			this.mNumVersionsCheckBox.Checked = true;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed guard stops components from being disposed twice, but base.Dispose
			// still runs on every call.
			if( !IsDisposed )
			{
				if( disposing )
				{
					if( components != null ) 
						components.Dispose();
				}
			}
	
			// Exceptions from base disposal are logged, not passed on.
			try
			{
				base.Dispose( disposing );
			}
			catch( Exception e )
			{
				DBG.ERROR(e.ToString());
			}
		}
		#endregion

		#region IProviderConfigPanel Members

		/// <summary>
		/// Initializes controls based on current settings
		/// </summary>
		/// <param name="settings">Settings object with initial settings</param>
		/// <param name="creating">true if we're creating a new rule</param>
		public void Initialize(Settings settings, bool creating, string driveLetter)
		{
			// Initialize, ValidateSettings, SerializeSettings, CommitConfiguration,
			// ValidateConfiguration and GetSpaceInformation all throw once the panel is disposed.
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// Stored even when null, because SerializeSettings checks it to choose between a new
			// file and a copy.
			mInitialSettings = settings;
			if( settings != null )
			{
				// When a key is missing, the default given here applies. The folder falls back to
				// Gartelix, and the other text boxes get empty text.
				mJobName				= settings.GetSettingStr("ProviderSettings", "usermachine", string.Empty);
				mServerTextBox.Text		= settings.GetSettingStr("ProviderSettings", "host", string.Empty);
				mDirectoryTextBox.Text	= settings.GetSettingStr("ProviderSettings", "dir", "Gartelix");
				mUserNameTextBox.Text	= settings.GetSettingStr("ProviderSettings", "user", string.Empty);
				string storedPassword	= settings.GetSettingStr("ProviderSettings", "password", string.Empty);
				string password			= string.Empty;
				try
				{					
					// UnprotectData returning null means the stored value was not encrypted. A
					// value over 20 characters is then dropped as unreadable, and a shorter one is
					// kept as a plain password from the old store. If an exception is thrown, the
					// box is left empty.
					if (storedPassword.Length > 0)
						password = DataProtection.UnprotectData(storedPassword);

					// Value from old settings store will not be encrypted - transition to new storage format
					if (password == null)
						if (storedPassword.Length > 20)
							password = string.Empty;
						else
							password = storedPassword;
				}
				catch (Exception ex)
				{
					DBG.WARNING(ex.ToString());
				}
				// An empty string here also covers a stored password that was empty.
				mPasswordTextBox.Text = password;

				mNumVersionsCheckBox.Enabled = true;

				// "secure" defaults to true when it is missing.
				if (System.Convert.ToBoolean(settings.GetSettingStr("ProviderSettings", "secure", bool.TrueString)))
					mEncryptionCheckBox.Checked = true;
				else
					mEncryptionCheckBox.Checked = false;

				// ver#s
				mNumVersionsCheckBox.Checked = System.Convert.ToBoolean(settings.GetSettingStr(
					"ProviderSettings", "revisions_enabled", bool.TrueString));
				// The default passes "3" as a format string with unused arguments, so it comes
				// back as "3". Stored text that is not numeric makes the Convert.ToInt32 below
				// throw, and Initialize then stops before the build-type and creating checks.
				mVersionCountTextBox.Text = settings.GetSettingStr("ProviderSettings", 
					"revisions", string.Format("3", "n", ci));

				// mVersionCountTextBox is *always* greater than what we "say" to the user
				// duh! if we write n+1 to settings...
				int ver = System.Convert.ToInt32(this.mVersionCountTextBox.Text);
				// The "revisions" setting holds one more than the count the user sees, and
				// SerializeSettings adds the one back. A stored 4 shows as 3; with no stored value
				// the default "3" shows as 2.
				ver--;
				this.mVersionCountTextBox.Text = ver.ToString();
			}

			// hide or show the encryption checkbox
			string build = VersionInfo.GetBuildType ();
			// The checkbox is hidden only for this build type with the zh-CN culture. Its Checked
			// value is still saved as "secure".
			if (build == "dalvetia")
			{
				// Read again from the app settings instead of from ci. The comparison is exact, so
				// other casings of zh-CN leave the checkbox visible.
				string culturePref = ConfigurationSettings.AppSettings["CurrentCulture"];
				if (culturePref=="zh-CN")
				{
					// no encryption checkbox on the zh-CN build of this build type
					mEncryptionCheckBox.Visible = false;
				}
			}

			// When editing an existing rule, can't modify these settings
			if (!creating)
			{
				// When editing, the server, user, folder and encryption choice stay fixed, while
				// the password and version options stay editable.
				mServerTextBox.Enabled		= false;
				mUserNameTextBox.Enabled	= false;
				mDirectoryTextBox.Enabled	= false;
				mEncryptionCheckBox.Enabled	= false;
			}
		}

		/// <summary>
		/// Returns a Settings object filled with configuration information for this provider
		/// </summary>
		/// <returns>Settings object</returns>
		public Settings SerializeSettings()
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// GetTempFileName creates an empty file with a unique name in the temp folder.
			string tempFileName = Path.GetTempFileName();

			// With no starting settings, the empty file GetTempFileName made is deleted so
			// Settings starts without a file. Otherwise the current file is copied so the original
			// stays unchanged until the caller commits.
			if (mInitialSettings == null)
			{
				// if file existed, GetTempFileName() would have created it, delete it
				File.Delete(tempFileName);
			}
			else
			{
				// Make a copy to modify
				File.Copy(mInitialSettings.XMLFileName, tempFileName, true);
			}

			// From here on every save goes to the temp path, so the file behind mInitialSettings
			// is not written by this method.
			Settings settings = new Settings("", tempFileName);
			StringBuilder usrMach = new StringBuilder();
			usrMach.AppendFormat("{0}.{1}", Environment.UserName, Environment.MachineName);

			settings.SaveSettingStr("ProviderSettings", "host", mServerTextBox.Text);
			// mPort is not assigned anywhere in this class, so 21 is always saved.
			settings.SaveSettingInt("ProviderSettings", "port", mPort);
			settings.SaveSettingStr("ProviderSettings", "dir", mDirectoryTextBox.Text);
			settings.SaveSettingStr("ProviderSettings", "usermachine", mJobName);
			// mUserName is only set in ValidateSettings, so ValidateSettings must run first or a
			// null user is saved. IsV1Job and IsPasswordValid depend on it in the same way.
			settings.SaveSettingStr("ProviderSettings", "user", mUserName);

			// Encrypted here and read back by UnprotectData in Initialize, which clears values it
			// cannot read, so both sides must use a matching scheme.
			string storedPassword = DataProtection.ProtectData(mPasswordTextBox.Text, "Galvilix.BMU.Providers.FTPBackupProvider", 5);
			// Only the encrypted form is written to the file, never the text from the box.
			settings.SaveSettingStr("ProviderSettings", "password", storedPassword);

			// ver#s
			settings.SaveSettingStr("ProviderSettings", "revisions_enabled", 
				mNumVersionsCheckBox.Checked.ToString());

			// Adds back the one taken off in Initialize, so 3 typed here is stored as 4.
			// ValidateSettings has already rejected counts below 1, so the stored value is at
			// least 2.
			settings.SaveSettingInt("ProviderSettings", "revisions", 
				System.Convert.ToInt32(string.Format(mVersionCountTextBox.Text, "n", ci))+1);

			// Saved as "True" or "False", the form that Convert.ToBoolean reads back in
			// Initialize.
			settings.SaveSettingStr("ProviderSettings", "secure", this.mEncryptionCheckBox.Checked.ToString());

			// The caller gets a Settings object bound to the temp file and decides whether to keep
			// it.
			return settings;
		}

		/// <summary>
		/// Validates user input before moving to next config panel
		/// </summary>
		/// <returns>True if validated</returns>
		public bool ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// The UI culture and resource manager are set again on every call before any message
			// is shown.
			Thread.CurrentThread.CurrentUICulture = ci;
			// Rebuilt on each call so that message lookups follow the culture just set on this
			// thread.
			resources = new ResourceManager(
				"Galvilix.BMU.Providers.FormStrings", Assembly.GetExecutingAssembly());

			try
			{
				// ruleConfig must hold a RuleTask under "task". A missing key gives null, the
				// unboxing cast throws, and the generic error message is shown.
				RuleTask task = (RuleTask) ruleConfig["task"];

				// A Share task skips the server, folder and user checks. It still needs a password
				// and a valid version count, and it returns before any server lookup.
				if (task != RuleTask.Share)
				{
					// The checks run in this order: server, folder, user name. The first empty
					// field gets its message, is selected and focused, and makes the method return
					// false, so the user fixes one field at a time.
					if (this.mServerTextBox.Text.Length < 1)
					{
						MessageBox.Show(resources.GetString("ServerTextBox.Text", ci), resources.GetString("ServerErrorWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
						mServerTextBox.SelectAll();
						mServerTextBox.Focus();
						return false;
					}

					if (this.mDirectoryTextBox.Text.Length < 1)
					{
						MessageBox.Show(resources.GetString("DirectoryTextBox.Text", ci), resources.GetString("DirectoryErrorWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
						mDirectoryTextBox.SelectAll();
						mDirectoryTextBox.Focus();
						return false;
					}

					if (this.mUserNameTextBox.Text.Length < 1)
					{
						MessageBox.Show(resources.GetString("UserNameTextBox.Text", ci), resources.GetString("UserNameErrorWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
						mUserNameTextBox.SelectAll();
						mUserNameTextBox.Focus();
						return false;
					}
					mUserName = mUserNameTextBox.Text;
				}
				else
				{
					// A Share task still copies the user name, even an empty one, because later
					// calls read mUserName.
					mUserName = mUserNameTextBox.Text;
				}

				// A password is required for every task, Share included.
				if (this.mPasswordTextBox.Text.Length < 1)
				{
					MessageBox.Show(resources.GetString("PasswordTextBox.Text", ci), resources.GetString("PasswordErrorWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
					mPasswordTextBox.SelectAll();
					mPasswordTextBox.Focus();
					return false;
				}
			
				// validate # versions
				bool bCorrect = true;
				int versionCount;
				try
				{
					// The text is used as the format string. Text without braces comes back
					// unchanged, and text with a brace throws, which counts as invalid here.
					versionCount = System.Convert.ToInt32(string.Format(
						this.mVersionCountTextBox.Text, "n", ci));
					// Zero and negative counts are rejected. Text that is not numeric throws
					// instead, and the catch below handles it the same way.
					if (versionCount < 1)
						bCorrect=false;
				}
				catch (Exception)
				{
					bCorrect = false;
				}

				if (!bCorrect)
				{
					MessageBox.Show(resources.GetString("InvalidVersions.Text", ci), resources.GetString("InvalidVersionsWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
					// After an invalid entry, the box is reset to the lowest allowed count.
					mVersionCountTextBox.Text = string.Format("1", "n", ci);
					mVersionCountTextBox.SelectAll();
					mVersionCountTextBox.Focus();
					return false;
				}

				// If just sharing an FTPBackupProvider rule...
				if (task == RuleTask.Share)
					return true;

				// From here on the server is contacted. The finally block restores the cursor on
				// every exit.
				Cursor.Current = Cursors.WaitCursor;

				// Lists the backup sets in the server folder. Exceptions from this and the later
				// server calls reach the catch blocks at the end, and each one shows a message and
				// returns false.
				JobInfo[] resultJobs = FTPBackupProvider.GetExistingJobList(
					mServerTextBox.Text, mPort, mUserName, mPasswordTextBox.Text, mDirectoryTextBox.Text);

				ArrayList resultJobList = new ArrayList(resultJobs);
				// The locally configured backup rules, each read for its dest and usermachine
				// values.
				ArrayList activeSettings = BackupProviderBase.EnumExistingBackupSettings();

				// make sure the job chosen for restore is in fact not taken by an existing rule!
				bool existingSameDest = false;
				try
				{
					foreach (Settings existingSettings in activeSettings)
					{
						// The rule's dest value is compared with the folder text typed here. A
						// missing dest gives null, which never matches non-empty text.
						string tgtDir = existingSettings.GetSettingStr("ProviderSettings", "dest", null);
						// A backup set already used by a rule with the same destination is removed
						// from the choices, matched case-insensitively on its usermachine name.
						// existingSameDest records that such a rule exists.
						if (string.Compare(mDirectoryTextBox.Text, tgtDir, true) == 0)
						{
							// in theory there can onlt be 1 of these
							existingSameDest = true;

							string tgtMachine = existingSettings.GetSettingStr("ProviderSettings", "usermachine", null);
							// Walks backward so Remove does not shift the items still to be
							// visited.
							for (int i=resultJobList.Count-1; i>=0; i--)
							{
								JobInfo ji = resultJobList[i] as JobInfo;
								if (string.Compare(tgtMachine, ji.Name, true) == 0)
								{														
									resultJobList.Remove(ji);				
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// The remaining rules are skipped, and the list as filtered so far is offered.
					DBG.ERROR("ValidateSettings error: " + ex.ToString ());
				}

				// An empty list turns into a zero-length array, not null, so with no sets left the
				// code goes to the else-if branch below.
				resultJobs=(JobInfo[])resultJobList.ToArray(typeof(JobInfo));

				// Resets the cursor before the dialogs so they do not show the wait cursor.
				Cursor.Current = Cursors.Default;

				// When sets remain to offer, the user must pick one. Cancel, or OK with nothing
				// chosen, fails validation.
				if (resultJobs != null && resultJobs.Length > 0)
				{
					SelectStoreJobForm selJob = new SelectStoreJobForm(resultJobs, task);

					DialogResult dr = selJob.ShowDialog();
					if (dr == DialogResult.OK)
					{
						if (selJob.Job != null)
						{
							// Picking an existing set turns the task into a restore of that set,
							// whatever the user started with.
							ruleConfig["task"] = RuleTask.Restore;
							// The chosen set's name becomes the job name that SerializeSettings
							// later saves as usermachine.
							mJobName = selJob.Job.Name;

							// A false flag is rechecked with IsV1JobEncrypted before it is used.
							if (selJob.Job.IsEncrypted == false)
								selJob.Job.IsEncrypted = FTPBackupProvider.IsV1JobEncrypted(mServerTextBox.Text,mPort,mUserName, mPasswordTextBox.Text,mDirectoryTextBox.Text, selJob.Job.Name);

							// Only encrypted sets with an owner token are checked against this
							// install's product key. The token is a hash of the key, compared
							// case-insensitively.
							if (selJob.Job.IsEncrypted && selJob.Job.OwnerToken.Length > 0)
							{
								string currentPKey = ConfigManager.Instance.ProductKey;
								string currentTkn = string.Empty;
								// could be empty if user didn't enter a key
								if (currentPKey.Length > 0)
									currentTkn = Encryptor.HashFromString(currentPKey);

								// An empty product key gives an empty token, so it never matches
								// an encrypted set that has an owner token.
								if (string.Compare(selJob.Job.OwnerToken, currentTkn, true) != 0)
								{
									MessageBox.Show(resources.GetString("OwnershipException.Text", this.ci), resources.GetString("OwnershipExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
									return false;
								}
							}

							if (selJob.Job.IsEncrypted == true)
								mEncryptionCheckBox.Checked = true;
							else
								mEncryptionCheckBox.Checked = false;								

							// The encryption choice is fixed to match the chosen set.
							mEncryptionCheckBox.Enabled = false;

							StringBuilder settingsName = new StringBuilder();
							settingsName.AppendFormat("{0}_rules", (string) ruleConfig["provider_name"]);								

							// Fetches the processing rules stored with the chosen set on the
							// server. A null result means none were found.
							ProcessingRules existingRules = FTPBackupProvider.GetExistingProcessingRules(
								this.mServerTextBox.Text,
								this.mPort,
								this.mUserName,
								this.mPasswordTextBox.Text,
								this.mDirectoryTextBox.Text,
								selJob.Job.Name);

							// Rules found on the server replace any configured ones. Otherwise the
							// rules stored under "<provider_name>_rules" are used; a provider_name
							// of "FTP" gives the key "FTP_rules".
							if (existingRules != null)
							{
								ruleConfig[settingsName.ToString()] = existingRules;
								ruleConfig["configured_rules"] = existingRules;
							}
							else
							{
								ruleConfig["configured_rules"] = ruleConfig[settingsName.ToString()];
							}
						}
						else
						{
							DBG.ERROR("FTPBackupProviderConfigPanel: ValidateSettings - no JobInfo selected during reattach!");
							return false;
						}
					}
					else
					{
						// If they clicked Cancel
						return false;
					}
				}
				else if (resultJobs != null)
				{
					// do we have a messup?
					if (existingSameDest)
					{
						// yes, there is an exist. rule pointing to this same dir but machine and job names
						// won't match else we wouldnt be here. show user the confl. dlg and ask them if they
						// want to restore on 2nd machine
						SelectStoreJobForm selJob = new SelectStoreJobForm(resultJobs, task);
						// Here every set in the folder is already in use. The dialog is shown only
						// to tell the user, its result is ignored, and validation fails.
						DialogResult dr = selJob.ShowDialog();
						// could give them the option to configure a new rule but this would generally result in them copying
						// another rule and go on their way -> less complicated to just tell them here
						return false;
					}										
				}

				// With no reattached set and no name from settings, the job takes the instance
				// name.
				if (mJobName.Length == 0)
				{
					// The instance name is used unchanged. A null instanceName formats as an empty
					// string, which leaves the job name empty.
					StringBuilder jobName = new StringBuilder();				
					jobName.AppendFormat("{0}", instanceName);
					mJobName = jobName.ToString();
				}

				// Callers read the final job name from ruleConfig under provider_instance_name.
				ruleConfig["provider_instance_name"] = mJobName;
			} 
			catch (VersionMismatchException)
			{
				// The message places the folder text between two resource strings. These lookups
				// use the thread's UI culture set above, not an explicit ci.
				MessageBox.Show(string.Format(resources.GetString("VersionMismatchException1.Text"), mDirectoryTextBox.Text, resources.GetString("VersionMismatchException2.Text")), resources.GetString("VersionMismatchExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (OwnershipException)
			{
				MessageBox.Show(resources.GetString("OwnershipException.Text", this.ci), resources.GetString("OwnershipExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(resources.GetString("Exception.Text"), ex.Message), resources.GetString("ExceptionWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			return true;
		}
	
		/// <summary>
		/// Commits the configuration.  Occurs when user clicks "Finish" on last config screen.
		/// </summary>
		/// <returns>True on successful commit</returns>
		public bool CommitConfiguration(Settings settings, bool bCopyOneClick)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// Only the ConfigurationException path sets this to false, and that path rethrows, so
			// a normal return is true only after the provider commit has finished.
			bool retVal = true;

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				Hashtable ht = new Hashtable ();
				// Only the ProviderSettings section is passed on. A null settings argument throws
				// here and ends in the unknown-error message with a false result.
				string[,] s = settings.GetSettingAll("ProviderSettings");
				// GetSettingAll may return null, which leaves the table empty. Column 0 holds the
				// key and column 1 the value.
				if (s!=null)
				{
					// Each row is a key/value pair, for example host with the server name. A
					// repeated key keeps the last value because the indexer overwrites it.
					for(int i=0; i < s.GetLength(0); i ++)
						ht[s[i, 0]]=s[i, 1];
				}

				// The provider receives the flat table. Its login, no-response and configuration
				// exceptions are handled by the catch blocks below.
				FTPBackupProvider.CommitConfiguration(ht, false);

			}
			catch (LoginException ex)
			{
				MessageBox.Show(this, string.Format(resources.GetString("LoginException.Text"), ex.Message), resources.GetString("LoginExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (ServiceNotRespondingException)
			{
				MessageBox.Show(this, resources.GetString("ServiceNotRespondingException.Text", this.ci), resources.GetString("ServiceNotRespondingExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (Galvilix.Utility.ConfigurationException cfgex)
			{
				// The ownership message is shown only when the inner exception is an
				// OwnershipException. The exception is always rethrown to the caller.
				if (cfgex.InnerException is OwnershipException)					
					MessageBox.Show(resources.GetString("OwnershipException.Text", this.ci), resources.GetString("OwnershipExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				retVal = false;
				throw;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, string.Format(resources.GetString("UnknownError.Text"), ex.Message), resources.GetString("UnknownErrorWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			return retVal;
		}

		/// <summary>
		/// Validates the configuration, for the settings specified
		/// </summary>
		/// <param name="config">Settings object containing settings to validate</param>
		/// <returns>SpaceInfo object indicating if current provider is available with the
		/// provided configuration, as well as how much space is available on the destination</returns>
		public SpaceInfo ValidateConfiguration(Settings config)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// The provider's SpaceInfo is returned directly. The finally block still resets
				// the cursor after that value has been computed.
				return FTPBackupProvider.ValidateConfiguration(config);
			}
			catch (LoginException ex)
			{
				MessageBox.Show(this, string.Format(resources.GetString("LoginException.Text"), ex.Message), resources.GetString("LoginExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				// On failure the user sees a message and gets a Fail result with zero sizes
				// instead of an exception.
				return new SpaceInfo(ProviderDestinationStatus.Fail, false, 0, 0, 0);
			}
			catch (ServiceNotRespondingException)
			{
				MessageBox.Show(this, resources.GetString("ServiceNotRespondingException.Text", this.ci), resources.GetString("ServiceNotRespondingExceptionWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return new SpaceInfo(ProviderDestinationStatus.Fail, false, 0, 0, 0);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, string.Format(resources.GetString("UnknownError.Text"), ex.Message), resources.GetString("UnknownErrorWindowTitle.Text", this.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return new SpaceInfo(ProviderDestinationStatus.Fail, false, 0, 0, 0);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Returns the job name associated with this rule
		/// </summary>
		public string GetJobName()
		{
			return this.mJobName;
		}

		/// <summary>
		/// Sets the job name associated with this rule
		/// </summary>
		public void SetJobName(string name)
		{
			// A name set here survives ValidateSettings unless the user reattaches to a set,
			// because the instance-name fallback applies only to an empty name.
			this.mJobName = name;
		}

		/// <summary>
		/// Checks for existence of V1 manifest file in the root of the destination
		/// </summary>
		/// <returns>True on success</returns>
		public bool IsV1Job()
		{
			// Uses the box texts and mUserName as they are at call time, so it reflects edits made
			// after validation.
			return FTPBackupProvider.IsV1Job(this.mServerTextBox.Text,this.mPort,this.mUserName, this.mPasswordTextBox.Text,
				this.mDirectoryTextBox.Text, this.mJobName);
		}

		/// <summary>
		/// Checks if the password is valid
		/// </summary>
		/// <param name="jobPassword">Password of the backup job</param>
		public bool IsPasswordValid(string jobPassword)
		{
			// The FTP login password from the box and the backup job password are passed as
			// separate arguments.
			return FTPBackupProvider.IsPasswordValid(this.mServerTextBox.Text,
				this.mPort,this.mUserName, this.mPasswordTextBox.Text,this.mDirectoryTextBox.Text, this.mJobName, jobPassword);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FTPBackupProviderConfigPanel));
			this.mServerTextBox = new System.Windows.Forms.TextBox();
			this.mServerURLLabel = new System.Windows.Forms.Label();
			this.mUserNameTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.mDirectoryTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mOptionalLabel = new System.Windows.Forms.Label();
			this.mOptionsPanel = new DevComponents.DotNetBar.PanelEx();
			this.mVersionCountTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.mNumVersionsCheckBox = new System.Windows.Forms.CheckBox();
			this.mEncryptionCheckBox = new System.Windows.Forms.CheckBox();
			this.mOptionsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mServerTextBox
			// 
			this.mServerTextBox.AccessibleDescription = resources.GetString("mServerTextBox.AccessibleDescription");
			this.mServerTextBox.AccessibleName = resources.GetString("mServerTextBox.AccessibleName");
			this.mServerTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mServerTextBox.Anchor")));
			this.mServerTextBox.AutoSize = ((bool)(resources.GetObject("mServerTextBox.AutoSize")));
			this.mServerTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mServerTextBox.BackgroundImage")));
			this.mServerTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mServerTextBox.Dock")));
			this.mServerTextBox.Enabled = ((bool)(resources.GetObject("mServerTextBox.Enabled")));
			this.mServerTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mServerTextBox.Font")));
			this.mServerTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mServerTextBox.ImeMode")));
			this.mServerTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mServerTextBox.Location")));
			this.mServerTextBox.MaxLength = ((int)(resources.GetObject("mServerTextBox.MaxLength")));
			this.mServerTextBox.Multiline = ((bool)(resources.GetObject("mServerTextBox.Multiline")));
			this.mServerTextBox.Name = "mServerTextBox";
			this.mServerTextBox.PasswordChar = ((char)(resources.GetObject("mServerTextBox.PasswordChar")));
			this.mServerTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mServerTextBox.RightToLeft")));
			this.mServerTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mServerTextBox.ScrollBars")));
			this.mServerTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mServerTextBox.Size")));
			this.mServerTextBox.TabIndex = ((int)(resources.GetObject("mServerTextBox.TabIndex")));
			this.mServerTextBox.Text = resources.GetString("mServerTextBox.Text");
			this.mServerTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mServerTextBox.TextAlign")));
			this.mServerTextBox.Visible = ((bool)(resources.GetObject("mServerTextBox.Visible")));
			this.mServerTextBox.WordWrap = ((bool)(resources.GetObject("mServerTextBox.WordWrap")));
			// 
			// mServerURLLabel
			// 
			this.mServerURLLabel.AccessibleDescription = resources.GetString("mServerURLLabel.AccessibleDescription");
			this.mServerURLLabel.AccessibleName = resources.GetString("mServerURLLabel.AccessibleName");
			this.mServerURLLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mServerURLLabel.Anchor")));
			this.mServerURLLabel.AutoSize = ((bool)(resources.GetObject("mServerURLLabel.AutoSize")));
			this.mServerURLLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mServerURLLabel.Dock")));
			this.mServerURLLabel.Enabled = ((bool)(resources.GetObject("mServerURLLabel.Enabled")));
			this.mServerURLLabel.Font = ((System.Drawing.Font)(resources.GetObject("mServerURLLabel.Font")));
			this.mServerURLLabel.Image = ((System.Drawing.Image)(resources.GetObject("mServerURLLabel.Image")));
			this.mServerURLLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mServerURLLabel.ImageAlign")));
			this.mServerURLLabel.ImageIndex = ((int)(resources.GetObject("mServerURLLabel.ImageIndex")));
			this.mServerURLLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mServerURLLabel.ImeMode")));
			this.mServerURLLabel.Location = ((System.Drawing.Point)(resources.GetObject("mServerURLLabel.Location")));
			this.mServerURLLabel.Name = "mServerURLLabel";
			this.mServerURLLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mServerURLLabel.RightToLeft")));
			this.mServerURLLabel.Size = ((System.Drawing.Size)(resources.GetObject("mServerURLLabel.Size")));
			this.mServerURLLabel.TabIndex = ((int)(resources.GetObject("mServerURLLabel.TabIndex")));
			this.mServerURLLabel.Text = resources.GetString("mServerURLLabel.Text");
			this.mServerURLLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mServerURLLabel.TextAlign")));
			this.mServerURLLabel.Visible = ((bool)(resources.GetObject("mServerURLLabel.Visible")));
			// 
			// mUserNameTextBox
			// 
			this.mUserNameTextBox.AccessibleDescription = resources.GetString("mUserNameTextBox.AccessibleDescription");
			this.mUserNameTextBox.AccessibleName = resources.GetString("mUserNameTextBox.AccessibleName");
			this.mUserNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mUserNameTextBox.Anchor")));
			this.mUserNameTextBox.AutoSize = ((bool)(resources.GetObject("mUserNameTextBox.AutoSize")));
			this.mUserNameTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mUserNameTextBox.BackgroundImage")));
			this.mUserNameTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mUserNameTextBox.Dock")));
			this.mUserNameTextBox.Enabled = ((bool)(resources.GetObject("mUserNameTextBox.Enabled")));
			this.mUserNameTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mUserNameTextBox.Font")));
			this.mUserNameTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mUserNameTextBox.ImeMode")));
			this.mUserNameTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mUserNameTextBox.Location")));
			this.mUserNameTextBox.MaxLength = ((int)(resources.GetObject("mUserNameTextBox.MaxLength")));
			this.mUserNameTextBox.Multiline = ((bool)(resources.GetObject("mUserNameTextBox.Multiline")));
			this.mUserNameTextBox.Name = "mUserNameTextBox";
			this.mUserNameTextBox.PasswordChar = ((char)(resources.GetObject("mUserNameTextBox.PasswordChar")));
			this.mUserNameTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mUserNameTextBox.RightToLeft")));
			this.mUserNameTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mUserNameTextBox.ScrollBars")));
			this.mUserNameTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mUserNameTextBox.Size")));
			this.mUserNameTextBox.TabIndex = ((int)(resources.GetObject("mUserNameTextBox.TabIndex")));
			this.mUserNameTextBox.Text = resources.GetString("mUserNameTextBox.Text");
			this.mUserNameTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mUserNameTextBox.TextAlign")));
			this.mUserNameTextBox.Visible = ((bool)(resources.GetObject("mUserNameTextBox.Visible")));
			this.mUserNameTextBox.WordWrap = ((bool)(resources.GetObject("mUserNameTextBox.WordWrap")));
			// 
			// label5
			// 
			this.label5.AccessibleDescription = resources.GetString("label5.AccessibleDescription");
			this.label5.AccessibleName = resources.GetString("label5.AccessibleName");
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label5.Anchor")));
			this.label5.AutoSize = ((bool)(resources.GetObject("label5.AutoSize")));
			this.label5.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label5.Dock")));
			this.label5.Enabled = ((bool)(resources.GetObject("label5.Enabled")));
			this.label5.Font = ((System.Drawing.Font)(resources.GetObject("label5.Font")));
			this.label5.Image = ((System.Drawing.Image)(resources.GetObject("label5.Image")));
			this.label5.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label5.ImageAlign")));
			this.label5.ImageIndex = ((int)(resources.GetObject("label5.ImageIndex")));
			this.label5.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label5.ImeMode")));
			this.label5.Location = ((System.Drawing.Point)(resources.GetObject("label5.Location")));
			this.label5.Name = "label5";
			this.label5.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label5.RightToLeft")));
			this.label5.Size = ((System.Drawing.Size)(resources.GetObject("label5.Size")));
			this.label5.TabIndex = ((int)(resources.GetObject("label5.TabIndex")));
			this.label5.Text = resources.GetString("label5.Text");
			this.label5.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label5.TextAlign")));
			this.label5.Visible = ((bool)(resources.GetObject("label5.Visible")));
			// 
			// mPasswordTextBox
			// 
			this.mPasswordTextBox.AccessibleDescription = resources.GetString("mPasswordTextBox.AccessibleDescription");
			this.mPasswordTextBox.AccessibleName = resources.GetString("mPasswordTextBox.AccessibleName");
			this.mPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mPasswordTextBox.Anchor")));
			this.mPasswordTextBox.AutoSize = ((bool)(resources.GetObject("mPasswordTextBox.AutoSize")));
			this.mPasswordTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mPasswordTextBox.BackgroundImage")));
			this.mPasswordTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mPasswordTextBox.Dock")));
			this.mPasswordTextBox.Enabled = ((bool)(resources.GetObject("mPasswordTextBox.Enabled")));
			this.mPasswordTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mPasswordTextBox.Font")));
			this.mPasswordTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mPasswordTextBox.ImeMode")));
			this.mPasswordTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mPasswordTextBox.Location")));
			this.mPasswordTextBox.MaxLength = ((int)(resources.GetObject("mPasswordTextBox.MaxLength")));
			this.mPasswordTextBox.Multiline = ((bool)(resources.GetObject("mPasswordTextBox.Multiline")));
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			this.mPasswordTextBox.PasswordChar = ((char)(resources.GetObject("mPasswordTextBox.PasswordChar")));
			this.mPasswordTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mPasswordTextBox.RightToLeft")));
			this.mPasswordTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mPasswordTextBox.ScrollBars")));
			this.mPasswordTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mPasswordTextBox.Size")));
			this.mPasswordTextBox.TabIndex = ((int)(resources.GetObject("mPasswordTextBox.TabIndex")));
			this.mPasswordTextBox.Text = resources.GetString("mPasswordTextBox.Text");
			this.mPasswordTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mPasswordTextBox.TextAlign")));
			this.mPasswordTextBox.Visible = ((bool)(resources.GetObject("mPasswordTextBox.Visible")));
			this.mPasswordTextBox.WordWrap = ((bool)(resources.GetObject("mPasswordTextBox.WordWrap")));
			// 
			// label6
			// 
			this.label6.AccessibleDescription = resources.GetString("label6.AccessibleDescription");
			this.label6.AccessibleName = resources.GetString("label6.AccessibleName");
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label6.Anchor")));
			this.label6.AutoSize = ((bool)(resources.GetObject("label6.AutoSize")));
			this.label6.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label6.Dock")));
			this.label6.Enabled = ((bool)(resources.GetObject("label6.Enabled")));
			this.label6.Font = ((System.Drawing.Font)(resources.GetObject("label6.Font")));
			this.label6.Image = ((System.Drawing.Image)(resources.GetObject("label6.Image")));
			this.label6.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label6.ImageAlign")));
			this.label6.ImageIndex = ((int)(resources.GetObject("label6.ImageIndex")));
			this.label6.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label6.ImeMode")));
			this.label6.Location = ((System.Drawing.Point)(resources.GetObject("label6.Location")));
			this.label6.Name = "label6";
			this.label6.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label6.RightToLeft")));
			this.label6.Size = ((System.Drawing.Size)(resources.GetObject("label6.Size")));
			this.label6.TabIndex = ((int)(resources.GetObject("label6.TabIndex")));
			this.label6.Text = resources.GetString("label6.Text");
			this.label6.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label6.TextAlign")));
			this.label6.Visible = ((bool)(resources.GetObject("label6.Visible")));
			// 
			// mDirectoryTextBox
			// 
			this.mDirectoryTextBox.AccessibleDescription = resources.GetString("mDirectoryTextBox.AccessibleDescription");
			this.mDirectoryTextBox.AccessibleName = resources.GetString("mDirectoryTextBox.AccessibleName");
			this.mDirectoryTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDirectoryTextBox.Anchor")));
			this.mDirectoryTextBox.AutoSize = ((bool)(resources.GetObject("mDirectoryTextBox.AutoSize")));
			this.mDirectoryTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mDirectoryTextBox.BackgroundImage")));
			this.mDirectoryTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDirectoryTextBox.Dock")));
			this.mDirectoryTextBox.Enabled = ((bool)(resources.GetObject("mDirectoryTextBox.Enabled")));
			this.mDirectoryTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mDirectoryTextBox.Font")));
			this.mDirectoryTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDirectoryTextBox.ImeMode")));
			this.mDirectoryTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mDirectoryTextBox.Location")));
			this.mDirectoryTextBox.MaxLength = ((int)(resources.GetObject("mDirectoryTextBox.MaxLength")));
			this.mDirectoryTextBox.Multiline = ((bool)(resources.GetObject("mDirectoryTextBox.Multiline")));
			this.mDirectoryTextBox.Name = "mDirectoryTextBox";
			this.mDirectoryTextBox.PasswordChar = ((char)(resources.GetObject("mDirectoryTextBox.PasswordChar")));
			this.mDirectoryTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDirectoryTextBox.RightToLeft")));
			this.mDirectoryTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mDirectoryTextBox.ScrollBars")));
			this.mDirectoryTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mDirectoryTextBox.Size")));
			this.mDirectoryTextBox.TabIndex = ((int)(resources.GetObject("mDirectoryTextBox.TabIndex")));
			this.mDirectoryTextBox.Text = resources.GetString("mDirectoryTextBox.Text");
			this.mDirectoryTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mDirectoryTextBox.TextAlign")));
			this.mDirectoryTextBox.Visible = ((bool)(resources.GetObject("mDirectoryTextBox.Visible")));
			this.mDirectoryTextBox.WordWrap = ((bool)(resources.GetObject("mDirectoryTextBox.WordWrap")));
			// 
			// label1
			// 
			this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
			this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
			this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
			this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
			this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
			this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
			this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
			this.label1.Name = "label1";
			this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
			this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
			this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
			this.label1.Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
			this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
			// 
			// mOptionalLabel
			// 
			this.mOptionalLabel.AccessibleDescription = resources.GetString("mOptionalLabel.AccessibleDescription");
			this.mOptionalLabel.AccessibleName = resources.GetString("mOptionalLabel.AccessibleName");
			this.mOptionalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOptionalLabel.Anchor")));
			this.mOptionalLabel.AutoSize = ((bool)(resources.GetObject("mOptionalLabel.AutoSize")));
			this.mOptionalLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOptionalLabel.Dock")));
			this.mOptionalLabel.Enabled = ((bool)(resources.GetObject("mOptionalLabel.Enabled")));
			this.mOptionalLabel.Font = ((System.Drawing.Font)(resources.GetObject("mOptionalLabel.Font")));
			this.mOptionalLabel.Image = ((System.Drawing.Image)(resources.GetObject("mOptionalLabel.Image")));
			this.mOptionalLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOptionalLabel.ImageAlign")));
			this.mOptionalLabel.ImageIndex = ((int)(resources.GetObject("mOptionalLabel.ImageIndex")));
			this.mOptionalLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOptionalLabel.ImeMode")));
			this.mOptionalLabel.Location = ((System.Drawing.Point)(resources.GetObject("mOptionalLabel.Location")));
			this.mOptionalLabel.Name = "mOptionalLabel";
			this.mOptionalLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOptionalLabel.RightToLeft")));
			this.mOptionalLabel.Size = ((System.Drawing.Size)(resources.GetObject("mOptionalLabel.Size")));
			this.mOptionalLabel.TabIndex = ((int)(resources.GetObject("mOptionalLabel.TabIndex")));
			this.mOptionalLabel.Text = resources.GetString("mOptionalLabel.Text");
			this.mOptionalLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOptionalLabel.TextAlign")));
			this.mOptionalLabel.Visible = ((bool)(resources.GetObject("mOptionalLabel.Visible")));
			// 
			// mOptionsPanel
			// 
			this.mOptionsPanel.AccessibleDescription = resources.GetString("mOptionsPanel.AccessibleDescription");
			this.mOptionsPanel.AccessibleName = resources.GetString("mOptionsPanel.AccessibleName");
			this.mOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOptionsPanel.Anchor")));
			this.mOptionsPanel.AutoScroll = ((bool)(resources.GetObject("mOptionsPanel.AutoScroll")));
			this.mOptionsPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mOptionsPanel.AutoScrollMargin")));
			this.mOptionsPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mOptionsPanel.AutoScrollMinSize")));
			// 
			// 
			// 
			this.mOptionsPanel.CanvasColor = System.Drawing.SystemColors.Control;
			this.mOptionsPanel.Controls.Add(this.mVersionCountTextBox);
			this.mOptionsPanel.Controls.Add(this.label3);
			this.mOptionsPanel.Controls.Add(this.label4);
			this.mOptionsPanel.Controls.Add(this.mNumVersionsCheckBox);
			this.mOptionsPanel.Controls.Add(this.mEncryptionCheckBox);
			this.mOptionsPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOptionsPanel.Dock")));
			this.mOptionsPanel.Enabled = ((bool)(resources.GetObject("mOptionsPanel.Enabled")));
			this.mOptionsPanel.Font = ((System.Drawing.Font)(resources.GetObject("mOptionsPanel.Font")));
			this.mOptionsPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOptionsPanel.ImeMode")));
			this.mOptionsPanel.Location = ((System.Drawing.Point)(resources.GetObject("mOptionsPanel.Location")));
			this.mOptionsPanel.Name = "mOptionsPanel";
			this.mOptionsPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOptionsPanel.RightToLeft")));
			this.mOptionsPanel.Size = ((System.Drawing.Size)(resources.GetObject("mOptionsPanel.Size")));
			// 
			// 
			// 
			this.mOptionsPanel.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.mOptionsPanel.Style.BackColor1.Color = System.Drawing.Color.White;
			this.mOptionsPanel.Style.BackColor2.Color = System.Drawing.Color.White;
			this.mOptionsPanel.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mOptionsPanel.Style.BackgroundImage")));
			this.mOptionsPanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.mOptionsPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.mOptionsPanel.Style.GradientAngle = 90;
			this.mOptionsPanel.TabIndex = ((int)(resources.GetObject("mOptionsPanel.TabIndex")));
			this.mOptionsPanel.Text = resources.GetString("mOptionsPanel.Text");
			this.mOptionsPanel.Visible = ((bool)(resources.GetObject("mOptionsPanel.Visible")));
			// 
			// mVersionCountTextBox
			// 
			this.mVersionCountTextBox.AccessibleDescription = resources.GetString("mVersionCountTextBox.AccessibleDescription");
			this.mVersionCountTextBox.AccessibleName = resources.GetString("mVersionCountTextBox.AccessibleName");
			this.mVersionCountTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mVersionCountTextBox.Anchor")));
			this.mVersionCountTextBox.AutoSize = ((bool)(resources.GetObject("mVersionCountTextBox.AutoSize")));
			this.mVersionCountTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mVersionCountTextBox.BackgroundImage")));
			this.mVersionCountTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mVersionCountTextBox.Dock")));
			this.mVersionCountTextBox.Enabled = ((bool)(resources.GetObject("mVersionCountTextBox.Enabled")));
			this.mVersionCountTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mVersionCountTextBox.Font")));
			this.mVersionCountTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mVersionCountTextBox.ImeMode")));
			this.mVersionCountTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mVersionCountTextBox.Location")));
			this.mVersionCountTextBox.MaxLength = ((int)(resources.GetObject("mVersionCountTextBox.MaxLength")));
			this.mVersionCountTextBox.Multiline = ((bool)(resources.GetObject("mVersionCountTextBox.Multiline")));
			this.mVersionCountTextBox.Name = "mVersionCountTextBox";
			this.mVersionCountTextBox.PasswordChar = ((char)(resources.GetObject("mVersionCountTextBox.PasswordChar")));
			this.mVersionCountTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mVersionCountTextBox.RightToLeft")));
			this.mVersionCountTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mVersionCountTextBox.ScrollBars")));
			this.mVersionCountTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mVersionCountTextBox.Size")));
			this.mVersionCountTextBox.TabIndex = ((int)(resources.GetObject("mVersionCountTextBox.TabIndex")));
			this.mVersionCountTextBox.Text = resources.GetString("mVersionCountTextBox.Text");
			this.mVersionCountTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mVersionCountTextBox.TextAlign")));
			this.mVersionCountTextBox.Visible = ((bool)(resources.GetObject("mVersionCountTextBox.Visible")));
			this.mVersionCountTextBox.WordWrap = ((bool)(resources.GetObject("mVersionCountTextBox.WordWrap")));
			// 
			// label3
			// 
			this.label3.AccessibleDescription = resources.GetString("label3.AccessibleDescription");
			this.label3.AccessibleName = resources.GetString("label3.AccessibleName");
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label3.Anchor")));
			this.label3.AutoSize = ((bool)(resources.GetObject("label3.AutoSize")));
			this.label3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label3.Dock")));
			this.label3.Enabled = ((bool)(resources.GetObject("label3.Enabled")));
			this.label3.Font = ((System.Drawing.Font)(resources.GetObject("label3.Font")));
			this.label3.Image = ((System.Drawing.Image)(resources.GetObject("label3.Image")));
			this.label3.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.ImageAlign")));
			this.label3.ImageIndex = ((int)(resources.GetObject("label3.ImageIndex")));
			this.label3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label3.ImeMode")));
			this.label3.Location = ((System.Drawing.Point)(resources.GetObject("label3.Location")));
			this.label3.Name = "label3";
			this.label3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label3.RightToLeft")));
			this.label3.Size = ((System.Drawing.Size)(resources.GetObject("label3.Size")));
			this.label3.TabIndex = ((int)(resources.GetObject("label3.TabIndex")));
			this.label3.Text = resources.GetString("label3.Text");
			this.label3.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.TextAlign")));
			this.label3.Visible = ((bool)(resources.GetObject("label3.Visible")));
			// 
			// label4
			// 
			this.label4.AccessibleDescription = resources.GetString("label4.AccessibleDescription");
			this.label4.AccessibleName = resources.GetString("label4.AccessibleName");
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label4.Anchor")));
			this.label4.AutoSize = ((bool)(resources.GetObject("label4.AutoSize")));
			this.label4.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label4.Dock")));
			this.label4.Enabled = ((bool)(resources.GetObject("label4.Enabled")));
			this.label4.Font = ((System.Drawing.Font)(resources.GetObject("label4.Font")));
			this.label4.Image = ((System.Drawing.Image)(resources.GetObject("label4.Image")));
			this.label4.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.ImageAlign")));
			this.label4.ImageIndex = ((int)(resources.GetObject("label4.ImageIndex")));
			this.label4.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label4.ImeMode")));
			this.label4.Location = ((System.Drawing.Point)(resources.GetObject("label4.Location")));
			this.label4.Name = "label4";
			this.label4.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label4.RightToLeft")));
			this.label4.Size = ((System.Drawing.Size)(resources.GetObject("label4.Size")));
			this.label4.TabIndex = ((int)(resources.GetObject("label4.TabIndex")));
			this.label4.Text = resources.GetString("label4.Text");
			this.label4.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.TextAlign")));
			this.label4.Visible = ((bool)(resources.GetObject("label4.Visible")));
			// 
			// mNumVersionsCheckBox
			// 
			this.mNumVersionsCheckBox.AccessibleDescription = resources.GetString("mNumVersionsCheckBox.AccessibleDescription");
			this.mNumVersionsCheckBox.AccessibleName = resources.GetString("mNumVersionsCheckBox.AccessibleName");
			this.mNumVersionsCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mNumVersionsCheckBox.Anchor")));
			this.mNumVersionsCheckBox.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mNumVersionsCheckBox.Appearance")));
			this.mNumVersionsCheckBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mNumVersionsCheckBox.BackgroundImage")));
			this.mNumVersionsCheckBox.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mNumVersionsCheckBox.CheckAlign")));
			this.mNumVersionsCheckBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mNumVersionsCheckBox.Dock")));
			this.mNumVersionsCheckBox.Enabled = ((bool)(resources.GetObject("mNumVersionsCheckBox.Enabled")));
			this.mNumVersionsCheckBox.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mNumVersionsCheckBox.FlatStyle")));
			this.mNumVersionsCheckBox.Font = ((System.Drawing.Font)(resources.GetObject("mNumVersionsCheckBox.Font")));
			this.mNumVersionsCheckBox.Image = ((System.Drawing.Image)(resources.GetObject("mNumVersionsCheckBox.Image")));
			this.mNumVersionsCheckBox.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mNumVersionsCheckBox.ImageAlign")));
			this.mNumVersionsCheckBox.ImageIndex = ((int)(resources.GetObject("mNumVersionsCheckBox.ImageIndex")));
			this.mNumVersionsCheckBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mNumVersionsCheckBox.ImeMode")));
			this.mNumVersionsCheckBox.Location = ((System.Drawing.Point)(resources.GetObject("mNumVersionsCheckBox.Location")));
			this.mNumVersionsCheckBox.Name = "mNumVersionsCheckBox";
			this.mNumVersionsCheckBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mNumVersionsCheckBox.RightToLeft")));
			this.mNumVersionsCheckBox.Size = ((System.Drawing.Size)(resources.GetObject("mNumVersionsCheckBox.Size")));
			this.mNumVersionsCheckBox.TabIndex = ((int)(resources.GetObject("mNumVersionsCheckBox.TabIndex")));
			this.mNumVersionsCheckBox.Text = resources.GetString("mNumVersionsCheckBox.Text");
			this.mNumVersionsCheckBox.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mNumVersionsCheckBox.TextAlign")));
			this.mNumVersionsCheckBox.Visible = ((bool)(resources.GetObject("mNumVersionsCheckBox.Visible")));
			this.mNumVersionsCheckBox.CheckedChanged += new System.EventHandler(this.mNumVersionsCheckBox_CheckedChanged);
			// 
			// mEncryptionCheckBox
			// 
			this.mEncryptionCheckBox.AccessibleDescription = resources.GetString("mEncryptionCheckBox.AccessibleDescription");
			this.mEncryptionCheckBox.AccessibleName = resources.GetString("mEncryptionCheckBox.AccessibleName");
			this.mEncryptionCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mEncryptionCheckBox.Anchor")));
			this.mEncryptionCheckBox.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mEncryptionCheckBox.Appearance")));
			this.mEncryptionCheckBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mEncryptionCheckBox.BackgroundImage")));
			this.mEncryptionCheckBox.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mEncryptionCheckBox.CheckAlign")));
			this.mEncryptionCheckBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mEncryptionCheckBox.Dock")));
			this.mEncryptionCheckBox.Enabled = ((bool)(resources.GetObject("mEncryptionCheckBox.Enabled")));
			this.mEncryptionCheckBox.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mEncryptionCheckBox.FlatStyle")));
			this.mEncryptionCheckBox.Font = ((System.Drawing.Font)(resources.GetObject("mEncryptionCheckBox.Font")));
			this.mEncryptionCheckBox.Image = ((System.Drawing.Image)(resources.GetObject("mEncryptionCheckBox.Image")));
			this.mEncryptionCheckBox.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mEncryptionCheckBox.ImageAlign")));
			this.mEncryptionCheckBox.ImageIndex = ((int)(resources.GetObject("mEncryptionCheckBox.ImageIndex")));
			this.mEncryptionCheckBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mEncryptionCheckBox.ImeMode")));
			this.mEncryptionCheckBox.Location = ((System.Drawing.Point)(resources.GetObject("mEncryptionCheckBox.Location")));
			this.mEncryptionCheckBox.Name = "mEncryptionCheckBox";
			this.mEncryptionCheckBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mEncryptionCheckBox.RightToLeft")));
			this.mEncryptionCheckBox.Size = ((System.Drawing.Size)(resources.GetObject("mEncryptionCheckBox.Size")));
			this.mEncryptionCheckBox.TabIndex = ((int)(resources.GetObject("mEncryptionCheckBox.TabIndex")));
			this.mEncryptionCheckBox.Text = resources.GetString("mEncryptionCheckBox.Text");
			this.mEncryptionCheckBox.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mEncryptionCheckBox.TextAlign")));
			this.mEncryptionCheckBox.Visible = ((bool)(resources.GetObject("mEncryptionCheckBox.Visible")));
			// 
			// FTPBackupProviderConfigPanel
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.mOptionalLabel);
			this.Controls.Add(this.mOptionsPanel);
			this.Controls.Add(this.mDirectoryTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mServerTextBox);
			this.Controls.Add(this.mServerURLLabel);
			this.Controls.Add(this.mUserNameTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.label6);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "FTPBackupProviderConfigPanel";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.mOptionsPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Utility Methods

		/// <summary>
		/// Queries the storage volume and returns the total and available disk space
		/// </summary>
		/// <param name="config">Settings object with destination specification.</param>
		/// <returns>SpaceInfo object.</returns>
		public SpaceInfo GetSpaceInformation(Settings config)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// Passes the caller's settings straight through and does not read the panel's
			// controls.
			return FTPBackupProvider.GetSpaceInformation(config);
		}
		#endregion

		#region Helpers
		public void HideOptionsPanel()
		{
			// Only hides these controls. The checkbox states and count stay in place and are still
			// saved by SerializeSettings.
			this.mOptionalLabel.Visible = false;
			this.mOptionsPanel.Visible = false;
		}

		/// <summary>
		/// The constructor's Checked = true also runs this handler, so the count box starts
		/// enabled.
		/// </summary>
		private void mNumVersionsCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The label and count box follow the checkbox. Even when it is unchecked,
			// ValidateSettings still checks the count and SerializeSettings still saves it.
			if (this.mNumVersionsCheckBox.Checked == false)
			{
				this.label3.Enabled = false;
				this.label4.Enabled = false;
				this.mVersionCountTextBox.Enabled = false;
			}
			else
			{
				this.label3.Enabled = true;
				this.label4.Enabled = true;
				this.mVersionCountTextBox.Enabled = true;
			}

		
		}
		#endregion


		#region IProviderConfigPanel forms the other callers use
		/// <summary>
		/// Drops the hashtable and passes an empty drive letter, which Initialize does not read.
		/// </summary>
		public void Initialize(Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings, creating, string.Empty); }
		/// <summary>
		/// The task is not passed on; only the settings and the flag reach CommitConfiguration.
		/// </summary>
		public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings, bCopyOneClick); }
		/// <summary>
		/// Reads the Settings stored under provider_instance_settings. A missing key gives null,
		/// which CommitConfiguration reports as an unknown error.
		/// </summary>
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((Settings)config["provider_instance_settings"], false); }
		/// <summary>
		/// Always returns an empty string.
		/// </summary>
		public string GetTask() { return string.Empty; }
		#endregion
	}
}
