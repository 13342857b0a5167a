/*
 * Shows a modal dialog that collects a file extension, a description and an optional directory.
 * The constructor sets the UI culture from app settings, builds the controls from localized
 * resources, then opens the XML config that decides whether network folders are allowed. On Load
 * the directory link shows placeholder text, and picking a folder replaces it. Closing with OK
 * validates the fields and either keeps the dialog open or copies the values into fields exposed
 * by the read-only properties.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.Interop;
using System.Resources;
using System.Reflection;
using System.Security.Principal;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for CustomQuickPick.
	/// </summary>
	public class CustomQuickPick : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox mFileExtensionTextBox;
		private System.Windows.Forms.TextBox mFileDescriptionTextBox;
		private System.Windows.Forms.Label mFileDescriptionLabel;
		private System.Windows.Forms.Label mFileDescriptionExampleLabel;
		private System.Windows.Forms.Label mFileExtensionLabel;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;
		private System.Windows.Forms.Label mFileExtensionExampleLabel;
		private System.Windows.Forms.Label mIntroductoryText;
		private System.Windows.Forms.Label mDirectoryLabel;
		private System.Windows.Forms.LinkLabel mDirectoryLinkLabel;
		private System.Windows.Forms.FolderBrowserDialog mFolderBrowserDialog;
		private System.Windows.Forms.Label mDirectoryLinkLabelStartingText;
		private XMLSettings.Settings mSettings;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the message box strings, separate from the per-form resources that
		/// InitializeComponent reads.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings =
			new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

		private string mFileExtension = null;
		private string mFileDescription = null;
		private string mDirectory = null;

		public CustomQuickPick()
		{
			// Must run before InitializeComponent so that its resource lookups resolve against the
			// configured culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The settings opened here are only read when a folder is picked.
			string configPath = ConfigManager.Instance.PathToConfig("config\\BackMeUp.xml");
			mSettings = new XMLSettings.Settings("Config", configPath);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if  (components != null)
					components.Dispose();
			}

			// Exceptions from base disposal are logged and not rethrown.
			try
			{
				base.Dispose( disposing );
			}
			catch(Exception error)
			{
				DBG.ERROR(error.ToString());
			}

		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CustomQuickPick));
			this.mFileExtensionTextBox = new System.Windows.Forms.TextBox();
			this.mFileDescriptionTextBox = new System.Windows.Forms.TextBox();
			this.mFileDescriptionLabel = new System.Windows.Forms.Label();
			this.mFileDescriptionExampleLabel = new System.Windows.Forms.Label();
			this.mFileExtensionLabel = new System.Windows.Forms.Label();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.mFileExtensionExampleLabel = new System.Windows.Forms.Label();
			this.mIntroductoryText = new System.Windows.Forms.Label();
			this.mDirectoryLabel = new System.Windows.Forms.Label();
			this.mDirectoryLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.mDirectoryLinkLabelStartingText = new System.Windows.Forms.Label();
			this.SuspendLayout();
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
			// mFileDescriptionTextBox
			// 
			this.mFileDescriptionTextBox.AccessibleDescription = resources.GetString("mFileDescriptionTextBox.AccessibleDescription");
			this.mFileDescriptionTextBox.AccessibleName = resources.GetString("mFileDescriptionTextBox.AccessibleName");
			this.mFileDescriptionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileDescriptionTextBox.Anchor")));
			this.mFileDescriptionTextBox.AutoSize = ((bool)(resources.GetObject("mFileDescriptionTextBox.AutoSize")));
			this.mFileDescriptionTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFileDescriptionTextBox.BackgroundImage")));
			this.mFileDescriptionTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileDescriptionTextBox.Dock")));
			this.mFileDescriptionTextBox.Enabled = ((bool)(resources.GetObject("mFileDescriptionTextBox.Enabled")));
			this.mFileDescriptionTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mFileDescriptionTextBox.Font")));
			this.mFileDescriptionTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileDescriptionTextBox.ImeMode")));
			this.mFileDescriptionTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mFileDescriptionTextBox.Location")));
			this.mFileDescriptionTextBox.MaxLength = ((int)(resources.GetObject("mFileDescriptionTextBox.MaxLength")));
			this.mFileDescriptionTextBox.Multiline = ((bool)(resources.GetObject("mFileDescriptionTextBox.Multiline")));
			this.mFileDescriptionTextBox.Name = "mFileDescriptionTextBox";
			this.mFileDescriptionTextBox.PasswordChar = ((char)(resources.GetObject("mFileDescriptionTextBox.PasswordChar")));
			this.mFileDescriptionTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileDescriptionTextBox.RightToLeft")));
			this.mFileDescriptionTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mFileDescriptionTextBox.ScrollBars")));
			this.mFileDescriptionTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mFileDescriptionTextBox.Size")));
			this.mFileDescriptionTextBox.TabIndex = ((int)(resources.GetObject("mFileDescriptionTextBox.TabIndex")));
			this.mFileDescriptionTextBox.Text = resources.GetString("mFileDescriptionTextBox.Text");
			this.mFileDescriptionTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mFileDescriptionTextBox.TextAlign")));
			this.mFileDescriptionTextBox.Visible = ((bool)(resources.GetObject("mFileDescriptionTextBox.Visible")));
			this.mFileDescriptionTextBox.WordWrap = ((bool)(resources.GetObject("mFileDescriptionTextBox.WordWrap")));
			// 
			// mFileDescriptionLabel
			// 
			this.mFileDescriptionLabel.AccessibleDescription = resources.GetString("mFileDescriptionLabel.AccessibleDescription");
			this.mFileDescriptionLabel.AccessibleName = resources.GetString("mFileDescriptionLabel.AccessibleName");
			this.mFileDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileDescriptionLabel.Anchor")));
			this.mFileDescriptionLabel.AutoSize = ((bool)(resources.GetObject("mFileDescriptionLabel.AutoSize")));
			this.mFileDescriptionLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileDescriptionLabel.Dock")));
			this.mFileDescriptionLabel.Enabled = ((bool)(resources.GetObject("mFileDescriptionLabel.Enabled")));
			this.mFileDescriptionLabel.Font = ((System.Drawing.Font)(resources.GetObject("mFileDescriptionLabel.Font")));
			this.mFileDescriptionLabel.Image = ((System.Drawing.Image)(resources.GetObject("mFileDescriptionLabel.Image")));
			this.mFileDescriptionLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileDescriptionLabel.ImageAlign")));
			this.mFileDescriptionLabel.ImageIndex = ((int)(resources.GetObject("mFileDescriptionLabel.ImageIndex")));
			this.mFileDescriptionLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileDescriptionLabel.ImeMode")));
			this.mFileDescriptionLabel.Location = ((System.Drawing.Point)(resources.GetObject("mFileDescriptionLabel.Location")));
			this.mFileDescriptionLabel.Name = "mFileDescriptionLabel";
			this.mFileDescriptionLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileDescriptionLabel.RightToLeft")));
			this.mFileDescriptionLabel.Size = ((System.Drawing.Size)(resources.GetObject("mFileDescriptionLabel.Size")));
			this.mFileDescriptionLabel.TabIndex = ((int)(resources.GetObject("mFileDescriptionLabel.TabIndex")));
			this.mFileDescriptionLabel.Text = resources.GetString("mFileDescriptionLabel.Text");
			this.mFileDescriptionLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileDescriptionLabel.TextAlign")));
			this.mFileDescriptionLabel.Visible = ((bool)(resources.GetObject("mFileDescriptionLabel.Visible")));
			// 
			// mFileDescriptionExampleLabel
			// 
			this.mFileDescriptionExampleLabel.AccessibleDescription = resources.GetString("mFileDescriptionExampleLabel.AccessibleDescription");
			this.mFileDescriptionExampleLabel.AccessibleName = resources.GetString("mFileDescriptionExampleLabel.AccessibleName");
			this.mFileDescriptionExampleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileDescriptionExampleLabel.Anchor")));
			this.mFileDescriptionExampleLabel.AutoSize = ((bool)(resources.GetObject("mFileDescriptionExampleLabel.AutoSize")));
			this.mFileDescriptionExampleLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileDescriptionExampleLabel.Dock")));
			this.mFileDescriptionExampleLabel.Enabled = ((bool)(resources.GetObject("mFileDescriptionExampleLabel.Enabled")));
			this.mFileDescriptionExampleLabel.Font = ((System.Drawing.Font)(resources.GetObject("mFileDescriptionExampleLabel.Font")));
			this.mFileDescriptionExampleLabel.Image = ((System.Drawing.Image)(resources.GetObject("mFileDescriptionExampleLabel.Image")));
			this.mFileDescriptionExampleLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileDescriptionExampleLabel.ImageAlign")));
			this.mFileDescriptionExampleLabel.ImageIndex = ((int)(resources.GetObject("mFileDescriptionExampleLabel.ImageIndex")));
			this.mFileDescriptionExampleLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileDescriptionExampleLabel.ImeMode")));
			this.mFileDescriptionExampleLabel.Location = ((System.Drawing.Point)(resources.GetObject("mFileDescriptionExampleLabel.Location")));
			this.mFileDescriptionExampleLabel.Name = "mFileDescriptionExampleLabel";
			this.mFileDescriptionExampleLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileDescriptionExampleLabel.RightToLeft")));
			this.mFileDescriptionExampleLabel.Size = ((System.Drawing.Size)(resources.GetObject("mFileDescriptionExampleLabel.Size")));
			this.mFileDescriptionExampleLabel.TabIndex = ((int)(resources.GetObject("mFileDescriptionExampleLabel.TabIndex")));
			this.mFileDescriptionExampleLabel.Text = resources.GetString("mFileDescriptionExampleLabel.Text");
			this.mFileDescriptionExampleLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileDescriptionExampleLabel.TextAlign")));
			this.mFileDescriptionExampleLabel.Visible = ((bool)(resources.GetObject("mFileDescriptionExampleLabel.Visible")));
			// 
			// mFileExtensionLabel
			// 
			this.mFileExtensionLabel.AccessibleDescription = resources.GetString("mFileExtensionLabel.AccessibleDescription");
			this.mFileExtensionLabel.AccessibleName = resources.GetString("mFileExtensionLabel.AccessibleName");
			this.mFileExtensionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileExtensionLabel.Anchor")));
			this.mFileExtensionLabel.AutoSize = ((bool)(resources.GetObject("mFileExtensionLabel.AutoSize")));
			this.mFileExtensionLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileExtensionLabel.Dock")));
			this.mFileExtensionLabel.Enabled = ((bool)(resources.GetObject("mFileExtensionLabel.Enabled")));
			this.mFileExtensionLabel.Font = ((System.Drawing.Font)(resources.GetObject("mFileExtensionLabel.Font")));
			this.mFileExtensionLabel.Image = ((System.Drawing.Image)(resources.GetObject("mFileExtensionLabel.Image")));
			this.mFileExtensionLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileExtensionLabel.ImageAlign")));
			this.mFileExtensionLabel.ImageIndex = ((int)(resources.GetObject("mFileExtensionLabel.ImageIndex")));
			this.mFileExtensionLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileExtensionLabel.ImeMode")));
			this.mFileExtensionLabel.Location = ((System.Drawing.Point)(resources.GetObject("mFileExtensionLabel.Location")));
			this.mFileExtensionLabel.Name = "mFileExtensionLabel";
			this.mFileExtensionLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileExtensionLabel.RightToLeft")));
			this.mFileExtensionLabel.Size = ((System.Drawing.Size)(resources.GetObject("mFileExtensionLabel.Size")));
			this.mFileExtensionLabel.TabIndex = ((int)(resources.GetObject("mFileExtensionLabel.TabIndex")));
			this.mFileExtensionLabel.Text = resources.GetString("mFileExtensionLabel.Text");
			this.mFileExtensionLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileExtensionLabel.TextAlign")));
			this.mFileExtensionLabel.Visible = ((bool)(resources.GetObject("mFileExtensionLabel.Visible")));
			// 
			// mOKButton
			// 
			this.mOKButton.AccessibleDescription = resources.GetString("mOKButton.AccessibleDescription");
			this.mOKButton.AccessibleName = resources.GetString("mOKButton.AccessibleName");
			this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOKButton.Anchor")));
			this.mOKButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.BackgroundImage")));
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOKButton.Dock")));
			this.mOKButton.Enabled = ((bool)(resources.GetObject("mOKButton.Enabled")));
			this.mOKButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mOKButton.FlatStyle")));
			this.mOKButton.Font = ((System.Drawing.Font)(resources.GetObject("mOKButton.Font")));
			this.mOKButton.Image = ((System.Drawing.Image)(resources.GetObject("mOKButton.Image")));
			this.mOKButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOKButton.ImageAlign")));
			this.mOKButton.ImageIndex = ((int)(resources.GetObject("mOKButton.ImageIndex")));
			this.mOKButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOKButton.ImeMode")));
			this.mOKButton.Location = ((System.Drawing.Point)(resources.GetObject("mOKButton.Location")));
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOKButton.RightToLeft")));
			this.mOKButton.Size = ((System.Drawing.Size)(resources.GetObject("mOKButton.Size")));
			this.mOKButton.TabIndex = ((int)(resources.GetObject("mOKButton.TabIndex")));
			this.mOKButton.Text = resources.GetString("mOKButton.Text");
			this.mOKButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOKButton.TextAlign")));
			this.mOKButton.Visible = ((bool)(resources.GetObject("mOKButton.Visible")));
			// 
			// mCancelButton
			// 
			this.mCancelButton.AccessibleDescription = resources.GetString("mCancelButton.AccessibleDescription");
			this.mCancelButton.AccessibleName = resources.GetString("mCancelButton.AccessibleName");
			this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mCancelButton.Anchor")));
			this.mCancelButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.BackgroundImage")));
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mCancelButton.Dock")));
			this.mCancelButton.Enabled = ((bool)(resources.GetObject("mCancelButton.Enabled")));
			this.mCancelButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mCancelButton.FlatStyle")));
			this.mCancelButton.Font = ((System.Drawing.Font)(resources.GetObject("mCancelButton.Font")));
			this.mCancelButton.Image = ((System.Drawing.Image)(resources.GetObject("mCancelButton.Image")));
			this.mCancelButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCancelButton.ImageAlign")));
			this.mCancelButton.ImageIndex = ((int)(resources.GetObject("mCancelButton.ImageIndex")));
			this.mCancelButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mCancelButton.ImeMode")));
			this.mCancelButton.Location = ((System.Drawing.Point)(resources.GetObject("mCancelButton.Location")));
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mCancelButton.RightToLeft")));
			this.mCancelButton.Size = ((System.Drawing.Size)(resources.GetObject("mCancelButton.Size")));
			this.mCancelButton.TabIndex = ((int)(resources.GetObject("mCancelButton.TabIndex")));
			this.mCancelButton.Text = resources.GetString("mCancelButton.Text");
			this.mCancelButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCancelButton.TextAlign")));
			this.mCancelButton.Visible = ((bool)(resources.GetObject("mCancelButton.Visible")));
			// 
			// mFileExtensionExampleLabel
			// 
			this.mFileExtensionExampleLabel.AccessibleDescription = resources.GetString("mFileExtensionExampleLabel.AccessibleDescription");
			this.mFileExtensionExampleLabel.AccessibleName = resources.GetString("mFileExtensionExampleLabel.AccessibleName");
			this.mFileExtensionExampleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileExtensionExampleLabel.Anchor")));
			this.mFileExtensionExampleLabel.AutoSize = ((bool)(resources.GetObject("mFileExtensionExampleLabel.AutoSize")));
			this.mFileExtensionExampleLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileExtensionExampleLabel.Dock")));
			this.mFileExtensionExampleLabel.Enabled = ((bool)(resources.GetObject("mFileExtensionExampleLabel.Enabled")));
			this.mFileExtensionExampleLabel.Font = ((System.Drawing.Font)(resources.GetObject("mFileExtensionExampleLabel.Font")));
			this.mFileExtensionExampleLabel.Image = ((System.Drawing.Image)(resources.GetObject("mFileExtensionExampleLabel.Image")));
			this.mFileExtensionExampleLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileExtensionExampleLabel.ImageAlign")));
			this.mFileExtensionExampleLabel.ImageIndex = ((int)(resources.GetObject("mFileExtensionExampleLabel.ImageIndex")));
			this.mFileExtensionExampleLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileExtensionExampleLabel.ImeMode")));
			this.mFileExtensionExampleLabel.Location = ((System.Drawing.Point)(resources.GetObject("mFileExtensionExampleLabel.Location")));
			this.mFileExtensionExampleLabel.Name = "mFileExtensionExampleLabel";
			this.mFileExtensionExampleLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileExtensionExampleLabel.RightToLeft")));
			this.mFileExtensionExampleLabel.Size = ((System.Drawing.Size)(resources.GetObject("mFileExtensionExampleLabel.Size")));
			this.mFileExtensionExampleLabel.TabIndex = ((int)(resources.GetObject("mFileExtensionExampleLabel.TabIndex")));
			this.mFileExtensionExampleLabel.Text = resources.GetString("mFileExtensionExampleLabel.Text");
			this.mFileExtensionExampleLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileExtensionExampleLabel.TextAlign")));
			this.mFileExtensionExampleLabel.Visible = ((bool)(resources.GetObject("mFileExtensionExampleLabel.Visible")));
			// 
			// mIntroductoryText
			// 
			this.mIntroductoryText.AccessibleDescription = resources.GetString("mIntroductoryText.AccessibleDescription");
			this.mIntroductoryText.AccessibleName = resources.GetString("mIntroductoryText.AccessibleName");
			this.mIntroductoryText.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mIntroductoryText.Anchor")));
			this.mIntroductoryText.AutoSize = ((bool)(resources.GetObject("mIntroductoryText.AutoSize")));
			this.mIntroductoryText.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mIntroductoryText.Dock")));
			this.mIntroductoryText.Enabled = ((bool)(resources.GetObject("mIntroductoryText.Enabled")));
			this.mIntroductoryText.Font = ((System.Drawing.Font)(resources.GetObject("mIntroductoryText.Font")));
			this.mIntroductoryText.Image = ((System.Drawing.Image)(resources.GetObject("mIntroductoryText.Image")));
			this.mIntroductoryText.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mIntroductoryText.ImageAlign")));
			this.mIntroductoryText.ImageIndex = ((int)(resources.GetObject("mIntroductoryText.ImageIndex")));
			this.mIntroductoryText.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mIntroductoryText.ImeMode")));
			this.mIntroductoryText.Location = ((System.Drawing.Point)(resources.GetObject("mIntroductoryText.Location")));
			this.mIntroductoryText.Name = "mIntroductoryText";
			this.mIntroductoryText.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mIntroductoryText.RightToLeft")));
			this.mIntroductoryText.Size = ((System.Drawing.Size)(resources.GetObject("mIntroductoryText.Size")));
			this.mIntroductoryText.TabIndex = ((int)(resources.GetObject("mIntroductoryText.TabIndex")));
			this.mIntroductoryText.Text = resources.GetString("mIntroductoryText.Text");
			this.mIntroductoryText.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mIntroductoryText.TextAlign")));
			this.mIntroductoryText.Visible = ((bool)(resources.GetObject("mIntroductoryText.Visible")));
			// 
			// mDirectoryLabel
			// 
			this.mDirectoryLabel.AccessibleDescription = resources.GetString("mDirectoryLabel.AccessibleDescription");
			this.mDirectoryLabel.AccessibleName = resources.GetString("mDirectoryLabel.AccessibleName");
			this.mDirectoryLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDirectoryLabel.Anchor")));
			this.mDirectoryLabel.AutoSize = ((bool)(resources.GetObject("mDirectoryLabel.AutoSize")));
			this.mDirectoryLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDirectoryLabel.Dock")));
			this.mDirectoryLabel.Enabled = ((bool)(resources.GetObject("mDirectoryLabel.Enabled")));
			this.mDirectoryLabel.Font = ((System.Drawing.Font)(resources.GetObject("mDirectoryLabel.Font")));
			this.mDirectoryLabel.Image = ((System.Drawing.Image)(resources.GetObject("mDirectoryLabel.Image")));
			this.mDirectoryLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLabel.ImageAlign")));
			this.mDirectoryLabel.ImageIndex = ((int)(resources.GetObject("mDirectoryLabel.ImageIndex")));
			this.mDirectoryLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDirectoryLabel.ImeMode")));
			this.mDirectoryLabel.Location = ((System.Drawing.Point)(resources.GetObject("mDirectoryLabel.Location")));
			this.mDirectoryLabel.Name = "mDirectoryLabel";
			this.mDirectoryLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDirectoryLabel.RightToLeft")));
			this.mDirectoryLabel.Size = ((System.Drawing.Size)(resources.GetObject("mDirectoryLabel.Size")));
			this.mDirectoryLabel.TabIndex = ((int)(resources.GetObject("mDirectoryLabel.TabIndex")));
			this.mDirectoryLabel.Text = resources.GetString("mDirectoryLabel.Text");
			this.mDirectoryLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLabel.TextAlign")));
			this.mDirectoryLabel.Visible = ((bool)(resources.GetObject("mDirectoryLabel.Visible")));
			// 
			// mDirectoryLinkLabel
			// 
			this.mDirectoryLinkLabel.AccessibleDescription = resources.GetString("mDirectoryLinkLabel.AccessibleDescription");
			this.mDirectoryLinkLabel.AccessibleName = resources.GetString("mDirectoryLinkLabel.AccessibleName");
			this.mDirectoryLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDirectoryLinkLabel.Anchor")));
			this.mDirectoryLinkLabel.AutoSize = ((bool)(resources.GetObject("mDirectoryLinkLabel.AutoSize")));
			this.mDirectoryLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDirectoryLinkLabel.Dock")));
			this.mDirectoryLinkLabel.Enabled = ((bool)(resources.GetObject("mDirectoryLinkLabel.Enabled")));
			this.mDirectoryLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mDirectoryLinkLabel.Font")));
			this.mDirectoryLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mDirectoryLinkLabel.Image")));
			this.mDirectoryLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLinkLabel.ImageAlign")));
			this.mDirectoryLinkLabel.ImageIndex = ((int)(resources.GetObject("mDirectoryLinkLabel.ImageIndex")));
			this.mDirectoryLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDirectoryLinkLabel.ImeMode")));
			this.mDirectoryLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mDirectoryLinkLabel.LinkArea")));
			this.mDirectoryLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mDirectoryLinkLabel.Location")));
			this.mDirectoryLinkLabel.Name = "mDirectoryLinkLabel";
			this.mDirectoryLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDirectoryLinkLabel.RightToLeft")));
			this.mDirectoryLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mDirectoryLinkLabel.Size")));
			this.mDirectoryLinkLabel.TabIndex = ((int)(resources.GetObject("mDirectoryLinkLabel.TabIndex")));
			this.mDirectoryLinkLabel.Text = resources.GetString("mDirectoryLinkLabel.Text");
			this.mDirectoryLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLinkLabel.TextAlign")));
			this.mDirectoryLinkLabel.Visible = ((bool)(resources.GetObject("mDirectoryLinkLabel.Visible")));
			this.mDirectoryLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mDirectoryLinkLabel_LinkClicked);
			// 
			// mFolderBrowserDialog
			// 
			this.mFolderBrowserDialog.Description = resources.GetString("mFolderBrowserDialog.Description");
			this.mFolderBrowserDialog.SelectedPath = resources.GetString("mFolderBrowserDialog.SelectedPath");
			// 
			// mDirectoryLinkLabelStartingText
			// 
			this.mDirectoryLinkLabelStartingText.AccessibleDescription = resources.GetString("mDirectoryLinkLabelStartingText.AccessibleDescription");
			this.mDirectoryLinkLabelStartingText.AccessibleName = resources.GetString("mDirectoryLinkLabelStartingText.AccessibleName");
			this.mDirectoryLinkLabelStartingText.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDirectoryLinkLabelStartingText.Anchor")));
			this.mDirectoryLinkLabelStartingText.AutoSize = ((bool)(resources.GetObject("mDirectoryLinkLabelStartingText.AutoSize")));
			this.mDirectoryLinkLabelStartingText.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDirectoryLinkLabelStartingText.Dock")));
			this.mDirectoryLinkLabelStartingText.Enabled = ((bool)(resources.GetObject("mDirectoryLinkLabelStartingText.Enabled")));
			this.mDirectoryLinkLabelStartingText.Font = ((System.Drawing.Font)(resources.GetObject("mDirectoryLinkLabelStartingText.Font")));
			this.mDirectoryLinkLabelStartingText.Image = ((System.Drawing.Image)(resources.GetObject("mDirectoryLinkLabelStartingText.Image")));
			this.mDirectoryLinkLabelStartingText.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLinkLabelStartingText.ImageAlign")));
			this.mDirectoryLinkLabelStartingText.ImageIndex = ((int)(resources.GetObject("mDirectoryLinkLabelStartingText.ImageIndex")));
			this.mDirectoryLinkLabelStartingText.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDirectoryLinkLabelStartingText.ImeMode")));
			this.mDirectoryLinkLabelStartingText.Location = ((System.Drawing.Point)(resources.GetObject("mDirectoryLinkLabelStartingText.Location")));
			this.mDirectoryLinkLabelStartingText.Name = "mDirectoryLinkLabelStartingText";
			this.mDirectoryLinkLabelStartingText.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDirectoryLinkLabelStartingText.RightToLeft")));
			this.mDirectoryLinkLabelStartingText.Size = ((System.Drawing.Size)(resources.GetObject("mDirectoryLinkLabelStartingText.Size")));
			this.mDirectoryLinkLabelStartingText.TabIndex = ((int)(resources.GetObject("mDirectoryLinkLabelStartingText.TabIndex")));
			this.mDirectoryLinkLabelStartingText.Text = resources.GetString("mDirectoryLinkLabelStartingText.Text");
			this.mDirectoryLinkLabelStartingText.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDirectoryLinkLabelStartingText.TextAlign")));
			this.mDirectoryLinkLabelStartingText.Visible = ((bool)(resources.GetObject("mDirectoryLinkLabelStartingText.Visible")));
			// 
			// CustomQuickPick
			// 
			this.AcceptButton = this.mOKButton;
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.mCancelButton;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.mDirectoryLinkLabelStartingText);
			this.Controls.Add(this.mDirectoryLinkLabel);
			this.Controls.Add(this.mDirectoryLabel);
			this.Controls.Add(this.mIntroductoryText);
			this.Controls.Add(this.mFileExtensionExampleLabel);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mFileExtensionLabel);
			this.Controls.Add(this.mFileDescriptionExampleLabel);
			this.Controls.Add(this.mFileDescriptionLabel);
			this.Controls.Add(this.mFileDescriptionTextBox);
			this.Controls.Add(this.mFileExtensionTextBox);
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
			this.Name = "CustomQuickPick";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CustomQuickPick_Closing);
			this.Load += new System.EventHandler(this.CustomQuickPick_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void mDirectoryLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			DialogResult ret = this.mFolderBrowserDialog.ShowDialog();

			if (ret == DialogResult.OK)// Valid directory chosen
			{
				// A missing setting defaults to the "False" string, so network folders are refused
				// unless EnableNetSource is stored as something else; the check is an exact
				// comparison with bool.FalseString.
				if (Shell32.PathIsNetworkPath(this.mFolderBrowserDialog.SelectedPath) && mSettings.GetSettingStr("Behavior", "EnableNetSource", bool.FalseString) == bool.FalseString)
					MessageBox.Show(this, resourcesFormStrings.GetString("MessageBoxLocalPath.Text"),
						resourcesFormStrings.GetString("MessageBoxLocalPathCaption.Text"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				else
					this.mDirectoryLinkLabel.Text = this.mFolderBrowserDialog.SelectedPath;
			}
		}

		private void CustomQuickPick_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Validation runs only for an OK close. Checks run in order and only the first failure
			// is reported: empty extension, then no leading dot (".txt" passes, "txt" fails), then
			// empty description. Setting e.Cancel keeps the dialog open for correction.
			if (this.DialogResult == DialogResult.OK)
			{
				bool hadError = false;
				string message = "";
				string caption = "";
			
				if (this.mFileExtensionTextBox.Text.Length == 0)
				{
					hadError = true;
					message = resourcesFormStrings.GetString("FileExtText.Text");
					caption = resourcesFormStrings.GetString("FileExtCaption.Text");
				}
				else if (!this.mFileExtensionTextBox.Text.StartsWith("."))
				{
					hadError = true;
					message = resourcesFormStrings.GetString("FileExtBeginText.Text");
					caption = resourcesFormStrings.GetString("FileExtBeginCaption.Text");
				}
				else if (this.mFileDescriptionTextBox.Text.Length == 0)
				{
					hadError = true;
					message = resourcesFormStrings.GetString("FileDescText.Text");
					caption = resourcesFormStrings.GetString("FileDescCaption.Text");
				}

				if (hadError)
				{
					MessageBox.Show(this, message, caption);
					e.Cancel = true;
				}
				else // Store the changes before leaving the dialog.
				{
					mFileExtension = this.mFileExtensionTextBox.Text;
					mFileDescription = this.mFileDescriptionTextBox.Text;
				
					// The label still equals the placeholder copied in Load when no folder was
					// chosen, so mDirectory stays null in that case.
					if (String.Compare(this.mDirectoryLinkLabel.Text, this.mDirectoryLinkLabelStartingText.Text) != 0) // if different, text was changed
						mDirectory = this.mDirectoryLinkLabel.Text;
				}
			}
		}

		private void CustomQuickPick_Load(object sender, System.EventArgs e)
		{
			this.mDirectoryLinkLabel.Text = this.mDirectoryLinkLabelStartingText.Text;
		}

		public string FileExtension
		{
			// A stored ".log" yields "*.log". Before an accepted close the field is null, which
			// concatenates as empty and gives "*".
			get { return "*" + mFileExtension; }
		}

		public string FileDescription
		{
			get { return mFileDescription; }
		}

		public string Directory
		{
			// Null unless a folder was chosen and the dialog was accepted.
			get { return mDirectory; }
		}
	}
}
