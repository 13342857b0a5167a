using System;
using System.Drawing;
using System.Windows.Forms;
using Obveto.Resources;
using Obveto.Util;
using Settings = Obveto.Properties.Settings;

namespace Obveto.Dialogs
{
    /// <summary>
    /// About dialog of the Explorer extension: name, version and copyright.
    /// </summary>
    public class AboutBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.Label mProductName;
        private System.Windows.Forms.Label mVersion;
        private System.Windows.Forms.Label mCopyright;
        private System.Windows.Forms.Button mOkButton;

        public AboutBox()
        {
            InitializeComponent();

            this.Text = Settings.Current.AboutItem;
            mLogoPic.Image = ObvetoResources.lifeagent16x16;
            mProductName.Text = Config.Get("ContextMenu.MainItem", ObvetoResources.MainItem);
            mVersion.Text = Settings.Current.LblVersion;
            mCopyright.Text = Settings.Current.ExtensionCopyright;
            mOkButton.Text = Settings.Current.BtnOK;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mProductName = new System.Windows.Forms.Label();
            this.mVersion = new System.Windows.Forms.Label();
            this.mCopyright = new System.Windows.Forms.Label();
            this.mOkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mLogoPic
            // 
            this.mLogoPic.Location = new System.Drawing.Point(12, 12);
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.Size = new System.Drawing.Size(16, 16);
            // 
            // mProductName
            // 
            this.mProductName.Location = new System.Drawing.Point(40, 12);
            this.mProductName.Name = "mProductName";
            this.mProductName.Size = new System.Drawing.Size(260, 20);
            // 
            // mVersion
            // 
            this.mVersion.Location = new System.Drawing.Point(40, 36);
            this.mVersion.Name = "mVersion";
            this.mVersion.Size = new System.Drawing.Size(260, 20);
            // 
            // mCopyright
            // 
            this.mCopyright.Location = new System.Drawing.Point(40, 60);
            this.mCopyright.Name = "mCopyright";
            this.mCopyright.Size = new System.Drawing.Size(260, 20);
            // 
            // mOkButton
            // 
            this.mOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOkButton.Location = new System.Drawing.Point(225, 92);
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.Size = new System.Drawing.Size(75, 23);
            this.mOkButton.Click += new System.EventHandler(this.mOkButton_Click);
            // 
            // AboutBox
            // 
            this.AcceptButton = this.mOkButton;
            this.ClientSize = new System.Drawing.Size(312, 127);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mProductName);
            this.Controls.Add(this.mVersion);
            this.Controls.Add(this.mCopyright);
            this.Controls.Add(this.mOkButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
        #endregion

        private void mOkButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
