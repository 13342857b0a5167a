/*
 * A dialog that lists the user's sharing circles in two checkable lists, one filled from a call to
 * DoListMyShares with true, false and one with false, true, leaving out any circle found in the
 * list passed to the constructor. The constructor starts a thread that posts
 * PopulateSharingCircles to the UI thread. That method fetches both replies, fills each list, and
 * swaps its "Loading" label for either the list or a "No Sharing Circles Found" message. OK
 * gathers the ShareSummary of each checked row into the two public Selected lists. OK, Cancel and
 * closing the form all abort the loading thread first if it is still alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex;

namespace Galvilix.BMU.Configuration
{
    public partial class ReAttachSharePlansDlg : DevComponents.DotNetBar.Office2007Form
    {
        #region Private Member Section

        #endregion

        #region Constructor
        public ReAttachSharePlansDlg(ArrayList existingShareList)
        {
            InitializeComponent();

            try
            {
                // If this list is null, every circle is filtered out in PopulateSharingCircles, so
                // both sections show "No Sharing Circles Found".
                ExistingShareList = existingShareList;
                // The list is filled on a separate thread so the constructor can return and the
                // dialog can show its "Loading" indicators. The thread is kept so that OK, Cancel
                // and closing the form can abort it.
                // The window handle is created first so that InvokeRequired is true on the loading thread.
                IntPtr formHandle = this.Handle;
                loadingThread = new System.Threading.Thread(new System.Threading.ThreadStart(PopulateSharingCircles));
                loadingThread.Name = "PopulateSharingCirclesThread";
                loadingThread.Start();
            }
            catch (Exception ex)
            {
                // Errors here are only logged; the dialog still opens with its loading indicators.
                DBG.ERROR(ex.ToString());
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// When run on the loading thread, this only posts itself to the UI thread, and that thread
        /// then ends. The web calls and list filling run in the else branch on the UI thread.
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
                    // The DoEvents calls between steps let the dialog repaint and handle input
                    // while the replies are fetched and parsed.
                    Application.DoEvents();

                    string listPublishedPlansReply = string.Empty;
                    using (WebClientManager wcm = new WebClientManager())
                    {

                        listPublishedPlansReply = wcm.DoListMyShares(true, false, false, 0, 3);
                    }

                    Application.DoEvents();

                    string listSubscribedPlansReply = string.Empty;
                    using (WebClientManager wcm = new WebClientManager())
                    {
                        listSubscribedPlansReply = wcm.DoListMyShares(false, true, false, 0, 3);
                    }

                    Application.DoEvents();

                    ResponseParser respList = new ResponseParser(listPublishedPlansReply);
                    ResponseParser subscribedItemList = new ResponseParser(listSubscribedPlansReply);
                    List<ShareSummary> pubPlanItemList = null;
                    List<ShareSummary> subPlanItemList = null;
                    ArrayList respArrList = new ArrayList();
                    ArrayList subItemList = new ArrayList();

                    String displayText = String.Empty;

                    // A reply without a valid status adds nothing, so the published section falls
                    // through to the "not found" text below.
                    if (respList != null && respList.isValidStatus())
                    {
                        Application.DoEvents();
                        pubPlanItemList = respList.getMyShares();
                        foreach (ShareSummary ss in pubPlanItemList)
                        {
                            Application.DoEvents();
                            // Matching uses ArrayList.Contains, which compares with Equals, so
                            // what counts as "already present" depends on how ShareSummary
                            // compares.
                            if (ExistingShareList != null && !ExistingShareList.Contains(ss))
                            {
                                respArrList.Add(ss);
                            }
                        }
                    }

                    // Only one of the two branches hides the spinner and label; the empty branch
                    // keeps the label visible, turns it red and changes its text.
                    if (respArrList.Count == 0)
                    {
                        pictureBox1.Visible = false;
                        label1.ForeColor = Color.Red;
                        label1.Text = "No Sharing Circles Found";
                    }
                    else
                    {
                        foreach (ShareSummary ss in respArrList)
                        {
                            Application.DoEvents();
                            displayText = String.Format("{0}", ss.share_name);
                            ListViewItem li = new ListViewItem(displayText);
                            // The ShareSummary is kept on the row so mButton1_Click can read it
                            // back from each checked item.
                            li.Tag = ss;
                            lvPublishedPlans.Items.Add(li);
                        }

                        Application.DoEvents();
                        pictureBox1.Visible = false;
                        label1.Visible = false;
                    }

                    if (subscribedItemList != null && subscribedItemList.isValidStatus())
                    {
                        Application.DoEvents();
                        subPlanItemList = subscribedItemList.getMyShares();
                        foreach (ShareSummary ss in subPlanItemList)
                        {
                            Application.DoEvents();
                            if (ExistingShareList != null && !ExistingShareList.Contains(ss))
                            {
                                subItemList.Add(ss);
                            }
                        }
                    }

                    if (subItemList.Count == 0)
                    {
                        pictureBox2.Visible = false;
                        label2.ForeColor = Color.Red;
                        label2.Text = "No Sharing Circles Found";
                    }
                    else
                    {
                        foreach (ShareSummary ss in subItemList)
                        {
                            Application.DoEvents();
                            // Joined circles also show their owner, e.g. share_name "Trip" and
                            // share_owner "owner1" display as "Trip (owner1)".
                            displayText = String.Format("{0} ({1})", ss.share_name, ss.share_owner);
                            ListViewItem li = new ListViewItem(displayText);
                            li.Tag = ss;
                            lvSubscribedPlans.Items.Add(li);
                        }
                        Application.DoEvents();
                        pictureBox2.Visible = false;
                        label2.Visible = false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException) 
            {
                DBG.INFO("ReAttachSharePlansDlg::PopulateSharingCircles() - PopulateSharingCircles being aborted");
                //Reset thread abort exception before forced termination of the thread to avoid this exception from being thrown in another active control
                System.Threading.Thread.ResetAbort();
            }
            catch (System.Threading.ThreadInterruptedException)
            { 
                //Do Nothing
            }
        }
        
        /// <summary>
        /// The OK button's DialogResult is OK, set in the designer. After Close, the caller reads
        /// SelectedPublishedPlans and SelectedSubscribedPlans.
        /// </summary>
        private void mButton1_Click(object sender, EventArgs e)
        {
            // Stops loading before the rows are read, so the lists are not read while the thread
            // may still be running.
            if (loadingThread != null && loadingThread.IsAlive)
            {
                loadingThread.Abort();
            }

            if (lvPublishedPlans.Items.Count > 0)
            {
                foreach (ListViewItem li in lvPublishedPlans.Items)
                {
                    if (li.Checked)
                    {
                        // Every row's Tag is set from a ShareSummary in PopulateSharingCircles, so
                        // each checked row adds one ShareSummary.
                        ShareSummary ss = li.Tag as ShareSummary;
                        SelectedPublishedPlans.Add(ss);
                    }
                }
            }

            if (lvSubscribedPlans.Items.Count > 0)
            {
                foreach (ListViewItem li in lvSubscribedPlans.Items)
                {
                    if (li.Checked)
                    {
                        ShareSummary ss = li.Tag as ShareSummary;
                        SelectedSubscribedPlans.Add(ss);
                    }
                }
            }

            this.Close();
        }

        /// <summary>
        /// Cancel leaves both Selected lists as they were, which is empty unless OK already ran.
        /// </summary>
        private void mButton2_Click(object sender, EventArgs e)
        {
            if (loadingThread != null && loadingThread.IsAlive)
            {
                loadingThread.Abort();
            }
            this.Close();
        }

        private void lvPublishedPlans_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // OwnerDraw is on for this list so the header can be drawn custom; rows still use the
            // system drawing.
            e.DrawDefault = true;
        }

        private void lvPublishedPlans_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawBackground();
            // The header text is bold and one point smaller than the list's font, e.g. an
            // 8.25-point font gives 7.25 points, drawn from the header's top-left corner.
            using (Font headerFont = new Font(e.Font.Name, e.Font.Size - 1, FontStyle.Bold))
            {
                e.Graphics.DrawString(e.Header.Text, headerFont, Brushes.Black, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }

        private void lvSubscribedPlans_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Same reason as the published list: only the header is custom drawn.
            e.DrawDefault = true;
        }

        private void lvSubscribedPlans_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawBackground();
            using (Font headerFont = new Font(e.Font.Name, e.Font.Size - 1, FontStyle.Bold))
            {
                e.Graphics.DrawString(e.Header.Text, headerFont, Brushes.Black, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }
        
        /// <summary>
        /// Covers closing by the title bar. After OK or Cancel the thread has already been aborted,
        /// so the IsAlive check skips the second abort.
        /// </summary>
        private void ReAttachSharePlansDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (loadingThread != null && loadingThread.IsAlive)
            {
                loadingThread.Abort();
            }
        }
        #endregion
    }
}
