/*
 * Shows a checklist dialog of e-mail contacts and hands back the addresses the user ticked. The
 * contact list comes in through the constructor, and the Load handler turns each contact with a
 * non-empty address into a name/e-mail row. A progress bar advances once for each row added. The
 * Select All and Select None links tick or clear every row. The OK and Cancel buttons set
 * DialogResult and close the form, and GetCheckedEmails reads the ticked rows back from the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using Outlook = Microsoft.Office.Interop.Outlook;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// The Windows Forms form that displays a dialog box to select contact emails from 
    /// a user's address book
    /// </summary>
    public class EmailAddressBook : DevComponents.DotNetBar.Office2007Form
    {
        #region Members

        /// <summary>
        /// Null when the parameterless constructor is used, which Load handles like an empty
        /// address book.
        /// </summary>
        private List<EmailContact> mContacts;
        #endregion Members

        #region Constructor
        public EmailAddressBook(List<EmailContact> cont)
        {
            InitializeComponent();

            // The contacts in the address book
            this.mContacts = cont;
        }
        /// <summary>
        /// Leaves mContacts null, so Load warns that no contacts were found and the list stays
        /// empty.
        /// </summary>
        public EmailAddressBook()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        private void EmailAddressBook_Load(object sender, EventArgs e)
        {
            // The count includes contacts with an empty address, which the loop below skips, so
            // the bar's Maximum counts every contact and not just the rows shown.
            int iItemsCount = (mContacts != null) ? mContacts.Count : 0;
            if (iItemsCount == 0)
            {
                // Against the ProgressBar's default Maximum of 100, this nearly fills the bar
                // while the warning is shown.
                mPgItemProcess.Value = 99;
                // The box offers only an OK button, so it always returns OK and loading stops
                // here.
                if (MessageBox.Show(this, "No contacts found in your E-mail address book", "Contacts not found", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    return;
                }
            }
            else
            {
                mPgItemProcess.Maximum = iItemsCount;
            }
            
            if (this.mContacts != null)
            {
                string strName;
                ListViewItem m_objLVW;
                foreach (EmailContact cont in mContacts)
                {
                    // Contacts with an empty address get no row, so they can never be selected or
                    // returned.
                    if (cont.email != string.Empty)
                    {
                        strName = cont.name;
                        m_objLVW = new ListViewItem(strName);
                        // The address becomes sub-item 1, which is the index GetCheckedEmails
                        // reads.
                        m_objLVW.SubItems.Add(cont.email);
                        m_objLVW.Checked = false;
                        mAddressBookList.Items.Add(m_objLVW);
                        // One step per added row: for three contacts where one has no address,
                        // Maximum is 3 and Value ends at 2.
                        mPgItemProcess.Value = mPgItemProcess.Value + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the e-mail addresses of the contact items that were
        /// checked in the dialog
        /// </summary>
        /// <returns>the checked e-mail addresses</returns>
        public string[] GetCheckedEmails()
        {
            // The array is sized from the checked rows, so it is empty when nothing is ticked, and
            // entries follow the list's name-sorted order.
            string[] arrCheckedEmails = new string[this.mAddressBookList.CheckedItems.Count];

            int iIter = 0;
            foreach (ListViewItem item in this.mAddressBookList.CheckedItems)
            {
                arrCheckedEmails[iIter++] = item.SubItems[1].Text;
            }

            return arrCheckedEmails;
        }

        private void mOKButton_Click(object sender, EventArgs e)
        {
            // The caller can tell a confirmed selection from a cancelled one by this result.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void mCancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void mSelectNoneLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Clears the tick on every row, including rows the user never scrolled to.
            foreach (ListViewItem item in this.mAddressBookList.Items)
            {
                item.Checked = false;
            }
        }

        private void mSelectAllLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Ticks every row, so GetCheckedEmails would then return every listed address.
            foreach (ListViewItem item in this.mAddressBookList.Items)
            {
                item.Checked = true;
            }
        }

        #endregion Methods

        #region WindowsForm Designer Generated Code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailAddressBook));
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mAddressBookList = new System.Windows.Forms.ListView();
            this.nameHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.emailHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.mTitleLabel = new System.Windows.Forms.Label();
            this.mSelectNoneLink = new System.Windows.Forms.LinkLabel();
            this.mSelectAllLink = new System.Windows.Forms.LinkLabel();
            this.mPgItemProcess = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // mCancelButton
            // 
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mCancelButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mCancelButton.Location = new System.Drawing.Point(228, 311);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(99, 27);
            this.mCancelButton.TabIndex = 1;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = false;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mOkButton
            // 
            this.mOkButton.BackColor = System.Drawing.SystemColors.Control;
            this.mOkButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOkButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mOkButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mOkButton.Location = new System.Drawing.Point(333, 311);
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.Size = new System.Drawing.Size(102, 27);
            this.mOkButton.TabIndex = 2;
            this.mOkButton.Text = "Select";
            this.mOkButton.UseVisualStyleBackColor = false;
            this.mOkButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mAddressBookList
            // 
            this.mAddressBookList.CheckBoxes = true;
            this.mAddressBookList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameHeader,
            this.emailHeader});
            this.mAddressBookList.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.mAddressBookList.FullRowSelect = true;
            this.mAddressBookList.GridLines = true;
            this.mAddressBookList.Location = new System.Drawing.Point(13, 49);
            this.mAddressBookList.Name = "mAddressBookList";
            this.mAddressBookList.Size = new System.Drawing.Size(422, 243);
            this.mAddressBookList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mAddressBookList.TabIndex = 3;
            this.mAddressBookList.UseCompatibleStateImageBehavior = false;
            this.mAddressBookList.View = System.Windows.Forms.View.Details;
            // 
            // nameHeader
            // 
            this.nameHeader.Text = "Name";
            this.nameHeader.Width = 200;
            // 
            // emailHeader
            // 
            this.emailHeader.Text = "E-mail";
            this.emailHeader.Width = 201;
            // 
            // mTitleLabel
            // 
            this.mTitleLabel.Font = new System.Drawing.Font("Arial", 9F);
            this.mTitleLabel.Location = new System.Drawing.Point(9, 6);
            this.mTitleLabel.Name = "mTitleLabel";
            this.mTitleLabel.Size = new System.Drawing.Size(426, 40);
            this.mTitleLabel.TabIndex = 4;
            this.mTitleLabel.Text = "Please select the contacts you want to invite:";
            this.mTitleLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // mSelectNoneLink
            // 
            this.mSelectNoneLink.AutoSize = true;
            this.mSelectNoneLink.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSelectNoneLink.Location = new System.Drawing.Point(15, 295);
            this.mSelectNoneLink.Name = "mSelectNoneLink";
            this.mSelectNoneLink.Size = new System.Drawing.Size(65, 14);
            this.mSelectNoneLink.TabIndex = 5;
            this.mSelectNoneLink.TabStop = true;
            this.mSelectNoneLink.Text = "Select None";
            this.mSelectNoneLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLink_LinkClicked);
            // 
            // mSelectAllLink
            // 
            this.mSelectAllLink.AutoSize = true;
            this.mSelectAllLink.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSelectAllLink.Location = new System.Drawing.Point(118, 295);
            this.mSelectAllLink.Name = "mSelectAllLink";
            this.mSelectAllLink.Size = new System.Drawing.Size(52, 14);
            this.mSelectAllLink.TabIndex = 6;
            this.mSelectAllLink.TabStop = true;
            this.mSelectAllLink.Text = "Select All";
            this.mSelectAllLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLink_LinkClicked);
            // 
            // mPgItemProcess
            // 
            this.mPgItemProcess.Location = new System.Drawing.Point(307, 33);
            this.mPgItemProcess.Name = "mPgItemProcess";
            this.mPgItemProcess.Size = new System.Drawing.Size(129, 10);
            this.mPgItemProcess.TabIndex = 7;
            // 
            // EmailAddressBook
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(447, 350);
            this.Controls.Add(this.mPgItemProcess);
            this.Controls.Add(this.mSelectAllLink);
            this.Controls.Add(this.mSelectNoneLink);
            this.Controls.Add(this.mTitleLabel);
            this.Controls.Add(this.mAddressBookList);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EmailAddressBook";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "E-mail Contacts";
            this.Load += new System.EventHandler(this.EmailAddressBook_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mOkButton;
        private System.Windows.Forms.ListView mAddressBookList;
        private System.Windows.Forms.ColumnHeader nameHeader;
        private System.Windows.Forms.ColumnHeader emailHeader;
        private System.Windows.Forms.Label mTitleLabel;
        private System.Windows.Forms.LinkLabel mSelectNoneLink;
        private System.Windows.Forms.LinkLabel mSelectAllLink;
        private System.Windows.Forms.ProgressBar mPgItemProcess;

        #endregion WindowsForm Designer Generated Code
    }
}
