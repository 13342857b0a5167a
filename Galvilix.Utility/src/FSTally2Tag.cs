/*
 * Counts, per directory and per tag, the files that carry that tag in their Keywords property and
 * their total size. FSTally2Tag keeps one FSTagTallyNode per path in a case-insensitive table and
 * hands every node the same tag list object, so tags added or removed anywhere apply to all nodes.
 * Tally walks a path, optionally recursing into subdirectories. Each node recounts its directory's
 * files only when the directory's last write time is newer than its previous count. GetTallyInfo
 * tallies one path and returns a copy of that node's totals for one tag.
 */
using Utility;
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using App;
using Timing;

namespace Galvilix.Utility
{
    public class FSTally2Tag
    {
        private Hashtable mDirectories;
        private IBlacklist mBlacklist;
        private ArrayList mTags;
        /// <summary>
        /// Lowercased Outlook folder path, set only for the Backup product when Outlook is
        /// installed; otherwise null.
        /// </summary>
        private string mOutlookPath;
        /// <summary>
        /// Called per tag while counting; a true result drops that tag from the shared list.
        /// </summary>
        public TagRemoved mTagRemoved;

        public IBlacklist Blacklist
        {
            get { return mBlacklist; }
            set { mBlacklist = value; }
        }

        public FSTally2Tag(string tag, TagRemoved tagRemoved)
        {
            try
            {
                if ((ConfigManager.Instance.ProductType == "Backup") && OLUtility.IsOutlookInstalled())
                    mOutlookPath = SpecialPaths.GetSpecialPath("[OutlookFolder]").ToLower();
            }
            catch (ArgumentException e)
            {
                DBG.WARNING("*** FSTagTally::FSTagTally() - " + e.Message);
            }
            mTagRemoved = tagRemoved;

            mDirectories = CollectionsUtil.CreateCaseInsensitiveHashtable();
            mTags = new ArrayList();
            // AddTag ignores duplicates using ArrayList equality, which is a case-sensitive string
            // comparison.
            AddTag(tag);
        }

        public void AddTag(string tag)
        {
            if (!mTags.Contains(tag))
                mTags.Add(tag);
        }

        public FSTally2Info GetTallyInfo(string path, string tag)
        {
            FSTally2Info res = null;
            // Tallies only this directory; the result is null if the tally failed and removed the
            // node, or if no file in it has the tag.
            Tally(path, false);

            FSTagTallyNode node;
            lock (mDirectories)
            {
                node = (FSTagTallyNode)mDirectories[path];
                if (node != null)
                    res = node.GetTally(tag);
            }

            return res;
        }

        public void Tally(string path, bool recursive)
        {
            try
            {
                
                // A blacklisted path is skipped only when the Outlook path is known and does not
                // contain the lowercased path, so the Outlook folder and paths whose text appears
                // in it stay tallied; with no Outlook path nothing is skipped.
                if ((mBlacklist != null) && mBlacklist.IsBlacklisted(path) && (mOutlookPath != null && mOutlookPath.IndexOf(path.ToLower()) == -1))
                    return;

                DoTally(path);

                if (recursive)
                {
                    // GetDirectories returns full paths, and Path.Combine returns its second
                    // argument when that argument is rooted, so each child path is used as is.
                    string[] dirs = Directory.GetDirectories(path);
                    for (int i = 0; i < dirs.Length; i++)
                        Tally(System.IO.Path.Combine(path, dirs[i]), recursive);
                }
            }
            catch (System.Exception e)
            {
                DBG.VERBOSE("### FSTagTally::Tally() - " + e.ToString());
                // A failure drops the node, so the next call creates it again and retallies.
                lock (mDirectories)
                    mDirectories.Remove(path);
            }
        }

        private void DoTally(string path)
        {
            FSTagTallyNode node;
            // Nodes share mTags by reference, so later tag changes also reach nodes created
            // earlier.
            if (mDirectories.ContainsKey(path))
            {
                node = (FSTagTallyNode)mDirectories[path];
            }
            else
            {
                node = new FSTagTallyNode(path, mBlacklist);
                node.Tags = mTags;
                mDirectories[path] = node;
            }
            if (node != null) node.Tally(path, mTagRemoved);
        }
    }


    public class FSTagTallyNode
    {
        private string mPath;
        /// <summary>
        /// Maps tag name to FSTally2Info totals, case-insensitively; a removed tag is set to null
        /// rather than deleted.
        /// </summary>
        private Hashtable mTagFileInformation;
        private ArrayList mTags;
        private IBlacklist mBlacklist;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tally always counts.
        /// </summary>
        private DateTime mLastTallied;

        public ArrayList Tags
        {
            set { mTags = value; }
        }

        public IBlacklist Blacklist
        {
            set { mBlacklist = value; }
        }

        public FSTally2Info GetTally(string tag)
        {
            if (mTagFileInformation[tag] == null)
                return null;

            FSTally2Info res = (FSTally2Info)mTagFileInformation[tag];
            // Returns a copy so callers cannot change the stored totals.
            return new FSTally2Info(res.TotalBytes, res.TotalFiles);
        }

        public FSTagTallyNode()
        {
            mTags = new ArrayList();
            mTagFileInformation = CollectionsUtil.CreateCaseInsensitiveHashtable();
        }

        public FSTagTallyNode(string path, IBlacklist blacklist)
        {
            mTags = new ArrayList();
            mTagFileInformation = CollectionsUtil.CreateCaseInsensitiveHashtable();
            mBlacklist = blacklist;
            mPath = path;
        }

        public void AddTag(string tag)
        {
            if (!mTags.Contains(tag))
                mTags.Add(tag);
        }

        public void Tally(string path, TagRemoved tagRemoved)
        {
            mPath = path;
            DoTally(mPath, tagRemoved);
        }

        private void DoTally(string path, TagRemoved tagRemoved)
        {
            DirectoryInfo dir = new DirectoryInfo(path);

            if (dir.Exists)
            {
                // Counts are rebuilt from scratch only when the directory's write time is newer
                // than the last tally; otherwise the previous totals stand.
                if (dir.LastWriteTime > mLastTallied)
                {
                    FileInfo[] files = dir.GetFiles();
                    lock (mTagFileInformation)
                        mTagFileInformation.Clear();

                    FSTally2Info info;
                    string tagName;
                    foreach (FileInfo file in files)
                    {
                        BackedOff.Instance.BackOffNeeded();

                        if (tagRemoved != null)
                        {
                            // A copy is walked because matching tags are removed from mTags, the
                            // list shared with the owner and every other node.
                            ArrayList tagsCopy = (ArrayList)mTags.Clone();
                            foreach (string tag in tagsCopy)
                                if (tagRemoved(tag))
                                {
                                    mTags.Remove(tag);
                                    mTagFileInformation[tag] = null;
                                }
                            // With no tags left, the method returns before mLastTallied is set,
                            // leaving the totals partly built and making the next call recount.
                            if (mTags.Count == 0)
                                return;
                        }
                        if ((mBlacklist == null) || (!mBlacklist.IsBlacklisted(file.FullName)))
                        {
                            // Hidden, system and temporary files are never counted.
                            if ((file.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0)
                            {
                                Hashtable multipleTagExistence = TaggingHelper.FileMultipleTagExistence(file.FullName, mTags, "Keywords");
                                if (multipleTagExistence.ContainsValue(true))
                                {
                                    lock (mTagFileInformation)
                                    {
                                        foreach (DictionaryEntry entry in multipleTagExistence)
                                            if ((bool)entry.Value)
                                            {
                                                tagName = (string)entry.Key;
                                                if (mTagFileInformation.ContainsKey(tagName))
                                                    info = (FSTally2Info)mTagFileInformation[tagName];
                                                else
                                                    info = new FSTally2Info();
                                                // A 2048-byte file tagged A and B adds one file and
                                                // 2048 bytes to both the A and the B totals.
                                                info.Add(1, file.Length);
                                                mTagFileInformation[tagName] = info;
                                            }
                                    }
                                }
                            }
                        }
                    }
                    // Stamped after counting, so only a later directory write triggers a recount.
                    mLastTallied = DateTime.Now;
                }
            }
            else
                throw new FileNotFoundException(path);
        }
    }
}
