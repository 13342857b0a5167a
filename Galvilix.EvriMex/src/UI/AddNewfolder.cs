/*
 * Modal dialog that asks for a folder name: OK and Cancel close it with the matching DialogResult,
 * and the caller then reads FolderName. The constructor sets the UI culture, builds the localized
 * controls, then applies branding on top of them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Galvilix.Utility;
using System.Globalization;
using System.Configuration;

namespace Galvilix.EvriMex.UI
{
    public class AddNewFolder : System.Windows.Forms.Form
    {
        // New folder value 
        public string FolderName
        {
            // Returns whatever was typed, including an empty string; no check is made here.
            get { return this.mNewFolderTextBox.Text.ToString(); }
        }

        private System.Windows.Forms.TextBox mNewFolderTextBox;
        private System.Windows.Forms.Button mOkButton;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.Label mNewFolderPrompt;
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNewFolder));
            this.mNewFolderTextBox = new System.Windows.Forms.TextBox();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mNewFolderPrompt = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mNewFolderTextBox
            // 
            resources.ApplyResources(this.mNewFolderTextBox, "mNewFolderTextBox");
            this.mNewFolderTextBox.Name = "mNewFolderTextBox";
            // 
            // mOkButton
            // 
            this.mOkButton.BackColor = System.Drawing.SystemColors.Control;
            this.mOkButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOkButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mOkButton, "mOkButton");
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.UseVisualStyleBackColor = false;
            // 
            // mCancelButton
            // 
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = false;
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.Image = global::Galvilix.EvriMex.FormStrings.GartelixShare48X481;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mNewFolderPrompt
            // 
            this.mNewFolderPrompt.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mNewFolderPrompt, "mNewFolderPrompt");
            this.mNewFolderPrompt.Name = "mNewFolderPrompt";
            // 
            // AddNewFolder
            // 
            this.AcceptButton = this.mOkButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mCancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mNewFolderPrompt);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mNewFolderTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewFolder";
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region	Class Constructors	
        public AddNewFolder()
        {
            // Must run before InitializeComponent, since ApplyResources reads resources for the
            // current UI culture; a missing CurrentUICulture setting makes the CultureInfo
            // constructor throw.
            System.Threading.Thread.CurrentThread.CurrentUICulture=new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            
            InitializeComponent();
            
            // Runs after InitializeComponent so branding overrides the designer colors and images.
            DoBranding();
        }

        #endregion
        
        #region Class Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            try
            {
                // An exception from base disposal is logged and swallowed, so closing the dialog
                // does not fail.
                base.Dispose( disposing );
            }
            catch(Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }
        /// <summary>
        /// Apply the branding to the form
        /// </summary>
        private void DoBranding()
        {
            // The prompt's text color is changed only when a branded background was applied;
            // otherwise the label keeps its designer color.
            Branding b = Branding.Instance;

            // Add logo to form
            b.SetWindowIcon(this);

            // set window background
            bool backgoundSet = b.SetWindowBackground(this);

            // set label color
            if(backgoundSet)
                b.SetRegularTextColor(this.mNewFolderPrompt);

            // Add image to form
            b.SetImage(this.mLogoPic);

            // set ok and cancel buttons and image
            b.SetButton(this.mCancelButton);
            b.SetButton(this.mOkButton);
		}
        #endregion
    }
}
