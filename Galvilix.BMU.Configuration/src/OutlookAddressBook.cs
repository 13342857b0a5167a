/*
 * Shows a dialog that lists Outlook contacts with their e-mail addresses, so the user can check
 * some of them and the caller can read the checked addresses. Load counts the items in the
 * contacts folder to size the progress bar and then starts a background thread. That thread builds
 * list rows from the connector's contact list and hands the clear and add steps to the UI thread
 * through Invoke. Meanwhile, the connector's ItemProcessed event advances the bar until it reaches
 * totalContacts. Select sets DialogResult to OK so the caller can then call GetCheckedEmails.
 * Cancel and FormClosing abort the loader if it is still running.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using DevComponents.DotNetBar;

using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
 public class OutlookAddressBook : Office2007Form
 {
  private System.ComponentModel.IContainer components;
  private System.Windows.Forms.Button mCancelButton;
  private System.Windows.Forms.Button mSelectButton;
  private System.Windows.Forms.ListView mAddressBookList;
  private System.Windows.Forms.ColumnHeader nameHeader;
  private System.Windows.Forms.ColumnHeader emailHeader;
  private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel mSelectNoneLink;
        private System.Windows.Forms.LinkLabel mSelectAllLink;
        private System.Windows.Forms.ProgressBar pgItemProcess;

        /// <summary>
        /// Loader thread started in Load. Cancel and FormClosing check it so that a load still in
        /// progress is stopped when the dialog goes away.
        /// </summary>
        private Thread olcThread;
        /// <summary>
        /// Folder count read in Load, which olc_ItemProcessed compares against the bar value. It
        /// stays 0 when the folder is empty.
        /// </summary>
        int totalContacts;
        DelegateOLCConnectorThread m_OLCConnectorDelegate;
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only on the disposing path, not when the call comes from a
            // finalizer.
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
  private void InitializeComponent()
  {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutlookAddressBook));
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mSelectButton = new System.Windows.Forms.Button();
            this.mAddressBookList = new System.Windows.Forms.ListView();
            this.nameHeader = new System.Windows.Forms.ColumnHeader();
            this.emailHeader = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.mSelectNoneLink = new System.Windows.Forms.LinkLabel();
            this.mSelectAllLink = new System.Windows.Forms.LinkLabel();
            this.pgItemProcess = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mCancelButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mCancelButton.Location = new System.Drawing.Point(337, 315);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(99, 27);
            this.mCancelButton.TabIndex = 1;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = false;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mSelectButton
            // 
            this.mSelectButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.mSelectButton.BackColor = System.Drawing.SystemColors.Control;
            this.mSelectButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mSelectButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mSelectButton.Location = new System.Drawing.Point(220, 315);
            this.mSelectButton.Name = "mSelectButton";
            this.mSelectButton.Size = new System.Drawing.Size(102, 27);
            this.mSelectButton.TabIndex = 2;
            this.mSelectButton.Text = "Select";
            this.mSelectButton.UseVisualStyleBackColor = false;
            this.mSelectButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // mAddressBookList
            // 
            this.mAddressBookList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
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
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 9F);
            this.label1.Location = new System.Drawing.Point(9, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(426, 40);
            this.label1.TabIndex = 4;
            this.label1.Text = "Please select the contacts you want to invite:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // mSelectNoneLink
            // 
            this.mSelectNoneLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mSelectNoneLink.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSelectNoneLink.Location = new System.Drawing.Point(15, 295);
            this.mSelectNoneLink.Name = "mSelectNoneLink";
            this.mSelectNoneLink.Size = new System.Drawing.Size(83, 23);
            this.mSelectNoneLink.TabIndex = 5;
            this.mSelectNoneLink.TabStop = true;
            this.mSelectNoneLink.Text = "Select None";
            this.mSelectNoneLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLink_LinkClicked);
            // 
            // mSelectAllLink
            // 
            this.mSelectAllLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mSelectAllLink.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSelectAllLink.Location = new System.Drawing.Point(104, 295);
            this.mSelectAllLink.Name = "mSelectAllLink";
            this.mSelectAllLink.Size = new System.Drawing.Size(90, 23);
            this.mSelectAllLink.TabIndex = 6;
            this.mSelectAllLink.TabStop = true;
            this.mSelectAllLink.Text = "Select All";
            this.mSelectAllLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLink_LinkClicked);
            // 
            // pgItemProcess
            // 
            this.pgItemProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pgItemProcess.Location = new System.Drawing.Point(307, 33);
            this.pgItemProcess.Name = "pgItemProcess";
            this.pgItemProcess.Size = new System.Drawing.Size(129, 10);
            this.pgItemProcess.TabIndex = 7;
            // 
            // OutlookAddressBook
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(446, 350);
            this.Controls.Add(this.pgItemProcess);
            this.Controls.Add(this.mSelectAllLink);
            this.Controls.Add(this.mSelectNoneLink);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mAddressBookList);
            this.Controls.Add(this.mSelectButton);
            this.Controls.Add(this.mCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutlookAddressBook";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Outlook Contacts";
            this.Load += new System.EventHandler(this.OutlookAddressBook_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OutlookAddressBook_FormClosing);
            this.ResumeLayout(false);

  }
  #endregion
  #endregion

  public OutlookAddressBook()
  {
   //
   // Required for Windows Form Designer support
   //
   InitializeComponent();
  }

  /// <summary>
  /// Counts the Outlook contacts to size the progress bar, then starts the loader thread. With no
  /// contacts the thread is not started and the list stays empty. Failures are only logged.
  /// </summary>
  private void OutlookAddressBook_Load(object sender, System.EventArgs e)
  {
      // The wait cursor covers the folder count, which runs on the UI thread before the loader
      // starts.
      Cursor.Current = Cursors.WaitCursor;

      m_OLCConnectorDelegate = new DelegateOLCConnectorThread(OLConnectorThread);
      OLConnector olc = new OLConnector();
      try
      {
          if (olc != null)
          {
              int folderCount = olc.getFolderCount(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
              if (folderCount == 0)
              {
                  // The bar keeps its default Maximum of 100 here, so 99 stays in range.
                  pgItemProcess.Value = 99;
                  if (MessageBox.Show(this, "No contacts found in your E-mail address book", "Contacts not found", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                  {
                      pgItemProcess.Visible = false;
                      return;
                  }
              }
              else
              {
                  // Each processed item adds one to the bar, so the folder count is the whole
                  // range.
                  pgItemProcess.Maximum = folderCount;
                  totalContacts = folderCount;
              }
              ThreadStart olcStart = new ThreadStart(OLConnectorThread);
              // Load returns without waiting for this thread, so the form appears while the
              // contacts are still being read.
              olcThread = new Thread(olcStart);
              olcThread.Name = "OLConnectorThread";
              olcThread.Start();
          }
      }
      catch (Exception ex)
      {
          DBG.ERROR("OutlookAddressbook::Load() Failed" + ex.ToString());
      }
      Cursor.Current = Cursors.Default;
  }

        delegate void DelegateOLCConnectorThread();

  /// <summary>
  /// Runs on the background thread and reads the contacts there. The list is filled through Invoke
  /// on the thread that owns the ListView and the progress bar.
  /// </summary>
  private void OLConnectorThread()
  {   
   
      try
      {
          {
              OLConnector olc = new OLConnector();

              olc.ItemProcessed += new OutlookItemProcessed(olc_ItemProcessed);

              // The loader thread does not own the ListView, so the clear is sent to the UI
              // thread. Invoke blocks until it has run.
              this.Invoke(new MethodInvoker(mAddressBookList.Items.Clear));
              ArrayList al = olc.getContactList();
              if (al != null)
              {
                  string fName;
                  // Rows are collected here and added in one call, so 50 contacts with addresses
                  // cost one cross-thread Invoke instead of 50.
                  ArrayList items = new ArrayList();

                  ListViewItem item;

                  foreach (Contacts bCard in al)
                  {

                      // Contacts without an address are skipped. GetCheckedEmails reads the
                      // address from the second column, so it must stay at sub-item 1.
                      if (bCard.getEmail() != string.Empty)
                      {
                          fName = bCard.getFullName();

                          item = new ListViewItem(fName);
                          item.SubItems.Add(bCard.getEmail());
                          item.Checked = false;

                          items.Add(item);
                      }
                  }
                  // ToArray with the element type produces a real ListViewItem array, so the cast
                  // succeeds. The ascending sort set in the designer then orders rows by name.
                  this.Invoke(new MethodInvoker(delegate { mAddressBookList.Items.AddRange((ListViewItem[])items.ToArray(typeof(ListViewItem))); }));
              }
          }          
      }
      catch (Exception ex)
      {
          // A failure in the connector or in Invoke ends the thread after this log entry, and the
          // list keeps whatever it held at that point.
          DBG.INFO("OutlookAddressbook::OLConnectorThread Failed " + ex.ToString());
      }
    
  }

  /// <summary>
  /// Raised by the connector once per processed item. Hides the bar when the count reaches
  /// totalContacts, the folder count read in Load.
  /// </summary>
  void olc_ItemProcessed()
  {
      // The event arrives on the loader thread. The handler re-posts itself to the UI thread and
      // returns, and that second call updates the bar.
      if (this.InvokeRequired)
      {
          this.Invoke(new MethodInvoker(olc_ItemProcessed));
          return;
      }
      pgItemProcess.Value += 1;
      // Worked example: with a folder count of 3 the Maximum is 3, so after the third event Value
      // equals totalContacts and the bar is hidden.
      if (pgItemProcess.Value == totalContacts)
      {
          pgItemProcess.Visible = false;
      }
  }
  
  /// <summary>
  /// Returns the address column of each checked row, or an empty array when nothing is checked.
  /// </summary>
  public string[] GetCheckedEmails()
  {
   // The array is sized from the checked count, so index i fills it exactly once per checked row.
   string[] emails = new string[mAddressBookList.CheckedItems.Count];
   int i = 0;
   foreach(ListViewItem row in mAddressBookList.CheckedItems)
   {
    emails[i++] = row.SubItems[1].Text;
   }

   return emails;
  }

  private void mOKButton_Click(object sender, System.EventArgs e)
  {
   // The caller of ShowDialog sees OK and can then read the addresses through GetCheckedEmails.
   DialogResult = DialogResult.OK;
   Close();
  }

  private void mCancelButton_Click(object sender, System.EventArgs e)
  {
   DialogResult = DialogResult.Cancel;

   // Stops a load that is still running before the form closes.
   if (olcThread != null && olcThread.IsAlive == true)
       olcThread.Abort();
   
   Close();
  }

  private void mSelectAllLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
  {
   // Only rows already added are checked. Rows that arrive from a load still in progress are added
   // unchecked.
   foreach(ListViewItem row in mAddressBookList.Items)
   {
     row.Checked = true;
   }
  }

  private void mSelectNoneLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
  {
   foreach(ListViewItem row in mAddressBookList.Items)
   {
     row.Checked = false;
   }
  }
        /// <summary>
        /// Covers closing by any route, including the title bar, not only Cancel.
        /// </summary>
        private void OutlookAddressBook_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (olcThread != null && olcThread.IsAlive == true)
                olcThread.Abort();
        }
 }
}
