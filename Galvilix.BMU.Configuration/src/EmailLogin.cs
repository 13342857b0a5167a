/*
 * Shows a login dialog that takes a mailbox name, a provider picked from a drop-down and a
 * password, then asks a web service for that mailbox's contacts. The name and the chosen provider
 * are joined with "@", and the password is TDES-encrypted with the configured consumer secret
 * before the request. The reply is parsed for a status and a contact list. On success this form
 * hides, opens an address book dialog modally, keeps the checked addresses when that dialog
 * returns OK, and then closes. Error codes are shown in message boxes, and exceptions are only
 * logged.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Galvilix.Utility;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Galvilix.BMU.Resources;
using System.Collections.Generic;
using Galvilix.EvriMex;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// Summary description for EmailLogin.
    /// </summary>
    public class EmailLogin : DevComponents.DotNetBar.Office2007Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label mEmailLabel;
        private System.Windows.Forms.Label mPasswordLabel;
        private System.Windows.Forms.TextBox mEmailTextbox;
        private System.Windows.Forms.Label mAliasLabel;
        private System.Windows.Forms.TextBox mPasswordTextBox;
        private System.Windows.Forms.GroupBox mLoginGroupBox;
        private System.Windows.Forms.Button mLoginButton;
        private System.Windows.Forms.Button mCancelButton;
        /// <summary>
        /// Provider list filled from resources; DropDownList style limits input to the listed
        /// entries, and Sorted reorders them alphabetically.
        /// </summary>
        private System.Windows.Forms.ComboBox mEmailServiceComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox mWebmailPictureBox;

        /// <summary>
        /// Assigned only when the address book returns OK, so it stays null unless this dialog's
        /// result is OK.
        /// </summary>
        public string[] aEmails;

        #region "constructor and dispose"
        public EmailLogin()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region "Component Designer generated code"
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailLogin));
            this.mEmailLabel = new System.Windows.Forms.Label();
            this.mPasswordLabel = new System.Windows.Forms.Label();
            this.mEmailTextbox = new System.Windows.Forms.TextBox();
            this.mAliasLabel = new System.Windows.Forms.Label();
            this.mPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.mLoginButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mEmailServiceComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.mWebmailPictureBox = new System.Windows.Forms.PictureBox();
            this.mLoginGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mWebmailPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mEmailLabel
            // 
            resources.ApplyResources(this.mEmailLabel, "mEmailLabel");
            this.mEmailLabel.Name = "mEmailLabel";
            // 
            // mPasswordLabel
            // 
            resources.ApplyResources(this.mPasswordLabel, "mPasswordLabel");
            this.mPasswordLabel.Name = "mPasswordLabel";
            // 
            // mEmailTextbox
            // 
            resources.ApplyResources(this.mEmailTextbox, "mEmailTextbox");
            this.mEmailTextbox.Name = "mEmailTextbox";
            // 
            // mAliasLabel
            // 
            resources.ApplyResources(this.mAliasLabel, "mAliasLabel");
            this.mAliasLabel.Name = "mAliasLabel";
            // 
            // mPasswordTextBox
            // 
            resources.ApplyResources(this.mPasswordTextBox, "mPasswordTextBox");
            this.mPasswordTextBox.Name = "mPasswordTextBox";
            // 
            // mLoginGroupBox
            // 
            this.mLoginGroupBox.Controls.Add(this.mLoginButton);
            this.mLoginGroupBox.Controls.Add(this.mCancelButton);
            this.mLoginGroupBox.Controls.Add(this.mEmailServiceComboBox);
            this.mLoginGroupBox.Controls.Add(this.mPasswordTextBox);
            this.mLoginGroupBox.Controls.Add(this.mAliasLabel);
            this.mLoginGroupBox.Controls.Add(this.mEmailTextbox);
            this.mLoginGroupBox.Controls.Add(this.mPasswordLabel);
            this.mLoginGroupBox.Controls.Add(this.mEmailLabel);
            resources.ApplyResources(this.mLoginGroupBox, "mLoginGroupBox");
            this.mLoginGroupBox.Name = "mLoginGroupBox";
            this.mLoginGroupBox.TabStop = false;
            // 
            // mLoginButton
            // 
            resources.ApplyResources(this.mLoginButton, "mLoginButton");
            this.mLoginButton.Name = "mLoginButton";
            this.mLoginButton.UseVisualStyleBackColor = true;
            this.mLoginButton.Click += new System.EventHandler(this.mLoginButton_Click);
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mEmailServiceComboBox
            // 
            this.mEmailServiceComboBox.DisplayMember = "1";
            this.mEmailServiceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mEmailServiceComboBox.FormattingEnabled = true;
            this.mEmailServiceComboBox.Items.AddRange(new object[] {
            resources.GetString("mEmailServiceComboBox.Items"),
            resources.GetString("mEmailServiceComboBox.Items1"),
            resources.GetString("mEmailServiceComboBox.Items2"),
            resources.GetString("mEmailServiceComboBox.Items3"),
            resources.GetString("mEmailServiceComboBox.Items4"),
            resources.GetString("mEmailServiceComboBox.Items5")});
            resources.ApplyResources(this.mEmailServiceComboBox, "mEmailServiceComboBox");
            this.mEmailServiceComboBox.Name = "mEmailServiceComboBox";
            this.mEmailServiceComboBox.Sorted = true;
            this.mEmailServiceComboBox.ValueMember = "1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // mWebmailPictureBox
            // 
            this.mWebmailPictureBox.BackgroundImage = global::Galvilix.BMU.FormStrings.webmail_icon;
            resources.ApplyResources(this.mWebmailPictureBox, "mWebmailPictureBox");
            this.mWebmailPictureBox.Name = "mWebmailPictureBox";
            this.mWebmailPictureBox.TabStop = false;
            // 
            // EmailLogin
            // 
            this.AcceptButton = this.mLoginButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mWebmailPictureBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mLoginGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EmailLogin";
            this.Load += new System.EventHandler(this.EmailLoginDlg_Load);
            this.mLoginGroupBox.ResumeLayout(false);
            this.mLoginGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mWebmailPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region "Main code"
        private void EmailLoginDlg_Load(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Because the list is sorted, index 1 is the second provider in alphabetical order,
            // not the second resource entry.
            mEmailServiceComboBox.SelectedIndex = 1;

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Login and call Web sevice
        /// </summary>
        private void mLoginButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Validate input
                if (mEmailTextbox.Text == string.Empty) { MessageBox.Show("E-mail Address cannot be empty. Please try again."); return; }
                // Only an exactly empty field is rejected; a value of spaces passes both checks
                // and is sent as typed.
                if (mPasswordTextBox.Text == string.Empty) { MessageBox.Show("Password cannot empty. Please try again."); return; }

                // response container
                string sResponse = string.Empty;

                // concatenate user id from email address
                string sEmail    = mEmailTextbox.Text + "@" + mEmailServiceComboBox.SelectedItem.ToString();

                // Encrypt password
                string pSecret   = Encryptor.TDES(mPasswordTextBox.Text, ConfigManager.Instance.ConsumerSecret);

                // The manager is disposed right after this single call, which returns the raw
                // response string the parser consumes.
                using (WebClientManager webClient = new WebClientManager())
                    sResponse = webClient.DoGetEmailContacts(sEmail, pSecret, 3);

                // Handle response
                ResponseParser myResponseParser = new ResponseParser(sResponse);
                // Success depends only on the parser's status; the contact list is read only in
                // this branch.
                if (myResponseParser != null && myResponseParser.isValidStatus()) {

                    // The list is handed to the address book's constructor, which shows it for the
                    // user to check entries.
                    List<EmailContact> listEmails = myResponseParser.getContactList();

                    // Hide login page and open add id page
                    this.Hide(); // Hide parent window before opening the child

                    // Show the child window
                    EmailAddressBook _addressBook = new EmailAddressBook(listEmails);
                    // Blocks until the address book closes. This form then closes, with an OK
                    // result only when the address book returned OK.
                    DialogResult _dr = _addressBook.ShowDialog();

                    if (_dr == DialogResult.OK)
                    {
                        // The checked addresses become this dialog's output for the caller.
                        aEmails = _addressBook.GetCheckedEmails();
                        this.DialogResult = DialogResult.OK;
                    }
                    // Closes after the address book in either case; if no OK result was set above,
                    // the caller does not get OK.
                    this.Close();
                }
                else {

                    // In every error branch the form stays open so the user can retry, and the
                    // button clicked in the message box is not read.
                    string strErrorResponse = string.Empty;

                    // Code 901 returns at once; the other codes also end the handler, since
                    // nothing follows this if/else chain.
                    if (myResponseParser.getCode() == "901")
                    {
                        strErrorResponse = "Incorrect E-mail address and/or password. Please try again.";

                        MessageBox.Show(this,strErrorResponse, "Login Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                        return;
                    }
                    else if(myResponseParser.getCode() == "902")
                    {
                        strErrorResponse = "Unsupported E-mail provider. Please try again.";

                        MessageBox.Show(this, strErrorResponse, "Service Unavailable", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        strErrorResponse = "Service is not available. Sorry for any inconvenience.";
                        MessageBox.Show(this, strErrorResponse, "Service Unavailable", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                    }
                }

            }catch(Exception exp)
            {
                // Any exception, such as a failing service call or a null selected provider, is
                // written through DBG.ERROR with no message to the user.
                DBG.ERROR("EmailLogin::Login" + exp.ToString()); 
            }
            finally{

                // Runs on every exit, including the early returns from the empty-field checks.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Cancel form
        /// </summary>
        private void mCancelButton_Click(object sender, EventArgs e)
        {
            // A Cancel result tells the caller that aEmails was not filled.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion
    }
}
