/*
 * A modal dialog for picking a network location from a NetworkTreeView. On Load it hands itself to
 * the tree view, disables Select and New Folder, and starts a timer whose first tick runs the
 * network scan once. The tree view can turn both buttons back on through SetSelectButton. Select
 * stores the tree view's full name in SelectedPath and closes with DialogResult.OK, while Close
 * closes with Cancel. A Description set before showing replaces the label text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace Galvilix.EvriMex.UI
{
	public class NetworkBrowser : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button mSelectButton;
		private System.Windows.Forms.Button mCloseButton;
		private Galvilix.EvriMex.UI.NetworkTreeView networkSelect1;
		private string mSelectedPath;
		private string mDescription;
		private System.Windows.Forms.Timer mTimer;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button mAddNewFolder;
		private System.Windows.Forms.Label mDescriptionLabel;
        
		public NetworkBrowser ()
		{

			// The culture comes from the "CurrentUICulture" app setting and must be set before
			// InitializeComponent, so the resource lookups there follow it.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new
			     System.Globalization.CultureInfo(ConfigurationSettings.AppSettings["CurrentUICulture"]);
			
			InitializeComponent();
		}

		
		protected override void Dispose( bool disposing )
		{
			// Make sure all managed resources are disposed of.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				
				// The timer is unhooked so no tick can reach DoPopulateCtrl while the form is
				// being torn down.
				if(mTimer != null)
				{
					mTimer.Enabled = false;
					mTimer.Tick -= new System.EventHandler(DoPopulateCtrl);
				}
			}
			
			// Base class can free the remainder.
			try
			{
				// A failure in the base Dispose is logged through DBG.ERROR and not rethrown.
				base.Dispose( disposing );
			} 
			catch(Exception e) {
				Galvilix.Utility.DBG.ERROR(e.ToString());
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NetworkBrowser));
			this.mSelectButton = new System.Windows.Forms.Button();
			this.mCloseButton = new System.Windows.Forms.Button();
			this.mDescriptionLabel = new System.Windows.Forms.Label();
			this.mTimer = new System.Windows.Forms.Timer(this.components);
			this.mAddNewFolder = new System.Windows.Forms.Button();
			this.networkSelect1 = new Galvilix.EvriMex.UI.NetworkTreeView();
			this.SuspendLayout();
			// 
			// networkSelect1
			// 
			this.networkSelect1.Location = new System.Drawing.Point(12, 52);
			this.networkSelect1.Name = "networkSelect1";
			this.networkSelect1.Size = new System.Drawing.Size(416, 240);
			this.networkSelect1.TabIndex = 0;
			// 
			// mSelectButton
			// 
			this.mSelectButton.AccessibleDescription = resources.GetString("mSelectButton.AccessibleDescription");
			this.mSelectButton.AccessibleName = resources.GetString("mSelectButton.AccessibleName");
			this.mSelectButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSelectButton.Anchor")));
			this.mSelectButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mSelectButton.BackgroundImage")));
			this.mSelectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mSelectButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSelectButton.Dock")));
			this.mSelectButton.Enabled = ((bool)(resources.GetObject("mSelectButton.Enabled")));
			this.mSelectButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mSelectButton.FlatStyle")));
			this.mSelectButton.Font = ((System.Drawing.Font)(resources.GetObject("mSelectButton.Font")));
			this.mSelectButton.Image = ((System.Drawing.Image)(resources.GetObject("mSelectButton.Image")));
			this.mSelectButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectButton.ImageAlign")));
			this.mSelectButton.ImageIndex = ((int)(resources.GetObject("mSelectButton.ImageIndex")));
			this.mSelectButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSelectButton.ImeMode")));
			this.mSelectButton.Location = ((System.Drawing.Point)(resources.GetObject("mSelectButton.Location")));
			this.mSelectButton.Name = "mSelectButton";
			this.mSelectButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSelectButton.RightToLeft")));
			this.mSelectButton.Size = ((System.Drawing.Size)(resources.GetObject("mSelectButton.Size")));
			this.mSelectButton.TabIndex = ((int)(resources.GetObject("mSelectButton.TabIndex")));
			this.mSelectButton.Text = resources.GetString("mSelectButton.Text");
			this.mSelectButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectButton.TextAlign")));
			this.mSelectButton.Visible = ((bool)(resources.GetObject("mSelectButton.Visible")));
			this.mSelectButton.Click += new System.EventHandler(this.mSelectButton_Click);
			// 
			// mCloseButton
			// 
			this.mCloseButton.AccessibleDescription = resources.GetString("mCloseButton.AccessibleDescription");
			this.mCloseButton.AccessibleName = resources.GetString("mCloseButton.AccessibleName");
			this.mCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mCloseButton.Anchor")));
			this.mCloseButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton.BackgroundImage")));
			this.mCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCloseButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mCloseButton.Dock")));
			this.mCloseButton.Enabled = ((bool)(resources.GetObject("mCloseButton.Enabled")));
			this.mCloseButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mCloseButton.FlatStyle")));
			this.mCloseButton.Font = ((System.Drawing.Font)(resources.GetObject("mCloseButton.Font")));
			this.mCloseButton.Image = ((System.Drawing.Image)(resources.GetObject("mCloseButton.Image")));
			this.mCloseButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCloseButton.ImageAlign")));
			this.mCloseButton.ImageIndex = ((int)(resources.GetObject("mCloseButton.ImageIndex")));
			this.mCloseButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mCloseButton.ImeMode")));
			this.mCloseButton.Location = ((System.Drawing.Point)(resources.GetObject("mCloseButton.Location")));
			this.mCloseButton.Name = "mCloseButton";
			this.mCloseButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mCloseButton.RightToLeft")));
			this.mCloseButton.Size = ((System.Drawing.Size)(resources.GetObject("mCloseButton.Size")));
			this.mCloseButton.TabIndex = ((int)(resources.GetObject("mCloseButton.TabIndex")));
			this.mCloseButton.Text = resources.GetString("mCloseButton.Text");
			this.mCloseButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCloseButton.TextAlign")));
			this.mCloseButton.Visible = ((bool)(resources.GetObject("mCloseButton.Visible")));
			this.mCloseButton.Click += new System.EventHandler(this.mCloseButton_Click);
			// 
			// mDescriptionLabel
			// 
			this.mDescriptionLabel.AccessibleDescription = resources.GetString("mDescriptionLabel.AccessibleDescription");
			this.mDescriptionLabel.AccessibleName = resources.GetString("mDescriptionLabel.AccessibleName");
			this.mDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDescriptionLabel.Anchor")));
			this.mDescriptionLabel.AutoSize = ((bool)(resources.GetObject("mDescriptionLabel.AutoSize")));
			this.mDescriptionLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDescriptionLabel.Dock")));
			this.mDescriptionLabel.Enabled = ((bool)(resources.GetObject("mDescriptionLabel.Enabled")));
			this.mDescriptionLabel.Font = ((System.Drawing.Font)(resources.GetObject("mDescriptionLabel.Font")));
			this.mDescriptionLabel.Image = ((System.Drawing.Image)(resources.GetObject("mDescriptionLabel.Image")));
			this.mDescriptionLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDescriptionLabel.ImageAlign")));
			this.mDescriptionLabel.ImageIndex = ((int)(resources.GetObject("mDescriptionLabel.ImageIndex")));
			this.mDescriptionLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDescriptionLabel.ImeMode")));
			this.mDescriptionLabel.Location = ((System.Drawing.Point)(resources.GetObject("mDescriptionLabel.Location")));
			this.mDescriptionLabel.Name = "mDescriptionLabel";
			this.mDescriptionLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDescriptionLabel.RightToLeft")));
			this.mDescriptionLabel.Size = ((System.Drawing.Size)(resources.GetObject("mDescriptionLabel.Size")));
			this.mDescriptionLabel.TabIndex = ((int)(resources.GetObject("mDescriptionLabel.TabIndex")));
			this.mDescriptionLabel.Text = resources.GetString("mDescriptionLabel.Text");
			this.mDescriptionLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDescriptionLabel.TextAlign")));
			this.mDescriptionLabel.Visible = ((bool)(resources.GetObject("mDescriptionLabel.Visible")));
			// 
			// mTimer
			// 
			this.mTimer.Interval = 500;
			this.mTimer.Tick += new System.EventHandler(this.DoPopulateCtrl);
			// 
			// mAddNewFolder
			// 
			this.mAddNewFolder.AccessibleDescription = resources.GetString("mAddNewFolder.AccessibleDescription");
			this.mAddNewFolder.AccessibleName = resources.GetString("mAddNewFolder.AccessibleName");
			this.mAddNewFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mAddNewFolder.Anchor")));
			this.mAddNewFolder.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mAddNewFolder.BackgroundImage")));
			this.mAddNewFolder.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mAddNewFolder.Dock")));
			this.mAddNewFolder.Enabled = ((bool)(resources.GetObject("mAddNewFolder.Enabled")));
			this.mAddNewFolder.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mAddNewFolder.FlatStyle")));
			this.mAddNewFolder.Font = ((System.Drawing.Font)(resources.GetObject("mAddNewFolder.Font")));
			this.mAddNewFolder.Image = ((System.Drawing.Image)(resources.GetObject("mAddNewFolder.Image")));
			this.mAddNewFolder.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddNewFolder.ImageAlign")));
			this.mAddNewFolder.ImageIndex = ((int)(resources.GetObject("mAddNewFolder.ImageIndex")));
			this.mAddNewFolder.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mAddNewFolder.ImeMode")));
			this.mAddNewFolder.Location = ((System.Drawing.Point)(resources.GetObject("mAddNewFolder.Location")));
			this.mAddNewFolder.Name = "mAddNewFolder";
			this.mAddNewFolder.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mAddNewFolder.RightToLeft")));
			this.mAddNewFolder.Size = ((System.Drawing.Size)(resources.GetObject("mAddNewFolder.Size")));
			this.mAddNewFolder.TabIndex = ((int)(resources.GetObject("mAddNewFolder.TabIndex")));
			this.mAddNewFolder.Text = resources.GetString("mAddNewFolder.Text");
			this.mAddNewFolder.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddNewFolder.TextAlign")));
			this.mAddNewFolder.Visible = ((bool)(resources.GetObject("mAddNewFolder.Visible")));
			this.mAddNewFolder.Click += new System.EventHandler(this.mAddNewFolder_Click);
			// 
			// NetworkBrowser
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.networkSelect1);
			this.Controls.Add(this.mAddNewFolder);
			this.Controls.Add(this.mDescriptionLabel);
			this.Controls.Add(this.mCloseButton);
			this.Controls.Add(this.mSelectButton);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "NetworkBrowser";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Load += new System.EventHandler(this.NetworkBrowser_Load);
			this.ResumeLayout(false);

		}
		#endregion
		
		private void mSelectButton_Click(object sender, System.EventArgs e)
		{			
			// The path is read before Close so the caller can get it from SelectedPath after the
			// dialog returns.
			mSelectedPath = networkSelect1.GetFullName();
			Close();
		}


		private void mCloseButton_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Only Select writes this, so after Cancel it keeps whatever value it had before, possibly
		/// null or one set by the caller.
		/// </summary>
		public string SelectedPath
		{
			get {return mSelectedPath;}
			set {mSelectedPath = value;}
		}

		public string Description
		{
			get {return mDescription;}
			set {mDescription = value;}
		}

		/// <summary>
		/// Both buttons always share one enabled state.
		/// </summary>
		public void SetSelectButton(bool bSelect) {
			mSelectButton.Enabled = bSelect;
			mAddNewFolder.Enabled = bSelect;
		}

		private void NetworkBrowser_Load(object sender, System.EventArgs e)
		{				
			networkSelect1.SetParentForm(this);
			// Starts the deferred population; the scan itself happens in DoPopulateCtrl on the
			// first tick.
			mTimer.Enabled = true;
			// Select and New Folder stay disabled until the tree view enables them through
			// SetSelectButton.
			mSelectButton.Enabled=false;
			mAddNewFolder.Enabled=false;
			// A null description keeps the label text from the resources.
			if(mDescription != null)
				mDescriptionLabel.Text = mDescription;
		}
		
	
        /// <summary>
        /// Runs once: the 500 ms timer fires after Load so the form can paint before the network
        /// scan starts, then the timer turns itself off. The boolean flags are passed through to
        /// SeekThroughDomains as given.
        /// </summary>
        private void DoPopulateCtrl(object o1, System.EventArgs e1)
        {   
			networkSelect1.SeekThroughDomains(false, true, false, true, false);
			if((mTimer != null))
				mTimer.Enabled = false;
		}

        private void mAddNewFolder_Click(object sender, System.EventArgs e)
        {
            // Reachable only after the tree view has enabled the button through SetSelectButton,
            // since Load disables it.
            networkSelect1.AddFolder();
        }		
		
	}
}
