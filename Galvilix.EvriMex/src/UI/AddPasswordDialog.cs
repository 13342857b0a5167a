/*
 * Modal dialog that asks for a password for a given file. The constructor builds the localized
 * controls, applies branding, then puts the file's name into the prompt. The OK handler refuses to
 * close while the box is empty, and the caller reads the public Password text box afterward.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
    public class AddPasswordDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mOKButton;
        /// <summary>
        /// Public so the caller can read the entered text directly.
        /// </summary>
        public System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.ComponentModel.Container components = null;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddPasswordDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // Password
            // 
            resources.ApplyResources(this.Password, "Password");
            this.Password.Name = "Password";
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
            // mOKButton
            // 
            this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
            this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.UseVisualStyleBackColor = false;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.Image = global::Galvilix.EvriMex.FormStrings.GartelixShare48X481;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // AddPasswordDialog
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mCancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddPasswordDialog";
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Variables

        /// <summary>
        /// Used only by the OK handler to load the warning text and caption.
        /// </summary>
        private ResourceManager resourcesFormStrings	=	new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        #endregion

        #region Class Constructors
        public AddPasswordDialog(string path) 
        {
            InitializeComponent();
            
            DoBranding();
            
            // The prompt text is formatted twice: first by DoBranding with the product name, then
            // here with the file name only, without its directory, so its placeholders must suit
            // both calls in this order.
            label1.Text = string.Format(label1.Text, Path.GetFileName(path));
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
            base.Dispose( disposing );
        }
        /// <summary>
        /// Apply the branding to the form
        /// </summary>
        private void DoBranding()
        {
            Branding b = Branding.Instance;

            // Add logo to form
            b.SetWindowIcon(this);

            // set window background
            bool backgoundSet = b.SetWindowBackground(this);

            // set label color
            if(backgoundSet)
                b.SetRegularTextColor(this.label1);

            // Add image to form
            b.SetImage(this.mLogoPic);

            // set ok and cancel buttons and image
            b.SetButton(this.mCancelButton);
            b.SetButton(this.mOKButton);

            label1.Text = string.Format(this.label1.Text, b.GetName(Branding.NameType.ProductName));
        }
        private void mOKButton_Click(object sender, System.EventArgs e)
        {
            if ((Password.Text == null) || (Password.Text == string.Empty))
            {
                MessageBox.Show(this, resourcesFormStrings.GetString("EnterPasswordMsg.Text"), resourcesFormStrings.GetString("EnterPasswordCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Password.SelectAll();
                // The OK button has already set the form's DialogResult to OK before Click runs;
                // resetting it to None keeps the dialog open for another try.
                this.DialogResult = DialogResult.None;
            }
        }
        #endregion
    }
}
