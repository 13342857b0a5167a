/*
 * Shows a fixed-size dialog with an image, two text labels, an OK button and a link about
 * automatic sync. The constructor first builds the controls from designer resources and then
 * replaces the button and label text with strings from Settings.Current. Clicking the link opens a
 * configured landing address on a background delegate call, falling back to a resource value. OK
 * closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obveto.Util;
using System.Diagnostics;
using Obveto.Resources;
using Obveto;
using Obveto.Properties;

namespace Obveto.Dialogs {
    public class AutoSyncInfo : Form {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label mLabel1;
        private System.Windows.Forms.Button mOkButton; 
        private System.Windows.Forms.Label mLabel2;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.ComponentModel.IContainer components = null;

        public AutoSyncInfo()
        {
            this.InitializeComponent();

            // This must follow InitializeComponent, because ApplyResources sets each control's
            // text there and would overwrite these strings.
            mOkButton.Text = Settings.Current.BtnOK;
            mLabel1.Text = Settings.Current.LblSyncInfo;
            mLabel2.Text = Settings.Current.LblMoreAboutSync;
        }

        private void mOkButton_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {

				Logger.DBG.INFO("Help selected, launching www.sync-help.example");

            // The delegate is built from LaunchBrowser so that BeginInvoke can run Process.Start
            // off the UI thread and the dialog stays responsive.
            ProcessStarter startProc = new ProcessStarter(LaunchBrowser);
            // Config.Get returns the configured "ContextMenu.AutoSyncLanding" value, or
            // ObvetoResources.AutoSyncLanding when none is set.
            startProc.BeginInvoke(Config.Get("ContextMenu.AutoSyncLanding", ObvetoResources.AutoSyncLanding), null, null);
        }

        private void LaunchBrowser(String url) {
            Process.Start(url);
         }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSyncInfo));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mLabel1 = new System.Windows.Forms.Label();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mLabel2 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // mLabel1
            // 
            resources.ApplyResources(this.mLabel1, "mLabel1");
            this.mLabel1.Name = "mLabel1";
            // 
            // mOkButton
            // 
            resources.ApplyResources(this.mOkButton, "mOkButton");
            this.mOkButton.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.mOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.UseVisualStyleBackColor = false;
            this.mOkButton.Click += new System.EventHandler(this.mOkButton_Click);
            // 
            // mLabel2
            // 
            resources.ApplyResources(this.mLabel2, "mLabel2");
            this.mLabel2.Name = "mLabel2";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // AutoSyncInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.mLabel2);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mLabel1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSyncInfo";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
