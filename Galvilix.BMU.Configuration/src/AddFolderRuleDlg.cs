/*
 * Collects a folder path and, optionally, a semicolon-separated list of "*.ext" filters in a modal
 * dialog whose OK and Cancel buttons set DialogResult. The browse button fills the path from a
 * folder picker, and the filter checkbox switches the extension box on and off. When the dialog
 * closes with OK, OnClosing checks that the folder exists and that each extension is valid; on
 * failure it shows a message and cancels the close, otherwise it replaces the path with the one
 * returned by Interop.Shell32.GetCorrectPath. Callers read SelectedPath, FilterChecked and
 * FileExtensions after the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for AddFolderRuleDlg.
	/// </summary>
	public class AddFolderRuleDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox mFolderLocationTxtBox;
		private System.Windows.Forms.Button mFolderBrowseBtn;
		private System.Windows.Forms.CheckBox mFilterCheckBox;
		private System.Windows.Forms.TextBox mFileExtensionTextBox;
		private System.Windows.Forms.Button mOkBtn;
		private System.Windows.Forms.Button mCancelBtn;
		private System.Windows.Forms.GroupBox groupBox1;

		public bool ShowFilter
		{ 
			get
			{
				return mShowFilter;
			}
			set
			{
				mShowFilter = value;
				groupBox1.Visible = ! mShowFilter;
				// Unchecking here makes FileExtensions return an empty array and skips extension
				// validation on OK.
				if(!mShowFilter)
					mFilterCheckBox.Checked = false;
			}
		}

		#region RESOURCE HANDLING
		/// <summary>
		/// For Resource handling
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentCulture"]);
		#endregion
        private bool mShowFilter = true;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AddFolderRuleDlg()
		{
			//
			// Required for Windows Form Designer support
			//

			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
			// Runs after the UI culture is set from the CurrentUICulture app setting, so the
			// resource lookups inside load that culture's text and layout.
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddFolderRuleDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.mFolderLocationTxtBox = new System.Windows.Forms.TextBox();
			this.mFolderBrowseBtn = new System.Windows.Forms.Button();
			this.mFilterCheckBox = new System.Windows.Forms.CheckBox();
			this.mFileExtensionTextBox = new System.Windows.Forms.TextBox();
			this.mOkBtn = new System.Windows.Forms.Button();
			this.mCancelBtn = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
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
			// mFolderLocationTxtBox
			// 
			this.mFolderLocationTxtBox.AccessibleDescription = resources.GetString("mFolderLocationTxtBox.AccessibleDescription");
			this.mFolderLocationTxtBox.AccessibleName = resources.GetString("mFolderLocationTxtBox.AccessibleName");
			this.mFolderLocationTxtBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFolderLocationTxtBox.Anchor")));
			this.mFolderLocationTxtBox.AutoSize = ((bool)(resources.GetObject("mFolderLocationTxtBox.AutoSize")));
			this.mFolderLocationTxtBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFolderLocationTxtBox.BackgroundImage")));
			this.mFolderLocationTxtBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFolderLocationTxtBox.Dock")));
			this.mFolderLocationTxtBox.Enabled = ((bool)(resources.GetObject("mFolderLocationTxtBox.Enabled")));
			this.mFolderLocationTxtBox.Font = ((System.Drawing.Font)(resources.GetObject("mFolderLocationTxtBox.Font")));
			this.mFolderLocationTxtBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFolderLocationTxtBox.ImeMode")));
			this.mFolderLocationTxtBox.Location = ((System.Drawing.Point)(resources.GetObject("mFolderLocationTxtBox.Location")));
			this.mFolderLocationTxtBox.MaxLength = ((int)(resources.GetObject("mFolderLocationTxtBox.MaxLength")));
			this.mFolderLocationTxtBox.Multiline = ((bool)(resources.GetObject("mFolderLocationTxtBox.Multiline")));
			this.mFolderLocationTxtBox.Name = "mFolderLocationTxtBox";
			this.mFolderLocationTxtBox.PasswordChar = ((char)(resources.GetObject("mFolderLocationTxtBox.PasswordChar")));
			this.mFolderLocationTxtBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFolderLocationTxtBox.RightToLeft")));
			this.mFolderLocationTxtBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mFolderLocationTxtBox.ScrollBars")));
			this.mFolderLocationTxtBox.Size = ((System.Drawing.Size)(resources.GetObject("mFolderLocationTxtBox.Size")));
			this.mFolderLocationTxtBox.TabIndex = ((int)(resources.GetObject("mFolderLocationTxtBox.TabIndex")));
			this.mFolderLocationTxtBox.Text = resources.GetString("mFolderLocationTxtBox.Text");
			this.mFolderLocationTxtBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mFolderLocationTxtBox.TextAlign")));
			this.mFolderLocationTxtBox.Visible = ((bool)(resources.GetObject("mFolderLocationTxtBox.Visible")));
			this.mFolderLocationTxtBox.WordWrap = ((bool)(resources.GetObject("mFolderLocationTxtBox.WordWrap")));
			// 
			// mFolderBrowseBtn
			// 
			this.mFolderBrowseBtn.AccessibleDescription = resources.GetString("mFolderBrowseBtn.AccessibleDescription");
			this.mFolderBrowseBtn.AccessibleName = resources.GetString("mFolderBrowseBtn.AccessibleName");
			this.mFolderBrowseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFolderBrowseBtn.Anchor")));
			this.mFolderBrowseBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFolderBrowseBtn.BackgroundImage")));
			this.mFolderBrowseBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFolderBrowseBtn.Dock")));
			this.mFolderBrowseBtn.Enabled = ((bool)(resources.GetObject("mFolderBrowseBtn.Enabled")));
			this.mFolderBrowseBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mFolderBrowseBtn.FlatStyle")));
			this.mFolderBrowseBtn.Font = ((System.Drawing.Font)(resources.GetObject("mFolderBrowseBtn.Font")));
			this.mFolderBrowseBtn.Image = ((System.Drawing.Image)(resources.GetObject("mFolderBrowseBtn.Image")));
			this.mFolderBrowseBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFolderBrowseBtn.ImageAlign")));
			this.mFolderBrowseBtn.ImageIndex = ((int)(resources.GetObject("mFolderBrowseBtn.ImageIndex")));
			this.mFolderBrowseBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFolderBrowseBtn.ImeMode")));
			this.mFolderBrowseBtn.Location = ((System.Drawing.Point)(resources.GetObject("mFolderBrowseBtn.Location")));
			this.mFolderBrowseBtn.Name = "mFolderBrowseBtn";
			this.mFolderBrowseBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFolderBrowseBtn.RightToLeft")));
			this.mFolderBrowseBtn.Size = ((System.Drawing.Size)(resources.GetObject("mFolderBrowseBtn.Size")));
			this.mFolderBrowseBtn.TabIndex = ((int)(resources.GetObject("mFolderBrowseBtn.TabIndex")));
			this.mFolderBrowseBtn.Text = resources.GetString("mFolderBrowseBtn.Text");
			this.mFolderBrowseBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFolderBrowseBtn.TextAlign")));
			this.mFolderBrowseBtn.Visible = ((bool)(resources.GetObject("mFolderBrowseBtn.Visible")));
			this.mFolderBrowseBtn.Click += new System.EventHandler(this.mFolderBrowseBtn_Click);
			// 
			// mFilterCheckBox
			// 
			this.mFilterCheckBox.AccessibleDescription = resources.GetString("mFilterCheckBox.AccessibleDescription");
			this.mFilterCheckBox.AccessibleName = resources.GetString("mFilterCheckBox.AccessibleName");
			this.mFilterCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFilterCheckBox.Anchor")));
			this.mFilterCheckBox.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mFilterCheckBox.Appearance")));
			this.mFilterCheckBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFilterCheckBox.BackgroundImage")));
			this.mFilterCheckBox.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFilterCheckBox.CheckAlign")));
			this.mFilterCheckBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFilterCheckBox.Dock")));
			this.mFilterCheckBox.Enabled = ((bool)(resources.GetObject("mFilterCheckBox.Enabled")));
			this.mFilterCheckBox.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mFilterCheckBox.FlatStyle")));
			this.mFilterCheckBox.Font = ((System.Drawing.Font)(resources.GetObject("mFilterCheckBox.Font")));
			this.mFilterCheckBox.Image = ((System.Drawing.Image)(resources.GetObject("mFilterCheckBox.Image")));
			this.mFilterCheckBox.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFilterCheckBox.ImageAlign")));
			this.mFilterCheckBox.ImageIndex = ((int)(resources.GetObject("mFilterCheckBox.ImageIndex")));
			this.mFilterCheckBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFilterCheckBox.ImeMode")));
			this.mFilterCheckBox.Location = ((System.Drawing.Point)(resources.GetObject("mFilterCheckBox.Location")));
			this.mFilterCheckBox.Name = "mFilterCheckBox";
			this.mFilterCheckBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFilterCheckBox.RightToLeft")));
			this.mFilterCheckBox.Size = ((System.Drawing.Size)(resources.GetObject("mFilterCheckBox.Size")));
			this.mFilterCheckBox.TabIndex = ((int)(resources.GetObject("mFilterCheckBox.TabIndex")));
			this.mFilterCheckBox.Text = resources.GetString("mFilterCheckBox.Text");
			this.mFilterCheckBox.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFilterCheckBox.TextAlign")));
			this.mFilterCheckBox.Visible = ((bool)(resources.GetObject("mFilterCheckBox.Visible")));
			this.mFilterCheckBox.CheckedChanged += new System.EventHandler(this.mFilterCheckBox_CheckedChanged);
			// 
			// mFileExtensionTextBox
			// 
			this.mFileExtensionTextBox.AccessibleDescription = resources.GetString("mFileExtensionTextBox.AccessibleDescription");
			this.mFileExtensionTextBox.AccessibleName = resources.GetString("mFileExtensionTextBox.AccessibleName");
			this.mFileExtensionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileExtensionTextBox.Anchor")));
			this.mFileExtensionTextBox.AutoSize = ((bool)(resources.GetObject("mFileExtensionTextBox.AutoSize")));
			this.mFileExtensionTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFileExtensionTextBox.BackgroundImage")));
			this.mFileExtensionTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileExtensionTextBox.Dock")));
			this.mFileExtensionTextBox.Enabled = ((bool)(resources.GetObject("mFileExtensionTextBox.Enabled")));
			this.mFileExtensionTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mFileExtensionTextBox.Font")));
			this.mFileExtensionTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileExtensionTextBox.ImeMode")));
			this.mFileExtensionTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mFileExtensionTextBox.Location")));
			this.mFileExtensionTextBox.MaxLength = ((int)(resources.GetObject("mFileExtensionTextBox.MaxLength")));
			this.mFileExtensionTextBox.Multiline = ((bool)(resources.GetObject("mFileExtensionTextBox.Multiline")));
			this.mFileExtensionTextBox.Name = "mFileExtensionTextBox";
			this.mFileExtensionTextBox.PasswordChar = ((char)(resources.GetObject("mFileExtensionTextBox.PasswordChar")));
			this.mFileExtensionTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileExtensionTextBox.RightToLeft")));
			this.mFileExtensionTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mFileExtensionTextBox.ScrollBars")));
			this.mFileExtensionTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mFileExtensionTextBox.Size")));
			this.mFileExtensionTextBox.TabIndex = ((int)(resources.GetObject("mFileExtensionTextBox.TabIndex")));
			this.mFileExtensionTextBox.Text = resources.GetString("mFileExtensionTextBox.Text");
			this.mFileExtensionTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mFileExtensionTextBox.TextAlign")));
			this.mFileExtensionTextBox.Visible = ((bool)(resources.GetObject("mFileExtensionTextBox.Visible")));
			this.mFileExtensionTextBox.WordWrap = ((bool)(resources.GetObject("mFileExtensionTextBox.WordWrap")));
			// 
			// mOkBtn
			// 
			this.mOkBtn.AccessibleDescription = resources.GetString("mOkBtn.AccessibleDescription");
			this.mOkBtn.AccessibleName = resources.GetString("mOkBtn.AccessibleName");
			this.mOkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOkBtn.Anchor")));
			this.mOkBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mOkBtn.BackgroundImage")));
			this.mOkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOkBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOkBtn.Dock")));
			this.mOkBtn.Enabled = ((bool)(resources.GetObject("mOkBtn.Enabled")));
			this.mOkBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mOkBtn.FlatStyle")));
			this.mOkBtn.Font = ((System.Drawing.Font)(resources.GetObject("mOkBtn.Font")));
			this.mOkBtn.Image = ((System.Drawing.Image)(resources.GetObject("mOkBtn.Image")));
			this.mOkBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOkBtn.ImageAlign")));
			this.mOkBtn.ImageIndex = ((int)(resources.GetObject("mOkBtn.ImageIndex")));
			this.mOkBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOkBtn.ImeMode")));
			this.mOkBtn.Location = ((System.Drawing.Point)(resources.GetObject("mOkBtn.Location")));
			this.mOkBtn.Name = "mOkBtn";
			this.mOkBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOkBtn.RightToLeft")));
			this.mOkBtn.Size = ((System.Drawing.Size)(resources.GetObject("mOkBtn.Size")));
			this.mOkBtn.TabIndex = ((int)(resources.GetObject("mOkBtn.TabIndex")));
			this.mOkBtn.Text = resources.GetString("mOkBtn.Text");
			this.mOkBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOkBtn.TextAlign")));
			this.mOkBtn.Visible = ((bool)(resources.GetObject("mOkBtn.Visible")));
			// 
			// mCancelBtn
			// 
			this.mCancelBtn.AccessibleDescription = resources.GetString("mCancelBtn.AccessibleDescription");
			this.mCancelBtn.AccessibleName = resources.GetString("mCancelBtn.AccessibleName");
			this.mCancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mCancelBtn.Anchor")));
			this.mCancelBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mCancelBtn.BackgroundImage")));
			this.mCancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mCancelBtn.Dock")));
			this.mCancelBtn.Enabled = ((bool)(resources.GetObject("mCancelBtn.Enabled")));
			this.mCancelBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mCancelBtn.FlatStyle")));
			this.mCancelBtn.Font = ((System.Drawing.Font)(resources.GetObject("mCancelBtn.Font")));
			this.mCancelBtn.Image = ((System.Drawing.Image)(resources.GetObject("mCancelBtn.Image")));
			this.mCancelBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCancelBtn.ImageAlign")));
			this.mCancelBtn.ImageIndex = ((int)(resources.GetObject("mCancelBtn.ImageIndex")));
			this.mCancelBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mCancelBtn.ImeMode")));
			this.mCancelBtn.Location = ((System.Drawing.Point)(resources.GetObject("mCancelBtn.Location")));
			this.mCancelBtn.Name = "mCancelBtn";
			this.mCancelBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mCancelBtn.RightToLeft")));
			this.mCancelBtn.Size = ((System.Drawing.Size)(resources.GetObject("mCancelBtn.Size")));
			this.mCancelBtn.TabIndex = ((int)(resources.GetObject("mCancelBtn.TabIndex")));
			this.mCancelBtn.Text = resources.GetString("mCancelBtn.Text");
			this.mCancelBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCancelBtn.TextAlign")));
			this.mCancelBtn.Visible = ((bool)(resources.GetObject("mCancelBtn.Visible")));
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = resources.GetString("groupBox1.AccessibleDescription");
			this.groupBox1.AccessibleName = resources.GetString("groupBox1.AccessibleName");
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
			this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
			this.groupBox1.Controls.Add(this.mFileExtensionTextBox);
			this.groupBox1.Controls.Add(this.mFilterCheckBox);
			this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
			this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
			this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
			this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
			this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
			this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
			this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = resources.GetString("groupBox1.Text");
			this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
			// 
			// AddFolderRuleDlg
			// 
			this.AcceptButton = this.mOkBtn;
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.mCancelBtn;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.ControlBox = false;
			this.Controls.Add(this.mCancelBtn);
			this.Controls.Add(this.mOkBtn);
			this.Controls.Add(this.mFolderBrowseBtn);
			this.Controls.Add(this.mFolderLocationTxtBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "AddFolderRuleDlg";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public string SelectedPath
		{
			get
			{
				return mFolderLocationTxtBox.Text;
			}
			set
			{
				this.mFolderLocationTxtBox.Text = value;
			}
		}

		public string[] FileExtensions
		{
			get
			{
				// The text is split on ';' without trimming, so "*.txt;*.log" gives two entries
				// and a trailing ';' adds an empty entry.
				if(this.mFilterCheckBox.Checked)
					return this.mFileExtensionTextBox.Text.Split(';');
				else
					return (new string[]{});
			}
		}

		public bool FilterChecked
		{
			get
			{
				return this.mFilterCheckBox.Checked;
			}
			set
			{
				this.mFilterCheckBox.Checked = value;
			}
		}

		private void mFolderBrowseBtn_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			DialogResult res = dlg.ShowDialog();
			// On cancel the typed path is left unchanged.
			if(res == DialogResult.OK)
			{
				this.mFolderLocationTxtBox.Text = dlg.SelectedPath;
			}
		}

		private void mFilterCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The extension box is only editable while the filter is checked.
			this.mFileExtensionTextBox.Enabled = this.mFilterCheckBox.Checked;
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only an OK close is validated; Cancel closes without checks.
			if(this.DialogResult == DialogResult.OK)
			{
				bool error = false;
				string errStr = "";
				string caption = "";
				
				// 1. Validate the location
				if(this.mFolderLocationTxtBox.Text.Length == 0) // Empty
				{
					error = true;
					errStr = this.resourcesFormStrings.GetString("LocationText.Text");
					caption = this.resourcesFormStrings.GetString("LocationCaption.Text");
				}
				else if(!Directory.Exists(mFolderLocationTxtBox.Text)) // Not a valid directory
				{
					error = true;
					errStr = string.Format(this.resourcesFormStrings.GetString("DirectoryText.Text"), mFolderLocationTxtBox.Text);
					caption = this.resourcesFormStrings.GetString("DirectoryCaption.Text");
				}	
				// 2. Validate extension
				if(this.mFilterCheckBox.Checked)
				{
					if(!this.ValidateExtension())
					{
						error = true;

						errStr = string.Format(this.resourcesFormStrings.GetString("ExtensionText.Text"), "\n");
						caption = this.resourcesFormStrings.GetString("ExtensionCaption.Text");
					}	
				}
				if(error)
				{
					MessageBox.Show(this, errStr, caption);
					// Cancelling the close keeps the dialog open so the user can correct the
					// input.
					e.Cancel = true;
				}
				else
				{
					try
					{
						// This runs only after validation passes; if the call throws, the warning
						// is logged and the path stays as typed.
						this.mFolderLocationTxtBox.Text = 
							Interop.Shell32.GetCorrectPath(this.mFolderLocationTxtBox.Text);
					}
					catch(Exception ex)
					{
						DBG.WARNING("AddFolderRuleDlg - Shell32.GetCorrectPath raised an exception for path: " + this.mFolderLocationTxtBox.Text);
						DBG.WARNING(ex.ToString());
					}
				}
			
			}
		}

		private bool ValidateExtension()
		{
			bool bRges = true;
			string[] exts = this.mFileExtensionTextBox.Text.Split(';');

			// The pattern needs "*." followed by letters or digits only, so "*.txt" passes while
			// "*.tar.gz" and "*.*" fail.
			Regex regex = new Regex("^\\*\\.[a-z0-9]+$", RegexOptions.IgnoreCase);

			if(exts.Length > 0)
			{
				foreach(string name in exts)
				{
					// An entry with a leading space, such as " *.txt", does not start with "*."
					// and is rejected.
					if(name.StartsWith("*."))
						if(regex.IsMatch(name.ToLower()))
							Console.WriteLine("Valid Ext: {0}", name);
						else
						{
							Console.WriteLine("InValid Ext: {0}", name);
							bRges = false;
							break;
						}
					else if(name == null || name.Length == 0)
						Console.WriteLine("Empty Extension ");
					else
					{
						Console.WriteLine("Invalid Ext: {0}", name);
						bRges = false;
						break;
					}

				}
			}


			// The result is true when every non-empty entry matches, and the loop stops at the
			// first invalid one.
			return bRges;
		}
	}
}
