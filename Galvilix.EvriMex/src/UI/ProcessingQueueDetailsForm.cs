/*
 * Shows a message queue's entries in a list inside a window placed over a parent form, and shows
 * one entry's file path, size and icon when its row is clicked. The constructor places the window,
 * loads a placeholder bitmap from the embedded resources and adds the list columns. LoadQueue then
 * copies the messages into the list view and stores each Message in its row's Tag. The sort
 * comparer and the click handler both read that Tag, so every row must carry a Message. Losing
 * activation fades the window out, while moving the mouse over it keeps it open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Interop;
using Galvilix.EvriMex.MessageQueue;
using Message = Galvilix.EvriMex.MessageQueue.Message;

namespace Galvilix.EvriMex.UI
{
	[CLSCompliant(false)]
	public class ProcessingQueueDetailsForm : FadingForm
	{
		private System.Windows.Forms.Panel mTopPanel;
		private System.Windows.Forms.Label mTitleLabel;
		private System.Windows.Forms.Panel mLeftPanel;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel mRightPanel;
		private System.Windows.Forms.ListView mListView;
		private System.Windows.Forms.PictureBox mPictureBox;
		private System.Windows.Forms.Label mPathLabel;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label mSizeLabel;
		protected System.Windows.Forms.Form mParentForm = null;
        private System.Windows.Forms.ImageList imageList1;
        protected Image mDummyImage = null;

		///  for designer
		public ProcessingQueueDetailsForm()
		{
			InitializeComponent();
		}
		public ProcessingQueueDetailsForm(Form parent, string title)
		{
			InitializeComponent();

			mParentForm = parent;

			this.mTitleLabel.Text = title;
			// The window opens offset 250 px right and 200 px down from the parent; the parent
			// must not be null here.
			this.Location = new System.Drawing.Point(this.mParentForm.Location.X + 250, this.mParentForm.Location.Y + 200);

            // The placeholder is read from the assembly's embedded resources by its full manifest
            // name; a mismatched name makes the stream null and the Bitmap construction fails.
            Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			string dummyName = "Galvilix.EvriMex.UI.dummyimage.bmp";
			Stream dummyStream = a.GetManifestResourceStream(dummyName);
			mDummyImage = new Bitmap(dummyStream);		

			this.mListView.Columns.Add("Event Time", 100, HorizontalAlignment.Left);
			// A width of -1 sizes the File column to its longest item.
			this.mListView.Columns.Add("File", -1, HorizontalAlignment.Left);		
		}

		/// <summary>
		/// Adds one row per message, each using the given index into the small image list. Existing
		/// rows are not cleared, so loading the same queue twice lists each message twice. It
		/// throws ObjectDisposedException once the form is disposed.
		/// </summary>
		public void LoadQueue(IMessageQueue queue, int imageIndex)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException("Object Disposed");
			
			// Repainting is suspended until EndUpdate, so inserting many rows redraws the list
			// once.
			this.mListView.BeginUpdate();
			// The header is hidden while loading and shown again below only when at least one row
			// exists, so an empty queue shows no column headers.
			this.mListView.HeaderStyle = ColumnHeaderStyle.None;

			// The queue is enumerated under its sync root so another thread cannot change it while
			// items are copied into the list.
			lock(queue.GetSyncRoot())
			{
				foreach (Message m in queue)
				{
					ListViewItem i;
					// Today's events show only the time, e.g. "3:07:45 PM"; older events keep the
					// full date so rows from different days stay distinguishable.
					if (m.LastUpdatedTime.Date == DateTime.Today.Date)
						i = new ListViewItem(m.LastUpdatedTime.ToString("h:mm:ss tt"), imageIndex);
					else 
						i = new ListViewItem(m.LastUpdatedTime.ToString(), imageIndex);
					// Each row's cells are event time, message name and the directory part of the
					// message path, in that order.
					i.SubItems.Add(m.Name);
					i.SubItems.Add(Path.GetDirectoryName(m.Path));
					i.Tag = m;
					// Inserting at index 0 reverses the queue's enumeration order, so the last
					// message enumerated appears first; the list's sorter still reorders the rows
					// by event time, newest first.
					this.mListView.Items.Insert(0, i);
				}
			}

			this.mListView.EndUpdate();
			if (mListView.Items.Count > 0)
				this.mListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
		}

        /// <summary>
        /// Orders rows by the LastUpdatedTime of the Message in each row's Tag. The arguments are
        /// compared in reverse, so a later time sorts ahead. A row whose Tag is not a Message makes
        /// the casts throw.
        /// </summary>
        private class MessageTimeComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                Message a = (Message)((ListViewItem)x).Tag;
                Message b = (Message)((ListViewItem)y).Tag;
                return b.LastUpdatedTime.CompareTo(a.LastUpdatedTime);
            }
        }

        /// <summary>
        /// Frees the designer components only on an explicit dispose, not when called from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Skipping an already disposed form keeps a second Dispose call from disposing the
            // components twice.
            if (!this.IsDisposed)
            {
                try 
                {
                    if( disposing )
                    {
                        if(components != null)
                        {
                            components.Dispose();
                        }
                    }
                }
                finally 
                { 
                    // The base dispose runs in finally so it still runs if disposing the
                    // components throws. Its own exceptions are logged and swallowed.
                    try { base.Dispose( disposing ); }
                    catch (Exception e) {
                        DBG.ERROR(e.ToString());
                    }
                }
            }
        }        

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProcessingQueueDetailsForm));
			this.mTopPanel = new System.Windows.Forms.Panel();
			this.mTitleLabel = new System.Windows.Forms.Label();
			this.mLeftPanel = new System.Windows.Forms.Panel();
			this.mListView = new System.Windows.Forms.ListView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.mRightPanel = new System.Windows.Forms.Panel();
			this.mSizeLabel = new System.Windows.Forms.Label();
			this.mPathLabel = new System.Windows.Forms.Label();
			this.mPictureBox = new System.Windows.Forms.PictureBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.mTopPanel.SuspendLayout();
			this.mLeftPanel.SuspendLayout();
			this.mRightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTopPanel
			// 
			this.mTopPanel.BackColor = System.Drawing.Color.Navy;
			this.mTopPanel.Controls.Add(this.mTitleLabel);
			this.mTopPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.mTopPanel.Location = new System.Drawing.Point(0, 0);
			this.mTopPanel.Name = "mTopPanel";
			this.mTopPanel.Size = new System.Drawing.Size(672, 72);
			this.mTopPanel.TabIndex = 0;
			// 
			// mTitleLabel
			// 
			this.mTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.mTitleLabel.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mTitleLabel.ForeColor = System.Drawing.Color.White;
			this.mTitleLabel.Location = new System.Drawing.Point(24, 16);
			this.mTitleLabel.Name = "mTitleLabel";
			this.mTitleLabel.Size = new System.Drawing.Size(624, 40);
			this.mTitleLabel.TabIndex = 0;
			this.mTitleLabel.Text = "Processing Queue:";
			// 
			// mLeftPanel
			// 
			this.mLeftPanel.Controls.Add(this.mListView);
			this.mLeftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.mLeftPanel.Location = new System.Drawing.Point(0, 72);
			this.mLeftPanel.Name = "mLeftPanel";
			this.mLeftPanel.Size = new System.Drawing.Size(352, 318);
			this.mLeftPanel.TabIndex = 1;
			// 
			// mListView
			// 
			this.mListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mListView.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mListView.FullRowSelect = true;
			this.mListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.mListView.Location = new System.Drawing.Point(0, 0);
			this.mListView.Name = "mListView";
			this.mListView.Size = new System.Drawing.Size(352, 318);
			this.mListView.SmallImageList = this.imageList1;
			this.mListView.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.mListView.ListViewItemSorter = new MessageTimeComparer();
			this.mListView.TabIndex = 0;
			this.mListView.View = System.Windows.Forms.View.Details;
			this.mListView.Click += new System.EventHandler(this.mListView_Click);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(352, 72);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 318);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// mRightPanel
			// 
			this.mRightPanel.Controls.Add(this.mSizeLabel);
			this.mRightPanel.Controls.Add(this.mPathLabel);
			this.mRightPanel.Controls.Add(this.mPictureBox);
			this.mRightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mRightPanel.Location = new System.Drawing.Point(355, 72);
			this.mRightPanel.Name = "mRightPanel";
			this.mRightPanel.Size = new System.Drawing.Size(317, 318);
			this.mRightPanel.TabIndex = 3;
			// 
			// mSizeLabel
			// 
			this.mSizeLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.mSizeLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSizeLabel.Location = new System.Drawing.Point(8, 72);
			this.mSizeLabel.Name = "mSizeLabel";
			this.mSizeLabel.Size = new System.Drawing.Size(64, 16);
			this.mSizeLabel.TabIndex = 2;
			// 
			// mPathLabel
			// 
			this.mPathLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.mPathLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mPathLabel.Location = new System.Drawing.Point(80, 16);
			this.mPathLabel.Name = "mPathLabel";
			this.mPathLabel.Size = new System.Drawing.Size(200, 100);
			this.mPathLabel.TabIndex = 1;
			// 
			// mPictureBox
			// 
			this.mPictureBox.BackColor = System.Drawing.SystemColors.Control;
			this.mPictureBox.Location = new System.Drawing.Point(16, 16);
			this.mPictureBox.Name = "mPictureBox";
			this.mPictureBox.Size = new System.Drawing.Size(48, 48);
			this.mPictureBox.TabIndex = 0;
			this.mPictureBox.TabStop = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ProcessingQueueDetailsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(672, 390);
			this.Controls.Add(this.mRightPanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.mLeftPanel);
			this.Controls.Add(this.mTopPanel);
			this.FadeInInterval = 250;
			this.FadeOutInterval = 250;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProcessingQueueDetailsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "";
			this.WindowLifetime = 0;
			this.MouseEnter += new System.EventHandler(this.ProcessingQueueDetailsForm_MouseEnter);
			this.Deactivate += new System.EventHandler(this.ProcessingQueueDetailsForm_Deactivate);
			this.mTopPanel.ResumeLayout(false);
			this.mLeftPanel.ResumeLayout(false);
			this.mRightPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion
		
		private void ProcessingQueueDetailsForm_Deactivate(object sender, System.EventArgs e)
		{
			// The fade-out is inherited from FadingForm; its timing comes from the FadeOutInterval
			// set in InitializeComponent.
			this.FadeOut();
		}

		private void mListView_Click(object sender, System.EventArgs args)
		{
			// Only the first selected row is used, and a click on empty space with nothing
			// selected changes nothing.
			if (this.mListView.SelectedItems.Count > 0)
			{
				Message m = (Message)this.mListView.SelectedItems[0].Tag;			
				mPathLabel.Text = m.Path;
				try
				{
					// When the file is missing, the size label and picture keep whatever the
					// previous click left in them.
					if(File.Exists(m.Path))
					{
						FileInfo fi = new FileInfo(m.Path);
						// FileInfo.Length is never negative, so the cast to ulong keeps its value.
						// For example, 2048 bytes is passed as 2048.
						mSizeLabel.Text = Formatter.Instance.BytesToKBMBGB((ulong)fi.Length);
						this.mPictureBox.Image = ExtractIcon.GetIcon(m.Path, false).ToBitmap();
					}
					else 
						DBG.ERROR("Sam-- do something here");
				}
				catch(Exception)
				{
					// Any failure reading the file or its icon falls back to the embedded
					// placeholder image.
					this.mPictureBox.Image = this.mDummyImage;
				}
				finally
				{
					// The image can still be null here if the first clicked entry's file did not
					// exist. In that case the box keeps its designer size of 48 by 48.
					if (this.mPictureBox.Image != null)
					{
						// The picture box is resized to the image so icons of any size show
						// unscaled.
						this.mPictureBox.Height = (int)this.mPictureBox.Image.PhysicalDimension.Height;
						this.mPictureBox.Width = (int)this.mPictureBox.Image.PhysicalDimension.Width;
					}
				}
			}
		}

		private void ProcessingQueueDetailsForm_MouseEnter(object sender, System.EventArgs e)
		{
			// Entering the window with the mouse keeps it open and takes focus, so it fades only
			// on a later deactivation.
			this.WindowLifetime = 0; // remain in view for an infinite amount of time
			this.Activate();
		}
	}
}
