/*
 * Shows a fixed-size branded notice window and closes it when its OK button is clicked; its texts,
 * layout and button images come from localized resources. The constructor runs three steps in a
 * set order. It switches the calling thread's UI culture to the branding language, then builds the
 * controls, then applies branding. Each step needs what the step before it set up.
 */
using System;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
    public class InitialOnlineBackupMsg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Built with user overrides off, so the branding language's default formats apply
        /// regardless of the user's regional settings. It is created during field initialization,
        /// before the constructor body runs.
        /// </summary>
        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language,false);

        public InitialOnlineBackupMsg()
        {
            // Must come before InitializeComponent, because ApplyResources reads the current UI
            // culture to pick the localized texts. The change stays on the calling thread after
            // the form is built.
            System.Threading.Thread.CurrentThread.CurrentUICulture = this.ci;
            InitializeComponent();
            // Runs after the controls exist, since it restyles them.
            DoBranding();
        }

        private void DoBranding()
        {
            Branding brand = Branding.Instance;
            brand.SetFont(this);
            brand.SetWindowIcon(this);

            // The labels and the three picture boxes are recolored only when this returns true.
            // The logo, window title and button style are applied either way.
            bool regularWindows = brand.SetWindowBackground(this);
            if (regularWindows)
            {
                brand.SetRegularTextColor(label1);
                brand.SetRegularTextColor(label2);
                brand.SetRegularTextColor(label3);
                brand.SetRegularTextColor(label4);
                brand.SetRegularTextColor(label5);
                brand.SetRegularTextColor(label6);
                brand.SetBackColor(this.pictureBox1, Branding.ColorType.MessageBoxBackColor);
                brand.SetBackColor(this.pictureBox2, Branding.ColorType.MessageBoxBackColor);
                brand.SetBackColor(this.pictureBox3, Branding.ColorType.MessageBoxBackColor);
            }
            brand.SetImage(mLogoPic);
            this.Text = brand.GetName(Branding.NameType.ApplicationAndPlanName);

            // Specific elements
            this.mOKButton.SetButtonStyle(CustomButton.ButtonStyle.StandardBox);
        }

        private void mOKButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private CustomButton mOKButton;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitialOnlineBackupMsg));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.mOKButton = new Galvilix.Utility.CustomButton();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // mOKButton
            // 
            this.mOKButton.BackColor = System.Drawing.Color.Transparent;
            this.mOKButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.ClickImage")));
            this.mOKButton.CornerRadius = 0;
            this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.DisableImage")));
            this.mOKButton.ForeColor = System.Drawing.Color.Black;
            this.mOKButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.HoverImage")));
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.NormalImage")));
            this.mOKButton.ShieldIcon = false;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // InitialOnlineBackupMsg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InitialOnlineBackupMsg";
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
