/*
 * Asks the user whether an existing file should be overwritten and records which answer was
 * clicked. A constructor sets the thread's UI culture from the "CurrentUICulture" app setting,
 * builds the controls, then applies branding. When the form loads, the label shows a localized
 * message with the file name filled in. Each click handler writes one word to mResult, and the
 * caller reads it through result once the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Galvilix.Utility;
using System.Resources;
using System.Configuration;
using System.Globalization;
using System.Threading;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// This class represents the form used to represent the "File exists.  Overwrite ?" dialog.
	/// </summary>
	public class OverwriteFileDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Button mYesButton;
		private System.Windows.Forms.Button mYesToAllButton;
		private System.Windows.Forms.Button mNoToAllButton;
		private System.Windows.Forms.Button mNoButton;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// external interface to retrieve the value of mResult
        /// </summary>
        public string result
        {
            // Yes, Yes to All and No all close the dialog with DialogResult.OK, so the caller must
            // read this value to tell them apart: "Yes", "YesToAll" or "No". No to All has no
            // click handler, so it leaves the empty string, as do Escape and the close box.
            get
            {
                return mResult;
            }
        }


        private System.Resources.ResourceManager resourcesFormStrings = 
            new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings",
            System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
		/// resulting user action
		/// </summary>
		string mResult = string.Empty;

		// file name
		private string dlgFileName = string.Empty;

		/// <summary>
		/// default ctor
		/// </summary>
		public OverwriteFileDlg()
		{
            // Must run before InitializeComponent so the ComponentResourceManager applies the
            // configured culture's resources. The later GetString call on Load also uses
            // CurrentUICulture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			DoBranding();
		}
		public OverwriteFileDlg(string dlgFName)
		{
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            // Kept until Load, where it fills the message. The default constructor leaves it
            // empty.
            dlgFileName = dlgFName;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			DoBranding();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverwriteFileDlg));
			this.mYesButton = new System.Windows.Forms.Button();
			this.mYesToAllButton = new System.Windows.Forms.Button();
			this.mNoToAllButton = new System.Windows.Forms.Button();
			this.mNoButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mYesButton
			// 
			this.mYesButton.BackColor = System.Drawing.SystemColors.Control;
			this.mYesButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mYesButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mYesButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mYesButton, "mYesButton");
			this.mYesButton.Name = "mYesButton";
			this.mYesButton.UseVisualStyleBackColor = false;
			this.mYesButton.Click += new System.EventHandler(this.mYesButton_Click);
			// 
			// mYesToAllButton
			// 
			this.mYesToAllButton.BackColor = System.Drawing.SystemColors.Control;
			this.mYesToAllButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mYesToAllButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mYesToAllButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mYesToAllButton, "mYesToAllButton");
			this.mYesToAllButton.Name = "mYesToAllButton";
			this.mYesToAllButton.UseVisualStyleBackColor = false;
			this.mYesToAllButton.Click += new System.EventHandler(this.mYesToAllButton_Click);
			// 
			// mNoToAllButton
			// 
			this.mNoToAllButton.BackColor = System.Drawing.SystemColors.Control;
			this.mNoToAllButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mNoToAllButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mNoToAllButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mNoToAllButton, "mNoToAllButton");
			this.mNoToAllButton.Name = "mNoToAllButton";
			this.mNoToAllButton.UseVisualStyleBackColor = false;
			// 
			// mNoButton
			// 
			this.mNoButton.BackColor = System.Drawing.SystemColors.Control;
			this.mNoButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mNoButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mNoButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mNoButton, "mNoButton");
			this.mNoButton.Name = "mNoButton";
			this.mNoButton.UseVisualStyleBackColor = false;
			this.mNoButton.Click += new System.EventHandler(this.mNoButton_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// OverwriteFileDlg
			// 
			this.AcceptButton = this.mYesToAllButton;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mNoToAllButton;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mNoButton);
			this.Controls.Add(this.mNoToAllButton);
			this.Controls.Add(this.mYesToAllButton);
			this.Controls.Add(this.mYesButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OverwriteFileDlg";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.OverwriteFileDlg_Load);
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Customize the form based on the current branding
		/// </summary>
		private void DoBranding()
		{
            Branding B = Branding.Instance;
            // set the form icon
            B.SetWindowIcon(this);

            // set the form background
            bool changeLabelColors = 
                B.SetWindowBackground(this);
            // Label text color changes only when SetWindowBackground returns true.
            if (changeLabelColors)
			{
                // using regular since these will have
                // transparent background
                B.SetRegularTextColor(this.label1);
			}

			// branding for the user Logo image or text
            B.SetImage(this.mLogoPic);

            B.SetButton(this.mYesButton);
            B.SetButton(this.mYesToAllButton);
            B.SetButton(this.mNoButton);
            B.SetButton(this.mNoToAllButton);

        }

		private void OverwriteFileDlg_Load(object sender, System.EventArgs e)
		{
            // The file name is passed as the first format argument to the localized
            // "FileExists.Text" string.
            label1.Text = string.Format(this.resourcesFormStrings.GetString(
				"FileExists.Text"), 
				dlgFileName);
		}

		private void mYesButton_Click(object sender, System.EventArgs e)
		{
			mResult = "Yes";
		}

		private void mYesToAllButton_Click(object sender, System.EventArgs e)
		{
			mResult = "YesToAll";
		}

		private void mNoButton_Click(object sender, System.EventArgs e)
		{
			mResult = "No";
		}
	}
}
