/*
 * Asks for a user name and password and uses them to open a connection to the IPC$ share of a
 * server taken from a network path. The constructor reduces the path to a server name, keeps
 * "\\server\" for connecting, and puts the name into the title and label texts. OK tries the
 * connection through Impersonate, which calls the mpr.dll network functions: success sets LoggedOn
 * and closes, failure shows a message and keeps the form open. Cancel sets Cancelled and closes.
 * Callers read the two flags after the form closes; closing any other way leaves both false.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace Galvilix.Utility
{
	public class NetworkLogon : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label mConnectingLabel;
		private System.Windows.Forms.Label mUserNameLabel;
		private System.Windows.Forms.Label mPasswordLabel;
		private System.Windows.Forms.TextBox mUserNameTextBox;
		private System.Windows.Forms.TextBox mPasswordTextBox;
		private Galvilix.Utility.CustomButton mOKButton;
		private Galvilix.Utility.CustomButton mCancelButton;
		/// <summary>
		/// Reads the shared form strings used for the failure message.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private System.Windows.Forms.PictureBox mLogoPic; 

		/// <summary>
		/// Field initializers run before the constructor body, so the culture is ready when the
		/// constructor applies it.
		/// </summary>
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

		private string mNetworkPath = String.Empty;
		private string mFriendlyName = String.Empty;
		private string mProductName = String.Empty;
		
		// whether we've logged on properly or not
		private bool mLoggedOn = false;
		public bool LoggedOn
		{
			get
			{
				return mLoggedOn;
			}
		}

		private bool mCancelled = false;
		public bool Cancelled
		{
			get
			{
				return mCancelled;
			}
		}

		/// <summary>
		/// Holds mError from the most recent failed connection attempt.
		/// </summary>
		Impersonate mImpersonate = new Impersonate();

		public NetworkLogon(string networkPath)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			DoBranding();

			// Convert a Microsoft file connection into one connection string, ex: \\server\path
			if(networkPath.StartsWith(@"\\"))
			{
				// "\\server\path" and "\\server" both give "server".
				string rest = networkPath.Substring(2);
				// For "\\srv\data", rest is "srv\data", end is 3 and the name is "srv";
				// mNetworkPath becomes "\\srv\".
				int end = rest.IndexOf(@"\");
				this.mFriendlyName = end < 0 ? rest : rest.Substring(0, end);
			}
			else
			{
				// A path without a leading "\\", such as "srv", is taken whole as the server name.
				this.mFriendlyName = networkPath;
			}
			
			mNetworkPath = @"\\" + mFriendlyName + @"\";

			// The resource texts for the title and label take the server name as {0}.
			this.Text = String.Format(this.Text, mFriendlyName);
			this.mConnectingLabel.Text = String.Format(mConnectingLabel.Text, mFriendlyName);
		}

		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetFont(this);
			branding.SetWindowIcon(this);
			// Label text colours are changed only when a background was applied.
			bool setBackground = branding.SetWindowBackground(this);
			if(setBackground)
			{
				branding.SetRegularTextColor(this.mConnectingLabel);
				branding.SetRegularTextColor(this.mUserNameLabel);
				branding.SetRegularTextColor(this.mPasswordLabel);
			}
			branding.SetImage(this.mLogoPic);

			// Kept for the {0} in the failure message.
			this.mProductName = branding.GetName(Branding.NameType.AutoBackup);

			mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
			mCancelButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
		}

		private bool DoConnect()
		{
			// For mNetworkPath "\\srv\" this gives "\\srv\ipc$"; the typed password and user name
			// go to ConnectAs unchanged.
			string connectionString = String.Format(@"{0}ipc$", this.mNetworkPath);
			bool bConnected = mImpersonate.ConnectAs(
				connectionString, 
				this.mUserNameTextBox.Text, 
				this.mPasswordTextBox.Text);
			return bConnected;
		}
	
		private void mButton2_Click(object sender, System.EventArgs e)
		{
			// connect to our library
			if(DoConnect())
			{
				mLoggedOn = true;
				this.Close();
			}
			else
			{
				// show error message
				ShowUnsuccessfulMessage();
			}
		}

		/// <summary>
		/// Sets the UI culture again so both strings come from the branding language on the calling
		/// thread.
		/// </summary>
		public void ShowUnsuccessfulMessage()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			MsgBox.ShowMsg(this, resourcesFormStrings.GetString("LogonUnsuccessfulTitle.Text"), String.Format(resourcesFormStrings.GetString("LogonUnsuccessful.Text"), mProductName), MsgBox.MsgIcons.Hand, MsgBox.MsgButtons.OK);
		}

		private void mCancelButton_Click(object sender, System.EventArgs e)
		{
			mCancelled = true;
			this.Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkLogon));
			this.mConnectingLabel = new System.Windows.Forms.Label();
			this.mUserNameLabel = new System.Windows.Forms.Label();
			this.mPasswordLabel = new System.Windows.Forms.Label();
			this.mUserNameTextBox = new System.Windows.Forms.TextBox();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.mOKButton = new Galvilix.Utility.CustomButton();
			this.mCancelButton = new Galvilix.Utility.CustomButton();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mConnectingLabel
			// 
			resources.ApplyResources(this.mConnectingLabel, "mConnectingLabel");
			this.mConnectingLabel.Name = "mConnectingLabel";
			// 
			// mUserNameLabel
			// 
			resources.ApplyResources(this.mUserNameLabel, "mUserNameLabel");
			this.mUserNameLabel.Name = "mUserNameLabel";
			// 
			// mPasswordLabel
			// 
			resources.ApplyResources(this.mPasswordLabel, "mPasswordLabel");
			this.mPasswordLabel.Name = "mPasswordLabel";
			// 
			// mUserNameTextBox
			// 
			resources.ApplyResources(this.mUserNameTextBox, "mUserNameTextBox");
			this.mUserNameTextBox.Name = "mUserNameTextBox";
			// 
			// mPasswordTextBox
			// 
			resources.ApplyResources(this.mPasswordTextBox, "mPasswordTextBox");
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			// 
			// mOKButton
			// 
			this.mOKButton.BackColor = System.Drawing.Color.Transparent;
			this.mOKButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.ClickImage")));
			this.mOKButton.CornerRadius = 0;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.DisableImage")));
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.ForeColor = System.Drawing.Color.Black;
			this.mOKButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.HoverImage")));
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.NormalImage")));
			this.mOKButton.ShieldIcon = false;
			this.mOKButton.Click += new System.EventHandler(this.mButton2_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.BackColor = System.Drawing.Color.Transparent;
			this.mCancelButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.ClickImage")));
			this.mCancelButton.CornerRadius = 0;
			this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.DisableImage")));
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.ForeColor = System.Drawing.Color.Black;
			this.mCancelButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.HoverImage")));
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.NormalImage")));
			this.mCancelButton.ShieldIcon = false;
			this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// NetworkLogon
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.mUserNameTextBox);
			this.Controls.Add(this.mPasswordLabel);
			this.Controls.Add(this.mUserNameLabel);
			this.Controls.Add(this.mConnectingLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NetworkLogon";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

	}

	/// <summary>
	/// Opens and closes network connections with given credentials through the ANSI WNet functions
	/// in mpr.dll.
	/// </summary>
	public class Impersonate
	{
		/// <summary>
		/// Sequential ANSI layout with string pointers, matching the layout the ANSI WNet functions
		/// expect.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public struct NETRESOURCE{         
			public int dwScope; // Scope of enumeration.        
			public int dwType; // Type of resource to enumerate.        
			public int dwDisplayType; // Display options for enumeration.        
			public int dwUsage; // Provider-specific usage directive.        
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
			public string lpLocalName; // Name of a local device.        
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
			public string lpRemoteName; // Name of a network share.        
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
			public string lpComment; // Description -- provider-supplied.       
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
			public string lpProvider; // Type of provider.     
		}

		/// <summary>
		/// The one-element array is marshalled as a pointer to its single NETRESOURCE; the password
		/// comes before the user name, as the API requires.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("mpr.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int WNetAddConnection2A(
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] NETRESOURCE[] lpNetResource, 
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpPassword,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpUserName, 
			int dwFlags);

		[System.Runtime.InteropServices.DllImport("mpr.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int WNetCancelConnection2A(
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpName, 
			int dwFlags, 
			int fForce);
		
		/// <summary>
		/// Returns true only when the add call returns 0; lpLocalName is empty, so no drive letter
		/// is mapped.
		/// </summary>
		public bool ConnectAs(string pShare, string pUser, string pPwd)
		{
			int ret = 0;
			int flags = 0;
			NETRESOURCE[] mNetResource = new NETRESOURCE[1];

			mNetResource[0].lpRemoteName = pShare; 
			mNetResource[0].lpLocalName = "";
			mNetResource[0].dwType = 1; // resource type disk
			mNetResource[0].dwDisplayType = 0; // Display options for enumeration.        
			mNetResource[0].dwScope = 0; // Scope of enumeration.        
			mNetResource[0].dwUsage = 0; // Provider-specific usage directive.        
			mNetResource[0].lpComment = ""; // Description -- provider-supplied.       
			mNetResource[0].lpProvider = ""; // Type of provider.     
			
			// Drops any connection already open to the same name so the new credentials are used;
			// the result is ignored, and fForce 0 asks for a non-forced cancel.
			WNetCancelConnection2A(pShare,flags,0); //disconnect first

			// now connect to the actual share
			ret = WNetAddConnection2A(mNetResource, pPwd, pUser, flags);  
			// A nonzero result is a Win32 error code, stored as decimal text in mError.
			if (ret != 0)
			{
				mError = ret.ToString();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Holds the error code of the most recent failed ConnectAs; a later success does not clear
		/// it.
		/// </summary>
		public string mError = string.Empty;
		
		public void Disconnect(string pShare)                                
		{ 
			int ret = 0;

			// fForce 1 asks Windows to close the connection even if it is still in use.
			ret = WNetCancelConnection2A(pShare, 0, 1); 
			if (ret != 0)				
			{ 
				// These are all OK to not have an error message - possibly they didn't exist in the first place
				if ((ret != 2250) && (ret != 0))
				{
					// Every nonzero code other than 2250 ends here, with the share name and the
					// code in the message.
					throw new Exception("Unable to disconnect from " + pShare + ".  Error=" + ret.ToString()); 
				}
			} 
		} 
		
	}
}
