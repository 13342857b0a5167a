/*
 * Lets a user set up an FTP backup destination and hands the result to FTPBackupProvider. The
 * calls are meant to run in order: Initialize, then ValidateSettings, then SerializeSettings.
 * Initialize fills the text boxes from the "ProviderSettings" section and records the loaded
 * values. ValidateSettings checks the boxes, copies them into member fields and may search the
 * server for existing jobs. SerializeSettings writes those member fields into a copy of the
 * initial settings file. CommitConfiguration and ValidateConfiguration pass settings on to the
 * provider and turn its exceptions into message boxes and a failing result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;
using DPAPI = Microsoft.Samples.DPAPI;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Summary description for FTPBackupProviderConfigPanelLANRAVEX.
	/// </summary>
	public class FTPBackupProviderConfigPanelLANRAVEX : System.Windows.Forms.UserControl, IProviderConfigPanel
	{
		#region Miscellaneous members

		/// <summary>
		/// Values as Initialize loaded them. ValidateSettings compares mOriginalServerValue and
		/// mOriginalName with the current server and instance name to decide whether to search the
		/// server for existing jobs.
		/// </summary>
		private string	mOriginalName = string.Empty;
		private string	mOriginalServerValue = string.Empty;
		private string	mOriginalUserNameValue = string.Empty;
		private string	mOriginalPasswordValue = string.Empty;
		private string	mOriginalFolderValue = string.Empty;
		private int		mOriginalVersionCount = 0;
		private bool	mOriginalSecureEnabled = false;

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox mVersionCountTextBox;
		/// <summary>
		/// Only a ValidateSettings call that reaches its final checks fills these fields, and
		/// SerializeSettings is the code that reads them.
		/// </summary>
		private string				mServer;
		private int					mPort;
		private string				mStoreRoot;
		private string				mUserName;
		private string				mPassword;
		private bool				mSecure;
		private int					mRevisions;
		/// <summary>
		/// Empty until ValidateSettings succeeds or SetJobName is called; afterwards it holds the
		/// picked job or the instance name.
		/// </summary>
		private string				mJobName = string.Empty;
		/// <summary>
		/// The settings passed to Initialize, which may be null. SerializeSettings copies its XML
		/// file as the starting point for its result.
		/// </summary>
		private XMLSettings.Settings mInitialSettings;

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label mServerURLLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox mPasswordTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton mSecureRadioButton;
		private System.Windows.Forms.RadioButton mAccessibleRadioButton;
		private System.Windows.Forms.TextBox mServerTextBox;
		private System.Windows.Forms.TextBox mUserNameTextBox;
		private System.Windows.Forms.GroupBox mSecurityGroupBox;
		private System.Windows.Forms.TextBox mDirectoryTextBox;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;

		#endregion

		public FTPBackupProviderConfigPanelLANRAVEX()
		{
			InitializeComponent();
		}

		#region Dispose members

		/// <summary>
		/// Designer components are released only on a disposing call to an object not yet disposed.
		/// Any error from the base Dispose is logged and not rethrown.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( !this.IsDisposed )
				if (disposing)
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			try
			{
				base.Dispose( disposing );
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
			}

		}

		#endregion

		#region IProviderConfigPanel Members

		/// <summary>
		/// With null settings the designer defaults stay in place ("ftp.yourserver.com", folder
		/// "Gartelix", 3 versions, Accessible checked), and only the creating lock below applies.
		/// </summary>
		public void Initialize(XMLSettings.Settings settings, bool creating)
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			mInitialSettings = settings;

			if (settings != null)
			{
				// The "User Name" entry of the "Instance" section is read here. When the entry is
				// missing, "<unknown>" is used, which usually differs from the instance name later
				// passed to ValidateSettings, so the job search runs.
				mOriginalName = settings.GetSettingStr( "Instance", "User Name", "<unknown>" );

				mServerTextBox.Text = settings.GetSettingStr("ProviderSettings", "host", string.Empty);
				mOriginalServerValue = mServerTextBox.Text;

				mDirectoryTextBox.Text = settings.GetSettingStr("ProviderSettings", "dir", "Gartelix");
				mOriginalFolderValue = mDirectoryTextBox.Text;

				mUserNameTextBox.Text = settings.GetSettingStr("ProviderSettings", "user", string.Empty);
				mOriginalUserNameValue = mUserNameTextBox.Text;

				string password = settings.GetSettingStr("ProviderSettings", "password", string.Empty);
				string decrypted = string.Empty;
				try
				{
					if (password.Length > 0)
						decrypted = DPAPI.DataProtection.UnprotectData(password);
					
					// A null result from UnprotectData is treated as "not protected": a short
					// value (20 chars or fewer) is taken as plain text, a longer one is assumed to
					// be ciphertext that can't be read here and is dropped, leaving the password
					// box empty.
					if( decrypted == null )
						if( password.Length > 20 )
							decrypted = string.Empty;
						else
							decrypted = password;
				}
				catch (Exception e)
				{
					// When UnprotectData throws, decrypted keeps its empty value, so the password
					// box comes up blank and only a warning is logged.
					DBG.WARNING(e.ToString());
				}
				mPasswordTextBox.Text = decrypted;
				mOriginalPasswordValue = mPasswordTextBox.Text;

				// A missing "secure" entry reads as "True". Convert.ToBoolean accepts only true or
				// false in any letter case and throws on other text, which nothing here catches.
				// The security group box is hidden, but the radio state is still saved.
				bool secure = Convert.ToBoolean(settings.GetSettingStr("ProviderSettings", "secure", bool.TrueString));
				if (secure)
				{
					mSecureRadioButton.Checked = true;
					mAccessibleRadioButton.Checked = false;
				}
				else
				{
					mSecureRadioButton.Checked = false;
					mAccessibleRadioButton.Checked = true;
				}
				mOriginalSecureEnabled = secure;

				mVersionCountTextBox.Text = settings.GetSettingStr("ProviderSettings", "revisions", "3");
				// Throws if the stored "revisions" value is not a number; nothing here catches it.
				mOriginalVersionCount = Convert.ToInt32(mVersionCountTextBox.Text);
			}

			// An existing destination may only change its password and version count; server,
			// user, folder and security mode are fixed once created.
			if (!creating) 
			{
				mServerTextBox.Enabled = false;
				mUserNameTextBox.Enabled = false;
				mDirectoryTextBox.Enabled = false;

				mSecureRadioButton.Enabled = false;
				mAccessibleRadioButton.Enabled = false;
			}
		}

		public XMLSettings.Settings SerializeSettings()
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			// Copy initial XML
			string tempFile = System.IO.Path.GetTempFileName();
			// With no initial settings, the empty temp file made by GetTempFileName is deleted, so
			// the new Settings object starts from a file name with no file behind it.
			if( mInitialSettings == null )
				File.Delete(tempFile);
			else
				File.Copy(mInitialSettings.XMLFileName,tempFile,true);

			// Load the copy
			XMLSettings.Settings returnSettings = new XMLSettings.Settings(string.Empty,tempFile);

			// Built but never written; the value saved as "usermachine" is mJobName.
			StringBuilder mName = new StringBuilder();
			mName.AppendFormat("{0}.{1}", Environment.UserName, Environment.MachineName);

			// Saves the fields captured by ValidateSettings, so this must run after a successful
			// ValidateSettings or it writes null and zero values.
			returnSettings.SaveSettingStr("ProviderSettings", "host", mServer);
			// mPort is always 21, the value ValidateSettings sets.
			returnSettings.SaveSettingInt("ProviderSettings", "port", mPort);
			returnSettings.SaveSettingStr("ProviderSettings", "dir", mStoreRoot);
			returnSettings.SaveSettingStr("ProviderSettings", "usermachine", mJobName);

			returnSettings.SaveSettingStr("ProviderSettings", "user", mUserName);
			// The password is stored only in protected form; Initialize reverses this with
			// UnprotectData.
			string crytedPassword = DPAPI.DataProtection.ProtectData(mPassword, "Galvilix.BMU.Providers.FTPBackupProvider", 5);
			returnSettings.SaveSettingStr("ProviderSettings", "password", crytedPassword);
			// bool.ToString writes "True" or "False", which Convert.ToBoolean in Initialize reads
			// back.
			returnSettings.SaveSettingStr("ProviderSettings", "secure", mSecure.ToString());
			returnSettings.SaveSettingInt("ProviderSettings", "revisions", mRevisions);

			return returnSettings;
		}

		/// <summary>
		/// Checks each field in order, stops at the first empty one, and copies the values into the
		/// fields SerializeSettings writes.
		/// </summary>
		public bool ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig)
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			// Any exception from the provider calls below, including those thrown by the job
			// search, ends in a message box and a false result. Nothing propagates to the caller.
			try 
			{
				// anything set up yet?
				if (mServerTextBox.Text.Length < 1) 
				{
					MessageBox.Show("Please enter a Server", "Invalid Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
					mServerTextBox.SelectAll();
					mServerTextBox.Focus();
					return false;
				}
				mServer = mServerTextBox.Text;
				// The port is always 21; no field sets it.
				mPort = 21;

				if (mDirectoryTextBox.Text.Length < 1) 
				{
					MessageBox.Show("Please enter a Directory name", "Invalid Directory", MessageBoxButtons.OK, MessageBoxIcon.Error);
					mDirectoryTextBox.SelectAll();
					mDirectoryTextBox.Focus();
					return false;
				}
				mStoreRoot = mDirectoryTextBox.Text;

				if (mUserNameTextBox.Text.Length < 1) 
				{
					MessageBox.Show("Please enter a User Name", "Invalid User Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
					mUserNameTextBox.SelectAll();
					mUserNameTextBox.Focus();
					return false;
				}
				mUserName = mUserNameTextBox.Text;

				if (mPasswordTextBox.Text.Length < 1) 
				{
					MessageBox.Show("Please enter a Password", "Invalid Password", MessageBoxButtons.OK, MessageBoxIcon.Error);
					mPasswordTextBox.SelectAll();
					mPasswordTextBox.Focus();
					return false;
				}
				mPassword = mPasswordTextBox.Text;

				bool valid = true;
				// Traced cases: "5" passes. "0" and "-2" fail the check for a value below 1. "abc"
				// and "" fail because Convert.ToInt32 throws.
				int value=0;
				try 
				{
					value = Convert.ToInt32(mVersionCountTextBox.Text);
					
					if (value < 1)
						valid = false;
				}
				catch (Exception) 
				{
					valid = false;
				}

				if (!valid) 
				{
					MessageBox.Show("Invalid number of versions.  Please enter a number greater than or equal to one.", "Invalid Versions", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Resets the box to the smallest allowed value so the user can accept it on
					// the next try.
					mVersionCountTextBox.Text="1";
					mVersionCountTextBox.SelectAll();
					mVersionCountTextBox.Focus();
					return false;
				}

				// This second conversion cannot fail, because the same text passed the check
				// above.
				mRevisions = Convert.ToInt32(mVersionCountTextBox.Text);
				mSecure = mSecureRadioButton.Checked;

				mJobName = string.Empty;
				// String.Format writes a null instanceName as an empty string, so standardname is
				// then empty.
				StringBuilder sbname = new StringBuilder();
				sbname.AppendFormat("{0}",instanceName);
				string standardname = sbname.ToString();

				// Only when the server or instance name differs from what was loaded
				// (case-insensitive) is the server searched for existing jobs; otherwise the
				// configuration is only checked against the server.
				if( string.Compare( mOriginalServerValue, mServer, true ) != 0 ||
					string.Compare( mOriginalName, instanceName, true ) != 0)
				{
					// The job search logs in with the entered credentials. If it returns no names,
					// no dialog is shown, mJobName stays empty and later takes the instance name.
					string[] storeinstances = FTPBackupProvider.GetExistingStoreInstanceNames(mServer,mPort,mUserName,mPassword,mStoreRoot);
					
					if( storeinstances.Length>0 )
					{
						// The user may pick an existing job to reuse; cancelling the dialog fails
						// validation so the user stays on this panel.
						SelectStoreJobForm ssjf = new SelectStoreJobForm(storeinstances, instanceName);
						DialogResult res = ssjf.ShowDialog();

						if( res == DialogResult.OK )
						{
							// If OK is pressed with an empty JobName, ruleConfig is left alone and
							// the job is named after the instance.
							if( ssjf.JobName.Length>0 )
							{
								mJobName = ssjf.JobName;

								// For the picked job, its stored processing rules replace
								// "<provider_name>_rules" in ruleConfig. For every name checked
								// before the match, the generic "rules" entry is copied there
								// instead. If the picked name is not in the list, every name takes
								// that path.
								foreach( string instancev in storeinstances )
								{
									// Example with names A, B, C and a picked "b": A copies the
									// generic rules, B matches case-insensitively, stores its own
									// rules and breaks, and C is never visited. If B's stored
									// rules come back null, the key keeps whatever A wrote.
									bool done = false;
									if( string.Compare(instancev, mJobName, true) == 0 )
									{
										ProcessingRules existingrules = FTPBackupProvider.GetExistingProcessingRules(
											mServer,mPort,mUserName,mPassword,mStoreRoot,instancev);

										if( existingrules != null )
										{
											StringBuilder sb = new StringBuilder();
											sb.AppendFormat("{0}_rules", ruleConfig["provider_name"]);
											ruleConfig[sb.ToString()] = existingrules;
										}

										done = true;
										break;
									}
									if( !done )
									{
										StringBuilder sb = new StringBuilder();
										sb.AppendFormat("{0}_rules", ruleConfig["provider_name"]);
										if( ruleConfig["rules"] != null )
											ruleConfig[sb.ToString()] = ruleConfig["rules"];
									}
								}
							}
						}
						else
							return false;
					}

					// mOriginalName takes mJobName before the fallback below, so it is empty when
					// no existing job was picked. A repeat validation then still sees a name
					// change and searches again.
					mOriginalServerValue = mServer;
					// After this, a second validation with the same server and the reused job name
					// skips the job search.
					mOriginalName = mJobName;
				}
				else
				{
					// Its SpaceInfo result is not used; only the exceptions it throws matter here.
					FTPBackupProvider.ValidateConfiguration(mServer,mPort,mUserName,mPassword,mStoreRoot,string.Empty);
				}


				// With no existing job picked, the job is named after the instance.
				if(mJobName.Length==0)
					mJobName = standardname;
				
				return true;
			} 
			catch (VersionMismatchException) 
			{
				// The message names mStoreRoot, which is already set by this point because the
				// provider calls run only after every field has passed its check.
				string errorMsg = "We're sorry, but the selected destination can not be " +
					"used because it is was created by an earlier version of Gartelix.  Please " +
					"delete the folder: " + mStoreRoot + " on your ftp server.";
				
				MessageBox.Show(errorMsg, "Version Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			catch (OwnershipException) 
			{
				string errorMsg = "The selected destination can not be used because " +
					"it was created by a different registered copy of Gartelix.  " +
					"Please select a different folder.";
				
				MessageBox.Show(errorMsg, "Ownership Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			} 
			catch (Exception e) 
			{
				MessageBox.Show("An exception occurred while validating settings: " + e.Message, "Unexpected Exception", MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return false;
			}
		}
	
		/// <summary>
		/// Passes every "ProviderSettings" entry, as a key to value table, to the provider. On
		/// error, shows a message and returns false; retVal is never cleared, so a successful call
		/// returns true.
		/// </summary>
		public bool CommitConfiguration(XMLSettings.Settings settings) 
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			bool retVal = true;
			try 
			{
				try 
				{
					// The wait cursor is set inside the outer try, so the finally block resets it
					// on every path.
					Cursor.Current = Cursors.WaitCursor;

					Hashtable tbl = new Hashtable();
					// GetSettingAll returns rows of key and value. When it returns null, an empty
					// table is committed to the provider.
					string [,] providerSettings = settings.GetSettingAll("ProviderSettings");
					if (providerSettings != null)
					{
						// Column 0 of each row is the key, column 1 the value; a repeated key
						// keeps the last value.
						for (int i = 0; i < providerSettings.GetLength(0); i++)
							tbl[providerSettings[i,0]] = providerSettings[i,1];
					}

					FTPBackupProvider.CommitConfiguration( tbl );
				}
				catch (LoginException e) 
				{
					MessageBox.Show(this, "Login Error: " + e.Message, "Configuration Error", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					return false;
				} 
				catch (ServiceNotRespondingException) 
				{
					string errorMsg = "Gartelix could not set up your destination " +
						"because it was unable to connect to the server.  Please " +
						"check that your computer is connected to the Internet.  " +
						"You can also go to backup-status.example to check the status " +
						"of the Gartelix server.";
					
					MessageBox.Show(this, errorMsg, "Internet Connection Error", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					return false;
				} 
				catch (Exception e) 
				{
					MessageBox.Show(this,  "Unknown Error: " + e.Message, "Configuration Error", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					return false;
				}

			}
			finally
			{
				// Restores the cursor on every exit, including the early returns from the catch
				// blocks.
				Cursor.Current = Cursors.Default;
			}
	
			return retVal;
		}

		/// <summary>
		/// Checks a saved settings object rather than the text boxes. Except when the panel is
		/// disposed, this method does not throw: every exception becomes a message box and an
		/// INVALID_DESTINATION result with all sizes zero.
		/// </summary>
		public SpaceInfo ValidateConfiguration(XMLSettings.Settings config)
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			try 
			{
				Cursor.Current = Cursors.WaitCursor;

				return FTPBackupProvider.ValidateConfiguration(config);
			}
			catch (LoginException e) 
			{
				MessageBox.Show(this, "Login Error: " + e.Message, "Configuration Error", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				// On a connection or login failure the caller gets an invalid destination with
				// zero sizes instead of an exception.
				return new SpaceInfo(ProviderDestinationStatus.INVALID_DESTINATION, false, 0, 0, 0);
			} 
			catch (ServiceNotRespondingException) 
			{
				string errorMsg = "Gartelix could not set up your destination " +
					"because it was unable to connect to the server.  Please " +
					"check that your computer is connected to the Internet.  " +
					"You can also go to backup-status.example to check the status " +
					"of the Gartelix server.";
				
				MessageBox.Show(this, errorMsg, "Internet Connection Error", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return new SpaceInfo(ProviderDestinationStatus.INVALID_DESTINATION, false, 0, 0, 0);
			} 
			catch (Exception e) 
			{
				MessageBox.Show(this,  "Unknown Error: " + e.Message, "Configuration Error", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return new SpaceInfo(ProviderDestinationStatus.INVALID_DESTINATION, false, 0, 0, 0);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Returns the picked job or the instance name after a successful ValidateSettings, or the
		/// value given to SetJobName, whichever came last.
		/// </summary>
		public string GetJobName()
		{
			return mJobName;
		}

		public void SetJobName(string name)
		{
			mJobName = name;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Builds the fixed layout. The defaults set here are what Initialize leaves in place when
		/// it gets null settings. Accessible starts checked, and the security group box is hidden.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FTPBackupProviderConfigPanelLANRAVEX));
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.mVersionCountTextBox = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mServerTextBox = new System.Windows.Forms.TextBox();
			this.mServerURLLabel = new System.Windows.Forms.Label();
			this.mUserNameTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.mSecureRadioButton = new System.Windows.Forms.RadioButton();
			this.mAccessibleRadioButton = new System.Windows.Forms.RadioButton();
			this.mSecurityGroupBox = new System.Windows.Forms.GroupBox();
			this.mDirectoryTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mSecurityGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(78, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(360, 24);
			this.label3.TabIndex = 7;
			this.label3.Text = "Sends files to your account on a FTP server, such as with your ISP.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(40, 144);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 17);
			this.label2.TabIndex = 8;
			this.label2.Text = "Keep up to ";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(144, 144);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 17);
			this.label4.TabIndex = 8;
			this.label4.Text = "versions of each file";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mVersionCountTextBox
			// 
			this.mVersionCountTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mVersionCountTextBox.Location = new System.Drawing.Point(96, 142);
			this.mVersionCountTextBox.Name = "mVersionCountTextBox";
			this.mVersionCountTextBox.Size = new System.Drawing.Size(40, 21);
			this.mVersionCountTextBox.TabIndex = 5;
			this.mVersionCountTextBox.Text = "3";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 13;
			this.pictureBox1.TabStop = false;
			// 
			// mServerTextBox
			// 
			this.mServerTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mServerTextBox.Location = new System.Drawing.Point(156, 32);
			this.mServerTextBox.Name = "mServerTextBox";
			this.mServerTextBox.Size = new System.Drawing.Size(226, 21);
			this.mServerTextBox.TabIndex = 1;
			this.mServerTextBox.Text = "ftp.yourserver.com";
			// 
			// mServerURLLabel
			// 
			this.mServerURLLabel.AutoSize = true;
			this.mServerURLLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mServerURLLabel.Location = new System.Drawing.Point(115, 32);
			this.mServerURLLabel.Name = "mServerURLLabel";
			this.mServerURLLabel.Size = new System.Drawing.Size(40, 17);
			this.mServerURLLabel.TabIndex = 29;
			this.mServerURLLabel.Text = "Server:";
			this.mServerURLLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mUserNameTextBox
			// 
			this.mUserNameTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mUserNameTextBox.Location = new System.Drawing.Point(156, 56);
			this.mUserNameTextBox.Name = "mUserNameTextBox";
			this.mUserNameTextBox.Size = new System.Drawing.Size(226, 21);
			this.mUserNameTextBox.TabIndex = 2;
			this.mUserNameTextBox.Text = "";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(91, 56);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(63, 17);
			this.label5.TabIndex = 28;
			this.label5.Text = "User Name:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mPasswordTextBox
			// 
			this.mPasswordTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mPasswordTextBox.Location = new System.Drawing.Point(156, 80);
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			this.mPasswordTextBox.PasswordChar = '*';
			this.mPasswordTextBox.Size = new System.Drawing.Size(226, 21);
			this.mPasswordTextBox.TabIndex = 3;
			this.mPasswordTextBox.Text = "";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label6.Location = new System.Drawing.Point(97, 80);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(55, 17);
			this.label6.TabIndex = 30;
			this.label6.Text = "Password:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mSecureRadioButton
			// 
			this.mSecureRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecureRadioButton.Location = new System.Drawing.Point(8, 16);
			this.mSecureRadioButton.Name = "mSecureRadioButton";
			this.mSecureRadioButton.Size = new System.Drawing.Size(392, 16);
			this.mSecureRadioButton.TabIndex = 6;
			this.mSecureRadioButton.TabStop = true;
			this.mSecureRadioButton.Text = "Secure -- files are encrypted and can be restored only from within Gartelix";
			// 
			// mAccessibleRadioButton
			// 
			this.mAccessibleRadioButton.Checked = true;
			this.mAccessibleRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mAccessibleRadioButton.Location = new System.Drawing.Point(8, 40);
			this.mAccessibleRadioButton.Name = "mAccessibleRadioButton";
			this.mAccessibleRadioButton.Size = new System.Drawing.Size(392, 16);
			this.mAccessibleRadioButton.TabIndex = 7;
			this.mAccessibleRadioButton.TabStop = true;
			this.mAccessibleRadioButton.Text = "Accessible -- files are accessible from the Internet, but are not encrypted";
			// 
			// mSecurityGroupBox
			// 
			this.mSecurityGroupBox.Controls.Add(this.mSecureRadioButton);
			this.mSecurityGroupBox.Controls.Add(this.mAccessibleRadioButton);
			this.mSecurityGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecurityGroupBox.Location = new System.Drawing.Point(40, 184);
			this.mSecurityGroupBox.Name = "mSecurityGroupBox";
			this.mSecurityGroupBox.Size = new System.Drawing.Size(408, 64);
			this.mSecurityGroupBox.TabIndex = 4;
			this.mSecurityGroupBox.TabStop = false;
			this.mSecurityGroupBox.Text = "Make my files";
			this.mSecurityGroupBox.Visible = false;
			// 
			// mDirectoryTextBox
			// 
			this.mDirectoryTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mDirectoryTextBox.Location = new System.Drawing.Point(156, 104);
			this.mDirectoryTextBox.Name = "mDirectoryTextBox";
			this.mDirectoryTextBox.Size = new System.Drawing.Size(226, 21);
			this.mDirectoryTextBox.TabIndex = 4;
			this.mDirectoryTextBox.Text = "Gartelix";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(114, 104);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(39, 17);
			this.label1.TabIndex = 32;
			this.label1.Text = "Folder:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// FTPBackupProviderConfigPanelLANRAVEX
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mDirectoryTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mSecurityGroupBox);
			this.Controls.Add(this.mServerTextBox);
			this.Controls.Add(this.mServerURLLabel);
			this.Controls.Add(this.mUserNameTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.mVersionCountTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Name = "FTPBackupProviderConfigPanelLANRAVEX";
			this.Size = new System.Drawing.Size(464, 260);
			this.mSecurityGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IProviderConfigPanel Members

		/// <summary>
		/// Passes the call straight to the provider without the error handling of
		/// ValidateConfiguration, so provider exceptions reach the caller.
		/// </summary>
		public Galvilix.EvriMex.Utility.SpaceInfo GetSpaceInformation(XMLSettings.Settings config)
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			return FTPBackupProvider.GetSpaceInformation(config);
		}

		#endregion

	}
}
