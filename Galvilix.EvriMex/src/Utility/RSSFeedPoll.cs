/*
 * Polls an RSS 2 feed and builds a queue of feed items that still need downloading. GetNewRssItems
 * fetches the feed and walks its items. If an item's file is already in the download folder, it
 * moves the file into a per-uploader subfolder and registers it again in the manifest. It then
 * applies photo or video filter settings parsed from a Hashtable and compares the item with
 * manifest entries by title, dates and media update time. Items judged new or changed are
 * enqueued, and callers then loop on HasItemsRemaining and GetNextRssItem. The queue and the
 * AlreadyExists flag are instance state shared across calls, and nothing here clears the queue
 * between polls.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;

using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;


namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Retrive rss2 feed, parse it, then save the items to downloadable queue
	/// </summary>
	public class RSSFeedPoll
	{
		// ~/
		// ~/ private data members
		// ~/+------------------------------------------------------
		Queue mRSSItemsToDownload = null;
		string mServerUrl;
        bool mAlreadyExists = false;
        // ~/
        // ~/ public methods
        // ~/+------------------------------------------------------
        public bool AlreadyExists
        {
            // Reports the flag set for the last item GetNewRssItems reached. Each item resets it
            // to false before its checks, so the value describes one item, not the whole feed.
            get { return mAlreadyExists; }
        }

		//
		// Constructor
		//
		public RSSFeedPoll()
		{
			// The queue is created once per instance. GetNewRssItems only appends to it, so items
			// from several polls pile up until they are dequeued.
			mRSSItemsToDownload = new Queue();
            mAlreadyExists = false;
		}		
		
		//
		// Destructor
		//
		~RSSFeedPoll()
		{
		}

		//
		// get file size in KB
		//
		private double GetSizeInKB(long lengthinbytes)
		{
			// calculate the file size
			double fileSize			= 0.0; 
			const int KILOBYTES		= 1024;

			try
			{
                // Divides by 1024 in floating point, so a fraction survives: 1536 bytes gives 1.5
                // KB.
                double kb = (double)lengthinbytes / KILOBYTES;
                fileSize = kb;
			}
			catch (Exception)
			{
			}
			return fileSize;
		}

		//
		// get file size in MB
		//
		private double GetSizeInMB(long lengthinbytes)
		{
			double fileSize = 0.0; 
			const int MEGABYTES		= 1048576;

			try
			{
                // Divides by 1024 * 1024: 5242880 bytes gives 5.0 MB, and 1048575 bytes gives just
                // under 1.0 MB.
                double mb = (double)lengthinbytes / MEGABYTES;
                fileSize = mb;
			}
			catch (Exception)
			{
			}
			return fileSize;
		}

		//
		// get file size in GB
		//
		private double GetSizeInGB(long lengthinbytes)
		{
			// calculate the file size
			double fileSize = 0.0; 
			const int GIGABYTES		= 1073741824;

			try
			{
                // Divides by 1024 to the third power: 3221225472 bytes gives 3.0 GB.
                double gb = (double)lengthinbytes / GIGABYTES;
                fileSize = gb;
			}
			catch (Exception)
			{
			}
			return fileSize;
		}

        //
        // true when path resolves to baseFolder itself or to a location below it
        //
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            // A null or empty folder is treated as "." and resolved against the current directory,
            // so GetFullPath always receives a path.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // A trailing separator is added so that a sibling whose name merely begins with the
            // base name fails the prefix test. For example, "C:\data\" is not a prefix of
            // "C:\database\".
            if (!root.EndsWith(separator))
                root += separator;
            // GetFullPath collapses ".." segments before the comparison. This is what lets a path
            // such as base\..\other be seen as lying outside base.
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            if (!full.EndsWith(separator))
                full += separator;
            // Both strings end with a separator, so a path equal to the base folder also passes.
            // The comparison ignores case.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        //
        // true when the item's enclosure type names an image
        private static bool IsImageItem(RssItem rssItem)
        {
            string type = rssItem.Enclosure.Type;
            // A match is a case-insensitive substring test, so "image/jpeg" or "Image/PNG" count
            // as images. A null or empty type counts as not an image.
            return !string.IsNullOrEmpty(type) && type.ToLower().Contains("image");
        }

        //
        //data supported
        private bool IsSupportedFileType(string fileName)
        {
            bool isFiltered = false;
            // A null or empty name, or a name with no extension, is reported as unsupported.
            if (string.IsNullOrEmpty(fileName))
                return false;
            
            // The extension keeps its leading dot and is lowercased, so "photo.JPG" matches the
            // ".jpg" case below.
            string extension = Path.GetExtension(fileName).ToLower();
            
            if (string.IsNullOrEmpty(extension))
                return false;
            
            // Both the photo group and the video group return true; any other extension returns
            // false.
            switch (extension)
            {
                //photo extension
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".gif":
                case ".png":
                case ".raw":
                case ".tif":
                case ".tiff":
                    isFiltered = true;
                    break;

                //video extension 
                case ".wmv":
                case ".mov":
                case ".mpg":
                case ".mpeg":
                case ".avi":
                case ".m4v":
                case ".mp4":
                    isFiltered = true;
                    break;
                
                default:
                    isFiltered = false;
                    break;
            }
            return isFiltered;
        }

        //
        private VideoFilter ProcessVideoFilterHT(ref Hashtable filter)
        {
            VideoFilter vFilter = null;
            try
            {
                // A null or empty table yields a null filter. GetNewRssItems treats a null filter
                // as "download everything".
                if (filter != null && filter.Count > 0)
                {
                    vFilter = new VideoFilter();
                    // Each setting is a pair: an "...Enable" flag and a value that is read only
                    // when the flag is true. A missing Enable key counts as off.
                    vFilter.bSize = filter.ContainsKey("VideoFileSizeEnable") ? Convert.ToBoolean(filter["VideoFileSizeEnable"]) : false;
                    // The value is cast to string before conversion. A value of another type
                    // throws, and the catch below then discards the whole filter.
                    if (vFilter.bSize) vFilter.size = Convert.ToInt32((string)filter["VideoFileSize"]);

                    vFilter.bTags = filter.ContainsKey("VideoTagsEnable") ? Convert.ToBoolean(filter["VideoTagsEnable"]) : false;
                    // Filter tags are kept exactly as split, so any spaces around the commas stay
                    // part of each entry. Item tags are trimmed before they are compared.
                    if (vFilter.bTags) vFilter.tags = new ArrayList(((string)filter["VideoTags"]).Split(',')); //new arraylist

                    vFilter.bRating = filter.ContainsKey("VideoStarRatingEnable") ? Convert.ToBoolean(filter["VideoStarRatingEnable"]) : false;
                    if (vFilter.bRating) vFilter.rating = Convert.ToDouble((string)filter["VideoStarRating"]);

                    vFilter.bCount = filter.ContainsKey("VideoCountEnable") ? Convert.ToBoolean(filter["VideoCountEnable"]) : false;
                    // Count and age are converted without a string cast, so they may be stored
                    // either as numbers or as numeric strings.
                    if (vFilter.bCount) vFilter.count = Convert.ToInt32(filter["VideoCount"]);

                    vFilter.bAge = filter.ContainsKey("VideoAgeEnable") ? Convert.ToBoolean(filter["VideoAgeEnable"]) : false;
                    if (vFilter.bAge) vFilter.age = Convert.ToInt32(filter["VideoAge"]);

                    vFilter.bFiletype = filter.ContainsKey("VideoFileExtensionEnable") ? Convert.ToBoolean(filter["VideoFileExtensionEnable"]) : false;
                    if (vFilter.bFiletype) vFilter.filetype = (string)filter["VideoFileExtension"];

                    vFilter.bLogic = filter.ContainsKey("VideoFilterLogicEnable") ? Convert.ToBoolean(filter["VideoFilterLogicEnable"]) : false;
                    if (vFilter.bLogic) vFilter.logic = (string)filter["VideoFilterLogic"];
                }
            }
            catch (Exception e)
            {
                // A failure on any single setting throws the whole filter away rather than keeping
                // the settings already read.
                vFilter = null;
                DBG.ERROR("RssFeedPoll::ProcessVideoFilterHT() " + e.ToString());
            }
            return vFilter;
        }

        //
        private PhotoFilter ProcessPhotoFilterHT(ref Hashtable filter)
        {
            PhotoFilter pFilter = null;
            try
            {
                if (filter != null && filter.Count > 0)
                {
                    // Only the tag, rating, count, age, file-type and logic settings are read for
                    // photos; no size keys are read here.
                    pFilter = new PhotoFilter();
                    pFilter.bTags = filter.ContainsKey("PhotoTagsEnable") ? Convert.ToBoolean(filter["PhotoTagsEnable"]) : false;
                    if (pFilter.bTags) pFilter.tags = new ArrayList(((string)filter["PhotoTags"]).Split(',')); //new arraylist

                    pFilter.bRating = filter.ContainsKey("PhotoStarRatingEnable") ? Convert.ToBoolean(filter["PhotoStarRatingEnable"]) : false;
                    if (pFilter.bRating) pFilter.rating = Convert.ToDouble((string)filter["PhotoStarRating"]);

                    pFilter.bCount = filter.ContainsKey("PhotoCountEnable") ? Convert.ToBoolean(filter["PhotoCountEnable"]) : false;
                    if (pFilter.bCount) pFilter.count = Convert.ToInt32(filter["PhotoCount"]);

                    pFilter.bAge = filter.ContainsKey("PhotoAgeEnable") ? Convert.ToBoolean(filter["PhotoAgeEnable"]) : false;
                    if (pFilter.bAge) pFilter.age = Convert.ToInt32(filter["PhotoAge"]);

                    pFilter.bFiletype = filter.ContainsKey("PhotoFileExtensionEnable") ? Convert.ToBoolean(filter["PhotoFileExtensionEnable"]) : false;
                    // FilterAndDownloadPhoto accepts an item only when this value is exactly
                    // "Photo".
                    if (pFilter.bFiletype) pFilter.filetype = (string)filter["PhotoFileExtension"]; // Photo or Video

                    pFilter.bLogic = filter.ContainsKey("PhotoFilterLogicEnable") ? Convert.ToBoolean(filter["PhotoFilterLogicEnable"]) : false;
                    if (pFilter.bLogic) pFilter.logic = (string)filter["PhotoFilterLogic"];
                }
            }
            catch (Exception e)
            {
                pFilter = null;
                DBG.ERROR("RssFeedPoll::ProcessVideoFilterHT() " + e.ToString());
            }
            return pFilter;
        }

        //
        private bool FilterAndDownloadPhoto(RssItem rssItem, ref PhotoFilter filter, ref int photoCount)
        {
            // The method returns true when the item may be downloaded. It starts true and can only
            // be switched to false by the checks below or by the catch.
            bool autoDownload = true;
            bool filterAllFalse = false;

            try
            {
                bool isTagFiltered = false;
                bool isPhotoSizeFiltered = false;
                bool isRatingFiltered = false;
                bool isPhotoCountFiltered = false;
                bool isPhotoAgeFiltered = false;
                bool isFiletypeFiltered = false;
                // filterAllFalse starts true and is cleared later when none of rating, tags, count
                // or age is enabled. It controls whether the OR branch may reject an item.
                filterAllFalse = true;

                //Filter by Tags
                if (filter != null && filter.bTags)
                {
                    string tag = rssItem.Tags;
                    string[] words = null;
                    if (!string.IsNullOrEmpty(tag))
                        words = tag.Split(',');

                    if (words != null)
                    {
                        foreach (string s in words)
                        {
                            // An item passes when at least one of its comma-separated tags, once
                            // trimmed, appears in the filter's tag list. The list comparison is
                            // case-sensitive.
                            if (filter.tags != null && filter.tags.Contains(s.Trim()))
                                isTagFiltered = true;
                        }
                    }
                }

                // Filter by Rating
                if (filter != null && filter.bRating)
                {
                    string starRating = rssItem.Ratings;
                    if (!string.IsNullOrEmpty(starRating))
                    {
                        // A rating at or above the threshold passes: a rating of 4 passes a
                        // threshold of 3.5. A rating that is not numeric throws, and the catch
                        // rejects the item.
                        if (Convert.ToDouble(starRating) >= filter.rating)
                            isRatingFiltered = true;
                    }
                }

                //Filter by Size
                if (filter != null && filter.bSize)
                {
                    string str = string.Empty;

                    //==changes for file size filtering
                    str = rssItem.Enclosure.Type;
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = str.ToString().ToLower();
                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The size test runs only for image enclosures. The limit's unit is chosen
                        // by comparing sizeType with the option names.
                        if (str.Contains("image"))
                        {
                            if (filter.sizeType == AutoDownloadFilterBySizeOptions.Kb.ToString())
                            {
                                if (GetSizeInKB(rssItem.Enclosure.Length) <= filter.size)
                                    isPhotoSizeFiltered = true;
                            }
                            else if (filter.sizeType == AutoDownloadFilterBySizeOptions.Mb.ToString())
                            {
                                if (GetSizeInMB(rssItem.Enclosure.Length) <= filter.size)
                                    isPhotoSizeFiltered = true;
                            }
                            else if (filter.sizeType == AutoDownloadFilterBySizeOptions.Gb.ToString())
                            {
                                if (GetSizeInGB(rssItem.Enclosure.Length) <= filter.size)
                                    isPhotoSizeFiltered = true;
                            }
                        }
                    }
                }

                //Filter By Count
                if (filter != null && filter.bCount)
                {
                    // The count is compared before it is incremented further down. With a limit of
                    // 2, the first item sees 0 and passes, the second sees 1 and passes, and the
                    // third sees 2 and fails.
                    if (photoCount < filter.count)
                        isPhotoCountFiltered = true;
                }

                //Filter By Age
                if (filter != null && filter.bAge)
                {
                    // A date that cannot be parsed throws, and the catch rejects the item.
                    // TimeSpan.Days truncates, so 3 days and 20 hours counts as 3 and passes an
                    // age limit of 3.
                    DateTime videoDate = DateTime.Parse(rssItem.UpdloadDate);
                    DateTime todaysDate = DateTime.Now;
                    TimeSpan VideoAge = todaysDate - videoDate;

                    if (VideoAge.Days <= filter.age)
                        isPhotoAgeFiltered = true;
                }

                // ~/ Filter by file extension
                string contentType = rssItem.Enclosure.Type;
                if (!string.IsNullOrEmpty(contentType))
                {
                    contentType = contentType.ToString().ToLower();
                }
                // Every photo is counted as soon as the filter's type is "Photo", whether or not
                // the enclosure is an image. If Enclosure.Type is null, Contains throws and the
                // catch rejects the item.
                switch (filter.filetype)
                {
                    case "Photo":
                        photoCount++;
                        if (contentType.Contains("image"))
                            isFiletypeFiltered = true;
                        break;
                    default:
                        break;
                }
                // Any filetype value other than "Photo" leaves this false, so the item is rejected
                // no matter which logic is chosen.
                if (!isFiletypeFiltered)
                {
                    DBG.VERBOSE("Not support file extension: " + rssItem.Title);
                    autoDownload = false; // skip
                }

                // ~/ Filter Logic (Boolean Operators)
                bool filterResult = false; // temporary variable hold filter r result
                if (!filter.bRating && !filter.bTags && !filter.bCount && !filter.bAge)
                    filterAllFalse = false;

                // OR keeps the item when any enabled check passed, and rejects it only when none
                // did and filterAllFalse is still true. AND rejects on the first enabled check
                // that failed. If bLogic is off, or logic is neither "OR" nor "AND" in exactly
                // that case, only the file-type result stands.
                if (filter.bLogic && filter.logic == "OR")
                {
                    if (filter.bRating)
                        if (isRatingFiltered)
                            filterResult = true;
                    if (filter.bTags)
                        if (isTagFiltered)
                            filterResult = true;
                    if (filter.bSize)
                        if (isPhotoSizeFiltered) 
                            filterResult = true;
                    if (filter.bCount)
                        if (isPhotoCountFiltered) 
                            filterResult = true;
                    if (filter.bAge)
                        if (isPhotoAgeFiltered) 
                            filterResult = true;
                    if (filterAllFalse && !filterResult)
                        autoDownload = false;
                }
                else if (filter.bLogic && filter.logic == "AND")
                {
                    if (filter.bRating)
                        if (!isRatingFiltered) 
                            autoDownload = false;
                    if (filter.bTags)
                        if (!isTagFiltered) 
                            autoDownload = false;
                    if (filter.bSize)
                        if (!isPhotoSizeFiltered) 
                            autoDownload = false;
                    if (filter.bCount)
                        if (!isPhotoCountFiltered) 
                            autoDownload = false;
                    if (filter.bAge)
                        if (!isPhotoAgeFiltered) 
                            autoDownload = false;
                }


            }
            catch (Exception error)
            {
                DBG.VERBOSE(" RssFeedPoll::FilterAndDownloadV() " + error.ToString());
                // Any exception, such as a bad date or rating, rejects the item instead of letting
                // the error reach the caller.
                autoDownload = false;
            }
            return autoDownload;
        }

        //
        private bool FilterAndDownloadVideo(RssItem rssItem, ref VideoFilter filter, ref int videoCount)
        {
            // Mirrors FilterAndDownloadPhoto, with three differences. Size and type accept video
            // or audio enclosures, the counter moves only for matching items, and size is one of
            // the flags that set filterAllFalse.
            bool autoDownload = true;
            bool filterAllFalse = false;

            try
            {
                bool isTagFiltered = false;
                bool isVideoSizeFiltered = false;
                bool isRatingFiltered = false;
                bool isVideoCountFiltered = false;
                bool isVideoAgeFiltered = false;
                bool isFiletypeFiltered = false;
                filterAllFalse = true;

                // ~/ Filter by TAGS
                if (filter != null && filter.bTags)
                {
                    string tag = rssItem.Tags;
                    string[] words = null;
                    if (!string.IsNullOrEmpty(tag))
                        words = tag.Split(',');

                    if (words != null)
                    {
                        foreach (string s in words)
                        {
                            if (filter.tags != null && filter.tags.Contains(s.Trim()))
                                isTagFiltered = true;
                        }
                    }
                }

                // ~/ Filter by RATINGS
                if (filter != null && filter.bRating)
                {
                    string starRating = rssItem.Ratings;
                    if (!string.IsNullOrEmpty(starRating))
                    {
                        if (Convert.ToDouble(starRating) >= filter.rating)
                            isRatingFiltered = true;
                    }
                }

                // ~/ Filter by Size
                if (filter != null && filter.bSize)
                {
                    string str = string.Empty;
                    str = rssItem.Enclosure.Type;
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = str.ToString().ToLower();
                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Both video and audio types are size-checked here, so an audio enclosure
                        // is handled like a video.
                        if (str.Contains("video") || str.Contains("audio"))
                        {
                            if (filter.sizeType == AutoDownloadFilterBySizeOptions.Kb.ToString())
                            {
                                if (GetSizeInKB(rssItem.Enclosure.Length) <= filter.size)
                                    isVideoSizeFiltered = true;
                            }
                            else if (filter.sizeType == AutoDownloadFilterBySizeOptions.Mb.ToString())
                            {
                                if (GetSizeInMB(rssItem.Enclosure.Length) <= filter.size)
                                    isVideoSizeFiltered = true;
                            }
                            else if (filter.sizeType == AutoDownloadFilterBySizeOptions.Gb.ToString())
                            {
                                if (GetSizeInGB(rssItem.Enclosure.Length) <= filter.size)
                                    isVideoSizeFiltered = true;
                            }
                        }
                    }
                }

                // ~/ Filter by video count
                if (filter != null && filter.bCount)
                {
                    // The count is compared before this item is counted: with a limit of 1, the
                    // first video sees 0 and passes, and the second sees 1 and fails.
                    if (videoCount < filter.count)
                        isVideoCountFiltered = true;
                }

                // ~/ Filter by age
                if (filter != null && filter.bAge)
                {
                    DateTime videoDate = DateTime.Parse(rssItem.UpdloadDate);
                    DateTime todaysDate = DateTime.Now;
                    TimeSpan VideoAge = todaysDate - videoDate;

                    if (VideoAge.Days <= filter.age)
                        isVideoAgeFiltered = true;
                }

                // ~/ Filter by file extension
                string contentType = rssItem.Enclosure.Type;
                if (!string.IsNullOrEmpty(contentType))
                {
                    contentType = contentType.ToString().ToLower();
                }
                // Unlike the photo version, the counter moves only when the filter's type is
                // "Video" and the enclosure is video or audio.
                switch (filter.filetype)
                {
                    case "Video":
                        if (contentType.Contains("video") || contentType.Contains("audio"))
                        {
                            videoCount++;
                            isFiletypeFiltered = true;
                        }
                        break;
                    default:
                        break;
                }
                if (!isFiletypeFiltered)
                {
                    DBG.VERBOSE("Not support file extension: " + rssItem.Title);
                    autoDownload = false; // skip
                }

                // ~/ Filter Logic (Boolean Operators)
                bool filterResult = false; // temporary variable hold filter r result
                // Here size is counted among the enabled checks, so an OR filter that enables only
                // size can still reject an item.
                if (!filter.bRating && !filter.bTags && !filter.bCount && !filter.bSize && !filter.bAge)
                    filterAllFalse = false;

                if (filter.bLogic && filter.logic == "OR")
                {
                    if (filter.bRating)
                        if(isRatingFiltered)
                            filterResult = true;
                    if (filter.bTags)
                        if(isTagFiltered) 
                            filterResult = true;
                    if (filter.bSize)
                        if(isVideoSizeFiltered) 
                            filterResult = true;
                    if (filter.bCount)
                        if(isVideoCountFiltered) 
                            filterResult = true;
                    if (filter.bAge)
                        if(isVideoAgeFiltered) 
                            filterResult = true;
                    if (filterAllFalse && !filterResult)
                        autoDownload = false;
                }
                else if ((filter.bLogic && filter.logic == "AND"))
                {
                    if (filter.bRating)
                        if(!isRatingFiltered) 
                            autoDownload = false;
                    if (filter.bTags )
                        if(!isTagFiltered) 
                            autoDownload = false;
                    if (filter.bSize)
                        if(!isVideoSizeFiltered) 
                            autoDownload = false;
                    if (filter.bCount)
                        if(!isVideoCountFiltered) 
                            autoDownload = false;
                    if (filter.bAge)
                        if(!isVideoAgeFiltered) 
                            autoDownload = false;
                }
            }
            catch (Exception error)
            {
                DBG.VERBOSE(" RssFeedPoll::FilterAndDownloadV() " + error.ToString());
                autoDownload = false;
            }
            return autoDownload;
        }
		
		//
		// Polls the given rss2 feed and saves updated items to download queue
        //
		public void GetNewRssItems(string shareName, string downloadFolder, IManifest manifest, Hashtable filter, bool IsCommunityShare)
		{
			// 
			// Step 1 - Connect to RSS2 Feed and retrieve feed
			//

            // ~/Changes made - For retriving uploader info  (start)
            string serviceUrl = shareName;
            // The current user name is compared later with each item's uploader to pick the rule
            // for the user's own uploads.
            string user = ConfigManager.Instance.UserName;
            if (serviceUrl != null && !serviceUrl.StartsWith("http://") && !serviceUrl.StartsWith("https://"))
            {
                serviceUrl = "http://" + serviceUrl;
            }
            // ~/Changes made - For retriving uploader info  (end)

            PhotoFilter pFilter = ProcessPhotoFilterHT(ref filter);
            VideoFilter vFilter = ProcessVideoFilterHT(ref filter);
            // The counters start at zero on each poll. They are passed by ref so that every filter
            // call sees the running total for this poll.
            int photoCount = 0, videoCount = 0;
            DBG.VERBOSE(string.Format("RSSFeedPoll::GetNewRssItems - Retriving RSS Feed from: {0}", serviceUrl));

            // The result is used only in the summary log line at the end.
            ShareUtility.UserShareName su = ShareUtility.GetUserShareName(serviceUrl);

            try
            {

                RssFeed feed = RssReader.GetFeed(HttpConnect.UrlEncoding(serviceUrl));
                // Step 2 - Only proceed if no error messages are returned
                if (feed.ErrorMessage != null && !feed.ErrorMessage.Equals(""))
                {
                    // A non-empty error message means no items are examined, so nothing is added
                    // to the queue on this poll.
                    DBG.ERROR(string.Format("RSSFeedPoll::GetNewRssItems - Error Retrieving RSS Feed for {0}: {1}", serviceUrl, feed.ErrorMessage));
                }
                else
                {
                    // The try covers one item, so an exception on that item (a failed move, an
                    // unparsable date, a bad number) skips only that item and the loop goes on.
                    foreach (RssItem rss in feed.Items)
                    {
                        try
                        {
                            // Cleared for each item so a match from the previous item does not
                            // carry over.
                            mAlreadyExists = false;

                            //Check if file is in DataFolder and file path not with USER!!
                            //if there is a uploader in the feed, we want into do a GetLastMetadataUpdate from comShare rootFolder
                            //so i will create the rootFolderir that we should have so the getlast is accurate
                            string dataFolderPath = downloadFolder;
                            if (rss != null && rss.Uploader != null)
                            {
                                // Items that name an uploader are stored in a subfolder named
                                // after it. Items without an uploader use the download folder
                                // itself.
                                dataFolderPath = Path.Combine(downloadFolder, rss.Uploader);
                            }

                            // Path.Combine returns the second part unchanged when it is rooted,
                            // and ".." segments can climb out of the folder. Either case resolves
                            // outside downloadFolder, and the item is skipped.
                            if (!IsInsideFolder(downloadFolder, dataFolderPath))
                            {
                                DBG.ERROR(string.Format("RSSFeedPoll::GetNewRssItems - Uploader folder outside download folder, item skipped: {0}", rss.Uploader));
                                continue;
                            }

                            if (!Directory.Exists(dataFolderPath))
                            {
                                // CreateDirectory also creates any missing parent folders.
                                Directory.CreateDirectory(dataFolderPath);
                            }
                            // Titles arrive URL-encoded: "my%20photo.jpg" becomes "my photo.jpg",
                            // which is then used as the file name.
                            string rssTitle = HttpUtility.UrlDecode(rss.Title);
                            string dataFolderFilePath = Path.Combine(downloadFolder, rssTitle);
                            string userFolderFilePath = Path.Combine(dataFolderPath, rssTitle);
                            // Both candidate paths are checked, because a title holding ".." or a
                            // rooted path could otherwise reach outside either folder.
                            if (!IsInsideFolder(downloadFolder, dataFolderFilePath) || !IsInsideFolder(dataFolderPath, userFolderFilePath))
                            {
                                DBG.ERROR(string.Format("RSSFeedPoll::GetNewRssItems - Item path outside download folder, item skipped: {0}", rss.Title));
                                continue;
                            }
                            // A file found directly in the download folder, rather than in the
                            // uploader subfolder, is moved there. Its manifest record is then
                            // rebuilt under the new location.
                            if (File.Exists(dataFolderFilePath))
                            {
                                //Move the file to User Folder and Delete it from data folder.
                                DBG.INFO(string.Format("MoveFile - {0} to {1}", dataFolderFilePath, userFolderFilePath));
                                // File.Move throws when the destination already exists. Under the
                                // per-item catch, that skips this item.
                                File.Move(dataFolderFilePath, userFolderFilePath); // Move to user folder.
                                // The source is deleted only if both paths still exist after the
                                // move.
                                if (File.Exists(userFolderFilePath) && File.Exists(dataFolderFilePath))
                                {
                                    File.Delete(dataFolderFilePath); //Delete from data Folder
                                }

                                if (manifest.InstanceExists(HttpUtility.UrlDecode(rss.Title)))
                                {
                                    DBG.INFO(string.Format("Remove from manifest: {0}", rssTitle));
                                    // The entry is found by decoded title but removed by its old
                                    // full path in the download folder.
                                    manifest.RemoveFile(dataFolderFilePath);
                                }
                                //Add File to manifest from user Folder.
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(userFolderFilePath);
                                string fullPath = fileInfo.FullName;
                                System.IO.FileAttributes fileAttributes = fileInfo.Attributes;
                                DateTime fileCreationTime = fileInfo.CreationTimeUtc;
                                DateTime lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                                long length = fileInfo.Length;
                                // The new entry takes its attributes, UTC times and length from
                                // the moved file on disk.
                                FileInstance fi = new FileInstance(fullPath, null, fileAttributes, fileCreationTime, lastWriteTimeUtc, length, 0);
                                fi.Name = Path.GetFileName(fi.Name); // Remove extra '\' from the end.
                                DBG.INFO(string.Format("Update manifest: {0}", rss.Title));
                                // The entry is filed under the uploader folder so later lookups by
                                // that folder find it.
                                manifest.AddFileInstance(dataFolderPath, fi);

                                // Convert.ToInt64 turns a null MediaUpdateTime into 0. A
                                // non-numeric value throws, and the per-item catch skips the rest
                                // of this item.
                                manifest.UpdateFileMetadata(userFolderFilePath, Convert.ToInt64(rss.MediaUpdateTime), rss.Uploader);
                            }

                            // download file only if passes filtering 
                            if (pFilter == null || vFilter == null ||
                                (((!pFilter.bTags && !pFilter.bRating && !pFilter.bSize) || !IsImageItem(rss) ||
                                FilterAndDownloadPhoto(rss, ref pFilter, ref photoCount)) &&
                                ((!vFilter.bTags && !vFilter.bRating && !vFilter.bSize) || IsImageItem(rss) ||
                                FilterAndDownloadVideo(rss, ref vFilter, ref videoCount))))
                            {
                                // Reached when either filter is null (an empty table or a setting
                                // that failed to convert), or when both filter checks pass. A
                                // kind's check runs only when its tags, rating or size flag is on
                                // and the item is of that kind (image for photo, other for video),
                                // so count, age and type alone never filter. photoCount and
                                // videoCount advance only when their check runs.
                                if (IsCommunityShare && manifest.InstanceExists(HttpUtility.UrlDecode(rss.Title)))
                                {
                                    // On a community share, any title already in the manifest is
                                    // flagged and not queued, without comparing dates.
                                    mAlreadyExists = true;
                                }
                                else
                                {
                                    // For the user's own uploads, the manifest is searched under
                                    // the decoded title and also under the title with spaces
                                    // written as "%20". For example, both "my photo.jpg" and
                                    // "my%20photo.jpg" are tried, and a hit under either name
                                    // stops the download.
                                    if (!string.IsNullOrEmpty(rss.Uploader) && rss.Uploader == user )
                                    {
                                        string s1ToCheck = HttpUtility.UrlDecode(rss.Title);
                                        string s2ToCheck = HttpUtility.UrlDecode(rss.Title);
                                        s2ToCheck = s2ToCheck.Replace(" ", "%20");
                                        if (!manifest.InstanceExists(s1ToCheck) && !manifest.InstanceExists(s2ToCheck))
                                        {
                                            mRSSItemsToDownload.Enqueue(rss);
                                            
                                        }
                                        else
                                        {
                                            mAlreadyExists = true;
                                        }
                                    }
                                    else
                                    {
                                        //Date Check
                                        string str = rss.Pubdate;
                                        // The current time is only a starting value and is
                                        // replaced whenever the manifest holds a date for the
                                        // title.
                                        DateTime dt = System.DateTime.Now;

                                        long manifestmodifiedDate = manifest.GetFileModifiedDate(HttpUtility.UrlDecode(rss.Title));
                                        // The manifest returns -1 when it has no modified date for
                                        // the title, and this comparison is then skipped.
                                        if (manifestmodifiedDate != -1)
                                        {
                                            int timediff = 0;

                                            // "02 Apr 2008 22:53:48 GMT"
                                            string[] timeZone = str.Split(' ');
                                            // With six space-separated tokens, the sixth is read
                                            // as the zone, and trailing zeros are trimmed before
                                            // parsing. "+0200" becomes "+02", which gives 2 hours.
                                            // "GMT" fails to parse and leaves 0.
                                            if (timeZone.Length == 6)
                                            {
                                                string zone = str.Split(' ')[5];
                                                int.TryParse((zone.TrimEnd('0')), out timediff);
                                            }
                                            // The manifest value is read as a Windows file time in
                                            // UTC and shifted by the zone hours taken from the
                                            // feed.
                                            dt = System.DateTime.FromFileTimeUtc(manifestmodifiedDate).AddHours(timediff);
                                            
                                            // Both times are formatted to whole seconds before
                                            // comparing, so differences under a second do not
                                            // count.
                                            if (Convert.ToDateTime(rss.Pubdate).ToString("dd:MM:yyyy hh:mm:ss") == dt.ToString("dd:MM:yyyy hh:mm:ss"))
                                            {
                                                mAlreadyExists = true;
                                            }
                                        }
                                        // A media update time of "0" or empty means the feed gives
                                        // none. Otherwise, a value equal to the manifest's last
                                        // metadata update marks the item as already present.
                                        if (!string.IsNullOrEmpty(rss.MediaUpdateTime) && rss.MediaUpdateTime != "0")
                                        {
                                            string fileFullPath = userFolderFilePath;
                                            long fileMetadata = manifest.GetLastMetadataUpdate(fileFullPath);
                                            if (Convert.ToInt64(rss.MediaUpdateTime) == fileMetadata)
                                            {
                                                mAlreadyExists = true;
                                            }
                                        }


                                        // Determine if rss is in the manifest matching title and upload date 
                                        if (!mAlreadyExists && manifest.InstanceExists(HttpUtility.UrlDecode(rss.Title), Convert.ToDateTime(rss.Pubdate)))
                                        {
                                            mAlreadyExists = true;
                                        }

                                        // ~/ Check version for files in Community Shares
                                        if (!mAlreadyExists && rss.Enclosure.Length > 0 && ShareUtility.IsFileExist(Path.Combine(dataFolderPath, HttpUtility.UrlDecode(rss.Title)), Convert.ToDateTime(rss.Pubdate)) && rss.MediaUpdateTime == "0")
                                        {
                                            // This applies only when the feed gives no media
                                            // update time. It needs a non-empty enclosure and a
                                            // file that ShareUtility reports present for this path
                                            // and publish date.
                                            mAlreadyExists = true;
                                        }

                                        if (!mAlreadyExists )
                                        {
                                            // Only items that every existence check above left
                                            // unflagged are queued here.
                                            DBG.VERBOSE(string.Format("RSSFeedPoll::GetNewRssItems - Adding {0} to download queue", rss.Xml));
                                            mRSSItemsToDownload.Enqueue(rss);

                                        }
                                        else if (rss.MediaUpdateTime != "0")
                                        {
                                            // An item flagged as existing is still queued when its
                                            // feed media time is newer than the manifest's. With a
                                            // manifest value of 100 and a feed value of 150, it is
                                            // queued again.
                                            string fileFullPath = Path.Combine(dataFolderPath, HttpUtility.UrlDecode(rss.Title));
                                            long fileMetadata = manifest.GetLastMetadataUpdate(fileFullPath);
                                            if (fileMetadata < Convert.ToInt64(rss.MediaUpdateTime))
                                            {
                                                mRSSItemsToDownload.Enqueue(rss);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure on one item is logged at verbose level only, and the
                            // loop moves on to the next item.
                            DBG.VERBOSE(" RssFeedPoll::GetNewRssItems() " + ex.ToString());
                        }
                    }
                }
            }
            catch (FormatException fformat)
            {
                // The per-item catch handles format errors raised inside the loop. Only those from
                // the feed fetch or its checks reach here, and they are logged and rethrown to the
                // caller.
                DBG.VERBOSE(" RssFeedPoll::GetNewRssItems() " + fformat.ToString());
                throw fformat;
            }
            catch (Exception e)
            {
                // Other errors from fetching the feed are logged and swallowed. The queue keeps
                // whatever was added before the failure.
                DBG.VERBOSE(" RssFeedPoll::GetNewRssItems() " + e.ToString());
            }

            // The logged count is the whole queue, which also includes items left over from
            // earlier polls.
            DBG.VERBOSE(String.Format("%%%%%%%%%%%%%%%%=> [{0}] Number of new files fetched : {1}", su.ShareName, mRSSItemsToDownload.Count.ToString()));
		}
		
		//
		// Returns the next unprocessed item from the feed
		//
		public RssItem GetNextRssItem()
		{
			// Queue.Dequeue throws InvalidOperationException when the queue is empty, so callers
			// check HasItemsRemaining first.
			return(RssItem)mRSSItemsToDownload.Dequeue();
		}
		
		//
		// Do we have RSS items remaining?
		//
		public bool HasItemsRemaining()
		{
			// True while at least one queued item has not yet been taken by GetNextRssItem.
			return (mRSSItemsToDownload.Count > 0);
		}
	}
}
