/*
 * Shows a share's photo and video totals and turns the user's choice of all or filtered media into
 * string settings. The constructor stores the ShareSummary, builds the share path and public flag,
 * then checks both boxes, whose CheckedChanged handlers enable the filter links and fill the count
 * labels from the summary. Each link opens a filter dialog with the path, the flag and the current
 * selection table, and on OK takes back that dialog's table and shows its filtered counts. The OK
 * button then runs SetPhotoFilter and SetVideoFilter, which read those tables and the box states
 * into mRuleConfig.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;
using Galvilix.Utility;
using DevComponents.DotNetBar;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Lets the user keep all photos and all videos of a share, or narrow each with a filter
	/// dialog. On OK it turns the choices into string settings in mRuleConfig, which the caller
	/// reads.
	/// </summary>
	public class FilteringOptionsDlg : DevComponents.DotNetBar.Office2007Form 
	{

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        public DevComponents.DotNetBar.ButtonX mButton1;
        public DevComponents.DotNetBar.ButtonX mButton2;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Checked and Indeterminate both read as Checked; only Unchecked makes SetPhotoFilter
		/// write defaults with photos excluded.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		
        /// <summary>
        /// Filter selections keyed by setting name; SetPhotoFilter casts each value by its key, so
        /// "PhotoStarRating" must hold a SelectedPhotoRating. Empty until the photo filter dialog
        /// returns OK.
        /// </summary>
        private Hashtable mSelectedPhotoFilter = new Hashtable();
        /// <summary>
        /// Video counterpart of mSelectedPhotoFilter, read by SetVideoFilter with the same
        /// key-to-type casts.
        /// </summary>
        private Hashtable mSelectedVideoFilter = new Hashtable();

		/// <summary>
		/// Holds only strings. Defaults write lowercase "true"/"false", but filter values come from
		/// bool.ToString() as "True"/"False", so readers must compare without case.
		/// </summary>
		public Hashtable mRuleConfig = new Hashtable();

        public int SelectedOption = 0;
		/// <summary>
		/// Set by ConstructRssShareName and passed to both filter dialogs; stays empty if the
		/// constructor fails before that call.
		/// </summary>
		private string  mShare = string.Empty;
        /// <summary>
        /// Source of the full totals shown whenever a box becomes checked; its count and size
        /// fields go through Convert.ToInt64 before display.
        /// </summary>
        private Galvilix.Utility.ShareSummary mShareStats = null;
        
        /// <summary>
        /// Passed unchanged to both filter dialogs alongside mShare.
        /// </summary>
        private bool mbPublicShare= false;


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // CONSTRUCTOR
        public FilteringOptionsDlg(ShareSummary s)
            : base()
        {
            // Must run first: it creates the checkboxes and labels and wires the CheckedChanged
            // handlers that the assignments below trigger.
            InitializeComponent();
            // Any exception here is swallowed, and the steps after it are skipped.
            try
            {
                // This must be set before the boxes are checked below, because their
                // CheckedChanged handlers read the share totals from it.
                mShareStats = s;
                // If s is null, reading user_name throws here, so the catch leaves both boxes
                // unchecked, the links disabled and the labels at their designer text of zero.
                ConstructRssShareName(mShareStats.user_name, mShareStats.share_name);

                // Only the exact string "1" marks the share as public; anything else counts as
                // private.
                if (mShareStats.is_public.Equals("1"))
                {
                    mbPublicShare = true;
                }
                else
                {
                    mbPublicShare = false;
                }
                // Checking the boxes raises CheckedChanged, which enables the filter links
                // (disabled in the designer) and shows the share totals.
                checkBox1.Checked = true;
                // Runs after the photo box, so if the photo handler throws, the exception reaches
                // the catch below and the video box stays unchecked.
                checkBox2.Checked = true;
            }
            catch (Exception)
            {
            }
        }

        private void ConstructRssShareName(string owner, string share)
        {
            // Owner "u1" and share "s1" give "rss/u1/s1".
            mShare = "rss/" + owner + "/" + share;
        }

        /// <summary>
        /// Shows a count and a byte size converted to whole megabytes; 3 photos of 5,242,880 bytes
        /// read "( 3 total, 5 MB)".
        /// </summary>
        private void UpdatePhotoCount(long photos,long size)
        {

            // label1.Tag holds the format "( {0} total, {1} MB)".
            label1.Text = string.Format(label1.Tag.ToString(), photos,(long)GetSizeInMB(size));
        }

        /// <summary>
        /// Writes to label2 but formats with label1's Tag, so 2 videos of 1,048,576 bytes show "( 2
        /// total, 1 MB)".
        /// </summary>
        private void UpdateVideoCount(long videos,long size)
        {
            label2.Text = string.Format(label1.Tag.ToString(), videos,(int)GetSizeInMB(size));
        }

        private void mButton1_Click(object sender, System.EventArgs e)
		{
            // The rule settings must be written before the dialog result is set, because the
            // caller reads mRuleConfig once the dialog returns OK.
            SetPhotoFilter();
			SetVideoFilter();
            // With the form shown modally, setting DialogResult closes it and ShowDialog returns
            // OK to the caller.
            this.DialogResult = DialogResult.OK;
		}

        private void mButton2_Click(object sender, System.EventArgs e)
		{
			// The designer gives this button DialogResult Cancel, so ShowDialog returns Cancel and
			// SetPhotoFilter and SetVideoFilter do not run.
			this.Close();
        }

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Any exception from the filter dialog or the steps after it is swallowed, and the
			// rest of the OK branch is skipped.
			try
			{
				// The current selection is passed in. On Cancel the earlier selection is kept
				// unchanged.
				DownladPhotoFilterDlg dlgPhotoFilter = new DownladPhotoFilterDlg(mShare,mbPublicShare,mSelectedPhotoFilter);
				// Modal: this handler waits here until the photo filter dialog closes.
				System.Windows.Forms.DialogResult  drPhotoFilter =dlgPhotoFilter.ShowDialog();
				switch(drPhotoFilter)
				{
					case DialogResult.OK:
						// Takes the dialog's table in place of the one passed in; SetPhotoFilter
						// reads whatever this field holds when OK is pressed.
						mSelectedPhotoFilter = dlgPhotoFilter.mSelectedPhotoFilter;
                        // A checked box set to Indeterminate still has Checked true, so
                        // CheckedChanged does not fire and the filtered count below is not
                        // overwritten by the totals.
                        checkBox1.CheckState = CheckState.Indeterminate;
                        // Shows the filtered count and size the filter dialog computed, not the
                        // share totals.
                        UpdatePhotoCount(dlgPhotoFilter.mSelectedPhotos, dlgPhotoFilter.mSelectedPhotosSize);
						break;

					case DialogResult.Cancel:
						break;
				}
						
				
			}
			catch(Exception )
			{
			}
			
		}

		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				
				// Same flow as the photo link: share path, public flag and current video selection
				// go in, and the selection is replaced only on OK.
				DownladVideoFilterDlg dlgVideoFilter = new DownladVideoFilterDlg(mShare,mbPublicShare,mSelectedVideoFilter);
				System.Windows.Forms.DialogResult  drVideoFilter =dlgVideoFilter.ShowDialog();
				switch(drVideoFilter)
				{
					case DialogResult.OK:
						mSelectedVideoFilter = dlgVideoFilter.mSelectedVideoFilter;
                        // Indeterminate keeps Checked true, so the video handler does not run and
                        // reset the label to the share totals.
                        checkBox2.CheckState = CheckState.Indeterminate;
                        UpdateVideoCount(dlgVideoFilter.mSelectedVideo, dlgVideoFilter.mSelectedVideoSize);

						checkBox2.CheckState = CheckState.Indeterminate;
						break;

					case DialogResult.Cancel:
						break;
				}
				
				
				
			}
			catch(Exception )
			{
			}
		}
		 
		/// <summary>
		/// Runs on each change of Checked, including those the constructor causes; a move between
		/// Checked and Indeterminate does not raise it.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
            if (checkBox1.Checked)
            {
                linkLabel1.Enabled = true;

                // Unchecking and rechecking shows the full totals again, but the saved filter is
                // kept.
                UpdatePhotoCount(Convert.ToInt64(mShareStats.image_count), Convert.ToInt64(mShareStats.image_size));
            }
            else
            {
                // Unchecked shows zero totals; the saved filter stays in mSelectedPhotoFilter, but
                // SetPhotoFilter ignores it while the box is unchecked.
                UpdatePhotoCount(0, 0);

                linkLabel1.Enabled = false;
            }
		}

		/// <summary>
		/// Video twin of checkBox1_CheckedChanged, reading video_count and video_size instead.
		/// </summary>
		private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
		{
            if (checkBox2.Checked)
            {

                linkLabel2.Enabled = true;
                UpdateVideoCount(Convert.ToInt64(mShareStats.video_count), Convert.ToInt64(mShareStats.video_size));

            }
            else
            {
                UpdateVideoCount(0, 0);

                linkLabel2.Enabled = false;

            }
		}

		/// <summary>
		/// With an empty filter or an unchecked box, every photo setting gets a default and the
		/// checkbox decides whether photos are included. Otherwise only the keys the filter holds
		/// are written; other settings keep whatever mRuleConfig already had.
		/// </summary>
		private void SetPhotoFilter()
		{
			
			try
			{
				// An unchecked box with a saved filter still takes this branch, writing defaults
				// with PhotoFileExtensionEnable "false". A null filter skips it, the enumeration
				// below throws, and the catch leaves the photo settings unchanged.
				if(mSelectedPhotoFilter != null && (mSelectedPhotoFilter.Count==0 || !checkBox1.Checked))
				{
					// Defaults: OR logic enabled, the extension rule set to "Photo", and every
					// other rule disabled with a zero or empty value.
					mRuleConfig["PhotoFilterLogic"]="OR";
					mRuleConfig["PhotoFilterLogicEnable"]="true";
					if(checkBox1.Checked)
					{
						// An Indeterminate box also counts as checked here.
						mRuleConfig["PhotoFileExtensionEnable"]="true";
					}
					else
					{
						mRuleConfig["PhotoFileExtensionEnable"]="false";
					}
					mRuleConfig["PhotoFileExtension"]="Photo";
					
					mRuleConfig["PhotoTagsEnable"]="false";
					mRuleConfig["PhotoTags"]=string.Empty;
					
					mRuleConfig["PhotoStarRatingEnable"]="false";
					mRuleConfig["PhotoStarRating"]="0.0";
					
					mRuleConfig["PhotoAgeEnable"]="false";
					mRuleConfig["PhotoAge"]="0";

                    mRuleConfig["PhotoCountEnable"] = "false";
                    mRuleConfig["PhotoCount"] = "0";

				}
				else
				{
					// Null values and unknown keys are skipped.
					foreach(string photoKey in mSelectedPhotoFilter.Keys)
					{
						// Hashtable keys come back in no set order, so if a cast below throws,
						// which keys were already written varies; the catch ends the loop.
						if(mSelectedPhotoFilter[photoKey]!= null)
						{
							switch (photoKey)
							{
								case "PhotoTags":
									// The value must be the type matching its key; any other type
									// throws InvalidCastException, caught at the end of the
									// method.
									ArrayList tagsInstances = ((SelectedPhotoTags)mSelectedPhotoFilter[photoKey]).SelectedPhotoTag;
									if(tagsInstances.Count >0)
									{
										string tagsValue=string.Empty;
										// ToArray throws if any tag is not a string.
										string[] TagsArray = (string[])tagsInstances.ToArray(typeof(string));
										string delimiter=",";
										if(tagsInstances != null)
										{
											// Tags "a" and "b" give "a,b". Tags "a" and "" give
											// "a,", and the trim turns that into "a".
											tagsValue=string.Join(delimiter,TagsArray);
											// Only the ends are trimmed: tags "a", "" and "b" give
											// "a,,b", and " a" with "b " gives "a,b".
											tagsValue=tagsValue.Trim().Trim(new char [] {','});
									    }
										mRuleConfig["PhotoTags"]=tagsValue;
									}
									else
									{
										mRuleConfig["PhotoTags"]=string.Empty;
									}
									// Written even when the tag list is empty, so an enabled tag
									// rule can carry an empty value.
									mRuleConfig["PhotoTagsEnable"]=((SelectedPhotoTags)mSelectedPhotoFilter[photoKey]).PhotoTagEnabled.ToString();
									break;

								case "PhotoStarRating":
									mRuleConfig["PhotoStarRating"]=((SelectedPhotoRating)mSelectedPhotoFilter[photoKey]).Rating.ToString();
									mRuleConfig["PhotoStarRatingEnable"]=((SelectedPhotoRating)mSelectedPhotoFilter[photoKey]).PhotoRatingEnabled.ToString();
									break;
									case "PhotoCount":
										mRuleConfig["PhotoCount"]=((SelectedPhotoCount)mSelectedPhotoFilter[photoKey]).PhotoCount.ToString();
										mRuleConfig["PhotoCountEnable"]=((SelectedPhotoCount)mSelectedPhotoFilter[photoKey]).PhotoCountEnabled.ToString();
										break;
										
									case "PhotoAge":
										mRuleConfig["PhotoAge"]=((SelectedPhotoAge)mSelectedPhotoFilter[photoKey]).PhotoAge.ToString();
										mRuleConfig["PhotoAgeEnable"]=((SelectedPhotoAge)mSelectedPhotoFilter[photoKey]).PhotoAgeEnabled.ToString();
										break;
									
								case "PhotoFileExtension":
									mRuleConfig["PhotoFileExtension"]=((SelectedPhotoType)mSelectedPhotoFilter[photoKey]).FileType.ToString();
									mRuleConfig["PhotoFileExtensionEnable"]=((SelectedPhotoType)mSelectedPhotoFilter[photoKey]).FileTypeEnabled.ToString();
									break;
									
								case "PhotoFilterLogic":
									mRuleConfig["PhotoFilterLogic"]=((SelectedPhotoLogic)mSelectedPhotoFilter[photoKey]).LogicType.ToString();
									mRuleConfig["PhotoFilterLogicEnable"]=((SelectedPhotoLogic)mSelectedPhotoFilter[photoKey]).LogicEnabled.ToString();
									break;
									
							}	
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Similar to SetPhotoFilter, with an extra file-size setting. An empty filter or an
		/// unchecked box gives defaults tied to checkBox2; otherwise only the keys it holds are written.
		/// </summary>
		private void SetVideoFilter()
		{
			
			try
			{
				// Same rules as SetPhotoFilter: an unchecked box overrides a saved filter, and a
				// null filter falls through to the loop and is caught.
				if(mSelectedVideoFilter != null && (mSelectedVideoFilter.Count==0 || !checkBox2.Checked))
				{
					mRuleConfig["VideoFilterLogic"]="OR";
					mRuleConfig["VideoFilterLogicEnable"]="true";
					if(checkBox2.Checked)
					{
						mRuleConfig["VideoFileExtensionEnable"]="true";
					}
					else
					{
						mRuleConfig["VideoFileExtensionEnable"]="false";
					}
					mRuleConfig["VideoFileExtension"]="Video";
					
					mRuleConfig["VideoTagsEnable"]="false";
					mRuleConfig["VideoTags"]=string.Empty;
					
					mRuleConfig["VideoStarRatingEnable"]="false";
					mRuleConfig["VideoStarRating"]="0.0";
					
					// The size rule has no photo counterpart; by default it is off with size "0".
					mRuleConfig["VideoFileSizeEnable"]="false";
					mRuleConfig["VideoFileSize"]="0";
					
					mRuleConfig["VideoCountEnable"]="false";
					mRuleConfig["VideoCount"]="0";
					
					mRuleConfig["VideoAgeEnable"]="false";
					mRuleConfig["VideoAge"]="0";
					
				}
				else
				{
					
					// Keys come back in no fixed order; a failing cast stops the loop with earlier
					// keys already written.
					foreach(string videoKey in mSelectedVideoFilter.Keys)
					{
						if(mSelectedVideoFilter[videoKey]!= null)
						{
							switch (videoKey)
							{
								case "VideoTags":
									ArrayList tagsInstances = ((SelectedVideoTags)mSelectedVideoFilter[videoKey]).SelectedVideoTag;
									if(tagsInstances.Count >0)
									{
										string tagsValue=string.Empty;
										string[] TagsArray = (string[])tagsInstances.ToArray(typeof(string));
										string delimiter=",";
										if(tagsInstances != null)
										{
											tagsValue=string.Join(delimiter,TagsArray);
											// Whitespace is trimmed from the ends first, then
											// commas; ", a" ends as " a" because the space after
											// the comma is not removed.
											tagsValue=tagsValue.Trim().Trim(new char [] {','});
									    }
										mRuleConfig["VideoTags"]=tagsValue;
									}
									else
									{
										mRuleConfig["VideoTags"]=string.Empty;
									}
									mRuleConfig["VideoTagsEnable"]=((SelectedVideoTags)mSelectedVideoFilter[videoKey]).VideoTagsEnabled.ToString();
									
									break;
								case "VideoStarRating":
									mRuleConfig["VideoStarRating"]=((SelectedVideoRating)mSelectedVideoFilter[videoKey]).Rating.ToString();
									mRuleConfig["VideoStarRatingEnable"]=((SelectedVideoRating)mSelectedVideoFilter[videoKey]).VideoRatingEnabled.ToString();
									break;
									
								case "VideoFileSize":
									mRuleConfig["VideoFileSize"]=((SelectedVideoSize)mSelectedVideoFilter[videoKey]).Size.ToString();
									mRuleConfig["VideoFileSizeEnable"]=((SelectedVideoSize)mSelectedVideoFilter[videoKey]).SizeEnabled.ToString();
									break;
									
								case "VideoFileExtension":
									mRuleConfig["VideoFileExtension"]=((SelectedVideoType)mSelectedVideoFilter[videoKey]).FileType.ToString();
									mRuleConfig["VideoFileExtensionEnable"]=((SelectedVideoType)mSelectedVideoFilter[videoKey]).FileTypeEnabled.ToString();
									break;
									
								case "VideoCount":
									mRuleConfig["VideoCount"]=((SelectedVideoCount)mSelectedVideoFilter[videoKey]).VideoCount.ToString();
									mRuleConfig["VideoCountEnable"]=((SelectedVideoCount)mSelectedVideoFilter[videoKey]).VideoCountEnabled.ToString();
									break;
									
								case "VideoAge":
									mRuleConfig["VideoAge"]=((SelectedVideoAge)mSelectedVideoFilter[videoKey]).VideoAge.ToString();
									mRuleConfig["VideoAgeEnable"]=((SelectedVideoAge)mSelectedVideoFilter[videoKey]).VideoAgeEnabled.ToString();
									break;
									
								case "VideoFilterLogic":
									mRuleConfig["VideoFilterLogic"]=((SelectedVideoLogic)mSelectedVideoFilter[videoKey]).LogicType.ToString();
									mRuleConfig["VideoFilterLogicEnable"]=((SelectedVideoLogic)mSelectedVideoFilter[videoKey]).LogicEnabled.ToString();
									break;
								// Unknown keys are ignored, as in the photo loop.
								default: 
									break;
							}
						}
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Divides by 1,048,576 bytes per megabyte; only the two count labels use it, never
		/// mRuleConfig.
		/// </summary>
		private double GetSizeInMB(long lengthinbytes)
		{
			double sizeinMB=0;
			int iMBsize=1048576;
			try
			{
				// Both operands are integers, so the division truncates before conversion to
				// double. 1,572,864 bytes gives 1 MB, not 1.5.
				double dummy = lengthinbytes/iMBsize;
				sizeinMB = dummy;
				
			}
			catch(Exception )
			{
			}
			// Whole-number result held in a double; negative input truncates toward zero, so
			// -1,572,864 gives -1.
			return sizeinMB;
		}



        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilteringOptionsDlg));
            pictureBox1 = new System.Windows.Forms.PictureBox();
            mButton1 = new DevComponents.DotNetBar.ButtonX();
            mButton2 = new DevComponents.DotNetBar.ButtonX();
            label1 = new System.Windows.Forms.Label();
            checkBox1 = new System.Windows.Forms.CheckBox();
            checkBox2 = new System.Windows.Forms.CheckBox();
            label2 = new System.Windows.Forms.Label();
            linkLabel1 = new System.Windows.Forms.LinkLabel();
            linkLabel2 = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // pictureBox1
            //
            pictureBox1.Image = ((System.Drawing.Image)(FormStrings.gartelix_share));
            pictureBox1.Location = new System.Drawing.Point(303, 0);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(180, 70);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            //
            // mButton1
            //
            mButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            mButton1.BackColor = System.Drawing.SystemColors.Control;
            mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            mButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
            mButton1.Font = new System.Drawing.Font("Arial", 13.75F);
            mButton1.ForeColor = System.Drawing.Color.Black;
            mButton1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            mButton1.Location = new System.Drawing.Point(196, 217);
            mButton1.Name = "mButton1";
            mButton1.Size = new System.Drawing.Size(118, 34);
            mButton1.TabIndex = 3;
            mButton1.Text = "OK";
            mButton1.Click += new System.EventHandler(this.mButton1_Click);
            //
            // mButton2
            //
            mButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            mButton2.BackColor = System.Drawing.SystemColors.Control;
            mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
            mButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            mButton2.Font = new System.Drawing.Font("Arial", 13.75F);
            mButton2.ForeColor = System.Drawing.Color.Black;
            mButton2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            mButton2.Location = new System.Drawing.Point(328, 217);
            mButton2.Name = "mButton2";
            mButton2.Size = new System.Drawing.Size(118, 34);
            mButton2.TabIndex = 4;
            mButton2.Text = "Cancel";
            mButton2.Click += new System.EventHandler(this.mButton2_Click);
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((byte)(0)));
            label1.Location = new System.Drawing.Point(325, 92);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(90, 16);
            label1.TabIndex = 9;
            label1.Tag = "( {0} total, {1} MB)";
            label1.Text = "( 0 total, 0 MB)";
            //
            // checkBox1
            //
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(79, 91);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(122, 17);
            checkBox1.TabIndex = 10;
            checkBox1.Text = "Download all photos";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            //
            // checkBox2
            //
            checkBox2.AutoSize = true;
            checkBox2.Location = new System.Drawing.Point(79, 161);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new System.Drawing.Size(121, 17);
            checkBox2.TabIndex = 11;
            checkBox2.Text = "Download all videos";
            checkBox2.UseVisualStyleBackColor = true;
            checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new System.Drawing.Point(325, 162);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(93, 16);
            label2.TabIndex = 12;
            label2.Tag = "( {0} total, {1} MB )";
            label2.Text = "( 0 total, 0 MB )";
            //
            // linkLabel1
            //
            linkLabel1.AutoSize = true;
            linkLabel1.Enabled = false;
            linkLabel1.Location = new System.Drawing.Point(76, 111);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(228, 13);
            linkLabel1.TabIndex = 13;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Click here to decide which photos to download";
            linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            //
            // linkLabel2
            //
            linkLabel2.AutoSize = true;
            linkLabel2.Enabled = false;
            linkLabel2.Location = new System.Drawing.Point(76, 181);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new System.Drawing.Size(227, 13);
            linkLabel2.TabIndex = 14;
            linkLabel2.TabStop = true;
            linkLabel2.Text = "Click here to decide which videos to download";
            linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            //
            // FilteringOptionsDlg
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(483, 274);
            this.Controls.Add(linkLabel2);
            this.Controls.Add(linkLabel1);
            this.Controls.Add(label2);
            this.Controls.Add(checkBox2);
            this.Controls.Add(checkBox1);
            this.Controls.Add(label1);
            this.Controls.Add(mButton2);
            this.Controls.Add(mButton1);
            this.Controls.Add(pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilteringOptionsDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced filtering options";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion




	}
}
