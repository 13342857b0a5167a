/*
 * Starts either the backup or the sync program. Main runs in this order: it sets the UI culture
 * from the app settings and stops if another launcher instance is running. It then checks a
 * registry value, sends a quit message to any running monitor window, rebuilds the command line
 * and appends update arguments before starting the chosen executable. Main does not build the form
 * itself. The form's constructor keeps the argument and update strings, and the backup button
 * passes them to LaunchApp before the application exits.
 */
namespace Galvilix.BMU.Tools
{
	using System;
	using System.Drawing;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Resources;
	using System.Configuration;
	using System.Threading;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Text;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using DevComponents.DotNetBar;
	using Galvilix.Interop;
	using Galvilix.Utility;
	using System.IO;

	public sealed class BMULauncher : System.Windows.Forms.Form
	{
		private PanelEx panelEx1;
		private PanelEx panelEx2;
		private System.Windows.Forms.LinkLabel mHelpLinkLabel;
		private System.Windows.Forms.Button mBackUpNowButton;
		private System.Windows.Forms.Button mRestoreNowButton;
		private System.Windows.Forms.Label mRestoreLabel;
		private System.Windows.Forms.Label mBackupLabel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label mWelcomeLabel;
		/// <summary>
		/// Static because Main sets it before any form exists. It holds the id that
		/// RegisterWindowMessage returns for the product's quit string, so the monitor must
		/// register the same string to recognise it.
		/// </summary>
		private static uint sQuitGartelixMessage;
		private System.Windows.Forms.Panel mTopPanel;
		private System.Windows.Forms.PictureBox mGartelixLogo;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel mBottomPanel;
	
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Passed unchanged to LaunchApp by the backup button, together with mUpdateCmd.
		/// </summary>
		private string mArgString;
		private string mUpdateCmd;

		public BMULauncher(string argString, string updateCmd)
		{
			InitializeComponent();
			mArgString = argString;
			mUpdateCmd = updateCmd;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}				
			}
			// Exceptions from base disposal are logged and swallowed rather than passed on to the
			// caller.
			try
			{
				base.Dispose( disposing );
			}
			catch (Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		#region Windows Form Designer generated code
		
		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(BMULauncher));
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.mWelcomeLabel = new System.Windows.Forms.Label();
			this.mRestoreLabel = new System.Windows.Forms.Label();
			this.mBackUpNowButton = new System.Windows.Forms.Button();
			this.mBackupLabel = new System.Windows.Forms.Label();
			this.mRestoreNowButton = new System.Windows.Forms.Button();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mTopPanel = new System.Windows.Forms.Panel();
			this.mGartelixLogo = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.mBottomPanel = new System.Windows.Forms.Panel();
			this.panelEx2.SuspendLayout();
			this.mTopPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelEx1
			// 
			this.panelEx1.AccessibleDescription = resources.GetString("panelEx1.AccessibleDescription");
			this.panelEx1.AccessibleName = resources.GetString("panelEx1.AccessibleName");
			this.panelEx1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelEx1.Anchor")));
			this.panelEx1.AutoScroll = ((bool)(resources.GetObject("panelEx1.AutoScroll")));
			this.panelEx1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelEx1.AutoScrollMargin")));
			this.panelEx1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelEx1.AutoScrollMinSize")));
			this.panelEx1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.BackgroundImage")));
			this.panelEx1.CanvasColor = System.Drawing.Color.Transparent;
			this.panelEx1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelEx1.Dock")));
			this.panelEx1.Enabled = ((bool)(resources.GetObject("panelEx1.Enabled")));
			this.panelEx1.Font = ((System.Drawing.Font)(resources.GetObject("panelEx1.Font")));
			this.panelEx1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelEx1.ImeMode")));
			this.panelEx1.Location = ((System.Drawing.Point)(resources.GetObject("panelEx1.Location")));
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelEx1.RightToLeft")));
			this.panelEx1.Size = ((System.Drawing.Size)(resources.GetObject("panelEx1.Size")));
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = ((System.Byte)(150));
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackColor2.Alpha = ((System.Byte)(150));
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
			this.panelEx1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Center;
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx1.Style.GradientAngle = 90;
			this.panelEx1.TabIndex = ((int)(resources.GetObject("panelEx1.TabIndex")));
			this.panelEx1.Text = resources.GetString("panelEx1.Text");
			this.panelEx1.Visible = ((bool)(resources.GetObject("panelEx1.Visible")));
			// 
			// panelEx2
			// 
			this.panelEx2.AccessibleDescription = resources.GetString("panelEx2.AccessibleDescription");
			this.panelEx2.AccessibleName = resources.GetString("panelEx2.AccessibleName");
			this.panelEx2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelEx2.Anchor")));
			this.panelEx2.AutoScroll = ((bool)(resources.GetObject("panelEx2.AutoScroll")));
			this.panelEx2.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelEx2.AutoScrollMargin")));
			this.panelEx2.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelEx2.AutoScrollMinSize")));
			this.panelEx2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx2.BackgroundImage")));
			this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
			this.panelEx2.Controls.Add(this.mWelcomeLabel);
			this.panelEx2.Controls.Add(this.mRestoreLabel);
			this.panelEx2.Controls.Add(this.mBackUpNowButton);
			this.panelEx2.Controls.Add(this.mBackupLabel);
			this.panelEx2.Controls.Add(this.mRestoreNowButton);
			this.panelEx2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelEx2.Dock")));
			this.panelEx2.Enabled = ((bool)(resources.GetObject("panelEx2.Enabled")));
			this.panelEx2.Font = ((System.Drawing.Font)(resources.GetObject("panelEx2.Font")));
			this.panelEx2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelEx2.ImeMode")));
			this.panelEx2.Location = ((System.Drawing.Point)(resources.GetObject("panelEx2.Location")));
			this.panelEx2.Name = "panelEx2";
			this.panelEx2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelEx2.RightToLeft")));
			this.panelEx2.Size = ((System.Drawing.Size)(resources.GetObject("panelEx2.Size")));
			this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
			this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx2.Style.GradientAngle = 90;
			this.panelEx2.TabIndex = ((int)(resources.GetObject("panelEx2.TabIndex")));
			this.panelEx2.Text = resources.GetString("panelEx2.Text");
			this.panelEx2.Visible = ((bool)(resources.GetObject("panelEx2.Visible")));
			// 
			// mWelcomeLabel
			// 
			this.mWelcomeLabel.AccessibleDescription = resources.GetString("mWelcomeLabel.AccessibleDescription");
			this.mWelcomeLabel.AccessibleName = resources.GetString("mWelcomeLabel.AccessibleName");
			this.mWelcomeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mWelcomeLabel.Anchor")));
			this.mWelcomeLabel.AutoSize = ((bool)(resources.GetObject("mWelcomeLabel.AutoSize")));
			this.mWelcomeLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mWelcomeLabel.Dock")));
			this.mWelcomeLabel.Enabled = ((bool)(resources.GetObject("mWelcomeLabel.Enabled")));
			this.mWelcomeLabel.Font = ((System.Drawing.Font)(resources.GetObject("mWelcomeLabel.Font")));
			this.mWelcomeLabel.Image = ((System.Drawing.Image)(resources.GetObject("mWelcomeLabel.Image")));
			this.mWelcomeLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mWelcomeLabel.ImageAlign")));
			this.mWelcomeLabel.ImageIndex = ((int)(resources.GetObject("mWelcomeLabel.ImageIndex")));
			this.mWelcomeLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mWelcomeLabel.ImeMode")));
			this.mWelcomeLabel.Location = ((System.Drawing.Point)(resources.GetObject("mWelcomeLabel.Location")));
			this.mWelcomeLabel.Name = "mWelcomeLabel";
			this.mWelcomeLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mWelcomeLabel.RightToLeft")));
			this.mWelcomeLabel.Size = ((System.Drawing.Size)(resources.GetObject("mWelcomeLabel.Size")));
			this.mWelcomeLabel.TabIndex = ((int)(resources.GetObject("mWelcomeLabel.TabIndex")));
			this.mWelcomeLabel.Text = resources.GetString("mWelcomeLabel.Text");
			this.mWelcomeLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mWelcomeLabel.TextAlign")));
			this.mWelcomeLabel.Visible = ((bool)(resources.GetObject("mWelcomeLabel.Visible")));
			// 
			// mRestoreLabel
			// 
			this.mRestoreLabel.AccessibleDescription = resources.GetString("mRestoreLabel.AccessibleDescription");
			this.mRestoreLabel.AccessibleName = resources.GetString("mRestoreLabel.AccessibleName");
			this.mRestoreLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mRestoreLabel.Anchor")));
			this.mRestoreLabel.AutoSize = ((bool)(resources.GetObject("mRestoreLabel.AutoSize")));
			this.mRestoreLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mRestoreLabel.Dock")));
			this.mRestoreLabel.Enabled = ((bool)(resources.GetObject("mRestoreLabel.Enabled")));
			this.mRestoreLabel.Font = ((System.Drawing.Font)(resources.GetObject("mRestoreLabel.Font")));
			this.mRestoreLabel.Image = ((System.Drawing.Image)(resources.GetObject("mRestoreLabel.Image")));
			this.mRestoreLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mRestoreLabel.ImageAlign")));
			this.mRestoreLabel.ImageIndex = ((int)(resources.GetObject("mRestoreLabel.ImageIndex")));
			this.mRestoreLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mRestoreLabel.ImeMode")));
			this.mRestoreLabel.Location = ((System.Drawing.Point)(resources.GetObject("mRestoreLabel.Location")));
			this.mRestoreLabel.Name = "mRestoreLabel";
			this.mRestoreLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mRestoreLabel.RightToLeft")));
			this.mRestoreLabel.Size = ((System.Drawing.Size)(resources.GetObject("mRestoreLabel.Size")));
			this.mRestoreLabel.TabIndex = ((int)(resources.GetObject("mRestoreLabel.TabIndex")));
			this.mRestoreLabel.Text = resources.GetString("mRestoreLabel.Text");
			this.mRestoreLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mRestoreLabel.TextAlign")));
			this.mRestoreLabel.Visible = ((bool)(resources.GetObject("mRestoreLabel.Visible")));
			// 
			// mBackUpNowButton
			// 
			this.mBackUpNowButton.AccessibleDescription = resources.GetString("mBackUpNowButton.AccessibleDescription");
			this.mBackUpNowButton.AccessibleName = resources.GetString("mBackUpNowButton.AccessibleName");
			this.mBackUpNowButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mBackUpNowButton.Anchor")));
			this.mBackUpNowButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mBackUpNowButton.BackgroundImage")));
			this.mBackUpNowButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mBackUpNowButton.Dock")));
			this.mBackUpNowButton.Enabled = ((bool)(resources.GetObject("mBackUpNowButton.Enabled")));
			this.mBackUpNowButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mBackUpNowButton.FlatStyle")));
			this.mBackUpNowButton.Font = ((System.Drawing.Font)(resources.GetObject("mBackUpNowButton.Font")));
			this.mBackUpNowButton.ForeColor = System.Drawing.Color.Black;
			this.mBackUpNowButton.Image = ((System.Drawing.Image)(resources.GetObject("mBackUpNowButton.Image")));
			this.mBackUpNowButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mBackUpNowButton.ImageAlign")));
			this.mBackUpNowButton.ImageIndex = ((int)(resources.GetObject("mBackUpNowButton.ImageIndex")));
			this.mBackUpNowButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mBackUpNowButton.ImeMode")));
			this.mBackUpNowButton.Location = ((System.Drawing.Point)(resources.GetObject("mBackUpNowButton.Location")));
			this.mBackUpNowButton.Name = "mBackUpNowButton";
			this.mBackUpNowButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mBackUpNowButton.RightToLeft")));
			this.mBackUpNowButton.Size = ((System.Drawing.Size)(resources.GetObject("mBackUpNowButton.Size")));
			this.mBackUpNowButton.TabIndex = ((int)(resources.GetObject("mBackUpNowButton.TabIndex")));
			this.mBackUpNowButton.Text = resources.GetString("mBackUpNowButton.Text");
			this.mBackUpNowButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mBackUpNowButton.TextAlign")));
			this.mBackUpNowButton.Visible = ((bool)(resources.GetObject("mBackUpNowButton.Visible")));
			this.mBackUpNowButton.Click += new System.EventHandler(this.mBackUpNowButton_Click);
			// 
			// mBackupLabel
			// 
			this.mBackupLabel.AccessibleDescription = resources.GetString("mBackupLabel.AccessibleDescription");
			this.mBackupLabel.AccessibleName = resources.GetString("mBackupLabel.AccessibleName");
			this.mBackupLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mBackupLabel.Anchor")));
			this.mBackupLabel.AutoSize = ((bool)(resources.GetObject("mBackupLabel.AutoSize")));
			this.mBackupLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mBackupLabel.Dock")));
			this.mBackupLabel.Enabled = ((bool)(resources.GetObject("mBackupLabel.Enabled")));
			this.mBackupLabel.Font = ((System.Drawing.Font)(resources.GetObject("mBackupLabel.Font")));
			this.mBackupLabel.Image = ((System.Drawing.Image)(resources.GetObject("mBackupLabel.Image")));
			this.mBackupLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mBackupLabel.ImageAlign")));
			this.mBackupLabel.ImageIndex = ((int)(resources.GetObject("mBackupLabel.ImageIndex")));
			this.mBackupLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mBackupLabel.ImeMode")));
			this.mBackupLabel.Location = ((System.Drawing.Point)(resources.GetObject("mBackupLabel.Location")));
			this.mBackupLabel.Name = "mBackupLabel";
			this.mBackupLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mBackupLabel.RightToLeft")));
			this.mBackupLabel.Size = ((System.Drawing.Size)(resources.GetObject("mBackupLabel.Size")));
			this.mBackupLabel.TabIndex = ((int)(resources.GetObject("mBackupLabel.TabIndex")));
			this.mBackupLabel.Text = resources.GetString("mBackupLabel.Text");
			this.mBackupLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mBackupLabel.TextAlign")));
			this.mBackupLabel.Visible = ((bool)(resources.GetObject("mBackupLabel.Visible")));
			// 
			// mRestoreNowButton
			// 
			this.mRestoreNowButton.AccessibleDescription = resources.GetString("mRestoreNowButton.AccessibleDescription");
			this.mRestoreNowButton.AccessibleName = resources.GetString("mRestoreNowButton.AccessibleName");
			this.mRestoreNowButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mRestoreNowButton.Anchor")));
			this.mRestoreNowButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mRestoreNowButton.BackgroundImage")));
			this.mRestoreNowButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mRestoreNowButton.Dock")));
			this.mRestoreNowButton.Enabled = ((bool)(resources.GetObject("mRestoreNowButton.Enabled")));
			this.mRestoreNowButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mRestoreNowButton.FlatStyle")));
			this.mRestoreNowButton.Font = ((System.Drawing.Font)(resources.GetObject("mRestoreNowButton.Font")));
			this.mRestoreNowButton.ForeColor = System.Drawing.Color.Black;
			this.mRestoreNowButton.Image = ((System.Drawing.Image)(resources.GetObject("mRestoreNowButton.Image")));
			this.mRestoreNowButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mRestoreNowButton.ImageAlign")));
			this.mRestoreNowButton.ImageIndex = ((int)(resources.GetObject("mRestoreNowButton.ImageIndex")));
			this.mRestoreNowButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mRestoreNowButton.ImeMode")));
			this.mRestoreNowButton.Location = ((System.Drawing.Point)(resources.GetObject("mRestoreNowButton.Location")));
			this.mRestoreNowButton.Name = "mRestoreNowButton";
			this.mRestoreNowButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mRestoreNowButton.RightToLeft")));
			this.mRestoreNowButton.Size = ((System.Drawing.Size)(resources.GetObject("mRestoreNowButton.Size")));
			this.mRestoreNowButton.TabIndex = ((int)(resources.GetObject("mRestoreNowButton.TabIndex")));
			this.mRestoreNowButton.Text = resources.GetString("mRestoreNowButton.Text");
			this.mRestoreNowButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mRestoreNowButton.TextAlign")));
			this.mRestoreNowButton.Visible = ((bool)(resources.GetObject("mRestoreNowButton.Visible")));
			this.mRestoreNowButton.Click += new System.EventHandler(this.mRestoreNowButton_Click);
			// 
			// mHelpLinkLabel
			// 
			this.mHelpLinkLabel.AccessibleDescription = resources.GetString("mHelpLinkLabel.AccessibleDescription");
			this.mHelpLinkLabel.AccessibleName = resources.GetString("mHelpLinkLabel.AccessibleName");
			this.mHelpLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mHelpLinkLabel.Anchor")));
			this.mHelpLinkLabel.AutoSize = ((bool)(resources.GetObject("mHelpLinkLabel.AutoSize")));
			this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.mHelpLinkLabel.Cursor = System.Windows.Forms.Cursors.Help;
			this.mHelpLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mHelpLinkLabel.Dock")));
			this.mHelpLinkLabel.Enabled = ((bool)(resources.GetObject("mHelpLinkLabel.Enabled")));
			this.mHelpLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mHelpLinkLabel.Font")));
			this.mHelpLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mHelpLinkLabel.Image")));
			this.mHelpLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mHelpLinkLabel.ImageAlign")));
			this.mHelpLinkLabel.ImageIndex = ((int)(resources.GetObject("mHelpLinkLabel.ImageIndex")));
			this.mHelpLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mHelpLinkLabel.ImeMode")));
			this.mHelpLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mHelpLinkLabel.LinkArea")));
			this.mHelpLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mHelpLinkLabel.Location")));
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mHelpLinkLabel.RightToLeft")));
			this.mHelpLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mHelpLinkLabel.Size")));
			this.mHelpLinkLabel.TabIndex = ((int)(resources.GetObject("mHelpLinkLabel.TabIndex")));
			this.mHelpLinkLabel.TabStop = true;
			this.mHelpLinkLabel.Text = resources.GetString("mHelpLinkLabel.Text");
			this.mHelpLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mHelpLinkLabel.TextAlign")));
			this.mHelpLinkLabel.Visible = ((bool)(resources.GetObject("mHelpLinkLabel.Visible")));
			this.mHelpLinkLabel.Click += new System.EventHandler(this.mHelpLinkLabel_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = resources.GetString("pictureBox1.AccessibleDescription");
			this.pictureBox1.AccessibleName = resources.GetString("pictureBox1.AccessibleName");
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBox1.Anchor")));
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
			this.pictureBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBox1.Dock")));
			this.pictureBox1.Enabled = ((bool)(resources.GetObject("pictureBox1.Enabled")));
			this.pictureBox1.Font = ((System.Drawing.Font)(resources.GetObject("pictureBox1.Font")));
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBox1.ImeMode")));
			this.pictureBox1.Location = ((System.Drawing.Point)(resources.GetObject("pictureBox1.Location")));
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBox1.RightToLeft")));
			this.pictureBox1.Size = ((System.Drawing.Size)(resources.GetObject("pictureBox1.Size")));
			this.pictureBox1.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBox1.SizeMode")));
			this.pictureBox1.TabIndex = ((int)(resources.GetObject("pictureBox1.TabIndex")));
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Text = resources.GetString("pictureBox1.Text");
			this.pictureBox1.Visible = ((bool)(resources.GetObject("pictureBox1.Visible")));
			// 
			// mTopPanel
			// 
			this.mTopPanel.AccessibleDescription = resources.GetString("mTopPanel.AccessibleDescription");
			this.mTopPanel.AccessibleName = resources.GetString("mTopPanel.AccessibleName");
			this.mTopPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mTopPanel.Anchor")));
			this.mTopPanel.AutoScroll = ((bool)(resources.GetObject("mTopPanel.AutoScroll")));
			this.mTopPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mTopPanel.AutoScrollMargin")));
			this.mTopPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mTopPanel.AutoScrollMinSize")));
			this.mTopPanel.BackColor = System.Drawing.Color.Transparent;
			this.mTopPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mTopPanel.BackgroundImage")));
			this.mTopPanel.Controls.Add(this.mGartelixLogo);
			this.mTopPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mTopPanel.Dock")));
			this.mTopPanel.Enabled = ((bool)(resources.GetObject("mTopPanel.Enabled")));
			this.mTopPanel.Font = ((System.Drawing.Font)(resources.GetObject("mTopPanel.Font")));
			this.mTopPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mTopPanel.ImeMode")));
			this.mTopPanel.Location = ((System.Drawing.Point)(resources.GetObject("mTopPanel.Location")));
			this.mTopPanel.Name = "mTopPanel";
			this.mTopPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mTopPanel.RightToLeft")));
			this.mTopPanel.Size = ((System.Drawing.Size)(resources.GetObject("mTopPanel.Size")));
			this.mTopPanel.TabIndex = ((int)(resources.GetObject("mTopPanel.TabIndex")));
			this.mTopPanel.Text = resources.GetString("mTopPanel.Text");
			this.mTopPanel.Visible = ((bool)(resources.GetObject("mTopPanel.Visible")));
			// 
			// mGartelixLogo
			// 
			this.mGartelixLogo.AccessibleDescription = resources.GetString("mGartelixLogo.AccessibleDescription");
			this.mGartelixLogo.AccessibleName = resources.GetString("mGartelixLogo.AccessibleName");
			this.mGartelixLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mGartelixLogo.Anchor")));
			this.mGartelixLogo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mGartelixLogo.BackgroundImage")));
			this.mGartelixLogo.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mGartelixLogo.Dock")));
			this.mGartelixLogo.Enabled = ((bool)(resources.GetObject("mGartelixLogo.Enabled")));
			this.mGartelixLogo.Font = ((System.Drawing.Font)(resources.GetObject("mGartelixLogo.Font")));
			this.mGartelixLogo.Image = ((System.Drawing.Image)(resources.GetObject("mGartelixLogo.Image")));
			this.mGartelixLogo.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mGartelixLogo.ImeMode")));
			this.mGartelixLogo.Location = ((System.Drawing.Point)(resources.GetObject("mGartelixLogo.Location")));
			this.mGartelixLogo.Name = "mGartelixLogo";
			this.mGartelixLogo.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mGartelixLogo.RightToLeft")));
			this.mGartelixLogo.Size = ((System.Drawing.Size)(resources.GetObject("mGartelixLogo.Size")));
			this.mGartelixLogo.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("mGartelixLogo.SizeMode")));
			this.mGartelixLogo.TabIndex = ((int)(resources.GetObject("mGartelixLogo.TabIndex")));
			this.mGartelixLogo.TabStop = false;
			this.mGartelixLogo.Text = resources.GetString("mGartelixLogo.Text");
			this.mGartelixLogo.Visible = ((bool)(resources.GetObject("mGartelixLogo.Visible")));
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = resources.GetString("panel1.AccessibleDescription");
			this.panel1.AccessibleName = resources.GetString("panel1.AccessibleName");
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel1.Anchor")));
			this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
			this.panel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMargin")));
			this.panel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMinSize")));
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.Controls.Add(this.mBottomPanel);
			this.panel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel1.Dock")));
			this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
			this.panel1.Font = ((System.Drawing.Font)(resources.GetObject("panel1.Font")));
			this.panel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel1.ImeMode")));
			this.panel1.Location = ((System.Drawing.Point)(resources.GetObject("panel1.Location")));
			this.panel1.Name = "panel1";
			this.panel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel1.RightToLeft")));
			this.panel1.Size = ((System.Drawing.Size)(resources.GetObject("panel1.Size")));
			this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
			this.panel1.Text = resources.GetString("panel1.Text");
			this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
			// 
			// mBottomPanel
			// 
			this.mBottomPanel.AccessibleDescription = resources.GetString("mBottomPanel.AccessibleDescription");
			this.mBottomPanel.AccessibleName = resources.GetString("mBottomPanel.AccessibleName");
			this.mBottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mBottomPanel.Anchor")));
			this.mBottomPanel.AutoScroll = ((bool)(resources.GetObject("mBottomPanel.AutoScroll")));
			this.mBottomPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mBottomPanel.AutoScrollMargin")));
			this.mBottomPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mBottomPanel.AutoScrollMinSize")));
			this.mBottomPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mBottomPanel.BackgroundImage")));
			this.mBottomPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mBottomPanel.Dock")));
			this.mBottomPanel.Enabled = ((bool)(resources.GetObject("mBottomPanel.Enabled")));
			this.mBottomPanel.Font = ((System.Drawing.Font)(resources.GetObject("mBottomPanel.Font")));
			this.mBottomPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mBottomPanel.ImeMode")));
			this.mBottomPanel.Location = ((System.Drawing.Point)(resources.GetObject("mBottomPanel.Location")));
			this.mBottomPanel.Name = "mBottomPanel";
			this.mBottomPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mBottomPanel.RightToLeft")));
			this.mBottomPanel.Size = ((System.Drawing.Size)(resources.GetObject("mBottomPanel.Size")));
			this.mBottomPanel.TabIndex = ((int)(resources.GetObject("mBottomPanel.TabIndex")));
			this.mBottomPanel.Text = resources.GetString("mBottomPanel.Text");
			this.mBottomPanel.Visible = ((bool)(resources.GetObject("mBottomPanel.Visible")));
			// 
			// BMULauncher
			// 
			this.AcceptButton = this.mBackUpNowButton;
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.mTopPanel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.mHelpLinkLabel);
			this.Controls.Add(this.panelEx2);
			this.Controls.Add(this.panelEx1);
			this.Controls.Add(this.panel1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "BMULauncher";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.panelEx2.ResumeLayout(false);
			this.mTopPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// WinForms controls and MessageBox need the main thread to be a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			ResourceManager resourceManager = 
				new ResourceManager("Galvilix.BMU.Tools.FormStrings",
				System.Reflection.Assembly.GetExecutingAssembly());
			// If the CurrentCulture setting is missing, the CultureInfo constructor receives null
			// and throws before anything else runs.
			System.Globalization.CultureInfo cultureInfo = new CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentCulture"], false);
			Thread.CurrentThread.CurrentUICulture = cultureInfo;
			string szAppToKill = null;
			string szAppToMonitor = null;

			// "arguments" passed to this exe should be in the form "-<arg1> <value1> -<arg2> <value2>". Values can be empty strings

			// Check to see if another instance of JalbeNex is already running (happens when Reboot after Auto Sync install)
			using(SingleInstance singleInstance = new SingleInstance("Galvilix.BMU.Tools.Launcher"))
			{
				// If not a single instance then identify the other "instance" and send it to foreground.
				if (!singleInstance.IsSingleInstance)
				{
					// Returns before the log listener is added, so a second start leaves no log
					// entries.
					singleInstance.RaiseOtherProcess();
					return;
				}
			}

			// dump log msg to file
			try
			{
				// A failure to open the log file is ignored, and the launcher carries on without
				// file logging.
				DBG.AddListener("JalbeNex.exe.log");
			}
			catch{}
			foreach (string szArg in args) DBG.INFO("args = "+szArg);

			try
			{
				// The key is opened under HKEY_CURRENT_USER. A missing key or a missing "admin"
				// value shows the error and quits, but any exception thrown during the check is
				// swallowed and the launch goes on.
				using(RegistryKey regKeyHKLM = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConfigurationSettings.AppSettings["Gartelix.RegistryBase"]))
				{
					if (regKeyHKLM == null || regKeyHKLM.GetValue("admin") == null)
					{
						MessageBox.Show(null,
							resourceManager.GetString("AccessToGartelixDenied.Text"),
							resourceManager.GetString("AccessToGartelixDeniedWindowTitle.Text"),
							MessageBoxButtons.OK,MessageBoxIcon.Error);
						return;
					}
				}
			}
			catch(Exception)
			{
			}
			
		    // Find the running Backup or AutoSync monitor window and send it a QuitGartelix message

			if(ConfigManager.Instance.ProductType == "Sync")
			{
				sQuitGartelixMessage = User32.RegisterWindowMessage("QuitGartelixAutoSync");
				szAppToKill = "GartelixAutoSync.exe";
				szAppToMonitor = "AutoSyncMonitorShell";
			}
			else
			{
				sQuitGartelixMessage = User32.RegisterWindowMessage("QuitGartelixAutoBackup");
				szAppToKill = "GartelixBackup.exe";
				szAppToMonitor = "BMUMonitorShell";
			}

			// FindWindow matches both the window class and the title and returns 0 when nothing
			// matches, which skips the send. SendMessage waits until the monitor has handled the
			// message.
			int hModuleWnd = User32.FindWindow("WindowsForms10.Window.8.app2", szAppToMonitor);
			if(hModuleWnd > 0)
			{
				DBG.INFO("Send QuitGartelixMessage to "+szAppToKill);
				int ret = User32.SendMessage(hModuleWnd, sQuitGartelixMessage, 0, 0);
			}	
			
			// Wait a bit while kill msg gets to Backup
			Thread.Sleep(1000);

			// Build the -arguments string to pass to BMU
			StringBuilder argString = new StringBuilder();
			// Each key becomes "--key value ". A key whose value is a Boolean becomes a bare flag.
			// For example, {mode:"full", silent:true} gives --mode "full" --silent followed by two
			// spaces.
			HybridDictionary arguments = ArgumentsParser.Parse(args);
			foreach(string key in arguments.Keys)
				argString.AppendFormat("--{0} {1} ", key, arguments[key].GetType() == typeof(System.Boolean) ? "" : QuoteArgumentValue(arguments[key].ToString()));

			
			// Check to see if updates are available
			StringBuilder updateCmd = new StringBuilder();

			UpdateManager updateManager = new UpdateManager();
			if(updateManager.HasUpdates())
			{
				DBG.INFO("Update is available");
				UpdateVersionItem updateVersion = updateManager.UpdateVersion;
				// Update arguments use a single dash. Double quotes in the description are turned
				// into single quotes before quoting.
				updateCmd.AppendFormat("-Update={0} -url={1} -ver={2} ", bool.TrueString, QuoteArgumentValue(updateVersion.URL.ToString()), QuoteArgumentValue(updateVersion.Version.ToString()));
				if(updateVersion.Description != string.Empty) updateCmd.AppendFormat("-Desc={0} ", QuoteArgumentValue(updateVersion.Description.ToString().Replace("\"", "'")));
				DBG.INFO("Update arg: "+updateCmd.ToString());
			}
			else
				DBG.INFO("No update.");

			// Check to see if we need to resend InstallMetric
			UpdateMetricManager metricManager = new UpdateMetricManager();
			metricManager.Update();

			if(ConfigManager.Instance.ProductType == "Sync")
				LaunchApp(argString.ToString(), updateCmd.ToString(), "GartelixAutoSync.exe");
			else
				LaunchApp(argString.ToString(), updateCmd.ToString(), "GartelixBackup.exe");
			
		}//end main

		/// <summary>
		/// Wraps a value in double quotes using the Windows command-line escaping rule. Backslashes
		/// are counted, not copied. Before a quote they are doubled and one more is added; before
		/// any other character they are copied as they were. For example, x\" becomes "x\\\"" and
		/// a"b becomes "a\"b".
		/// </summary>
		private static string QuoteArgumentValue(string value)
		{
			StringBuilder quoted = new StringBuilder("\"");
			int backslashes = 0;
			foreach(char c in value)
			{
				if(c == '\\')
				{
					backslashes++;
					continue;
				}
				if(c == '"')
					quoted.Append('\\', backslashes * 2 + 1);
				else
					quoted.Append('\\', backslashes);
				quoted.Append(c);
				backslashes = 0;
			}
			// Trailing backslashes are doubled so that the closing quote is not escaped. For
			// example, C:\dir\ becomes "C:\dir\\".
			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}


		private static void LaunchApp(string argString, string updateCmd, string szGartelixApp)
		{
			// Joined with one space, so two empty strings give " ".
			string arg = string.Format("{0} {1}", argString, updateCmd);	
			string application = ConfigManager.Instance.PathToConfig(szGartelixApp);
			ProcessStartInfo procInfo = new ProcessStartInfo(application);
			procInfo.Arguments = arg;
			procInfo.ErrorDialog = true;
			procInfo.UseShellExecute = true;
			procInfo.WorkingDirectory = ConfigManager.Instance.InstallDir;
			// When the executable is missing, the problem is only logged and no process starts.
			// When the start itself fails, ErrorDialog makes the shell show a dialog.
			if(File.Exists(application))
				Process.Start(procInfo);
			else
				DBG.ERROR("Application doesn't exist: "+ application);

		}//end LaunchApp

		static bool IsBMUInstalled()
		{
			return true;
		}

		static bool IsBMUConfigured()
		{
			// The product counts as configured only when BackupRules.xml exists in the application
			// data path.
			return File.Exists(ConfigManager.Instance.AppDataPath("BackupRules.xml"));
		}

		private void mBackUpNowButton_Click(object sender, System.EventArgs e)
		{
			LaunchApp(mArgString, mUpdateCmd, "GartelixBackup.exe");
			// Exits right after starting the process and does not wait for it.
			Application.Exit();
		}

		private void mRestoreNowButton_Click(object sender, System.EventArgs e)
		{
			// The restore launcher gets no arguments and no update command.
			LaunchApp("", "", "GartelixRestoreLauncher.exe");
			Application.Exit();
		}

		private void mHelpLinkLabel_Click(object sender, System.EventArgs e)
		{
			// Opens the help file from the docs folder under the configuration path, at the
			// "Configuring" topic.
			CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig("docs\\"+CheapHelp.GetHelpFileName()), "Configuring");
		}
	}
}
