/*
 * Shows a fixed-border dialog without minimize or maximize boxes, holding a picture, an
 * informational label and an OK button whose layout and default strings come from the form's
 * resources. The constructor then replaces the button and label text with values from the current
 * settings, and the OK button both carries DialogResult.OK and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obveto.Resources;
using Obveto.Util;
using Settings = Obveto.Properties.Settings;

namespace Obveto.Dialogs
{
    public class AutoBackupInfo : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button mOkButton;
        private System.Windows.Forms.Label mLabel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


       
        public AutoBackupInfo()
        {
           
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // These assignments must follow InitializeComponent: the controls do not exist before
            // it, and its ApplyResources calls would otherwise overwrite the text.
            mOkButton.Text = Obveto.Properties.Settings.Current.BtnOK;
            mLabel1.Text = Obveto.Properties.Settings.Current.LblBackupInfo;

        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoBackupInfo));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mLabel1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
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
            // mLabel1
            // 
            resources.ApplyResources(this.mLabel1, "mLabel1");
            this.mLabel1.Name = "mLabel1";
            // 
            // AutoBackupInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.mLabel1);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoBackupInfo";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Private methods

        /// <summary>
        /// The button's DialogResult.OK is already set on the form when this runs, so a ShowDialog
        /// caller receives OK.
        /// </summary>
        private void mOkButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
