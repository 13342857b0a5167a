/*
 * Lets the user build a video download filter for a gallery feed and shows how many videos and
 * megabytes it would select. On Load, one background thread reads the RSS feed into mPictureMap. A
 * second thread marshals PopulateTagListView onto the UI thread, which waits for
 * mbPictureMapThreadActive to clear, fills the tag list, re-applies any previous settings and
 * enables the controls. Every change event from the filter controls calls MatchSection, which runs
 * each map entry through the AND-combined IsMatch checks and updates the count and size labels,
 * plus the thumbnails once they have been requested. Select packs the current settings into
 * mSelectedVideoFilter under the same keys that MakePreviousSelection reads, so the result can be
 * passed back in as prevSelection later.
 */
using System;
using System.Resources;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Configuration
{
	public partial class DownladVideoFilterDlg : DevComponents.DotNetBar.Office2007Form
	{
		#region Data Members
		
		/// <summary>
		/// Runs PopulateTagListView, which immediately re-invokes itself on the UI thread, so this
		/// thread mostly waits for that Invoke to return.
		/// </summary>
		Thread mListViewThread;
		/// <summary>
		/// Background thread running ConstructPictureTable, which fills mPictureMap from the feed.
		/// </summary>
		Thread mPictureMapThread;
		/// <summary>
		/// Gallery base URL joined to the share name; set by ConstructFeedUrl in the constructor,
		/// before Load can start the feed read.
		/// </summary>
		String mFeedUrl					= String.Empty;
		/// <summary>
		/// True only while the Load handler starts the two threads; MatchSection skips thumbnail
		/// generation while it is set.
		/// </summary>
		bool mLoadingForm				= false;
		/// <summary>
		/// Starts true and is cleared by ConstructPictureTable on success or failure, or by the
		/// closing handler. PopulateTagListView spins until it goes false, so every exit path of
		/// the map build must clear it or the UI thread keeps waiting.
		/// </summary>
		bool mbPictureMapThreadActive	= true;
		/// <summary>
		/// Keys are consecutive ints from 0 in feed order, and each value is a Video, or null for a
		/// null feed item. The map is written by the background thread and read on the UI thread
		/// only after mbPictureMapThreadActive clears.
		/// </summary>
		public Hashtable mPictureMap	= new Hashtable();
		
		/// <summary>
		/// Totals over every video or audio item in the feed, with the size in bytes; they supply
		/// the "of" values in both stat labels.
		/// </summary>
		long mTotalVideo				= 0;
		long mTotalVideoSize			= 0;		
		/// <summary>
		/// Outputs for the caller: the count and whole-megabyte size of the current selection.
		/// SetVideoStat writes them, and Select copies them into the VideoDownload entry.
		/// </summary>
		public long mSelectedVideo		= 0;
		public long mSelectedVideoSize	= 0;

		RssFeed mRssFeed;
		/// <summary>
		/// Set only by View Thumbnails; until then neither PopulateTagListView nor MatchSection
		/// builds previews.
		/// </summary>
		bool mbViewThumbnail			= false;
		/// <summary>
		/// Result built by Select: eight entries keyed by name, read back through mPrevSettings
		/// when the dialog is opened with them later.
		/// </summary>
		public Hashtable mSelectedVideoFilter = new System.Collections.Hashtable();
		/// <summary>
		/// Settings from an earlier Select. When non-empty, they are re-applied after the tags load
		/// instead of showing the plain totals.
		/// </summary>
		public Hashtable mPrevSettings;

		/// <summary>
		/// String table loaded by base name from this assembly; it supplies the preview label text
		/// in the constructor.
		/// </summary>
		ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
		#endregion

		#region C'tors & D'tors
		/// <summary>
		/// InitializeComponent must run first because the subscriptions below reach into the
		/// designer-created controls. All seven filter events route to MatchSection, so any change
		/// in tags, rating, age, count or size recomputes the selection.
		/// </summary>
		public DownladVideoFilterDlg(string share, bool is_public, Hashtable prevSelection)
		{		
			// Required for Windows Form Designer support
			InitializeComponent();

			mPrevSettings = prevSelection;
			ConstructFeedUrl(share);

			this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().UpdateSelectedVideoTags += new UpdateSelectedVideoTagsHandler(DownladVideoFilterDlg_UpdateSelectedVideoTags);
			this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().UpdateVideoTags += new UpdateVideoTagsCheckboxHandler(DownladVideoFilterDlg_UpdateVideoTags);
			this.downloadVideoFilterControl.GetDownloadFilterByRatingControl().UpdateSelectedVideoRating += new UpdateSelectedVideoRatingHandler(DownladVideoFilterDlg_UpdateSelectedVideoRating);
			this.downloadVideoFilterControl.GetDownloadFilterByRatingControl().UpdateVideoRating += new UpdateVideoRatingCheckboxHandler(DownladVideoFilterDlg_UpdateVideoRating);
			this.downloadVideoFilterControl.UpdateVideoDayCount += new UpdateSelectedVideoDayCountHandler(downloadVideoFilterControl_UpdateVideoDayCount);
			this.downloadVideoFilterControl.UpdateVideoCount += new UpdateSelectedVideoCountHandler(downloadVideoFilterControl_UpdateVideoCount);
			this.downloadVideoFilterControl.updateVideoSize += new UpdateSelectedVideoSizeHandler(downloadVideoFilterControl_updateVideoSize);
			this.downloadFilterThumbnailPreviewControl.PreviewControlLabelText = this.resourcesFormStrings.GetString("VideoPreviewCtrlLabelText.Text");
		}

		/// <summary>
		/// Each of these handlers ignores its event data and recomputes the whole selection from
		/// the current control state.
		/// </summary>
		void downloadVideoFilterControl_UpdateVideoCount(object sender, VideoCountEventArgs e)
		{
			MatchSection();
		}

		void DownladVideoFilterDlg_UpdateSelectedVideoTags(object sender, VideoTagListEventArgs e)
		{
			MatchSection();
		}

		void downloadVideoFilterControl_UpdateVideoDayCount(object sender, VideoDayCountEventArgs e)
		{
			MatchSection();
		}

		void DownladVideoFilterDlg_UpdateVideoTags(object sender, VideoTagListEventArgs e)
		{
			MatchSection();
		}

		void DownladVideoFilterDlg_UpdateSelectedVideoRating(object sender, VideoRatingListEventArgs e)
		{
			MatchSection();
		}

		void DownladVideoFilterDlg_UpdateVideoRating(object sender, VideoRatingListEventArgs e)
		{
			MatchSection();
		}

		void downloadVideoFilterControl_updateVideoSize(object sender, VideoSizeEventArgs e)
		{
			MatchSection();
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Joins the base URL and the share with a single '/'; no slash on either side is trimmed
		/// first.
		/// </summary>
		public void ConstructFeedUrl(string share)
		{
			mFeedUrl = Galvilix.Utility.ConfigManager.Instance.Gallery_Base_Url + "/"  + share;
		}	

		/// <summary>
		/// Rewrites every "/100/" segment for the requested size; for example, ".../100/a.jpg" with
		/// 50 becomes ".../50_sq/a.jpg", and 25 maps to "/25/" with no _sq suffix. Any other size,
		/// or a URL without "/100/", comes back unchanged.
		/// </summary>
		public string GetThumbnailSize(string thumbnailUrl, int size)
		{
			string retval = String.Empty;

			switch(size)
			{
				case 25:
					retval = thumbnailUrl.Replace("/100/", "/25/");
					break;
				case 50:
					retval = thumbnailUrl.Replace("/100/", "/50_sq/");
					break;
				case 100:
					retval = thumbnailUrl.Replace("/100/", "/100_sq/");
					break;
				case 200:
					retval = thumbnailUrl.Replace("/100/", "/200_sq/");
					break;
				default:
					retval = thumbnailUrl;
					break;
			}

			return retval;
		}

		/// <summary>
		/// Both operands are integers, so the division yields whole megabytes before conversion to
		/// double. For example, 3,000,000 bytes gives 2.0, and anything under 1,048,576 bytes gives
		/// 0.
		/// </summary>
		private double GetSizeInMB(long lengthinbytes)
		{	
			double filesize = 0.0;
			int bytesInMeg = 1048576;

			try
			{
				double temp = lengthinbytes/bytesInMeg;

				filesize = temp;
			}
			catch (Exception) {}
 
			return filesize;
		}

		/// <summary>
		/// Returns 0 for text that is not a whole number or falls outside int range; for example,
		/// "12" gives 12, while "12.5" and "abc" give 0.
		/// </summary>
		private static int ParseBoxValue(string text)
		{
			int value;
			return int.TryParse(text, out value) ? value : 0;
		}
		#endregion

		#region Picture Map

		/// <summary>
		/// Construct a picture table containing all the picture headers
		/// </summary>
		void ConstructPictureTable()
		{
			// Any exception, such as from the feed read, the rating conversion or the date parse,
			// ends the whole build. Entries added before it stay in mPictureMap, and the flag is
			// still cleared so the waiting UI thread continues.
			try
			{
				mRssFeed = RssReader.GetFeed(HttpConnect.UrlEncoding(this.mFeedUrl));
				// index advances only for kept items and null items, so skipped items of other
				// types leave no gap in the keys that the 0..Count-1 loops rely on.
				int index = 0;

				foreach(RssItem Item in mRssFeed.Items)
				{
					Video video = new Video();

					if(Item != null)
					{						
						// Only enclosures whose type contains "video" or "audio", compared in
						// lower case, become entries; all other items are skipped without taking a
						// key.
						if(!String.IsNullOrEmpty(Item.Enclosure.Type) && (Item.Enclosure.Type.ToString().ToLower().Trim().Contains("video") || Item.Enclosure.Type.ToString().ToLower().Trim().Contains("audio")))
						{
							Thread.Sleep(1);
							Application.DoEvents();

							string thumbnail = Item.PreThumb;
							video.Thumbnail = thumbnail;

							string tagList = Item.Tags;
							if(!String.IsNullOrEmpty(tagList))
							{
								if(!String.IsNullOrEmpty(Item.Enclosure.Type))
								{
									if(Item.Enclosure.Type.ToString().ToLower().Trim().Contains("video") || Item.Enclosure.Type.ToString().ToLower().Trim().Contains("audio"))
									{
										// A comma list becomes several trimmed tags with empty
										// pieces dropped; for example, "a, b," gives "a" and "b".
										// Text without a comma becomes one trimmed tag.
										if(tagList.Contains(","))
										{
											string[] tags = tagList.Split(',');
											foreach(string tag in tags)
											{
												if(!String.IsNullOrEmpty(tag))
													video.AddTag(tag.Trim());
											}
										}
										else
										{
											video.AddTag(tagList.Trim());
										}
									}
								}
							}

							string rating = Item.Ratings;
							if(!String.IsNullOrEmpty(rating))
							{
								video.Rating = Convert.ToDouble(rating.Trim());
							}

							if(!String.IsNullOrEmpty(Item.UpdloadDate))
							{
								// Age is whole days between upload and now; for example, an upload
								// 36 hours ago gives 1. A future date makes Days negative and
								// leaves VideoAge unset.
								DateTime uploadDate = DateTime.Parse(Item.UpdloadDate);
								DateTime today = DateTime.Now;

								TimeSpan diffTime = today - uploadDate;							
								if(diffTime.Days >= 0)
								{
									video.VideoAge = diffTime.Days;
								}
							}

							string videoType = String.Empty;
							videoType = Item.Enclosure.Type;
							if(!String.IsNullOrEmpty(videoType))
							{
								videoType = videoType.ToString().ToLower().Trim();
								if(videoType.Contains("video") || videoType.Contains("audio"))
								{
									// Marks the entry with the type value that IsMatchVideoType
									// accepts and MatchSection counts; only this branch adds to
									// the totals and fills Size.
									video.VideoType = 6;
									mTotalVideo++;
									mTotalVideoSize += Item.Enclosure.Length;

									video.Size = Item.Enclosure.Length;
								}
							}				
				
							mPictureMap.Add(index, video);
							index++;
						}
					}
					else
					{
						// A null feed item still takes the next key, with null as its value.
						mPictureMap.Add(index, null);
						index++;
					}
				}

				mbPictureMapThreadActive = false;
			}
			catch
			{
				mbPictureMapThreadActive = false;
			}
		}
		#endregion 

		#region Worker Thread

		/// <summary>
		/// Populate the tag listview from the picture map
		/// </summary>
		void PopulateTagListView()
		{
			try
			{
				// Starts on mListViewThread. Invoke moves the whole method to the UI thread and
				// blocks the worker until it finishes, so every control access below happens on
				// the UI thread.
				if(this.InvokeRequired)
				{
					Invoke(new ThreadStart(PopulateTagListView));
					return;
				}

				// wait for the mPictureMap thread to complete
				while(mbPictureMapThreadActive)
				{
					// DoEvents keeps the dialog painting and responsive while the UI thread polls
					// every 100 ms for the map build to finish. Queued UI events are processed
					// during this wait.
					Thread.Sleep(100);
					Application.DoEvents();
				}

				// populate the list view
				ArrayList tagList = new ArrayList();
				// Thumbnails are collected for every entry in key order, while tags are gathered
				// into tagList in first-seen order, with duplicates and empty tags skipped.
				ArrayList previewList = new ArrayList();
				if(mPictureMap != null)
				{
					for(int i=0; i<mPictureMap.Count; i++)
					{
						// tags
						ArrayList list = ((Video)(mPictureMap[i])).Tag;

						if(list != null)
						{
							foreach(string tag in list)
							{
								if(tag != String.Empty && !tagList.Contains(tag))
								{
									tagList.Add(tag);
								}
							}
						}

						// preview list
						previewList.Add(((Video)(mPictureMap[i])).Thumbnail);
					}
				}


				#region Populate Tag Listview

				//
				// populate the list view with tag/category
				//
				if(tagList != null && tagList.Count > 0)
				{
					// Each distinct tag becomes one list item, in the order first seen.
					foreach(string tag in tagList)
					{
						ListViewItem tagListItem = new ListViewItem(tag);

						this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mDontFire = true;
						ListView lview = this.downloadVideoFilterControl.GetTagListView();
						lview.Items.Add(tagListItem);
					}

					this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mDontFire = false;
				}
				#endregion

				// The filter controls are enabled only after the tags are in place.
				SetControls(true);
				SetLoading(false);

				if(tagList != null && tagList.Count == 0)
				{
					this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetLoadingTagLabel().Visible = true;
					this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetLoadingTagLabel().Text = "Tags Not Found";
				}
				
				// do this before the initializing the preview
				if (this.mPrevSettings != null && this.mPrevSettings.Count > 0)
				{
					// The restore ends with MatchSection, which sets the stat labels to the
					// restored selection. Without previous settings, no filter box is checked, so
					// the labels show the totals.
					MakePreviousSelection();
				}
				else
				{
					SetVideoStat(this.mTotalVideo, this.GetSizeInMB(this.mTotalVideoSize));
				}

				if(this.mbViewThumbnail)
				{
					this.downloadFilterThumbnailPreviewControl.GenerateThumbnails(previewList);
				}
			}
			catch(Exception ex)
			{
				Galvilix.Utility.DBG.INFO("DownloadFilter::PopulateTagListView() " + ex.ToString());
			}
		}

		/// <summary>
		/// Every one of the five entries is read and cast before any control is touched. A missing
		/// key or a value of another type therefore throws, and the empty catch skips the rest of
		/// the restore, including the final MatchSection.
		/// </summary>
		private void MakePreviousSelection()
		{
			bool hasVideoTag		= false;
			bool hasVideoRating		= false;
			bool hasVideoAge		= false;
			bool hasVideoCount		= false;
			bool hasVideoFileSize	= false;
			
			try
			{
				// Held true while the controls are set from code and lowered just before the
				// single MatchSection call at the end.
				this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mLoadingPrevSelection = true;

				// video rating
				hasVideoRating = ((SelectedVideoRating)(this.mPrevSettings["VideoStarRating"])).VideoRatingEnabled;

				// video filter by tag
				hasVideoTag	= ((SelectedVideoTags)(mPrevSettings["VideoTags"])).VideoTagsEnabled;

				// days count
				hasVideoAge = ((SelectedVideoAge)(mPrevSettings["VideoAge"])).VideoAgeEnabled;

				// photo count
				hasVideoCount = ((SelectedVideoCount)(mPrevSettings["VideoCount"])).VideoCountEnabled;

				// photo size
				hasVideoFileSize = ((SelectedVideoSize)(mPrevSettings["VideoFileSize"])).SizeEnabled;

				//
				// prev video days age
				//
				if(hasVideoAge)
				{
					// The box text is set before the checkbox, so anything reacting to the check
					// already sees the restored value.
					int daysAge = ((SelectedVideoAge)(mPrevSettings["VideoAge"])).VideoAge;
					this.downloadVideoFilterControl.GetDownloadFilterByRatingDayCountTextBox().Text	= daysAge.ToString();
					this.downloadVideoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked = true;
				}

				//
				// prev video count
				//
				if(hasVideoCount)
				{
					int photoCount = ((SelectedVideoCount)(mPrevSettings["VideoCount"])).VideoCount;
					this.downloadVideoFilterControl.GetDownloadFilterByPhotoCountTextBox().Text	= photoCount.ToString();
					this.downloadVideoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked = true;
				}

				//
				// prev video rating
				//
				if(hasVideoRating)
				{
					// The cast drops any fraction of the stored rating; for example, 3.7 restores
					// as 3 stars.
					int rating = (int)(((SelectedVideoRating)(mPrevSettings["VideoStarRating"])).Rating);
					this.downloadVideoFilterControl.GetDownloadFilterByRatingStarRatingControl().SelectedStar = rating;
					this.downloadVideoFilterControl.GetDownloadFilterByRatingCheckBox().Checked = true;
				}

				//
				// prev video size
				//
				if(hasVideoFileSize)
				{
					int size = ((SelectedVideoSize)(mPrevSettings["VideoFileSize"])).Size;
					this.downloadVideoFilterControl.GetDownloadFilterByVideoSizeTextBox().Text	= size.ToString();
					this.downloadVideoFilterControl.GetDownloadFilterByVideoSizeCheckBox().Checked= true;
				}

				//
				// prev video category/tag
				//
				if(hasVideoTag)
				{
					// make previous selection for tags
					ArrayList selectedTagList = new ArrayList();
					selectedTagList = ((SelectedVideoTags)mPrevSettings["VideoTags"]).SelectedVideoTag;

					// select tags matching these criteria
					this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mDontFire = true;
					// Checks each list item whose text exactly matches a stored tag, including
					// case. Stored tags that no longer appear in the feed are ignored.
					foreach(ListViewItem item in this.downloadVideoFilterControl.GetTagListView().Items)
					{
						foreach(string selectedTag in selectedTagList)
						{
							if(item.Text == selectedTag)
							{
								item.Checked = true;
							}
						}
					}

					this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mDontFire = false;
				}
				
				this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().mLoadingPrevSelection = false;

				// this will invoke when the matching criteria change
				MatchSection();
			}
			catch {}
		}

		# endregion
		#region Filter engine

		/// <summary>
		/// Matches only entries flagged with type 6 by ConstructPictureTable.
		/// </summary>
		private bool IsMatchVideoType(Video item, bool fDefault)
		{
			bool fPhotoTypeMatch = fDefault;
			
			fPhotoTypeMatch	= false;
			if(item.VideoType == 6)
				fPhotoTypeMatch = true;

			return fPhotoTypeMatch;
		}

		/// <summary>
		/// True when none of the five filter boxes is checked; MatchSectionHelper then keeps every
		/// entry.
		/// </summary>
		private bool NoSelection()
		{
			bool fNoSelection = false;

			bool hasPhotoTag		= false;
			bool hasPhotoRating		= false;
			bool hasPhotoDayCount	= false;
			bool hasPhotoCount		= false;
			bool hasPhotoSize		= false;

			// video tag
			hasPhotoTag	= downloadVideoFilterControl.GetFilterByTag().Checked;

			// video rating
			hasPhotoRating = downloadVideoFilterControl.GetDownloadFilterByRatingCheckBox().Checked;

			// days count
			hasPhotoDayCount = downloadVideoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked;

			// video count
			hasPhotoCount = downloadVideoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked;

			// video size
			hasPhotoSize = downloadVideoFilterControl.GetDownloadFilterByVideoSizeCheckBox().Checked;

			if(!(hasPhotoTag || hasPhotoRating || hasPhotoDayCount || hasPhotoCount || hasPhotoSize))
				fNoSelection = true;

			return fNoSelection;
		}

		/// <summary>
		/// With the tag box checked, an entry passes if any of its tags equals any checked list
		/// item. If the box is checked but no items are, nothing passes. An unchecked box returns
		/// fDefault.
		/// </summary>
		private bool IsMatchTag(Video item, bool fDefault)
		{
			bool fPhotoTagMatch = fDefault;

			bool hasPhotoTag = false;

			// video tag
			hasPhotoTag	= this.downloadVideoFilterControl.GetFilterByTag().Checked;

			if(hasPhotoTag)
			{
				fPhotoTagMatch = false;

				// check for tag list
				ListView lview = this.downloadVideoFilterControl.GetTagListView();

				ArrayList tagList = new ArrayList();
				if(lview != null)
				{
					if(lview.Items != null)
					{
						foreach(ListViewItem listItem in lview.Items)
						{
							if(listItem.Checked)
							{
								// selected tag
								tagList.Add(listItem.Text);
							}
						}
					}
				}
				
				if(tagList != null && tagList.Count > 0)
				{
					foreach(string tag in tagList)
					{
						// tag from Video object
						if(item.Tag != null)
						{
							foreach(string tagitem in item.Tag)
							{
								if(tag == tagitem)
								{
									fPhotoTagMatch = true;
								}
							}
						}
					}
				}
			}

			return fPhotoTagMatch;
		}

		/// <summary>
		/// Passes when the chosen star count is at most the entry's rating; for example, 3 stars
		/// keeps ratings 3 and 4.5 and drops 2.9.
		/// </summary>
		private bool IsMatchRating(Video item, bool fDefault)
		{
			bool fPhotoRatingMatch = fDefault;

			bool hasPhotoRating = false;

			// video rating
			hasPhotoRating = downloadVideoFilterControl.GetDownloadFilterByRatingCheckBox().Checked;

			if(hasPhotoRating)
			{
				fPhotoRatingMatch = false;

				StarRatingControl strCtrl;
				strCtrl = downloadVideoFilterControl.GetDownloadFilterByRatingControl().GetStarRatingControl();
				double strtemp = strCtrl.SelectedStar;

				if(strtemp <= item.Rating)
					fPhotoRatingMatch = true;
			}

			return fPhotoRatingMatch;
		}

		/// <summary>
		/// Passes when the entry's age in whole days is at most the box value; for example, 7 keeps
		/// videos uploaded 0 to 7 days ago.
		/// </summary>
		private bool IsMatchDaysCount(Video item, bool fDefault)
		{
			bool fPhotoDaysCountMatch = fDefault;

			bool hasPhotoDayCount = false;

			// days count
			hasPhotoDayCount = downloadVideoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked;

			if(hasPhotoDayCount)
			{
				fPhotoDaysCountMatch = false;
				
				TextBox txtDaysCon = downloadVideoFilterControl.GetDownloadFilterByRatingDayCountTextBox();
				// An empty box counts as 0 days, which keeps only uploads less than a day old.
				// Non-numeric or out-of-range text also counts as 0.
				int userdays = (!String.IsNullOrEmpty(txtDaysCon.Text)) ? ParseBoxValue(txtDaysCon.Text) : 0;

				if(item.VideoAge <= userdays)
					fPhotoDaysCountMatch = true;
			}

			return fPhotoDaysCountMatch;
		}

		/// <summary>
		/// index is the entry's map key, not a count of matches. A count of 3 keeps keys 0, 1 and
		/// 2, the first three kept feed items, and only those of them that also pass the other
		/// filters.
		/// </summary>
		private bool IsMatchVideoCount(Video item, bool fDefault, int index)
		{
			bool fPhotoCountMatch = fDefault;
			bool hasPhotoCount = false;

			// video count
			hasPhotoCount = downloadVideoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked;

			if(hasPhotoCount)
			{
				fPhotoCountMatch = false;

				TextBox txtCount = downloadVideoFilterControl.GetDownloadFilterByPhotoCountTextBox();
				int userCount = (!String.IsNullOrEmpty(txtCount.Text)) ? ParseBoxValue(txtCount.Text) : 0;

				if(index < userCount)
					fPhotoCountMatch = true;
			}

			return fPhotoCountMatch;
		}

		/// <summary>
		/// Compares whole megabytes from GetSizeInMB. A limit of 5 keeps a 5.9 MB file, which
		/// divides to 5, but drops a 6.0 MB one.
		/// </summary>
		private bool IsMatchVideoSize(Video item, bool fDefault)
		{
			bool fPhotoSizeMatch = fDefault;
			bool hasPhotoSize	= false;

			// video size
			hasPhotoSize = downloadVideoFilterControl.GetDownloadFilterByVideoSizeCheckBox().Checked;

			if(hasPhotoSize)
			{
				fPhotoSizeMatch = false;

				TextBox txtSize = downloadVideoFilterControl.GetDownloadFilterByVideoSizeTextBox();
				int userSize = (!String.IsNullOrEmpty(txtSize.Text)) ? ParseBoxValue(txtSize.Text) : 0;

				if(((int)GetSizeInMB(item.Size)) <= userSize)
					fPhotoSizeMatch = true;
			}

			return fPhotoSizeMatch;
		}

		/// <summary>
		/// Both flags are fixed at true, so each entry goes through the AND branch. There, every
		/// check starts from a match and turns it off only if its box is checked and the entry
		/// fails. The &amp;&amp; stops at the first failing check, and the kept Video objects are
		/// returned in key order.
		/// </summary>
		private ArrayList MatchSectionHelper()
		{
			bool fDefault						= true;

			bool fLogicAND						= true;

			ArrayList previewList				= new System.Collections.ArrayList();
			ArrayList downloadList				= new System.Collections.ArrayList();

			for(int i=0; i<mPictureMap.Count; i++)
			{
				if(NoSelection())
				{
					// add to the preview & download list all entries including results with null category and tags
					previewList.Add(((Video)(mPictureMap[i])).Thumbnail);
					downloadList.Add((Video)(mPictureMap[i]));
				}
				else
				{
					#region Match Filter

					if(fLogicAND) 
					{
						if(fDefault && this.IsMatchTag((Video)(mPictureMap[i]), fDefault) &&
							this.IsMatchRating((Video)(mPictureMap[i]), fDefault) &&
							this.IsMatchDaysCount((Video)(mPictureMap[i]), fDefault) &&
							this.IsMatchVideoCount((Video)(mPictureMap[i]), fDefault, i) &&
							this.IsMatchVideoSize((Video)(mPictureMap[i]), fDefault))
						{
							previewList.Add(((Video)(mPictureMap[i])).Thumbnail);
							downloadList.Add((Video)(mPictureMap[i]));
						}
					}
					#endregion 
				}
			}

			return downloadList;
		}

		/// <summary>
		/// Counts the type-6 entries among the kept ones and sums their byte sizes, then shows the
		/// total as whole megabytes. Thumbnails are regenerated only after View Thumbnails has been
		/// clicked and outside Load.
		/// </summary>
		private void MatchSection()
		{
			int photoCount			= 0;
			long photoSize			= 0;

			// helper function that returns the select list of object that can 
			// be download given the file type + fitler control pref.
			ArrayList downloadList = MatchSectionHelper();

			ArrayList previewList = new ArrayList();
			foreach(Video item in downloadList)
			{
				if(IsMatchVideoType(item, false))
				{
					previewList.Add(item.Thumbnail);

					if(item.VideoType == 6)
						photoCount++;

					photoSize += item.Size;
				}
			}

			SetVideoStat(photoCount, GetSizeInMB(photoSize));
			if(!mLoadingForm && this.mbViewThumbnail)
			{
				downloadFilterThumbnailPreviewControl.GenerateThumbnails(previewList);
			}
		}

		#endregion
		#region UI Helper

		/// <summary>
		/// Toggles every filter input together with Select and View Thumbnails. Load passes false
		/// so nothing can change before the map exists, and PopulateTagListView passes true once
		/// the tags are loaded.
		/// </summary>
		private void SetControls(bool set)
		{
			this.mSelectButton.Enabled = set;
			downloadVideoFilterControl.GetDaysLabel().Enabled			= set;
			downloadVideoFilterControl.GetPhotosLabel().Enabled			= set;
			downloadVideoFilterControl.GetSizeLabel().Enabled			= set;

			this.downloadVideoFilterControl.GetDownloadFilterByVideoSizeCheckBox().Enabled			= set;
			downloadVideoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Enabled	= set;
			downloadVideoFilterControl.GetDownloadFilterByRatingDayCountTextBox().Enabled	= set;
			downloadVideoFilterControl.GetDownloadFilterByVideoSizeTextBox().Enabled		= set;
			downloadVideoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Enabled		= set;
			downloadVideoFilterControl.GetDownloadFilterByPhotoCountTextBox().Enabled		= set;

			downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetFilterByTag().Enabled								= set;
			downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetSelectAllLinkLabel().Enabled						= set;
			downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetSelectNoneLinkLabel().Enabled						= set;
			downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetTagsListView().Enabled								= set;

			downloadVideoFilterControl.GetDownloadFilterByRatingControl().GetFilterByRatingCheckBox().Enabled			= set;
			downloadVideoFilterControl.GetDownloadFilterByRatingControl().GetStarRatingControl().Enabled				= set;

			this.mShowThumbnailButton.Enabled= set;
		}

		/// <summary>
		/// Fills the labels from their Tag patterns; for example, 4 selected of 10 videos gives "4
		/// of 10". The size arrives as whole megabytes, so the cast to long for mSelectedVideoSize
		/// loses nothing more.
		/// </summary>
		private void SetVideoStat(long count, double size)
		{
			mPhotoCountValueLabel.Text = String.Format(mPhotoCountValueLabel.Tag.ToString(), count, mTotalVideo);
			mPhotoSizeLabel.Text = String.Format(mPhotoSizeLabel.Tag.ToString(), size, GetSizeInMB(mTotalVideoSize));
			mSelectedVideo		= count;
			mSelectedVideoSize	= (long) size;
		}

		private void SetLoading(bool set)
		{
			downloadVideoFilterControl.GetLoadingTagLabel().Visible = set;
			mLoadingLabel.Visible	= set;
			mLoadingPic.Visible		= set;
		}

		#endregion
		#region Event Handler

		/// <summary>
		/// Both threads start here in either order without harm, because PopulateTagListView waits
		/// on the map flag rather than on thread order.
		/// </summary>
		private void DownladPhotoFilterDlg_Load(object sender, EventArgs e)
		{
			mLoadingForm = true;
			SetVideoStat(0, 0.0);
			SetControls(false);
			ThreadStart mPictureMapThreadStart	= new ThreadStart(ConstructPictureTable);
			ThreadStart mListViewThreadStart	= new ThreadStart(PopulateTagListView);

			mPictureMapThread	= new Thread(mPictureMapThreadStart);
			mListViewThread		= new Thread(mListViewThreadStart);

			mPictureMapThread.Start();
			mListViewThread.Start();
			mLoadingForm = false;
		}

		/// <summary>
		/// Clears mbPictureMapThreadActive before aborting the list-view thread, so the wait loop
		/// in PopulateTagListView can end. Exceptions from aborting are logged, not rethrown.
		/// </summary>
		private void DownloadFilterDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				if(mPictureMapThread != null && mListViewThread.IsAlive)
				{
					mPictureMapThread.Abort();	
				}

				if(mListViewThread != null && mListViewThread.IsAlive)
				{
					mbPictureMapThreadActive = false;
					mListViewThread.Abort();
				}
			}
			catch (Exception ex)
			{
				Galvilix.Utility.DBG.INFO("DownloadFilter::FormClosing" + ex.ToString());
			}
		}

		#endregion

		/// <summary>
		/// Acts as a one-way switch: once set, every later MatchSection call regenerates the
		/// previews, and the button stays disabled.
		/// </summary>
		private void mShowThumbnailButton_Click(object sender, EventArgs e)
		{
			this.mbViewThumbnail = true;
			this.downloadFilterThumbnailPreviewControl.GetThumbnailFlowLayoutPanel().BackgroundImage = null;
			this.MatchSection();
			this.mShowThumbnailButton.Enabled = false;
		}

		private void mCancelButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void mSelectButton_Click(object sender, EventArgs e)
		{
			// Cleared first because Hashtable.Add throws on an existing key, which would otherwise
			// happen on a second Select.
			this.mSelectedVideoFilter.Clear();
			
			ListView tagsListView							= this.downloadVideoFilterControl.GetDownloadFilterByVideoTagUserControl().GetTagsListView();
			SelectedVideoTags selectedVideoTags				= new SelectedVideoTags();
			foreach(ListViewItem item in tagsListView.Items)
			{
				if(item.Checked)
				{
					selectedVideoTags.AddTag(item.Text);
				}
			}

			// Tags are saved as enabled whenever any item is checked, whether or not the
			// filter-by-tag box is checked.
			if(selectedVideoTags.SelectedVideoTag.Count > 0)
			{
				selectedVideoTags.VideoTagsEnabled = true;
			}

			double SelectedStar = downloadVideoFilterControl.GetDownloadFilterByRatingStarRatingControl().SelectedStar;
			SelectedVideoRating selectedVideoRating = new SelectedVideoRating();
			// Rating is saved as enabled by a star count above 0 alone, whether or not the rating
			// box is checked.
			if(SelectedStar > 0)
			{
				selectedVideoRating.Rating = SelectedStar;
				selectedVideoRating.VideoRatingEnabled = true;
			}

			// The file type is saved as "Video" and enabled every time.
			SelectedVideoType selectedVideoType				= new SelectedVideoType();
			selectedVideoType.FileType = "Video";
			selectedVideoType.FileTypeEnabled = true;
			
			SelectedVideoSize selectedVideoSize				= new SelectedVideoSize();
			CheckBox videoSizeCheckBox						= downloadVideoFilterControl.GetDownloadFilterByVideoSizeCheckBox();					
			// Size, count and age are saved as enabled only when their box is checked and the text
			// is not empty; non-numeric text is saved as 0.
			if(videoSizeCheckBox.Checked)
			{
				TextBox videoSize = (TextBox)downloadVideoFilterControl.GetDownloadFilterByVideoSizeTextBox();
				if(!String.IsNullOrEmpty(videoSize.Text))
				{
					selectedVideoSize.Size = ParseBoxValue(videoSize.Text);
					selectedVideoSize.SizeEnabled = true;
				}
				else
				{
					selectedVideoSize.Size = 0;
					selectedVideoSize.SizeEnabled = false;
				}
			}
			
			SelectedVideoCount selectedVideoCount			= new SelectedVideoCount();
			CheckBox videoCountCheckBox						= downloadVideoFilterControl.GetDownloadFilterByPhotoCountCheckBox();				
			if(videoCountCheckBox.Checked)
			{
				TextBox videoCount = (TextBox)downloadVideoFilterControl.GetDownloadFilterByPhotoCountTextBox();
				if(!String.IsNullOrEmpty(videoCount.Text))
				{
					selectedVideoCount.VideoCount = ParseBoxValue(videoCount.Text);
					selectedVideoCount.VideoCountEnabled = true;
				}
				else
				{
					selectedVideoCount.VideoCount = 0;
					selectedVideoCount.VideoCountEnabled = false;
				}
			}

			SelectedVideoAge selectedVideoAge				= new SelectedVideoAge();
			CheckBox videoAgeCheckBox						= downloadVideoFilterControl.GetDownloadFilterByRatingDayCountCheckBox();					
			if(videoAgeCheckBox.Checked)
			{
				TextBox videoAge = (TextBox)downloadVideoFilterControl.GetDownloadFilterByRatingDayCountTextBox();
				if(!String.IsNullOrEmpty(videoAge.Text))
				{
					selectedVideoAge.VideoAge = ParseBoxValue(videoAge.Text);
					selectedVideoAge.VideoAgeEnabled = true;
				}
				else
				{
					selectedVideoAge.VideoAge = 0;
					selectedVideoAge.VideoAgeEnabled = false;
				}
			}

			SelectedVideoDownload selectedVideoDownload		= new SelectedVideoDownload();
			selectedVideoDownload.SelectedDownloadCount	= this.mSelectedVideo;
			selectedVideoDownload.SelectedDownloadSize		= this.mSelectedVideoSize;

			SelectedVideoLogic selectedVideoLogic			= new SelectedVideoLogic();
			selectedVideoLogic.LogicType					= "AND";
			// FileTypeEnabled is set true above, so this expression yields true every time.
			selectedVideoLogic.LogicEnabled					= (!selectedVideoTags.VideoTagsEnabled &&
																!selectedVideoRating.VideoRatingEnabled &&
																!selectedVideoType.FileTypeEnabled &&
																!selectedVideoCount.VideoCountEnabled &&
																!selectedVideoAge.VideoAgeEnabled)
																? false:
																true;

			// These keys must match the ones MakePreviousSelection reads (VideoTags,
			// VideoStarRating, VideoAge, VideoCount, VideoFileSize) for the result to be
			// re-applied later.
			mSelectedVideoFilter.Add("VideoTags", selectedVideoTags);
			mSelectedVideoFilter.Add("VideoStarRating", selectedVideoRating);
			mSelectedVideoFilter.Add("VideoFileExtension", selectedVideoType);
			mSelectedVideoFilter.Add("VideoFilterLogic", selectedVideoLogic);
			mSelectedVideoFilter.Add("VideoFileSize", selectedVideoSize);
			mSelectedVideoFilter.Add("VideoCount", selectedVideoCount);
			mSelectedVideoFilter.Add("VideoAge", selectedVideoAge);
			mSelectedVideoFilter.Add("VideoDownload", selectedVideoDownload);

			// When the dialog was shown with ShowDialog, setting DialogResult closes it; the
			// caller then reads mSelectedVideoFilter.
			this.DialogResult = DialogResult.OK;
		}
	}
}
