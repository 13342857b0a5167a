/*
 * Shows a picture with a "do not show again" checkbox as a wizard page. Moving forward first makes
 * sure a user is registered, opening a registration dialog if not. It then saves the checkbox
 * state into the wizard's shared Hashtable and goes on to AutoShareSplashPage.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Navigation;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// Wizard page that advertises automatic sharing.
    /// </summary>
    public class AutoShareEnticePage : Page
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Anchored to the bottom; its state is read only through DontShow.
        /// </summary>
        private System.Windows.Forms.CheckBox mDontShowCheckBox;

        protected override void Dispose( bool disposing )
        {
            // InitializeComponent never assigns components, so it can be null here.
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mDontShowCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Galvilix.BMU.FormStrings.Entice_AutoShare_Image;
            this.pictureBox1.Location = new System.Drawing.Point(4, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(755, 403);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // mDontShowCheckBox
            // 
            this.mDontShowCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.mDontShowCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mDontShowCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mDontShowCheckBox.Location = new System.Drawing.Point(146, 307);
            this.mDontShowCheckBox.Name = "mDontShowCheckBox";
            this.mDontShowCheckBox.Size = new System.Drawing.Size(298, 21);
            this.mDontShowCheckBox.TabIndex = 3;
            this.mDontShowCheckBox.Text = "Do not show this message in the future";
            this.mDontShowCheckBox.UseVisualStyleBackColor = false;
            // 
            // AutoShareEnticePage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mDontShowCheckBox);
            this.Controls.Add(this.pictureBox1);
            this.Name = "AutoShareEnticePage";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.Size = new System.Drawing.Size(775, 403);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Construct and initialize settings for a new AutoShareEnticePage
        /// </summary>
        public AutoShareEnticePage()
        {
            InitializeComponent();
        }

        public override bool GoNextPage()
        {
            // An empty access token means the user is unregistered, so they must register before
            // moving on.
            if (string.IsNullOrEmpty(Galvilix.Utility.ConfigManager.Instance.AccessToken))
            {
                RegisterUser registerUser = new RegisterUser();
                // Opens modally with this page as owner and blocks until it closes; any result
                // other than Cancel counts as registered.
                DialogResult result = registerUser.ShowDialog(this);
                if (result == DialogResult.Cancel)
                {
                    // Cancelling registration keeps the wizard on this page without saving the
                    // option.
                    return false;
                }
            }

            // Frame.Tag holds the wizard's shared settings and must be a Hashtable, or this cast
            // throws.
            Hashtable properties = (Hashtable)Frame.Tag;
            // The option is stored before the next step opens.
            properties["DontShowEnticePublishPlan"] = DontShow;
            
            // Navigation happens only after the setting is stored.
            Go(typeof(AutoShareSplashPage));
            return true;
        }

        /// <summary>
        /// Read-only and not cached, so GoNextPage gets the checkbox state at the moment the user
        /// moves on.
        /// </summary>
        public bool DontShow
        {
            get
            {
                return this.mDontShowCheckBox.Checked;
            }
        }
    }
}
