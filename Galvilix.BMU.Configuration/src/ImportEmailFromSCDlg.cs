/*
 * Lets the user check sharing circles they created and gathers the e-mail addresses of those
 * circles' recipients into a second checked list. The constructor starts a worker that posts back
 * to the UI thread. There the list of circles is fetched from the web service and fills the upper
 * list, or a red message appears when none come back. Checking a circle starts a thread that
 * fetches its share details and stores the recipient array in the circle item's Tag. Each address
 * is added to the lower list, tagged with the circle's index, and unchecking the circle removes
 * those addresses. Callers read the result through GetCheckedEmails. mbLoadingCircles mutes check
 * handling while circles load, and the loading thread is aborted on OK, Cancel or closing.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections;
using System.Drawing;
using System.Configuration;
using System.Threading;
using Galvilix.Utility;
using Galvilix.EvriMex;

namespace Galvilix.BMU.Configuration
{
    public class ImportEmailFromSCDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Started by the constructor; both button handlers and FormClosing abort it if it is still
        /// alive.
        /// </summary>
        private Thread loadingThread;
        /// <summary>
        /// True while PopulateSharingCircles fills lvPublishedPlans, so
        /// lvPublishedPlans_ItemChecked skips its fetch and removal branches during the fill.
        /// </summary>
        private bool mbLoadingCircles = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lvPublishedPlans;
        private System.Windows.Forms.ListView lvEmailList;
        /// <summary>
        /// The designer gives mButton2 DialogResult.Cancel and mButton1 DialogResult.OK, so
        /// ShowDialog returns the matching result.
        /// </summary>
        public DevComponents.DotNetBar.ButtonX mButton2;
        public DevComponents.DotNetBar.ButtonX mButton1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label2;

        public ImportEmailFromSCDlg()
        {
            InitializeComponent();
            try
            {

                // Starts the circle load off the constructor, so the service call is not made
                // before the form is shown.
                // The handle is created here so the worker can post back to this thread.
                IntPtr formHandle = this.Handle;
                loadingThread = new System.Threading.Thread(new System.Threading.ThreadStart(PopulateSharingCircles));
                loadingThread.Name = "PopulateSharingCirclesThread";
                loadingThread.Start();
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        /// <summary>
        /// The first call runs on the worker thread, sees InvokeRequired and queues itself on the
        /// UI thread with BeginInvoke, so the worker ends at once. The second call does the web
        /// request and fills the list on the UI thread.
        /// </summary>
        public void PopulateSharingCircles()
        {
            Application.DoEvents();
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new MethodInvoker(PopulateSharingCircles));
                }
                else
                {
                    mbLoadingCircles = true;
                    // This branch runs on the UI thread, so pumping messages between the slow
                    // steps lets the form repaint while it waits.
                    Application.DoEvents();
                    String response = String.Empty;
                    ResponseParser parser = null;
                    using (WebClientManager client = new WebClientManager())
                    {
                        // The request is filtered to shares of the sharing-circle type.
                        response = client.DoListMyShares(true, false, false, 0, (int)ShareType.SHARING_CIRCLE);
                    }
                    Application.DoEvents();
                    parser = new ResponseParser(response);
                    System.Collections.Generic.List<ShareSummary> shares = null;
                    ArrayList myShares = new ArrayList();
                    String row = String.Empty;

                    // An invalid status leaves myShares empty, so a failed request ends in the
                    // same "No Sharing Circles Found" message as an empty result.
                    if (parser != null && parser.isValidStatus())
                    {
                        Application.DoEvents();
                        shares = parser.getMyShares();
                        foreach (ShareSummary share in shares)
                        {
                            Application.DoEvents();
                            myShares.Add(share);
                        }
                    }

                    if (myShares.Count == 0)
                    {
                        pictureBox1.Visible = false;
                        label1.ForeColor = Color.Red;
                        label1.Text = "No Sharing Circles Found";
                    }
                    else
                    {

                        foreach (ShareSummary share in myShares)
                        {
                            // Only the share name is shown; the list sorts ascending, so an item's
                            // Index follows name order rather than response order.
                            row = String.Format("{0}", share.share_name);
                            ListViewItem luvsItem = new ListViewItem(row);
                            lvPublishedPlans.Items.Add(luvsItem);
                        }
                        Application.DoEvents();
                        pictureBox1.Visible = false;
                        label1.Visible = false;
                    }
                    // Clearing the flag lets later check events reach the fetch and removal logic.
                    mbLoadingCircles=false;
                }
            }

            catch (System.Threading.ThreadAbortException)
            {
                // Reached when a button or FormClosing aborts the thread; ResetAbort keeps the
                // abort from being rethrown at the end of this catch block.
                DBG.INFO("ReAttachSharePlansDlg::PopulateSharingCircles() - PopulateSharingCircles being aborted");
                Thread.ResetAbort();

            }
            catch (ThreadInterruptedException)
            {
            }
            catch (System.Exception error)
            {
                DBG.ERROR(error.ToString());
            }


        }

        /// <summary>
        /// OK: stops the loader and closes; the checked addresses stay in lvEmailList for
        /// GetCheckedEmails.
        /// </summary>
        private void mButton1_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (loadingThread != null)
                {
                    if (loadingThread.IsAlive)
                    {
                        loadingThread.Abort();
                    }
                }
            }
            catch (System.Exception error)
            {
                DBG.ERROR(error.ToString());
            }

            Close();

        }

        /// <summary>
        /// Copies the text of each checked e-mail item in CheckedItems order; with three addresses
        /// and one unchecked, it returns an array of two, and with none checked an empty array.
        /// </summary>
        public String[] GetCheckedEmails()
        {
            String[] items = new String[lvEmailList.CheckedItems.Count];
            int i = 0;
            foreach (ListViewItem item in lvEmailList.CheckedItems)
            {
                items[i++] = item.Text;
            }
            return items;
        }

        /// <summary>
        /// Cancel does the same abort and close as OK; only the button's DialogResult differs.
        /// </summary>
        private void mButton2_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (loadingThread != null)
                {
                    if (loadingThread.IsAlive)
                    {
                        loadingThread.Abort();
                    }
                }
            }
            catch (System.Exception error)
            {
                DBG.ERROR(error.ToString());
            }
            Close();
        }




        /// <summary>
        /// DrawDefault hands row drawing back to the system; only the column headers are custom
        /// drawn.
        /// </summary>
        private void lvPublishedPlans_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void lvPublishedPlans_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Paints the background, then the header text in a bold font one point smaller than
            // the list's font, at the header's top-left corner; an 8.25 pt font gives 7.25 pt
            // bold.
            e.DrawBackground();
            using (Font hdrFont = new Font(e.Font.Name, e.Font.Size - 1.0F, FontStyle.Bold))
            {
                e.Graphics.DrawString(e.Header.Text, hdrFont, Brushes.Black, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }

        private void lvEmailList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void lvEmailList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawBackground();
            using (Font hdrFont = new Font(e.Font.Name, e.Font.Size - 1.0F, FontStyle.Bold))
            {
                e.Graphics.DrawString(e.Header.Text, hdrFont, Brushes.Black, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }

        /// <summary>
        /// Close from either button also raises this event, and closing from the title bar reaches
        /// only this check.
        /// </summary>
        private void ImportEmailFromSCDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (loadingThread != null)
            {
                if (loadingThread.IsAlive)
                {
                    loadingThread.Abort();
                }
            }
        }

        private void ImportEmailFromSCDlg_Load(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// A circle item's Tag holds its state. Null means the circle has never been fetched, an
        /// int (its own index) means a fetch is pending, and a string array holds the cached
        /// recipients. A first check starts PopulateEmailsThread, and an uncheck removes that
        /// circle's addresses. A later check after the fetch re-adds the cached addresses without
        /// calling the service.
        /// </summary>
        private void lvPublishedPlans_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            try
            {
                
                if (e.Item.Checked && e.Item.Tag == null && !mbLoadingCircles)
                {
                    // Marking the fetch as pending before the thread starts keeps a quick uncheck
                    // and recheck from starting a second fetch.
                    e.Item.Tag = e.Item.Index;
                    SetVisible(true);
                    ParameterizedThreadStart pts = new ParameterizedThreadStart(PopulateEmailsThread);
                    Thread t = new System.Threading.Thread(pts);
                    t.Name = "PopulateEmailsThread";
                    t.Start(e.Item);
                }
                else if (!e.Item.Checked && !mbLoadingCircles)
                {
                    RemoveEmailsFromListBox(e.Item.Index);
                }
                {
                    // This block runs after either branch above. An int Tag parses to the item's
                    // own index, so the replay is skipped while a fetch is pending. A string
                    // array's ToString does not parse, so index becomes -1, which matches no item,
                    // and the cached addresses are added.
                    int index = -1;
                    if (!int.TryParse(e.Item.Tag.ToString(), out index))
                        index = -1;
                    if (e.Item.Checked && e.Item.Tag != null && ((int)index) != e.Item.Index)
                    {
                        ListViewItem item;
                        foreach (String email in ((String[])e.Item.Tag))
                        {
                            // ContainsKey matches on Name, which is set to the address, so an
                            // address shared by two circles appears once, tagged with whichever
                            // circle added it first.
                            if (!lvEmailList.Items.ContainsKey(email))
                            {
                                item = new ListViewItem(email);
                                item.Tag = e.Item.Index;
                                item.Name = email;
                                item.Checked = true;
                                lvEmailList.Items.Add(item);
                            }
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("ImportEmailFromSC::lvPublishedPlans_ItemChecked " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes each e-mail item whose Tag equals the given circle index, the value set by
        /// AddEmailToListBox or the replay loop.
        /// </summary>
        private void RemoveEmailsFromListBox(int index)
        {
            try
            {
                foreach (ListViewItem item in lvEmailList.Items)
                {
                    if ((int)item.Tag == index)
                    {
                        lvEmailList.Items.Remove(item);
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }
        /// <summary>
        /// Runs on its own thread with the checked circle item. It reads the index stored in Tag,
        /// then fetches share details by the item's text. Tag is replaced with the recipient array
        /// before each address is handed to AddEmailToListBox, which marshals to the UI thread.
        /// </summary>
        private void PopulateEmailsThread(object param)
        {
            try
            {
                if (param != null && param is ListViewItem)
                {
                    ListViewItem item = (ListViewItem)param;
                    int index = (int)item.Tag;
                    String response = String.Empty;
                    ResponseParser parser = null;
                    using (WebClientManager client = new WebClientManager())
                    {
                        response = client.DoGetShareDetails(item.Text, (int)ShareType.SHARING_CIRCLE);

                    }
                    parser = new ResponseParser(response);
                    if (parser != null && parser.isValidStatus())
                    {
                        ShareDetails details = parser.getShareDetails();
                        item.Tag = details.recipients;
                        foreach (String email in ((String[])item.Tag))
                        {
                            AddEmailToListBox(email, index);
                        }
                        // The loading indicator is hidden only after a valid response.
                        SetVisible(false);
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }

        }

        /// <summary>
        /// Invoke is synchronous, so the worker waits until each address is added before passing
        /// the next one.
        /// </summary>
        private void AddEmailToListBox(String s, int index)
        {
            ListViewItem item;
            MethodInvoker mi = null;
            try
            {
                if (this.InvokeRequired)
                {
                    if (mi == null)
                    {
                        mi = new MethodInvoker(
                            () =>
                            {
                                if (!lvEmailList.Items.ContainsKey(s))
                                {
                                    ListViewItem tmp = new ListViewItem(s);
                                    tmp.Tag = index;
                                    tmp.Name = s;
                                    tmp.Checked = true;
                                    lvEmailList.Items.Add(tmp);
                                }
                                return;
                            });
                    }
                    this.Invoke(mi);
                }
                else
                {
                    if (!lvEmailList.Items.ContainsKey(s))
                    {
                        item = new ListViewItem(s);
                        item.Tag = index;
                        item.Name = s;
                        item.Checked = true;
                        lvEmailList.Items.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }
        /// <summary>
        /// Shows or hides the lower loading label and picture together. Calls from
        /// PopulateEmailsThread go through Invoke, while lvPublishedPlans_ItemChecked calls it
        /// directly on the UI thread.
        /// </summary>
        private void SetVisible(bool b)
        {
            MethodInvoker mi = null;
            try
            {
                if (this.InvokeRequired)
                {
                    if (mi == null)
                    {
                        mi = new MethodInvoker(
                            () =>
                            {
                                label2.Visible = b;
                                pictureBox2.Visible = b;
                                
                                return;
                            });
                    }
                    this.Invoke(mi);
                }
                else
                {
                    label2.Visible = b;
                    pictureBox2.Visible = b;
                    
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }


        #region Windows Form Designer generated code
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportEmailFromSCDlg));
            this.lvPublishedPlans = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lvEmailList = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.mButton2 = new DevComponents.DotNetBar.ButtonX();
            this.mButton1 = new DevComponents.DotNetBar.ButtonX();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // lvPublishedPlans
            // 
            this.lvPublishedPlans.CheckBoxes = true;
            this.lvPublishedPlans.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvPublishedPlans.FullRowSelect = true;
            this.lvPublishedPlans.HideSelection = false;
            this.lvPublishedPlans.Location = new System.Drawing.Point(12, 8);
            this.lvPublishedPlans.MultiSelect = false;
            this.lvPublishedPlans.Name = "lvPublishedPlans";
            this.lvPublishedPlans.OwnerDraw = true;
            this.lvPublishedPlans.Size = new System.Drawing.Size(344, 146);
            this.lvPublishedPlans.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvPublishedPlans.TabIndex = 0;
            this.lvPublishedPlans.UseCompatibleStateImageBehavior = false;
            this.lvPublishedPlans.View = System.Windows.Forms.View.Details;
            this.lvPublishedPlans.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(lvPublishedPlans_DrawColumnHeader);
            this.lvPublishedPlans.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvPublishedPlans_ItemChecked);
            this.lvPublishedPlans.DrawSubItem += new DrawListViewSubItemEventHandler(lvPublishedPlans_DrawSubItem);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Sharing Circles I\'ve Created";
            this.columnHeader1.Width = 340;
            // 
            // lvEmailList
            // 
            this.lvEmailList.CheckBoxes = true;
            this.lvEmailList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.lvEmailList.FullRowSelect = true;
            this.lvEmailList.HideSelection = false;
            this.lvEmailList.Location = new System.Drawing.Point(12, 160);
            this.lvEmailList.MultiSelect = false;
            this.lvEmailList.Name = "lvEmailList";
            this.lvEmailList.OwnerDraw = true;
            this.lvEmailList.Size = new System.Drawing.Size(344, 278);
            this.lvEmailList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvEmailList.TabIndex = 3;
            this.lvEmailList.UseCompatibleStateImageBehavior = false;
            this.lvEmailList.View = System.Windows.Forms.View.Details;
            this.lvEmailList.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(lvEmailList_DrawColumnHeader);
            this.lvEmailList.DrawSubItem += new DrawListViewSubItemEventHandler(lvEmailList_DrawSubItem);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Previous E-mail Invitations";
            this.columnHeader2.Width = 340;
            // 
            // mButton2
            // 
            this.mButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.mButton2.BackColor = System.Drawing.SystemColors.Control;
            this.mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mButton2.Font = new System.Drawing.Font("Arial", 13.75F);
            this.mButton2.ForeColor = System.Drawing.Color.Black;
            this.mButton2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mButton2.Location = new System.Drawing.Point(195, 485);
            this.mButton2.Name = "mButton2";
            this.mButton2.Size = new System.Drawing.Size(118, 34);
            this.mButton2.TabIndex = 6;
            this.mButton2.Text = "Cancel";
            this.mButton2.Click += new System.EventHandler(this.mButton2_Click);
            // 
            // mButton1
            // 
            this.mButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.mButton1.BackColor = System.Drawing.SystemColors.Control;
            this.mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mButton1.Font = new System.Drawing.Font("Arial", 13.75F);
            this.mButton1.ForeColor = System.Drawing.Color.Black;
            this.mButton1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mButton1.Location = new System.Drawing.Point(59, 485);
            this.mButton1.Name = "mButton1";
            this.mButton1.Size = new System.Drawing.Size(118, 34);
            this.mButton1.TabIndex = 5;
            this.mButton1.Text = "OK";
            this.mButton1.Click += new System.EventHandler(this.mButton1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(96, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(26, 26);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Green;
            this.label1.Location = new System.Drawing.Point(129, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Loading Sharing Circles...";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(12, 444);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(26, 26);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 9;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Green;
            this.label2.Location = new System.Drawing.Point(44, 451);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Loading E-mail Invitations...";
            this.label2.Visible = false;
            // 
            // ImportEmailFromSCDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(370, 531);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.mButton2);
            this.Controls.Add(this.mButton1);
            this.Controls.Add(this.lvEmailList);
            this.Controls.Add(this.lvPublishedPlans);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportEmailFromSCDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import E-mail from my Sharing Circles";
            this.Load += new System.EventHandler(this.ImportEmailFromSCDlg_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportEmailFromSCDlg_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            
          }
      #endregion
    }
}
