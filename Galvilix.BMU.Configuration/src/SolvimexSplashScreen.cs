/*
 * Branded splash form whose start button closes it with DialogResult.OK. The constructor leaves
 * the result at None, and only the start-button handler sets OK. Its three link labels open
 * external pages, either through the browser helper or through a landing redirect. A branding
 * colour, when one is defined, recolours all three links.
 */
namespace Galvilix.BMU.Configuration
{
    using DevComponents.DotNetBar;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;
    using Galvilix.Interop;
    using Galvilix.Utility;

    public class SolvimexSplashScreen : Form
    {
        private LinkLabel mLearnMoreLinkLabel;
        private LinkLabel mTermsLinkLabel;
        private LinkLabel mPrivacyPolicyLinkLabel;
        private ButtonX mStartProtectingButton;
        private IContainer components;

        public SolvimexSplashScreen()
        {
            this.InitializeComponent();
            // Starts at None so that OK can only come from the start button.
            this.DialogResult = DialogResult.None;
            this.DoBranding();
        }

        private void DoBranding()
        {
            Galvilix.Utility.Branding instance = Galvilix.Utility.Branding.Instance;
            instance.SetFont(this);
            instance.SetWindowName(this, Galvilix.Utility.Branding.NameType.ProductName);
            instance.SetWindowIcon(this);
            instance.SetImage(this, Galvilix.Utility.Branding.ImageType.SplashImage);
            Color color = instance.GetColor(Galvilix.Utility.Branding.ColorType.Unspecified);
            // Color.Empty means branding defines no colour, and the links then keep their designer
            // colours.
            if (color != Color.Empty)
            {
                this.mLearnMoreLinkLabel.LinkColor = color;
                this.mTermsLinkLabel.LinkColor = color;
                this.mPrivacyPolicyLinkLabel.LinkColor = color;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(SolvimexSplashScreen));
            this.mLearnMoreLinkLabel = new LinkLabel();
            this.mTermsLinkLabel = new LinkLabel();
            this.mPrivacyPolicyLinkLabel = new LinkLabel();
            this.mStartProtectingButton = new ButtonX();
            base.SuspendLayout();
            manager.ApplyResources(this.mLearnMoreLinkLabel, "mLearnMoreLinkLabel");
            this.mLearnMoreLinkLabel.BackColor = Color.Transparent;
            this.mLearnMoreLinkLabel.Name = "mLearnMoreLinkLabel";
            this.mLearnMoreLinkLabel.TabStop = true;
            this.mLearnMoreLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.mLearnMoreLinkLabel_LinkClicked);
            manager.ApplyResources(this.mTermsLinkLabel, "mTermsLinkLabel");
            this.mTermsLinkLabel.BackColor = Color.Transparent;
            this.mTermsLinkLabel.Name = "mTermsLinkLabel";
            this.mTermsLinkLabel.TabStop = true;
            this.mTermsLinkLabel.UseCompatibleTextRendering = true;
            this.mTermsLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.mTermConditionLinkLabel_LinkClicked);
            manager.ApplyResources(this.mPrivacyPolicyLinkLabel, "mPrivacyPolicyLinkLabel");
            this.mPrivacyPolicyLinkLabel.BackColor = Color.Transparent;
            this.mPrivacyPolicyLinkLabel.Name = "mPrivacyPolicyLinkLabel";
            this.mPrivacyPolicyLinkLabel.TabStop = true;
            this.mPrivacyPolicyLinkLabel.UseCompatibleTextRendering = true;
            this.mPrivacyPolicyLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.mPrivacyPolicyLinkLabel_LinkClicked);
            this.mStartProtectingButton.BackColor = SystemColors.Control;
            this.mStartProtectingButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.mStartProtectingButton.Cursor = Cursors.Hand;
            manager.ApplyResources(this.mStartProtectingButton, "mStartProtectingButton");
            this.mStartProtectingButton.HoverImage = ((Image) manager.GetObject("mStartProtectingButton.HoverImage"));
            this.mStartProtectingButton.Image = ((Image) manager.GetObject("mStartProtectingButton.Image"));
            this.mStartProtectingButton.Name = "mStartProtectingButton";
            this.mStartProtectingButton.Style = eDotNetBarStyle.Office2000;
            this.mStartProtectingButton.TabStop = false;
            this.mStartProtectingButton.Click += new EventHandler(this.mStartProtectingButton_Click);
            manager.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            base.Controls.Add(this.mStartProtectingButton);
            base.Controls.Add(this.mPrivacyPolicyLinkLabel);
            base.Controls.Add(this.mTermsLinkLabel);
            base.Controls.Add(this.mLearnMoreLinkLabel);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            this.Name = "SolvimexSplashScreen";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void mLearnMoreLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            InternetBrowser.LaunchBrowser("http://www.vendor.example/tb/multiple_computers/en-US.htm");
        }

        private void mPrivacyPolicyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Galvilix.Utility.Landing.DoRedirectLanding(Galvilix.Utility.Landing.PageType.TBPrivacyPolicy);
        }

        private void mStartProtectingButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close lets a caller of ShowDialog see OK after the form
            // closes.
            this.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void mTermConditionLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            InternetBrowser.LaunchBrowser("http://www.vendor.example/me/enduserlicenseagreement/en-US.htm");
        }
    }
}
