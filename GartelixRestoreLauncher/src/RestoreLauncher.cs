/*
 * Shows a localized start window offering two restore modes and hands off to the program the user
 * picks. Main registers a log listener, takes a named semaphore and runs the form. If creating or
 * taking the semaphore throws, Main returns without showing any window. The constructor sets the
 * UI culture before building the controls. Each button click resolves an executable path through
 * ConfigManager, starts it if the file exists, and exits the launcher.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Configuration;
using System.Globalization;
using System.Resources;
using Galvilix.Utility;
using System.IO;
using System.Text;
using DevComponents.DotNetBar;

namespace RestoreLauncher
{
    public sealed class RestoreLauncher : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel           mTopPanel;
        private System.Windows.Forms.Panel           mBottomPanel;
        private System.Windows.Forms.LinkLabel       mHelpLinkLabel;
        private DevComponents.DotNetBar.PanelEx      panelEx2;
        private DevComponents.DotNetBar.PanelEx      panelEx1;
        private System.Windows.Forms.Button          mOneClickRestoreBtn;
        private System.Windows.Forms.Button          mStandardRestoreBtn;
        private System.Windows.Forms.Label           mOneClickRestoreDesc;
        private System.Windows.Forms.Label           mStandardRestoreDesc;
        private System.Windows.Forms.Label           mOneClickRestoreLabel;
        private System.Windows.Forms.Label           mStandardRestoreLabel;
        private System.Windows.Forms.Label           mSelectionPrompt;
        private System.Windows.Forms.PictureBox      mGartelixLogo;

        /// Required designer variable.
        private System.ComponentModel.Container components = null;
        public RestoreLauncher()
        {
            // This must run before InitializeComponent, because the ResourceManager there picks
            // localized strings, images and layout by the current UI culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationSettings.AppSettings["CurrentUICulture"]);

            InitializeComponent();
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

            // Exceptions from the base disposal are logged and swallowed, so closing the form
            // doesn't raise them.
            try
            {
                base.Dispose( disposing );
            }
            catch(Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        /// <summary>
        /// Every layout and text value comes from the form's resources for the current culture.
        /// Pressing Enter triggers the standard restore, because that button is set as the
        /// AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreLauncher));
            this.mTopPanel = new System.Windows.Forms.Panel();
            this.mGartelixLogo = new System.Windows.Forms.PictureBox();
            this.mBottomPanel = new System.Windows.Forms.Panel();
            this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.mOneClickRestoreBtn = new System.Windows.Forms.Button();
            this.mStandardRestoreBtn = new System.Windows.Forms.Button();
            this.mOneClickRestoreDesc = new System.Windows.Forms.Label();
            this.mStandardRestoreDesc = new System.Windows.Forms.Label();
            this.mOneClickRestoreLabel = new System.Windows.Forms.Label();
            this.mStandardRestoreLabel = new System.Windows.Forms.Label();
            this.mSelectionPrompt = new System.Windows.Forms.Label();
            this.mTopPanel.SuspendLayout();
            this.mBottomPanel.SuspendLayout();
            this.panelEx1.SuspendLayout();
            this.SuspendLayout();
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
            // mBottomPanel
            // 
            this.mBottomPanel.AccessibleDescription = resources.GetString("mBottomPanel.AccessibleDescription");
            this.mBottomPanel.AccessibleName = resources.GetString("mBottomPanel.AccessibleName");
            this.mBottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mBottomPanel.Anchor")));
            this.mBottomPanel.AutoScroll = ((bool)(resources.GetObject("mBottomPanel.AutoScroll")));
            this.mBottomPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mBottomPanel.AutoScrollMargin")));
            this.mBottomPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mBottomPanel.AutoScrollMinSize")));
            this.mBottomPanel.BackColor = System.Drawing.Color.Transparent;
            this.mBottomPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mBottomPanel.BackgroundImage")));
            this.mBottomPanel.Controls.Add(this.mHelpLinkLabel);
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
            // panelEx2
            // 
            this.panelEx2.AccessibleDescription = resources.GetString("panelEx2.AccessibleDescription");
            this.panelEx2.AccessibleName = resources.GetString("panelEx2.AccessibleName");
            this.panelEx2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelEx2.Anchor")));
            this.panelEx2.AutoScroll = ((bool)(resources.GetObject("panelEx2.AutoScroll")));
            this.panelEx2.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelEx2.AutoScrollMargin")));
            this.panelEx2.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelEx2.AutoScrollMinSize")));
            this.panelEx2.CanvasColor = System.Drawing.Color.Transparent;
            this.panelEx2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelEx2.Dock")));
            this.panelEx2.Enabled = ((bool)(resources.GetObject("panelEx2.Enabled")));
            this.panelEx2.Font = ((System.Drawing.Font)(resources.GetObject("panelEx2.Font")));
            this.panelEx2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelEx2.ImeMode")));
            this.panelEx2.Location = ((System.Drawing.Point)(resources.GetObject("panelEx2.Location")));
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelEx2.RightToLeft")));
            this.panelEx2.Size = ((System.Drawing.Size)(resources.GetObject("panelEx2.Size")));
            this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx2.Style.BackColor1.Alpha = 150;
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx2.Style.BackColor2.Alpha = 150;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx2.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx2.Style.BackgroundImage")));
            this.panelEx2.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Center;
            this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx2.Style.GradientAngle = 90;
            this.panelEx2.TabIndex = ((int)(resources.GetObject("panelEx2.TabIndex")));
            this.panelEx2.Text = resources.GetString("panelEx2.Text");
            this.panelEx2.Visible = ((bool)(resources.GetObject("panelEx2.Visible")));
            // 
            // panelEx1
            // 
            this.panelEx1.AccessibleDescription = resources.GetString("panelEx1.AccessibleDescription");
            this.panelEx1.AccessibleName = resources.GetString("panelEx1.AccessibleName");
            this.panelEx1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelEx1.Anchor")));
            this.panelEx1.AutoScroll = ((bool)(resources.GetObject("panelEx1.AutoScroll")));
            this.panelEx1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelEx1.AutoScrollMargin")));
            this.panelEx1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelEx1.AutoScrollMinSize")));
            this.panelEx1.Controls.Add(this.mOneClickRestoreBtn);
            this.panelEx1.Controls.Add(this.mStandardRestoreBtn);
            this.panelEx1.Controls.Add(this.mOneClickRestoreDesc);
            this.panelEx1.Controls.Add(this.mStandardRestoreDesc);
            this.panelEx1.Controls.Add(this.mOneClickRestoreLabel);
            this.panelEx1.Controls.Add(this.mStandardRestoreLabel);
            this.panelEx1.Controls.Add(this.mSelectionPrompt);
            this.panelEx1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelEx1.Dock")));
            this.panelEx1.Enabled = ((bool)(resources.GetObject("panelEx1.Enabled")));
            this.panelEx1.Font = ((System.Drawing.Font)(resources.GetObject("panelEx1.Font")));
            this.panelEx1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelEx1.ImeMode")));
            this.panelEx1.Location = ((System.Drawing.Point)(resources.GetObject("panelEx1.Location")));
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelEx1.RightToLeft")));
            this.panelEx1.Size = ((System.Drawing.Size)(resources.GetObject("panelEx1.Size")));
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            this.panelEx1.TabIndex = ((int)(resources.GetObject("panelEx1.TabIndex")));
            this.panelEx1.Text = resources.GetString("panelEx1.Text");
            this.panelEx1.Visible = ((bool)(resources.GetObject("panelEx1.Visible")));
            // 
            // mOneClickRestoreBtn
            // 
            this.mOneClickRestoreBtn.AccessibleDescription = resources.GetString("mOneClickRestoreBtn.AccessibleDescription");
            this.mOneClickRestoreBtn.AccessibleName = resources.GetString("mOneClickRestoreBtn.AccessibleName");
            this.mOneClickRestoreBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOneClickRestoreBtn.Anchor")));
            this.mOneClickRestoreBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mOneClickRestoreBtn.BackgroundImage")));
            this.mOneClickRestoreBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOneClickRestoreBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOneClickRestoreBtn.Dock")));
            this.mOneClickRestoreBtn.Enabled = ((bool)(resources.GetObject("mOneClickRestoreBtn.Enabled")));
            this.mOneClickRestoreBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mOneClickRestoreBtn.FlatStyle")));
            this.mOneClickRestoreBtn.Font = ((System.Drawing.Font)(resources.GetObject("mOneClickRestoreBtn.Font")));
            this.mOneClickRestoreBtn.ForeColor = System.Drawing.Color.Black;
            this.mOneClickRestoreBtn.Image = ((System.Drawing.Image)(resources.GetObject("mOneClickRestoreBtn.Image")));
            this.mOneClickRestoreBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreBtn.ImageAlign")));
            this.mOneClickRestoreBtn.ImageIndex = ((int)(resources.GetObject("mOneClickRestoreBtn.ImageIndex")));
            this.mOneClickRestoreBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOneClickRestoreBtn.ImeMode")));
            this.mOneClickRestoreBtn.Location = ((System.Drawing.Point)(resources.GetObject("mOneClickRestoreBtn.Location")));
            this.mOneClickRestoreBtn.Name = "mOneClickRestoreBtn";
            this.mOneClickRestoreBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOneClickRestoreBtn.RightToLeft")));
            this.mOneClickRestoreBtn.Size = ((System.Drawing.Size)(resources.GetObject("mOneClickRestoreBtn.Size")));
            this.mOneClickRestoreBtn.TabIndex = ((int)(resources.GetObject("mOneClickRestoreBtn.TabIndex")));
            this.mOneClickRestoreBtn.Text = resources.GetString("mOneClickRestoreBtn.Text");
            this.mOneClickRestoreBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreBtn.TextAlign")));
            this.mOneClickRestoreBtn.Visible = ((bool)(resources.GetObject("mOneClickRestoreBtn.Visible")));
            this.mOneClickRestoreBtn.Click += new System.EventHandler(this.mOneClickRestoreBtn_Click);
            // 
            // mStandardRestoreBtn
            // 
            this.mStandardRestoreBtn.AccessibleDescription = resources.GetString("mStandardRestoreBtn.AccessibleDescription");
            this.mStandardRestoreBtn.AccessibleName = resources.GetString("mStandardRestoreBtn.AccessibleName");
            this.mStandardRestoreBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mStandardRestoreBtn.Anchor")));
            this.mStandardRestoreBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mStandardRestoreBtn.BackgroundImage")));
            this.mStandardRestoreBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mStandardRestoreBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mStandardRestoreBtn.Dock")));
            this.mStandardRestoreBtn.Enabled = ((bool)(resources.GetObject("mStandardRestoreBtn.Enabled")));
            this.mStandardRestoreBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mStandardRestoreBtn.FlatStyle")));
            this.mStandardRestoreBtn.Font = ((System.Drawing.Font)(resources.GetObject("mStandardRestoreBtn.Font")));
            this.mStandardRestoreBtn.ForeColor = System.Drawing.Color.Black;
            this.mStandardRestoreBtn.Image = ((System.Drawing.Image)(resources.GetObject("mStandardRestoreBtn.Image")));
            this.mStandardRestoreBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreBtn.ImageAlign")));
            this.mStandardRestoreBtn.ImageIndex = ((int)(resources.GetObject("mStandardRestoreBtn.ImageIndex")));
            this.mStandardRestoreBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mStandardRestoreBtn.ImeMode")));
            this.mStandardRestoreBtn.Location = ((System.Drawing.Point)(resources.GetObject("mStandardRestoreBtn.Location")));
            this.mStandardRestoreBtn.Name = "mStandardRestoreBtn";
            this.mStandardRestoreBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mStandardRestoreBtn.RightToLeft")));
            this.mStandardRestoreBtn.Size = ((System.Drawing.Size)(resources.GetObject("mStandardRestoreBtn.Size")));
            this.mStandardRestoreBtn.TabIndex = ((int)(resources.GetObject("mStandardRestoreBtn.TabIndex")));
            this.mStandardRestoreBtn.Text = resources.GetString("mStandardRestoreBtn.Text");
            this.mStandardRestoreBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreBtn.TextAlign")));
            this.mStandardRestoreBtn.Visible = ((bool)(resources.GetObject("mStandardRestoreBtn.Visible")));
            this.mStandardRestoreBtn.Click += new System.EventHandler(this.mStandardRestoreBtn_Click);
            // 
            // mOneClickRestoreDesc
            // 
            this.mOneClickRestoreDesc.AccessibleDescription = resources.GetString("mOneClickRestoreDesc.AccessibleDescription");
            this.mOneClickRestoreDesc.AccessibleName = resources.GetString("mOneClickRestoreDesc.AccessibleName");
            this.mOneClickRestoreDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOneClickRestoreDesc.Anchor")));
            this.mOneClickRestoreDesc.AutoSize = ((bool)(resources.GetObject("mOneClickRestoreDesc.AutoSize")));
            this.mOneClickRestoreDesc.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOneClickRestoreDesc.Dock")));
            this.mOneClickRestoreDesc.Enabled = ((bool)(resources.GetObject("mOneClickRestoreDesc.Enabled")));
            this.mOneClickRestoreDesc.Font = ((System.Drawing.Font)(resources.GetObject("mOneClickRestoreDesc.Font")));
            this.mOneClickRestoreDesc.Image = ((System.Drawing.Image)(resources.GetObject("mOneClickRestoreDesc.Image")));
            this.mOneClickRestoreDesc.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreDesc.ImageAlign")));
            this.mOneClickRestoreDesc.ImageIndex = ((int)(resources.GetObject("mOneClickRestoreDesc.ImageIndex")));
            this.mOneClickRestoreDesc.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOneClickRestoreDesc.ImeMode")));
            this.mOneClickRestoreDesc.Location = ((System.Drawing.Point)(resources.GetObject("mOneClickRestoreDesc.Location")));
            this.mOneClickRestoreDesc.Name = "mOneClickRestoreDesc";
            this.mOneClickRestoreDesc.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOneClickRestoreDesc.RightToLeft")));
            this.mOneClickRestoreDesc.Size = ((System.Drawing.Size)(resources.GetObject("mOneClickRestoreDesc.Size")));
            this.mOneClickRestoreDesc.TabIndex = ((int)(resources.GetObject("mOneClickRestoreDesc.TabIndex")));
            this.mOneClickRestoreDesc.Text = resources.GetString("mOneClickRestoreDesc.Text");
            this.mOneClickRestoreDesc.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreDesc.TextAlign")));
            this.mOneClickRestoreDesc.Visible = ((bool)(resources.GetObject("mOneClickRestoreDesc.Visible")));
            // 
            // mStandardRestoreDesc
            // 
            this.mStandardRestoreDesc.AccessibleDescription = resources.GetString("mStandardRestoreDesc.AccessibleDescription");
            this.mStandardRestoreDesc.AccessibleName = resources.GetString("mStandardRestoreDesc.AccessibleName");
            this.mStandardRestoreDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mStandardRestoreDesc.Anchor")));
            this.mStandardRestoreDesc.AutoSize = ((bool)(resources.GetObject("mStandardRestoreDesc.AutoSize")));
            this.mStandardRestoreDesc.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mStandardRestoreDesc.Dock")));
            this.mStandardRestoreDesc.Enabled = ((bool)(resources.GetObject("mStandardRestoreDesc.Enabled")));
            this.mStandardRestoreDesc.Font = ((System.Drawing.Font)(resources.GetObject("mStandardRestoreDesc.Font")));
            this.mStandardRestoreDesc.Image = ((System.Drawing.Image)(resources.GetObject("mStandardRestoreDesc.Image")));
            this.mStandardRestoreDesc.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreDesc.ImageAlign")));
            this.mStandardRestoreDesc.ImageIndex = ((int)(resources.GetObject("mStandardRestoreDesc.ImageIndex")));
            this.mStandardRestoreDesc.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mStandardRestoreDesc.ImeMode")));
            this.mStandardRestoreDesc.Location = ((System.Drawing.Point)(resources.GetObject("mStandardRestoreDesc.Location")));
            this.mStandardRestoreDesc.Name = "mStandardRestoreDesc";
            this.mStandardRestoreDesc.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mStandardRestoreDesc.RightToLeft")));
            this.mStandardRestoreDesc.Size = ((System.Drawing.Size)(resources.GetObject("mStandardRestoreDesc.Size")));
            this.mStandardRestoreDesc.TabIndex = ((int)(resources.GetObject("mStandardRestoreDesc.TabIndex")));
            this.mStandardRestoreDesc.Text = resources.GetString("mStandardRestoreDesc.Text");
            this.mStandardRestoreDesc.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreDesc.TextAlign")));
            this.mStandardRestoreDesc.Visible = ((bool)(resources.GetObject("mStandardRestoreDesc.Visible")));
            // 
            // mOneClickRestoreLabel
            // 
            this.mOneClickRestoreLabel.AccessibleDescription = resources.GetString("mOneClickRestoreLabel.AccessibleDescription");
            this.mOneClickRestoreLabel.AccessibleName = resources.GetString("mOneClickRestoreLabel.AccessibleName");
            this.mOneClickRestoreLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOneClickRestoreLabel.Anchor")));
            this.mOneClickRestoreLabel.AutoSize = ((bool)(resources.GetObject("mOneClickRestoreLabel.AutoSize")));
            this.mOneClickRestoreLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOneClickRestoreLabel.Dock")));
            this.mOneClickRestoreLabel.Enabled = ((bool)(resources.GetObject("mOneClickRestoreLabel.Enabled")));
            this.mOneClickRestoreLabel.Font = ((System.Drawing.Font)(resources.GetObject("mOneClickRestoreLabel.Font")));
            this.mOneClickRestoreLabel.Image = ((System.Drawing.Image)(resources.GetObject("mOneClickRestoreLabel.Image")));
            this.mOneClickRestoreLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreLabel.ImageAlign")));
            this.mOneClickRestoreLabel.ImageIndex = ((int)(resources.GetObject("mOneClickRestoreLabel.ImageIndex")));
            this.mOneClickRestoreLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOneClickRestoreLabel.ImeMode")));
            this.mOneClickRestoreLabel.Location = ((System.Drawing.Point)(resources.GetObject("mOneClickRestoreLabel.Location")));
            this.mOneClickRestoreLabel.Name = "mOneClickRestoreLabel";
            this.mOneClickRestoreLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOneClickRestoreLabel.RightToLeft")));
            this.mOneClickRestoreLabel.Size = ((System.Drawing.Size)(resources.GetObject("mOneClickRestoreLabel.Size")));
            this.mOneClickRestoreLabel.TabIndex = ((int)(resources.GetObject("mOneClickRestoreLabel.TabIndex")));
            this.mOneClickRestoreLabel.Text = resources.GetString("mOneClickRestoreLabel.Text");
            this.mOneClickRestoreLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOneClickRestoreLabel.TextAlign")));
            this.mOneClickRestoreLabel.Visible = ((bool)(resources.GetObject("mOneClickRestoreLabel.Visible")));
            // 
            // mStandardRestoreLabel
            // 
            this.mStandardRestoreLabel.AccessibleDescription = resources.GetString("mStandardRestoreLabel.AccessibleDescription");
            this.mStandardRestoreLabel.AccessibleName = resources.GetString("mStandardRestoreLabel.AccessibleName");
            this.mStandardRestoreLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mStandardRestoreLabel.Anchor")));
            this.mStandardRestoreLabel.AutoSize = ((bool)(resources.GetObject("mStandardRestoreLabel.AutoSize")));
            this.mStandardRestoreLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mStandardRestoreLabel.Dock")));
            this.mStandardRestoreLabel.Enabled = ((bool)(resources.GetObject("mStandardRestoreLabel.Enabled")));
            this.mStandardRestoreLabel.Font = ((System.Drawing.Font)(resources.GetObject("mStandardRestoreLabel.Font")));
            this.mStandardRestoreLabel.Image = ((System.Drawing.Image)(resources.GetObject("mStandardRestoreLabel.Image")));
            this.mStandardRestoreLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreLabel.ImageAlign")));
            this.mStandardRestoreLabel.ImageIndex = ((int)(resources.GetObject("mStandardRestoreLabel.ImageIndex")));
            this.mStandardRestoreLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mStandardRestoreLabel.ImeMode")));
            this.mStandardRestoreLabel.Location = ((System.Drawing.Point)(resources.GetObject("mStandardRestoreLabel.Location")));
            this.mStandardRestoreLabel.Name = "mStandardRestoreLabel";
            this.mStandardRestoreLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mStandardRestoreLabel.RightToLeft")));
            this.mStandardRestoreLabel.Size = ((System.Drawing.Size)(resources.GetObject("mStandardRestoreLabel.Size")));
            this.mStandardRestoreLabel.TabIndex = ((int)(resources.GetObject("mStandardRestoreLabel.TabIndex")));
            this.mStandardRestoreLabel.Text = resources.GetString("mStandardRestoreLabel.Text");
            this.mStandardRestoreLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mStandardRestoreLabel.TextAlign")));
            this.mStandardRestoreLabel.Visible = ((bool)(resources.GetObject("mStandardRestoreLabel.Visible")));
            // 
            // mSelectionPrompt
            // 
            this.mSelectionPrompt.AccessibleDescription = resources.GetString("mSelectionPrompt.AccessibleDescription");
            this.mSelectionPrompt.AccessibleName = resources.GetString("mSelectionPrompt.AccessibleName");
            this.mSelectionPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSelectionPrompt.Anchor")));
            this.mSelectionPrompt.AutoSize = ((bool)(resources.GetObject("mSelectionPrompt.AutoSize")));
            this.mSelectionPrompt.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSelectionPrompt.Dock")));
            this.mSelectionPrompt.Enabled = ((bool)(resources.GetObject("mSelectionPrompt.Enabled")));
            this.mSelectionPrompt.Font = ((System.Drawing.Font)(resources.GetObject("mSelectionPrompt.Font")));
            this.mSelectionPrompt.Image = ((System.Drawing.Image)(resources.GetObject("mSelectionPrompt.Image")));
            this.mSelectionPrompt.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectionPrompt.ImageAlign")));
            this.mSelectionPrompt.ImageIndex = ((int)(resources.GetObject("mSelectionPrompt.ImageIndex")));
            this.mSelectionPrompt.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSelectionPrompt.ImeMode")));
            this.mSelectionPrompt.Location = ((System.Drawing.Point)(resources.GetObject("mSelectionPrompt.Location")));
            this.mSelectionPrompt.Name = "mSelectionPrompt";
            this.mSelectionPrompt.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSelectionPrompt.RightToLeft")));
            this.mSelectionPrompt.Size = ((System.Drawing.Size)(resources.GetObject("mSelectionPrompt.Size")));
            this.mSelectionPrompt.TabIndex = ((int)(resources.GetObject("mSelectionPrompt.TabIndex")));
            this.mSelectionPrompt.Text = resources.GetString("mSelectionPrompt.Text");
            this.mSelectionPrompt.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectionPrompt.TextAlign")));
            this.mSelectionPrompt.Visible = ((bool)(resources.GetObject("mSelectionPrompt.Visible")));
            // 
            // RestoreLauncher
            // 
            this.AcceptButton = this.mStandardRestoreBtn;
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.panelEx2);
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.mTopPanel);
            this.Controls.Add(this.mBottomPanel);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "RestoreLauncher";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.mTopPanel.ResumeLayout(false);
            this.mBottomPanel.ResumeLayout(false);
            this.panelEx1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        [STAThread]
        static void Main(string[] args)
        {
            DBG.AddListener("DorlaNo.exe.log");
            Semaphore sem = null;
            try
            {
                sem = new Semaphore("DorlaNo", 1);
                // A throw here or from the constructor above goes to the catch below, which ends
                // Main before the form runs.
                sem.take(0);
            }
            catch
            {
                sem.close();
                return;
            }

            Application.Run(new RestoreLauncher());
        }

        private void LaunchApp(string appName)
        {
            string appPath = ConfigManager.Instance.PathToConfig(appName);
            // A missing executable is only logged, and both callers still exit the launcher
            // afterwards.
            if (File.Exists(appPath))
                Process.Start(appPath);
            else
                DBG.ERROR("Application doesn't exist: " + appPath);
        }

        private void mHelpLinkLabel_Click(object sender, System.EventArgs e)
        {
            // The help file is looked up under the configured docs folder and opened at the topic
            // on restoring backed-up files.
            CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName()), "Restoring_backed-up_files");
        }

        private void mStandardRestoreBtn_Click(object sender, System.EventArgs e)
        {
            LaunchApp("GartelixRestore.exe");
            Application.Exit();
        }

        private void mOneClickRestoreBtn_Click(object sender, System.EventArgs e)
        {
            LaunchApp("GartelixOneClickRestore.exe");
            Application.Exit();
        }
    }
}
