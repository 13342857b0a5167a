/*
 * Counts the files and bytes in directories, grouped by extension, and caches the counts for each
 * directory path. FSTally2 keeps a table that maps each path to an FSTally2Node. Each public query
 * first calls Tally on the path without recursion, then reads the node's totals or its entries for
 * each extension, holding a lock on that table. A node recounts its folder only when the folder's
 * write time is later than its last count, or when the tag or rating filter has changed. When a
 * tally throws, the error is logged and the path is left with a null entry, which later queries
 * return as no result.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
    public class FSTally2
    {
        /// <summary>
        /// Keys compare case-insensitively, so "C:\Docs" and "c:\docs" share a node. A null value
        /// marks a path whose tally threw; DoTally never replaces it, so that path gives no result
        /// from then on. The table also serves as the lock for these lookups.
        /// </summary>
        private Hashtable mDirectories;
        private IBlacklist mBlacklist;        
        /// <summary>
        /// Stays null unless the product is "Backup" and Outlook is installed. While it is null,
        /// the check in Tally never skips a blacklisted path.
        /// </summary>
        private string mOutlookPath;

        /// <summary>
        /// Each node receives the blacklist when it is created. Setting this later reaches only
        /// nodes created after that.
        /// </summary>
        public IBlacklist Blacklist
        {
            get { return mBlacklist; }
            set { mBlacklist = value; }
        }

        /// <summary>
        /// As the engine's scanner builds it; the flag is not used.
        /// </summary>
        public FSTally2(bool unused) : this()
        {
        }

        /// <summary>
        /// Only an ArgumentException from the path lookup is caught and logged, which leaves
        /// mOutlookPath null; other exceptions propagate.
        /// </summary>
        public FSTally2()
        {            
            try
            {
                if( ConfigManager.Instance.ProductType == "Backup" &&
                    OLUtility.IsOutlookInstalled() )
                {
                    mOutlookPath = SpecialPaths.GetSpecialPath("[OutlookFolder]").ToLower();
                }
            }
            catch(ArgumentException e)
            {
                DBG.WARNING(e.ToString());
            }          
            mDirectories = CollectionsUtil.CreateCaseInsensitiveHashtable();
        }

        /// <summary>
        /// Returns null when no node exists for the path, which happens after a blacklist skip or a
        /// failed tally. When extensions are given, an extension that has no counted files adds
        /// nothing, so the result can hold zeros rather than null.
        /// </summary>
        public FSTally2Info GetTallyInfo(string path, string[] extensions, bool countall)
        {
            FSTally2Info tally = null;

            Tally(path, countall, null, 0, false);
            lock(mDirectories)
            {
                FSTally2Node node = (FSTally2Node)mDirectories[path];
                if( node != null )
                {
                    if( extensions == null || extensions.Length == 0 )
                    {
                        tally = node.GetTally();
                    }
                    else
                    {
                        tally = new FSTally2Info();
                        foreach( string ext in extensions )
                        {
                            // Only leading asterisks are removed. "*.JPG" becomes ".JPG", which
                            // matches ".jpg" in the node's case-insensitive table, and "*" becomes
                            // "", the key for files without an extension.
                            char[] trimsyms = { '*' };
                            string cleanext = ext.TrimStart(trimsyms);
                            FSTally2Info ftinfo = node.GetTally(cleanext);
                            if( ftinfo != null )
                            {
                                tally.Add(ftinfo.TotalFiles, ftinfo.TotalBytes);
                            }
                        }
                    }
                }
            }
            return tally;
        }

        /// <summary>
        /// Same counting as GetTallyInfo, but also hands back the node's table of counts for each
        /// extension together with the total.
        /// </summary>
        public FSTally2Collection GetTallyInfoCollection(string path, string[] extensions, bool countall)
        {
            FSTally2Collection ftc = new FSTally2Collection();
            Tally(path, countall, null, 0, false);
            FSTally2Node node;
            lock(mDirectories)
            {
                node = (FSTally2Node)mDirectories[path];
                if( node != null )
                {
                    ftc.TallyInformation = node.FSTallyInfoCollection;
                }
                // Returns the collection with neither a total nor a table set.
                if( node == null )
                {
                    return ftc;
                }
                if( extensions == null || extensions.Length == 0 )
                {
                    ftc.Total = node.GetTally();
                }
                else
                {
                    FSTally2Info tally = new FSTally2Info();
                    foreach( string ext in extensions )
                    {
                        char[] trimsyms = { '*' };
                        string cleanext = ext.TrimStart(trimsyms);
                        FSTally2Info ftinfo = node.GetTally(cleanext);
                        if( ftinfo != null )
                        {
                            // Each requested extension that has counts is written back under its
                            // trimmed key, still inside the lock on mDirectories.
                            ftc.TallyInformation[cleanext] = ftinfo;
                            tally.Add(ftinfo.TotalFiles, ftinfo.TotalBytes);
                        }
                    }
                    ftc.Total = tally;
                }                
            }
            return ftc;
        }

        /// <summary>
        /// Tag and rating filter which files are counted. A node recounts whenever the tag or
        /// rating differs from its previous count, so calls that alternate between filters recount
        /// every time.
        /// </summary>
        public FSTally2Info GetTallyInfo(string path, string[] extensions, bool countall, string tag, int rating)
        {
            FSTally2Info tally = null;

            Tally(path, countall, tag, rating, false);
            lock(mDirectories)
            {
                FSTally2Node node = (FSTally2Node)mDirectories[path];
                if( node != null )
                {
                    if( extensions == null || extensions.Length == 0 )
                    {
                        tally = node.GetTally();
                    }
                    else
                    {
                        tally = new FSTally2Info();
                        foreach( string ext in extensions )
                        {
                            char[] trimsyms = { '*' };
                            string cleanext = ext.TrimStart(trimsyms);
                            FSTally2Info ftinfo = node.GetTally(cleanext);
                            if( ftinfo != null )
                            {
                                tally.Add(ftinfo.TotalFiles, ftinfo.TotalBytes);
                            }
                        }
                    }
                }
            }
            return tally;
        }

        /// <summary>
        /// Filtered version of GetTallyInfoCollection; an empty extension list gives the node's
        /// overall total.
        /// </summary>
        public FSTally2Collection GetTallyInfoCollection(string path, string[] extensions, bool countall, string tag, int rating)
        {
            FSTally2Collection ftc = new FSTally2Collection();
            Tally(path, countall, tag, rating, false);
            FSTally2Node node;
            lock(mDirectories)
            {
                node = (FSTally2Node)mDirectories[path];
                if( node != null )
                {
                    ftc.TallyInformation = node.FSTallyInfoCollection;
                }
                if( node == null )
                {
                    return ftc;
                }
                if( extensions == null || extensions.Length == 0 )
                {
                    ftc.Total = node.GetTally();
                }
                else
                {
                    FSTally2Info tally = new FSTally2Info();
                    foreach( string ext in extensions )
                    {
                        char[] trimsyms = { '*' };
                        string cleanext = ext.TrimStart(trimsyms);
                        FSTally2Info ftinfo = node.GetTally(cleanext);
                        if( ftinfo != null )
                        {
                            ftc.TallyInformation[cleanext] = ftinfo;
                            tally.Add(ftinfo.TotalFiles, ftinfo.TotalBytes);
                        }
                    }
                    ftc.Total = tally;
                }                
            }
            return ftc;
        }

        /// <summary>
        /// Children receive the same tag but a rating of 0, so only the top folder applies the
        /// rating filter. Each recursive call catches its own exception, so a failing child leaves
        /// a null entry for itself while its siblings are still counted.
        /// </summary>
        public void Tally(string path, bool countall, string tag, int rating, bool recursive)
        {
            try
            {
                // A blacklisted path is skipped only when the Outlook folder is known and does not
                // contain the path as a substring. With an Outlook folder of "c:\data\outlook", a
                // blacklisted "c:\data" is still counted, but a blacklisted "d:\temp" is skipped.
                if( mBlacklist != null &&
                    mBlacklist.IsBlacklisted(path) == true &&
                    (mOutlookPath != null && mOutlookPath.IndexOf(path.ToLower()) == -1) )
                {
                    return;
                }
                DoTally(path, countall, tag, rating);
                if( recursive )
                {
                    string[] childdirs = Directory.GetDirectories(path);
                    foreach(string childdir in childdirs)
                    {
                        Tally(Path.Combine(path, childdir), countall, tag, 0, recursive);
                    }
                }
            }
            catch(Exception e)
            {
                DBG.VERBOSE("In Tally: " + e.ToString());
                lock(mDirectories)
                {
                    // Any failure, for example a missing folder, leaves null here, which the query
                    // methods treat as no result.
                    mDirectories[path] = null;
                }
            }
        }

        /// <summary>
        /// The node is found or created while holding the lock, then counted after the lock is
        /// released. The countall value from the first call stays with the node; later calls that
        /// pass a different countall reuse the first setting.
        /// </summary>
        private void DoTally(string path, bool countall, string tag, int rating)
        {                                                
            FSTally2Node node;
            lock(mDirectories)
            {
                if( mDirectories.ContainsKey(path) )
                {
                    node = (FSTally2Node)mDirectories[path];
                }
                else
                {
                    node = new FSTally2Node(path, countall, mBlacklist);
                    mDirectories[path] = node;
                }
            }

            // Null here means an earlier tally for this path failed.
            if( node != null )
            {
                node.Tally(tag, rating);
            }
        }
    }

    /// <summary>
    /// Holds one directory's cached counts: total files, total bytes and an FSTally2Info for each
    /// extension, plus the time, tag and rating of the last count, which decide whether to recount.
    /// </summary>
    public class FSTally2Node
    {                
        private string mPath;
        private bool mCountall;
        private Hashtable mFiles;
        private long mTotalBytes;
        private long mTotalFiles;
        private DateTime mLastTallied;
        private string mLastTag;
        private int mLastRating;
        private IBlacklist mBlacklist;

        /// <summary>
        /// The table that DoTally clears and refills on each recount.
        /// </summary>
        public Hashtable FSTallyInfoCollection
        {
            get { return mFiles; }
        }

        public long TotalBytes 
        { 
            get { return mTotalBytes; } 
        }

        public long TotalFiles 
        { 
            get { return mTotalFiles; } 
        }

        public IBlacklist Blacklist
        {
            set { mBlacklist = value; }
        }
        
        /// <summary>
        /// The path stays null, so Tally(tag, rating) does nothing until Tally(path, tag) sets one.
        /// </summary>
        public FSTally2Node()
        {
            mFiles = CollectionsUtil.CreateCaseInsensitiveHashtable();
        }

        public FSTally2Node(string path, bool countall, IBlacklist blacklist)
        {
            mFiles = CollectionsUtil.CreateCaseInsensitiveHashtable();            
            mBlacklist = blacklist;
            mPath = path;
            mCountall = countall;
        }

        /// <summary>
        /// Builds a new FSTally2Info from the running totals; before any count, both are zero.
        /// </summary>
        public FSTally2Info GetTally()
        {
            return new FSTally2Info(mTotalBytes, mTotalFiles);
        }

        /// <summary>
        /// Returns null when no file with that extension was counted.
        /// </summary>
        public FSTally2Info GetTally(string extension)
        {
            return (FSTally2Info)mFiles[extension];
        }

        /// <summary>
        /// Sets the path and counts with no rating filter.
        /// </summary>
        public void Tally(string path, string tag)
        {            
            mPath = path;
            Tally(tag, 0);
        }

        public void Tally(string tag, int rating)
        {
            if( mPath != null )
            {
                DoTally(mPath, mCountall, tag, rating);
            }                       
        }
        
        /// <summary>
        /// A missing folder throws FileNotFoundException, which FSTally2.Tally catches.
        /// </summary>
        private void DoTally(string path, bool countall, string tag, int rating)
        {
            DirectoryInfo dirinfo = new DirectoryInfo(path);
            if( dirinfo.Exists )
            {
                // The first call always counts, because mLastTallied starts at DateTime.MinValue.
                // After that, a recount happens only when the folder's own write time is later
                // than the last count, or when the tag or rating differs from the last count.
                // On NTFS that time changes when entries are added, removed
                // or renamed, not when a file is edited in place.
                if( dirinfo.LastWriteTime > mLastTallied || tag != mLastTag || rating != mLastRating )
                {
                    FileInfo[] fileinfos = dirinfo.GetFiles();
                    FSTally2Info mShortcutsStats;

                    // Resets the counts so that a recount starts from zero instead of adding to
                    // the old totals.
                    lock(mFiles)
                    {
                        mFiles.Clear();
                        mTotalBytes = 0;
                        mTotalFiles = 0;
                    }

                    foreach(FileInfo fileinfo in fileinfos)
                    {                                        
                        // countall skips every check. Otherwise a file must not be blacklisted,
                        // must not be hidden, system or temporary, must carry the tag in
                        // "Keywords" when a tag is given, and must meet the rating when the rating
                        // is above 0.
                        if( countall || ( 
                            ( mBlacklist == null || mBlacklist.IsBlacklisted( fileinfo.FullName ) == false ) 
                            && (fileinfo.Attributes & ( FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary ) ) == 0                            
                            && ( tag == null || tag.Equals(string.Empty) || TaggingHelper.FileTagExistence(fileinfo.FullName, tag, "Keywords") )
                            && ( rating <= 0 || TaggingHelper.FileCacheRatingQualify(fileinfo.FullName, rating) )      
                            ))
                        {                                                                                                           
                            lock(mFiles)
                            {
                                // The table is case-insensitive, so "a.JPG" followed by "b.jpg"
                                // reaches one entry holding 2 files and both sizes added together.
                                // Files without an extension collect under "".
                                if(mFiles.ContainsKey(fileinfo.Extension))
                                    mShortcutsStats = (FSTally2Info)mFiles[fileinfo.Extension];
                                else
                                {
                                    mShortcutsStats = new FSTally2Info();
                                    mFiles[fileinfo.Extension.ToLower()] = mShortcutsStats;
                                }
                                mShortcutsStats.Add(1, fileinfo.Length);
                                mFiles[fileinfo.Extension] = mShortcutsStats;

                                mTotalBytes += fileinfo.Length;
                                mTotalFiles++;
                            }
                        }
                    }

                    // These values are set only after the whole loop finishes, so an exception
                    // during the count leaves the old values and the next call counts again.
                    mLastTallied = DateTime.Now;
                    mLastTag = tag;
                    mLastRating = rating;
                }
            }
            else
            {
                throw new FileNotFoundException(path);
            }
        }
    }
}
