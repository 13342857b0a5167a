namespace Galvilix.BMU.Configuration
{
    partial class RegisterUser
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterUser));
            this.mSubmitButton = new System.Windows.Forms.Button();
            this.chkKeepLoggedIn = new System.Windows.Forms.CheckBox();
            this.mUserEmailLabel = new System.Windows.Forms.Label();
            this.mLastNameLabel = new System.Windows.Forms.Label();
            this.mFirstNameLabel = new System.Windows.Forms.Label();
            this.mFirstNameTextBox = new System.Windows.Forms.TextBox();
            this.mLastNameTextBox = new System.Windows.Forms.TextBox();
            this.mEnterPasswordLabel = new System.Windows.Forms.Label();
            this.mVerifyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mUserNameTextBox = new System.Windows.Forms.TextBox();
            this.mVerifyPasswordLabel = new System.Windows.Forms.Label();
            this.mPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mForgotPasswordlinkLabel = new System.Windows.Forms.LinkLabel();
            this.mExistingButton = new System.Windows.Forms.Button();
            this.mExUserEmailLabel = new System.Windows.Forms.Label();
            this.mExEmailTextBox = new System.Windows.Forms.TextBox();
            this.mExPasswordLabel = new System.Windows.Forms.Label();
            this.mExPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mNewGroupBox = new System.Windows.Forms.GroupBox();
            this.mExistingGroupBox = new System.Windows.Forms.GroupBox();
            this.mSignInProgressLabel = new System.Windows.Forms.Label();
            this.mNewGroupBox.SuspendLayout();
            this.mExistingGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mSubmitButton
            // 
            this.mSubmitButton.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mSubmitButton.Location = new System.Drawing.Point(137, 150);
            this.mSubmitButton.Name = "mSubmitButton";
            this.mSubmitButton.Size = new System.Drawing.Size(151, 27);
            this.mSubmitButton.TabIndex = 10;
            this.mSubmitButton.Text = "Create a New Account";
            this.mSubmitButton.UseVisualStyleBackColor = true;
            this.mSubmitButton.Click += new System.EventHandler(this.mSubmitButton_Click);
            // 
            // chkKeepLoggedIn
            // 
            this.chkKeepLoggedIn.AutoSize = true;
            this.chkKeepLoggedIn.Checked = true;
            this.chkKeepLoggedIn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkKeepLoggedIn.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.chkKeepLoggedIn.Location = new System.Drawing.Point(30, 337);
            this.chkKeepLoggedIn.Name = "chkKeepLoggedIn";
            this.chkKeepLoggedIn.Size = new System.Drawing.Size(142, 18);
            this.chkKeepLoggedIn.TabIndex = 2;
            this.chkKeepLoggedIn.Text = "Sign Me In Automatically";
            this.chkKeepLoggedIn.UseVisualStyleBackColor = true;
            // 
            // mUserEmailLabel
            // 
            this.mUserEmailLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mUserEmailLabel.Location = new System.Drawing.Point(29, 20);
            this.mUserEmailLabel.Name = "mUserEmailLabel";
            this.mUserEmailLabel.Size = new System.Drawing.Size(88, 20);
            this.mUserEmailLabel.TabIndex = 0;
            this.mUserEmailLabel.Text = "Email Address:";
            this.mUserEmailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mLastNameLabel
            // 
            this.mLastNameLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mLastNameLabel.Location = new System.Drawing.Point(29, 125);
            this.mLastNameLabel.Name = "mLastNameLabel";
            this.mLastNameLabel.Size = new System.Drawing.Size(88, 20);
            this.mLastNameLabel.TabIndex = 8;
            this.mLastNameLabel.Text = "Last Name:";
            this.mLastNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mFirstNameLabel
            // 
            this.mFirstNameLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mFirstNameLabel.Location = new System.Drawing.Point(29, 98);
            this.mFirstNameLabel.Name = "mFirstNameLabel";
            this.mFirstNameLabel.Size = new System.Drawing.Size(89, 20);
            this.mFirstNameLabel.TabIndex = 6;
            this.mFirstNameLabel.Text = "First Name:";
            this.mFirstNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mFirstNameTextBox
            // 
            this.mFirstNameTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mFirstNameTextBox.Location = new System.Drawing.Point(136, 98);
            this.mFirstNameTextBox.Name = "mFirstNameTextBox";
            this.mFirstNameTextBox.Size = new System.Drawing.Size(196, 20);
            this.mFirstNameTextBox.TabIndex = 7;
            this.mFirstNameTextBox.Enter += new System.EventHandler(this.mFirstNameTextBox_Enter);
            // 
            // mLastNameTextBox
            // 
            this.mLastNameTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mLastNameTextBox.Location = new System.Drawing.Point(136, 124);
            this.mLastNameTextBox.Name = "mLastNameTextBox";
            this.mLastNameTextBox.Size = new System.Drawing.Size(196, 20);
            this.mLastNameTextBox.TabIndex = 9;
            this.mLastNameTextBox.Enter += new System.EventHandler(this.mLastNameTextBox_Enter);
            // 
            // mEnterPasswordLabel
            // 
            this.mEnterPasswordLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mEnterPasswordLabel.Location = new System.Drawing.Point(29, 46);
            this.mEnterPasswordLabel.Name = "mEnterPasswordLabel";
            this.mEnterPasswordLabel.Size = new System.Drawing.Size(88, 20);
            this.mEnterPasswordLabel.TabIndex = 2;
            this.mEnterPasswordLabel.Text = "Password:";
            this.mEnterPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mVerifyPasswordTextBox
            // 
            this.mVerifyPasswordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mVerifyPasswordTextBox.Location = new System.Drawing.Point(136, 72);
            this.mVerifyPasswordTextBox.Name = "mVerifyPasswordTextBox";
            this.mVerifyPasswordTextBox.Size = new System.Drawing.Size(196, 20);
            this.mVerifyPasswordTextBox.TabIndex = 5;
            this.mVerifyPasswordTextBox.UseSystemPasswordChar = true;
            this.mVerifyPasswordTextBox.Enter += new System.EventHandler(this.mVerifyPasswordTextBox_Enter);
            // 
            // mUserNameTextBox
            // 
            this.mUserNameTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mUserNameTextBox.Location = new System.Drawing.Point(137, 20);
            this.mUserNameTextBox.MaxLength = 255;
            this.mUserNameTextBox.Name = "mUserNameTextBox";
            this.mUserNameTextBox.Size = new System.Drawing.Size(196, 20);
            this.mUserNameTextBox.TabIndex = 1;
            this.mUserNameTextBox.Enter += new System.EventHandler(this.mUserNameTextBox_Enter);
            // 
            // mVerifyPasswordLabel
            // 
            this.mVerifyPasswordLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mVerifyPasswordLabel.Location = new System.Drawing.Point(14, 72);
            this.mVerifyPasswordLabel.Name = "mVerifyPasswordLabel";
            this.mVerifyPasswordLabel.Size = new System.Drawing.Size(104, 20);
            this.mVerifyPasswordLabel.TabIndex = 4;
            this.mVerifyPasswordLabel.Text = "Confirm Password:";
            this.mVerifyPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mPasswordTextBox
            // 
            this.mPasswordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mPasswordTextBox.Location = new System.Drawing.Point(136, 46);
            this.mPasswordTextBox.Name = "mPasswordTextBox";
            this.mPasswordTextBox.Size = new System.Drawing.Size(196, 20);
            this.mPasswordTextBox.TabIndex = 3;
            this.mPasswordTextBox.UseSystemPasswordChar = true;
            this.mPasswordTextBox.Enter += new System.EventHandler(this.mPasswordTextBox_Enter);
            // 
            // mForgotPasswordlinkLabel
            // 
            this.mForgotPasswordlinkLabel.AutoSize = true;
            this.mForgotPasswordlinkLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mForgotPasswordlinkLabel.Location = new System.Drawing.Point(21, 80);
            this.mForgotPasswordlinkLabel.Name = "mForgotPasswordlinkLabel";
            this.mForgotPasswordlinkLabel.Size = new System.Drawing.Size(97, 14);
            this.mForgotPasswordlinkLabel.TabIndex = 4;
            this.mForgotPasswordlinkLabel.TabStop = true;
            this.mForgotPasswordlinkLabel.Text = "Forgot Password?";
            this.mForgotPasswordlinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.forgotPasswordlinkLabel_LinkClicked);
            // 
            // mExistingButton
            // 
            this.mExistingButton.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mExistingButton.Location = new System.Drawing.Point(137, 74);
            this.mExistingButton.Name = "mExistingButton";
            this.mExistingButton.Size = new System.Drawing.Size(151, 27);
            this.mExistingButton.TabIndex = 5;
            this.mExistingButton.Text = "Use Existing Account";
            this.mExistingButton.UseVisualStyleBackColor = true;
            this.mExistingButton.Click += new System.EventHandler(this.mExistingButton_Click);
            // 
            // mExUserEmailLabel
            // 
            this.mExUserEmailLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mExUserEmailLabel.Location = new System.Drawing.Point(29, 22);
            this.mExUserEmailLabel.Name = "mExUserEmailLabel";
            this.mExUserEmailLabel.Size = new System.Drawing.Size(88, 20);
            this.mExUserEmailLabel.TabIndex = 0;
            this.mExUserEmailLabel.Text = "Email Address:";
            this.mExUserEmailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mExEmailTextBox
            // 
            this.mExEmailTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mExEmailTextBox.Location = new System.Drawing.Point(137, 22);
            this.mExEmailTextBox.MaxLength = 255;
            this.mExEmailTextBox.Name = "mExEmailTextBox";
            this.mExEmailTextBox.Size = new System.Drawing.Size(196, 20);
            this.mExEmailTextBox.TabIndex = 1;
            this.mExEmailTextBox.Enter += new System.EventHandler(this.mExEmailTextBox_Enter);
            // 
            // mExPasswordLabel
            // 
            this.mExPasswordLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mExPasswordLabel.Location = new System.Drawing.Point(30, 48);
            this.mExPasswordLabel.Name = "mExPasswordLabel";
            this.mExPasswordLabel.Size = new System.Drawing.Size(88, 20);
            this.mExPasswordLabel.TabIndex = 2;
            this.mExPasswordLabel.Text = "Password:";
            this.mExPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mExPasswordTextBox
            // 
            this.mExPasswordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.mExPasswordTextBox.Location = new System.Drawing.Point(137, 48);
            this.mExPasswordTextBox.Name = "mExPasswordTextBox";
            this.mExPasswordTextBox.Size = new System.Drawing.Size(196, 20);
            this.mExPasswordTextBox.TabIndex = 3;
            this.mExPasswordTextBox.UseSystemPasswordChar = true;
            this.mExPasswordTextBox.Enter += new System.EventHandler(this.mExPasswordTextBox_Enter);
            // 
            // mNewGroupBox
            // 
            this.mNewGroupBox.Controls.Add(this.mUserEmailLabel);
            this.mNewGroupBox.Controls.Add(this.mLastNameLabel);
            this.mNewGroupBox.Controls.Add(this.mFirstNameLabel);
            this.mNewGroupBox.Controls.Add(this.mFirstNameTextBox);
            this.mNewGroupBox.Controls.Add(this.mLastNameTextBox);
            this.mNewGroupBox.Controls.Add(this.mEnterPasswordLabel);
            this.mNewGroupBox.Controls.Add(this.mVerifyPasswordTextBox);
            this.mNewGroupBox.Controls.Add(this.mUserNameTextBox);
            this.mNewGroupBox.Controls.Add(this.mVerifyPasswordLabel);
            this.mNewGroupBox.Controls.Add(this.mPasswordTextBox);
            this.mNewGroupBox.Controls.Add(this.mSubmitButton);
            this.mNewGroupBox.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mNewGroupBox.Location = new System.Drawing.Point(13, 13);
            this.mNewGroupBox.Name = "mNewGroupBox";
            this.mNewGroupBox.Size = new System.Drawing.Size(374, 192);
            this.mNewGroupBox.TabIndex = 0;
            this.mNewGroupBox.TabStop = false;
            this.mNewGroupBox.Text = "Create a New Account";
            // 
            // mExistingGroupBox
            // 
            this.mExistingGroupBox.Controls.Add(this.mExPasswordLabel);
            this.mExistingGroupBox.Controls.Add(this.mExPasswordTextBox);
            this.mExistingGroupBox.Controls.Add(this.mExUserEmailLabel);
            this.mExistingGroupBox.Controls.Add(this.mExEmailTextBox);
            this.mExistingGroupBox.Controls.Add(this.mExistingButton);
            this.mExistingGroupBox.Controls.Add(this.mForgotPasswordlinkLabel);
            this.mExistingGroupBox.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mExistingGroupBox.Location = new System.Drawing.Point(13, 218);
            this.mExistingGroupBox.Name = "mExistingGroupBox";
            this.mExistingGroupBox.Size = new System.Drawing.Size(374, 113);
            this.mExistingGroupBox.TabIndex = 1;
            this.mExistingGroupBox.TabStop = false;
            this.mExistingGroupBox.Text = "or Access Your Existing Account";
            // 
            // mSignInProgressLabel
            // 
            this.mSignInProgressLabel.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.mSignInProgressLabel.Location = new System.Drawing.Point(231, 338);
            this.mSignInProgressLabel.Name = "mSignInProgressLabel";
            this.mSignInProgressLabel.Size = new System.Drawing.Size(156, 16);
            this.mSignInProgressLabel.TabIndex = 3;
            this.mSignInProgressLabel.Text = "Authenticating User...";
            this.mSignInProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RegisterUser
            // 
            this.AcceptButton = this.mSubmitButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(403, 366);
            this.Controls.Add(this.mSignInProgressLabel);
            this.Controls.Add(this.mExistingGroupBox);
            this.Controls.Add(this.mNewGroupBox);
            this.Controls.Add(this.chkKeepLoggedIn);
            this.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegisterUser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Sign In";
            this.Load += new System.EventHandler(this.RegisterUser_Load);
            this.Shown += new System.EventHandler(this.RegisterUser_Shown);
            this.mNewGroupBox.ResumeLayout(false);
            this.mNewGroupBox.PerformLayout();
            this.mExistingGroupBox.ResumeLayout(false);
            this.mExistingGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button mSubmitButton;
        private System.Windows.Forms.CheckBox chkKeepLoggedIn;
        private System.Windows.Forms.Label mUserEmailLabel;
        private System.Windows.Forms.Label mLastNameLabel;
        private System.Windows.Forms.Label mFirstNameLabel;
        private System.Windows.Forms.TextBox mFirstNameTextBox;
        private System.Windows.Forms.TextBox mLastNameTextBox;
        private System.Windows.Forms.Label mEnterPasswordLabel;
        private System.Windows.Forms.TextBox mVerifyPasswordTextBox;
        private System.Windows.Forms.TextBox mUserNameTextBox;
        private System.Windows.Forms.Label mVerifyPasswordLabel;
        private System.Windows.Forms.TextBox mPasswordTextBox;
        private System.Windows.Forms.LinkLabel mForgotPasswordlinkLabel;
        private System.Windows.Forms.Button mExistingButton;
        private System.Windows.Forms.Label mExUserEmailLabel;
        private System.Windows.Forms.TextBox mExEmailTextBox;
        private System.Windows.Forms.Label mExPasswordLabel;
        private System.Windows.Forms.TextBox mExPasswordTextBox;
        private System.Windows.Forms.GroupBox mNewGroupBox;
        private System.Windows.Forms.GroupBox mExistingGroupBox;
        private System.Windows.Forms.Label mSignInProgressLabel;
    }
}
