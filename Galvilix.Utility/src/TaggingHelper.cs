namespace Galvilix.Utility
{
    using System;
    using System.Collections;
    using System.Web;
    using System.IO;
    
	using Galvilix.Util;


    /// <summary>
    /// This class contains helper functions for tagging.
    /// </summary>
    public class TaggingHelper
    {
        /// <summary>
        /// Tokenized the given tag by ',' and ';'. Ignore the token inside double quote.
        /// </summary>
        /// <param name="tag"></param>
        public static string[] ParseTags(string tag)
        {
            // Always returns an array, never null; an empty or null input gives a zero-length
            // array. Example: "a, \"b,c\"; d" gives "a", "b,c" and "d".
            ArrayList result = new ArrayList();

            if (string.IsNullOrEmpty(tag))
                return (string[])result.ToArray(typeof(string));;

            try
            {
                string accumulatedTag = "";
                bool insideQuote = false;

                // The input is trimmed once up front, so leading and trailing blanks never reach
                // the first or last token.
                char[] charArray = tag.Trim().ToCharArray();

                for (int i = 0; i < charArray.Length; i++)
                {
                    // if this is not inside a double quote               
                    if (!insideQuote)
                    {
                        // if the character is ',' or ';'
                        if (charArray[i] == ';' || charArray[i] == ',')
                        {
                            // if there is something accumulated
                            if (!accumulatedTag.Trim().Equals(string.Empty))
                            {
                                result.Add(accumulatedTag.Trim());
                            }
                    
                            // clean up the accumulated tag
                            accumulatedTag = "";

                            // skip this character
                            continue;
                        }
                    }

                    // if we are inside a double quote, and encounter the last dobule quote
                    if (insideQuote && charArray[i] == '\"')
                    {
                        insideQuote = false;
                    }
                    else if (charArray[i] == '\"')
                    {
                        insideQuote = true;
                    }
                    else
                    {
                        // Appending one character at a time builds a new string each step, so cost
                        // grows with the square of the tag length.
                        accumulatedTag = accumulatedTag + charArray[i];
                    }
                }

                // The trailing token is tested untrimmed here, so whitespace alone still adds an
                // entry that becomes an empty string after the trim.
                if (!accumulatedTag.Equals(""))
                {
                    result.Add(accumulatedTag.Trim());
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and whatever tokens were collected so far are still
                // returned.
                DBG.ERROR("ParseTags - " + e.ToString());
            }
            
            return (string[])result.ToArray(typeof(string));
        }


        /// <summary>
        /// Check if a picture contain a tag.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <param name="tag">tag of interest.</param>
        /// <returns>Return true if the file contain the tag.</returns>
        public static bool FileContainsTag(string path, string tag)
        {
            // Every file probe first goes through the shared back-off check, so callers scanning
            // many files may be slowed by it.
            BackedOff.Instance.BackOffNeeded();

            try
            {
                // get the image
                string extension = System.IO.Path.GetExtension(path);

                // Check extension first to decide which way to retrieve tag information
                switch (TaggingDBExtensionHelper.GetFileType(extension.ToLower()))
                {
                    // Files whose type carries no readable tag info are still recorded in the file
                    // cache, so later lookups treat them as cached.
                    case FileAppType.MP3:
                    case FileAppType.WM:
                    case FileAppType.UNAVAILABLE:
						TaggingFileCache.Instance.AddFile(path, 0);
                        DBG.VERBOSE("Tag info not available for " + path);
                        return false;

                    case FileAppType.IMAGE:
						OSVersion.GetOSVersion();
                        DBG.VERBOSE("Retrieving JPEG tag info for " + path);
                        ImageTaggingInfo iti = new ImageTaggingInfo(path);
                        // The file is registered in the cache before its tags are read, so cache
                        // state shows an attempt even when reading finds nothing.
                        TaggingFileCache.Instance.AddFile(path, 0);
                        if (iti.HasTagInformation)
                        {
                            // The tag is lowered here because the comparison further down lowers
                            // only the file's keywords, not the searched value.
                            if (FileContainsTag(path, tag.ToLower(), iti))
                            {
                                return true;
                            }
                        }
						// This second registration also covers the case where tag info exists but
						// the tag is absent.
						TaggingFileCache.Instance.AddFile(path, 0);
						break;
                }

            }
            catch (Exception e)
            {
                // Read errors are logged and reported as "tag not present" rather than passed to
                // the caller.
                DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString());
            }

            return false;
        }


        /// <summary>
        /// Check if a picture has a rating of at least the given value.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <param name="baseRating">minimum rating.</param>
        /// <returns>Return true if the file rating qualifies.</returns>
        public static bool FileRatingQualify(string path, int baseRating)
        {
            BackedOff.Instance.BackOffNeeded();

            try
            {
                // get the image
                string extension = System.IO.Path.GetExtension(path);

                // Check extension first to decide which way to retrieve tag information
                switch (TaggingDBExtensionHelper.GetFileType(extension.ToLower()))
                {
                    // Unlike the tag checks, WM files fall through to the final false here without
                    // hitting the first case, and MP3 or unavailable files are not added to the
                    // cache.
                    case FileAppType.MP3:
                    case FileAppType.UNAVAILABLE:
                        break;
                    case FileAppType.IMAGE:
                        DBG.VERBOSE("Retrieving JPEG tag info for " + path);
                        ImageTaggingInfo iti = new ImageTaggingInfo(path);
                        TaggingFileCache.Instance.AddFile(path, 0);
                        // Only the qualifying rating is written to the cache; a rating below the
                        // minimum leaves no rating entry.
                        if (iti.HasTagInformation && iti.Rating >= baseRating)
                        {
                            TaggingFileCache.Instance.AddTagInfo(path, "Rating", iti.Rating.ToString(), 0);
                            return true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString());
            }

            return false;
        }


        /// <summary>
        /// Check if a picture contain a any in the tag list.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <param name="tag">tag array of interest.</param>
        /// <returns>Return true if the file contain the tag.</returns>
        public static bool FileContainsTag(string path, string[] tags)
        {
            BackedOff.Instance.BackOffNeeded();

            try
            {
                // get the image
                string extension = System.IO.Path.GetExtension(path);

                // Check extension first to decide which way to retrieve tag information
                switch (TaggingDBExtensionHelper.GetFileType(extension.ToLower()))
                {
                    case FileAppType.MP3:
                    case FileAppType.WM:
                    case FileAppType.UNAVAILABLE:
                        DBG.VERBOSE("Tag info not available for " + path);
                        return false;

                    case FileAppType.IMAGE:
                        OSVersion.GetOSVersion();
                        DBG.VERBOSE("Retrieving JPEG tag info for " + path);
                        // The file is read once and that one result is reused for every tag in the
                        // list, and nothing is added to the cache in this overload.
                        ImageTaggingInfo iti = new ImageTaggingInfo(path);
                        if (iti.HasTagInformation)
                        {
                            foreach (string tag in tags)
                            {
                                if (FileContainsTag(path, tag.ToLower(), iti))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString());
            }

            return false;
        }


        /// <summary>
        /// Check if a picutre contain a given keyword tag.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <param name="tag">keyword or tag.</param>
        /// <returns>Return true if the image contain the given keyword.</returns>
        public static bool FileContainsTag(string path, string tag, ImageTaggingInfo iti)
        {
            // Trimming only the search value matters because each keyword is trimmed separately in
            // the comparison.
            tag = tag.Trim();

			string[] tags;
			try
			{
				// All keywords found in the file are pushed into the cache before matching, so the
				// cache fills even when the tag is not found.
				tags = ParseTags(iti.Keywords);
				foreach (string t in tags)
				{
					TaggingFileCache.Instance.AddTagInfo(path, "Keywords", t, 0);
				}
				// This is a substring test, so searching "cat" also matches a keyword
				// "concatenate".
				if (CompareTags(tag, iti.Keywords, "Keywords"))
					return true;
			}
			catch (Exception e)
			{
				DBG.ERROR("Couldn't retrieve tags for " + path + " : " + e.ToString());
			}

			return false;
        }


        /// <summary>
        /// Retrieve the image file tags.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <returns>Return the image tags.</returns>
        public static Hashtable GetImageFileTags(string path)
        {
            // Only non-empty values are stored, so a missing key means the field was empty, null,
            // or the file had no tag info.
            Hashtable tags = new Hashtable();

            BackedOff.Instance.BackOffNeeded();

            try
            {
                // get the image
                string extension = System.IO.Path.GetExtension(path);

                // Check extension first to decide which way to retrieve tag information
                FileAppType appType = TaggingDBExtensionHelper.GetFileType(extension.ToLower());
                if (appType == FileAppType.IMAGE)
                {
                    OSVersion.GetOSVersion();
                    ImageTaggingInfo iti = new ImageTaggingInfo(path);
                    if (iti.HasTagInformation)
                    {
                        if (iti.Author != null && !iti.Author.Equals(""))
                        {
                            tags["Author"] = iti.Author;
                        }
                        if (iti.Keywords != null && !iti.Keywords.Equals(""))
                        {
                            tags["Keywords"] = iti.Keywords;
                        }
                        // A rating of zero or below is treated as no rating and left out.
                        if (iti.Rating > 0)
                        {
                            tags["Rating"] = iti.Rating.ToString();
                        }
                        if (iti.Subject != null && !iti.Subject.Equals(""))
                        {
                            tags["Subject"] = iti.Subject;
                        }
                        if (iti.Title != null && !iti.Title.Equals(""))
                        {
                            tags["Title"] = iti.Title;
                        }
                        if (iti.Comments != null && !iti.Comments.Equals(""))
                        {
                            tags["Comments"] = iti.Comments;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString());
            }

            return tags;
        }



        /// <summary>
        /// Retrieve the image file tags.
        /// </summary>
        /// <param name="path">image path.</param>
        /// <returns>Return the image .</returns>
        public static string[] GetKeywordTags(string path)
        {
            BackedOff.Instance.BackOffNeeded();

            try
            {
                // get the image
                string extension = System.IO.Path.GetExtension(path);

                // Check extension first to decide which way to retrieve tag information
                switch (TaggingDBExtensionHelper.GetFileType(extension.ToLower()))
                {
                    case FileAppType.MP3:
                    case FileAppType.WM:
                    case FileAppType.UNAVAILABLE:
                        DBG.VERBOSE("Tag info not available for " + path);
                        break;

                    case FileAppType.IMAGE:
                        OSVersion.GetOSVersion();
                        DBG.VERBOSE("Retrieving Vista JPEG tag info for " + path);
                        ImageTaggingInfo iti = new ImageTaggingInfo(path);
                        // A file with no keywords returns an empty array and skips the cache
                        // updates, so its rating and comments are not cached here either.
                        if (iti.Keywords != null && !iti.Keywords.Equals(""))
                        {
                            // Keywords, rating and comments are cached together only when keywords
                            // exist.
                            string[] tags = ParseTags(iti.Keywords);
                            foreach (string t in tags)
                            {
                                TaggingFileCache.Instance.AddTagInfo(path, "Keywords", t, 0);
                            }
                            TaggingFileCache.Instance.SetRatingInfo(path, iti.Rating);
                            TaggingFileCache.Instance.SetCommentInfo(path, iti.Comments);
                            return tags;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString());
            }

            return (new string[0]);
        }


        /// <summary>
        /// Helper function for locating tags
        /// </summary>
        private static bool CompareTags(string tagValue, string baseTag, string tagType)
        {
            try
            {
                if (baseTag != null)
                {
                    string[] baseTags = ParseTags(baseTag);
                    foreach (string tag in baseTags)
                    {
                        // Substring match, not equality: any tag containing the value counts as a
                        // hit.
                        if (tag.Trim().ToLower().Contains(tagValue))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(tagType + " tag type not available: " + e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Helper function for locating tags
        /// </summary>
        private static bool CompareTags(string tagValue, string[] tags, string tagType)
        {
            try
            {
                if (tags != null)
                {
                    foreach (string tag in tags)
                    {
                        if (tag.Trim().ToLower().Contains(tagValue))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(tagType + " tag type not available: " + e.ToString());
            }
            return false;
        }


        /// <summary>
        /// Find the 'My pictures' and 'My documents' paths.
        /// </summary>
        public static string[] GetDefaultFolders()
        {
            // Order is pictures first, then documents; callers indexing into the array rely on
            // that order.
            string[] folders = { Environment.GetFolderPath(
                       Environment.SpecialFolder.MyPictures),
                                  Environment.GetFolderPath(
                       Environment.SpecialFolder.Personal)};

            return folders;
        }


        /// <summary>
        /// Find the 'My pictures' and 'My videos' paths.
        /// </summary>
        public static string[] GetAutoShareDefaultFolders()
        {
            string[] folders = { Environment.GetFolderPath(
                       Environment.SpecialFolder.MyPictures),
                                  SpecialPaths.GetSpecialPath("[MyVideos]")};

            return folders;
        }


        /// <summary>
        /// Find the 'My pictures' path.
        /// </summary>
        public static string[] GetImageFolders()
        {
            string[] folders = { Environment.GetFolderPath(
                       Environment.SpecialFolder.MyPictures) };

            return folders;
        }


        /// <summary>
        /// Check if a path contain a path in a specified folder list.
        /// </summary>
        public static bool PathInList(string path, ArrayList pathList) 
        {
            // Case-insensitive substring test, so a folder of "C:\\Pic" also matches a path under
            // "C:\\Pictures".
            foreach (string folder in pathList) 
            {
                if (path.ToLower().Contains(folder.ToLower()))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Specify whether the database contain a specific tag
        /// for this file
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="tag">file tag</param>
        /// <param name="tagType"></param>
        /// <returns></returns>
        public static bool FileTagExistence(string filePath, string tag, string tagType) 
        {
            // Lookup order is cache, then the file itself, then the database; the first hit
            // returns true.
            if (TaggingFileCache.Instance.FileIsCached(filePath)) 
            {
                if (TaggingFileCache.Instance.FileContainsTag(filePath, tagType, tag))
                {
                    return true;
                }
                // The file is only re-read when its cache entry came from the database and not
                // from the file, so a file already read into the cache is not read again.
                if (TaggingFileCache.Instance.CachedFromDatabase(filePath) && !TaggingFileCache.Instance.CachedFromFile(filePath))
                {
                    try
                    {
                        // This call registers the file in the cache as a side effect, which
                        // changes which branch later lookups take.
                        if (FileContainsTag(filePath, tag))
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.VERBOSE("Couldn't retrieve tagging information:" + e.ToString());
                    }
                    // The database is consulted even when reading the file threw, so an unreadable
                    // file can still match by its stored tags.
                    if (TaggingDB.Instance.TaggedFileExists(tag, tagType, filePath)) {
                        return true;
                    }
                }
            } 
            else 
            {
                try
                {
                    // An uncached file is read directly before the database is tried.
                    if (FileContainsTag(filePath, tag))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    DBG.VERBOSE("Couldn't retrieve tagging information:" + e.ToString());
                }
                if (TaggingDB.Instance.TaggedFileExists(tag, tagType, filePath))
                {
                    return true;
                }
            }
            return false;
        }
    

        /// <summary>
        /// Specify whether the database contain a specific tag
        /// for this file
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="tags">file tags</param>
        /// <param name="tagType"></param>
        /// <returns></returns>
        /// <summary>
        /// For each tag, whether the file carries it (tag to true or false).
        /// </summary>
        public static Hashtable FileMultipleTagExistence(string filePath, ArrayList tags, string tagType)
        {
            Hashtable existence = new Hashtable();
            foreach (string tag in tags)
            {
                existence[tag] = FileTagExistence(filePath, tag, tagType);
            }
            return existence;
        }

        public static bool FileTagExistence(string filePath, ArrayList tags, string tagType) 
        {
            // All tags are checked against the cache before any file read, so a cache hit on a
            // later tag avoids touching the file.
            if (TaggingFileCache.Instance.FileIsCached(filePath)) 
            {
                foreach (string tag in tags)
                {
                    if (TaggingFileCache.Instance.FileContainsTag(filePath, tagType, tag))
                        return true;
                }

                if (TaggingFileCache.Instance.CachedFromDatabase(filePath) && !TaggingFileCache.Instance.CachedFromFile(filePath))
                {
                    // Each tag is checked against the file and then the database in turn, so the
                    // file may be read once per tag.
                    foreach (string tag in tags)
                    {
                        try
                        {
                            if (FileContainsTag(filePath, tag))
                            {
                                return true;
                            }
                        }
                        catch (Exception e)
                        {
                            DBG.VERBOSE("Couldn't retrieve tagging information:" + e.ToString());
                        }
                        if (TaggingDB.Instance.TaggedFileExists(tag, tagType, filePath))
                            return true;
                    }
                }
            } 
            else 
            {
                foreach (string tag in tags)
                {
                    try
                    {
                        if (FileContainsTag(filePath, tag))
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.VERBOSE("Couldn't retrieve tagging information:" + e.ToString());
                    }
                    if (TaggingDB.Instance.TaggedFileExists(tag, tagType, filePath))
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Specify whether the file cache or the file itself contains
        /// any of the given tags
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="tags">file tags</param>
        /// <param name="tagType"></param>
        /// <returns></returns>
        public static bool TagFileCacheExistence(string filePath, ArrayList tags, string tagType) 
        {
            if (TaggingFileCache.Instance.FileIsCached(filePath)) 
            {
                foreach (string tag in tags)
                {
                    if (TaggingFileCache.Instance.FileContainsTag(filePath, tagType, tag))
                        return true;
                }
                // A cached file is still re-read for every tag when the cache has no hit, whatever
                // the cache entry came from.
                foreach (string tag in tags)
                {
                    if (FileContainsTag(filePath, tag))
                        return true;
                }
            }
            else
            {
                foreach (string tag in tags)
                {
                    if (FileContainsTag(filePath, tag))
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Specify whether the database contain a rating greater than minimum for
        /// this file
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="baseRating">minimum rating</param>
        /// <returns></returns>
        public static bool FileCacheRatingQualify(string filePath, int baseRating) 
        {
            // A cached rating at or above the minimum returns at once; a lower one falls back to
            // reading the file, since the cached value may be missing or stale.
            int rating = 0;
            if (TaggingFileCache.Instance.FileIsCached(filePath)) 
            {
                rating = TaggingFileCache.Instance.GetFileRating(filePath);
                // An uncached file reports zero here only as a starting value; with a minimum of
                // zero or less any cached file qualifies.
                if (rating >= baseRating) 
                {
                    return true;
                } 
                else if (FileRatingQualify(filePath, baseRating)) 
                {
                    return true;
                }
            }
            else if (FileRatingQualify(filePath, baseRating))  
            {
                return true;
            }

            return false;
        }
    }
}
