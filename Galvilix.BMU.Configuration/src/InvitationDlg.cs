/*
 * A dialog for editing an invitation's recipients, subject, message and "send me a copy" flag,
 * starting from values passed to the constructor. Recipients are items in a list view, keyed by
 * address, and repeated addresses are skipped. A drop-down action menu adds addresses typed in,
 * picked from an Outlook address book, or imported from webmail contacts. The constructor keeps
 * the starting values so IsModified can compare them with the current controls. Callers read the
 * edited values back through the read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Galvilix.Utility;

using DevComponents.DotNetBar;

namespace Galvilix.BMU.Configuration
{
 /// <summary>
 /// Summary description for InvitationDlg.
 /// </summary>
 public class InvitationDlg : Office2007Form
 {
  private string mShareName;
  /// <summary>
  /// These hold the constructor's starting values, which IsModified compares with the current
  /// control state.
  /// </summary>
  private string emailListOrg;
  private string subjectOrg;
  private string messageOrg;
  private bool sendMeCopyOrg;
  private System.ComponentModel.IContainer components;
  private System.Windows.Forms.Label mMaxCharacterLabel;
  private System.Windows.Forms.Label mMessageLabel;
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.TextBox mSubjectTextBook;
  private System.Windows.Forms.TextBox mMessageTextBook;
  private System.Windows.Forms.CheckBox mSendMeCopy;
  private System.Windows.Forms.Label mToLabel;
  private System.Windows.Forms.Button mOKButton;
        private System.Windows.Forms.ComboBox mModEmailsComboBox;
        private System.Windows.Forms.ListView mEmailListView;
        private System.Windows.Forms.ColumnHeader emaiHeader;

  public InvitationDlg(string shareName, string emailList, string subject, string message, bool sendMeCopy)
  {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Image index 0 marks addresses passed in, and the add dialogs use index 1. emailList must
      // not be null, because Split is called on it directly.
      AddEmailsToEmailList(emailList.Split(','), 0);
      // EmailList is rebuilt from the sorted, deduplicated list, so an input of "b,a" reads back
      // as "a,b" and already differs from this stored string.
      emailListOrg = emailList;

      mSubjectTextBook.Text = subjectOrg = subject;
      mMessageTextBook.Text = messageOrg = message;
      mSendMeCopy.Checked = sendMeCopyOrg = sendMeCopy;
  }

  public string EmailList
  {
   get
   {
       return GetCommaDelimitedEmails();
   }
  }

  public string Subject
  {
   get
   {
    return mSubjectTextBook.Text.ToString();
   }
  }

  public string Message
  {
   get
   {
    return mMessageTextBook.Text.ToString();
   }
  }

  public bool SendMeCopy
  {
   get
   {
    return mSendMeCopy.Checked;
   }
  }

  private void InvitationDlg_Load(object sender, System.EventArgs e)
  {
  }


  private void mOKButton_Click(object sender, System.EventArgs e)
  {
      if (IsModified() == true)
      {
          Close();
      }
  }
  
  private bool IsModified()
  {
      // Returns false only when all four values equal their starting values. Text is compared
      // exactly, so added whitespace counts as a change.
      if (this.EmailList == emailListOrg &&
          mSubjectTextBook.Text == subjectOrg &&
          mMessageTextBook.Text == messageOrg &&
          mSendMeCopy.Checked == sendMeCopyOrg)
      {
          return false;
      }
      return true;
  }

        private void mModEmailsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the blank entry and means no action. Resetting to it below raises this
            // event again, and this check ignores that call.
            if (mModEmailsComboBox.SelectedIndex > 0)
            {
                if (mModEmailsComboBox.SelectedIndex == 1)
                {
                    DisplayAddEmailDialog();
                }
                else if (mModEmailsComboBox.SelectedIndex == 2)
                {
                    DisplayOutlookDialog();
                }
                else if (mModEmailsComboBox.SelectedIndex == 3)
                {
                    DisplayWebmailContactsDialog();
                }

                mModEmailsComboBox.SelectedIndex = 0;
            }
        }

        private void DisplayOutlookDialog()
        {
            // Without Outlook, the method shows a warning and adds nothing.
            if (OLUtility.IsOutlookInstalled() == false)
            {
                if (MessageBox.Show(this, "Microsoft Outlook is not installed. Please try again.", "Microsoft Outlook", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                    return;
            }
            else
            {
                OutlookAddressBook oab = new OutlookAddressBook();
                DialogResult res = oab.ShowDialog();
                if (res == DialogResult.OK)
                {
                    AddEmailsToEmailList(oab.GetCheckedEmails(), 1);
                }
            }
        }

        private void DisplayAddEmailDialog()
        {
            AddEmailDlg dlg = new AddEmailDlg();
            DialogResult res = dlg.ShowDialog();
            if (res == DialogResult.OK)
            {
                // One typed entry may hold several comma-separated addresses, which are added
                // separately.
                string[] emails = dlg.Email.Split(',');
                
                AddEmailsToEmailList(emails, 1);
            }
        }

        private void DisplayWebmailContactsDialog()
        {
            EmailLogin dlg = new EmailLogin();
            dlg.ShowDialog();
            // Addresses are added only when the login dialog leaves a non-null array.
            if (dlg.aEmails != null)
            {
                AddEmailsToEmailList(dlg.aEmails, 1);
            }
        }

        private void AddEmailsToEmailList(String[] emails, int imageIndex)
        {
            foreach (string email in emails)
            {
                if (!mEmailListView.Items.ContainsKey(email))
                {
                    mEmailListView.Items.Add(email, email, imageIndex);
                }
            }
        }

        /// <summary>
        /// Joins the item texts in list order with commas and no spaces, so items a and b give
        /// "a,b", and an empty list gives "".
        /// </summary>
        private string GetCommaDelimitedEmails()
        {
            string emails = string.Empty;
            foreach (ListViewItem item in mEmailListView.Items)
            {
                if (emails.Equals(string.Empty) == false)
                {
                    emails += ",";
                }
                emails += item.Text;   
            }
            return emails;
        }
  #region Dispose
  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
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
  #endregion

        #region Designer code
        #region InitializeComponent
        /// <summary>
        /// The blank first combo item gives index 0 its no-action meaning. Ascending sorting on the
        /// list view sets the order that EmailList returns.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvitationDlg));
            this.mMaxCharacterLabel = new System.Windows.Forms.Label();
            this.mMessageLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.mSubjectTextBook = new System.Windows.Forms.TextBox();
            this.mMessageTextBook = new System.Windows.Forms.TextBox();
            this.mSendMeCopy = new System.Windows.Forms.CheckBox();
            this.mToLabel = new System.Windows.Forms.Label();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mModEmailsComboBox = new System.Windows.Forms.ComboBox();
            this.mEmailListView = new System.Windows.Forms.ListView();
            this.emaiHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // mMaxCharacterLabel
            // 
            this.mMaxCharacterLabel.AutoSize = true;
            this.mMaxCharacterLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mMaxCharacterLabel.Location = new System.Drawing.Point(89, 304);
            this.mMaxCharacterLabel.Name = "mMaxCharacterLabel";
            this.mMaxCharacterLabel.Size = new System.Drawing.Size(124, 13);
            this.mMaxCharacterLabel.TabIndex = 79;
            this.mMaxCharacterLabel.Text = "200 characters maximum";
            // 
            // mMessageLabel
            // 
            this.mMessageLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.mMessageLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mMessageLabel.Location = new System.Drawing.Point(6, 189);
            this.mMessageLabel.Name = "mMessageLabel";
            this.mMessageLabel.Size = new System.Drawing.Size(77, 21);
            this.mMessageLabel.TabIndex = 78;
            this.mMessageLabel.Text = "Message:";
            this.mMessageLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(15, 151);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 21);
            this.label1.TabIndex = 77;
            this.label1.Text = "Subject:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mSubjectTextBook
            // 
            this.mSubjectTextBook.Location = new System.Drawing.Point(89, 152);
            this.mSubjectTextBook.Name = "mSubjectTextBook";
            this.mSubjectTextBook.Size = new System.Drawing.Size(390, 20);
            this.mSubjectTextBook.TabIndex = 76;
            this.mSubjectTextBook.Text = "Join my Sharing Circle. Get my photos!";
            // 
            // mMessageTextBook
            // 
            this.mMessageTextBook.AcceptsReturn = true;
            this.mMessageTextBook.Font = new System.Drawing.Font("Arial", 9F);
            this.mMessageTextBook.Location = new System.Drawing.Point(89, 189);
            this.mMessageTextBook.Multiline = true;
            this.mMessageTextBook.Name = "mMessageTextBook";
            this.mMessageTextBook.Size = new System.Drawing.Size(391, 108);
            this.mMessageTextBook.TabIndex = 75;
            this.mMessageTextBook.Text = "I just setup a Gartelix Send account that allows me to share my latest photos with y" +
                "ou.  Choose one of the options below to start viewing and receiving my latest ph" +
                "otos!";
            // 
            // mSendMeCopy
            // 
            this.mSendMeCopy.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSendMeCopy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mSendMeCopy.Location = new System.Drawing.Point(346, 301);
            this.mSendMeCopy.Name = "mSendMeCopy";
            this.mSendMeCopy.Size = new System.Drawing.Size(134, 26);
            this.mSendMeCopy.TabIndex = 72;
            this.mSendMeCopy.Text = "Send me a copy";
            this.mSendMeCopy.UseVisualStyleBackColor = true;
            // 
            // mToLabel
            // 
            this.mToLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.mToLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mToLabel.Location = new System.Drawing.Point(41, 42);
            this.mToLabel.Name = "mToLabel";
            this.mToLabel.Size = new System.Drawing.Size(42, 21);
            this.mToLabel.TabIndex = 70;
            this.mToLabel.Text = "To:";
            this.mToLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mOKButton
            // 
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.Location = new System.Drawing.Point(404, 336);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(75, 27);
            this.mOKButton.TabIndex = 80;
            this.mOKButton.Text = "OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mModEmailsComboBox
            // 
            this.mModEmailsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mModEmailsComboBox.FormattingEnabled = true;
            this.mModEmailsComboBox.Items.AddRange(new object[] {
            "",
            "Add E-mail",
            "Import Outlook Contacts",
            "Import Webmail Contacts"});
            this.mModEmailsComboBox.Location = new System.Drawing.Point(385, 12);
            this.mModEmailsComboBox.Name = "mModEmailsComboBox";
            this.mModEmailsComboBox.Size = new System.Drawing.Size(95, 21);
            this.mModEmailsComboBox.TabIndex = 81;
            this.mModEmailsComboBox.SelectedIndexChanged += new System.EventHandler(this.mModEmailsComboBox_SelectedIndexChanged);
            // 
            // mEmailListView
            // 
            this.mEmailListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.emaiHeader});
            this.mEmailListView.GridLines = true;
            this.mEmailListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mEmailListView.Location = new System.Drawing.Point(90, 39);
            this.mEmailListView.Name = "mEmailListView";
            this.mEmailListView.Size = new System.Drawing.Size(388, 107);
            this.mEmailListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mEmailListView.TabIndex = 82;
            this.mEmailListView.UseCompatibleStateImageBehavior = false;
            this.mEmailListView.View = System.Windows.Forms.View.Details;
            // 
            // emaiHeader
            // 
            this.emaiHeader.Text = "E-mail";
            this.emaiHeader.Width = 383;
            // 
            // InvitationDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(519, 377);
            this.Controls.Add(this.mEmailListView);
            this.Controls.Add(this.mModEmailsComboBox);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mMaxCharacterLabel);
            this.Controls.Add(this.mMessageLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mSubjectTextBook);
            this.Controls.Add(this.mMessageTextBook);
            this.Controls.Add(this.mSendMeCopy);
            this.Controls.Add(this.mToLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InvitationDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Invitation";
            this.Load += new System.EventHandler(this.InvitationDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
