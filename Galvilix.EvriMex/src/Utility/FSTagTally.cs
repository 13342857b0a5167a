using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Security.Permissions;

using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// This keeps track of the file size and count
	/// </summary>
	public class FSTagTally
	{
		private Hashtable mDirectories = CollectionsUtil.CreateCaseInsensitiveHashtable();
		private IBlacklist mBlacklist;
		private ArrayList mTags;
		private string mOutlookPath;

		/// <summary>
		/// Get the tally instance
		/// </summary>
		/// <param name="tag"></param>
		public FSTagTally(string tag)
		{
			try
			{
				// Outlook's folder is only resolved for the Backup product; otherwise mOutlookPath
				// stays null and affects blacklist handling in Tally.
				if (ConfigManager.Instance.ProductType == "Backup")
				{
					if(OLUtility.IsOutlookInstalled())
						mOutlookPath = SpecialPaths.GetSpecialPath("[OutlookFolder]").ToLower();
				}
			}
			catch (System.ArgumentException ae)
			{
				DBG.WARNING("*** FSTagTally::FSTagTally() - " + ae.Message);
			}
			
			// The tag list is created before AddTag so the constructor's tag is always the first
			// entry.
			mTags = new ArrayList();
			this.AddTag(tag);
		}

		/// <summary>
		/// A helper property to access the blacklist to be filtered from this FSTally request
		/// </summary>
		public IBlacklist Blacklist
		{
			get
			{
				return mBlacklist;
			}
			set
			{
				mBlacklist = value;
			}
		}

		public void AddTag(string tag)
		{
			if (!mTags.Contains(tag))
			{
				mTags.Add(tag);
			}
		}

		/// <summary>
		/// Retrieves the tally information for a particular path
		/// </summary>
		/// <param name="path">directory to search</param>
		/// <param name="tag">tag to search for</param>
		/// <param name="command">the command facility to adjust when cancel is hit</param>
		/// <returns></returns>
		public FSTally2Info GetTallyInfo(string path, string tag, FSTagTallyCommand command)
		{
			FSTally2Info retTally = null;

			// Non-recursive: only the one directory is tallied here, subdirectories are walked by
			// the command itself.
			Tally(path, false, command);

			FSTagTallyNode node = null;

			lock (mDirectories)
			{
				// The entry may be null if tallying the path failed, which yields a null result.
				node = (FSTagTallyNode) mDirectories[path];

				if (node != null)
				{
					retTally = node.GetTally(tag);
				}
			}

			return retTally;
		}

		/// <summary>
		/// tally up the results of the file counting
		/// </summary>
		/// <param name="path"></param>
		/// <param name="recursive"></param>
		/// <param name="command"></param>
		public void Tally(string path, bool recursive, FSTagTallyCommand command)
		{
			try
			{
				// A blacklisted path is skipped only when the Outlook folder is known and does not
				// contain this path; with no Outlook folder (mOutlookPath null) blacklisting never
				// stops the tally here.
				if ((mBlacklist != null) && (mBlacklist.IsBlacklisted(path)) && mOutlookPath != null && (mOutlookPath.IndexOf(path.ToLower()) == -1))
				{
					return;
				}

				DoTally(path, command);
				
				// Do the subtallying
				if (recursive)
				{
					foreach (string dir in Directory.GetDirectories(path))
					{
						Tally(Path.Combine(path, dir), recursive, command);
					}
				}
			}
			catch (Exception e)
			{
				DBG.VERBOSE("### FSTagTally::Tally() - " + e.ToString());
				// Any failure, including a missing directory, stores a null entry for the path, so
				// later DoTally calls find the key and skip tallying it.
				mDirectories[path] = null;
			}

		}

		/// <summary>
		/// Tallies a single directory, creating its node when needed
		/// </summary>
		/// <param name="path"></param>
		/// <param name="command"></param>
		private void DoTally(string path, FSTagTallyCommand command)
		{
			FSTagTallyNode node;

			if (mDirectories.ContainsKey(path))
			{
				node = (FSTagTallyNode) mDirectories[path];
			}
			else
			{
				node = new FSTagTallyNode(path, mBlacklist);
				node.Tags = mTags;
				mDirectories[path] = node;
			}

			if (node != null)
			{
				node.Tally(path, command);
			}
		}
	}


	/// <summary>
	/// A node of the tally system contains the tags for a particular directory
	/// </summary>
	public class FSTagTallyNode
	{
		private string mPath;
		private Hashtable mTagFileInformation;
		private ArrayList mTags;
		private DateTime mLastTallied;
		private IBlacklist mBlacklist;

		/// <summary>
		/// Set the tags which will be searched for in the filesystem
		/// </summary>
		public ArrayList Tags
		{
			set
			{
				mTags = value;
			}
		}

		/// <summary>
		/// The blacklist to be filtered from the FSTally events
		/// </summary>
		public IBlacklist Blacklist
		{
			set
			{
				mBlacklist = value;
			}
		}

		/// <summary>
		/// A helper function to access the data in the arraylist's by specifing which tag should be shown
		/// </summary>
		/// <param name="tag">Which tag should be shown</param>
		/// <returns>The tally info about a particular tag</returns>
		public FSTally2Info GetTally(string tag)
		{
			if (mTagFileInformation[tag] == null)
			{
				return null;
			}

			FSTally2Info fia = (FSTally2Info) mTagFileInformation[tag];

			// Returns a copy so callers adding to it do not change the stored counts.
			return new FSTally2Info(fia.TotalBytes, fia.TotalFiles);
		}

		/// <summary>
		/// Initialize the datastructure... 
		/// </summary>
		public FSTagTallyNode()
		{
			mTags = new ArrayList();
			mTagFileInformation = CollectionsUtil.CreateCaseInsensitiveHashtable();
		}

		/// <summary>
		/// Initialize the datastructure...
		/// </summary>
		/// <param name="path">The path represented by this tally node </param>
		/// <param name="blacklist">The blacklist to be filtered from the FSTally request</param>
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
			{
				mTags.Add(tag);
			}
		}

		public void Tally(string path, FSTagTallyCommand command)
		{
			this.mPath = path;

			this.DoTally(mPath, command);
		}

		private void DoTally(string path, FSTagTallyCommand command)
		{
			DirectoryInfo di = new DirectoryInfo(path);

			if (di.Exists)
			{
				// A node only rescans when the directory changed after its last tally; the first
				// pass always runs because mLastTallied starts at DateTime.MinValue.
				if (di.LastWriteTime > mLastTallied)
				{
					FileInfo[] fileList = di.GetFiles();

					lock (mTagFileInformation)
					{
						mTagFileInformation.Clear();
					}

					foreach(FileInfo fi in fileList)
					{
						BackedOff.Instance.BackOffNeeded();

						// Cancelled tags are pruned from the shared tag list inside the file loop,
						// so a cancel takes effect between files; once no tags remain the scan
						// stops early without updating mLastTallied.
						if (command.CancelledTags.Count > 0)
						{
							foreach (string tag in command.CancelledTags)
							{
								if (mTags.Contains(tag))
								{
									// mTags is the same ArrayList given to every node by
									// FSTagTally, so removing here removes the tag for all nodes
									// of that tally.
									mTags.Remove(tag);
									mTagFileInformation[tag] = null;
								}
							}

							if (mTags.Count == 0)
							{
								return;
							}
						}

						if ((mBlacklist == null) || (!mBlacklist.IsBlacklisted(fi.FullName)))
						{
							// Skip hidden system or temporary files
							if ((fi.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0)
							{
								// Now process remember to notify the UI if a tag exists
								Hashtable keywordTagList = TaggingHelper.FileMultipleTagExistence(fi.FullName, mTags, "Keywords");

								// Each matching tag adds the file once, so a file carrying two
								// tracked tags is counted under both.
								if (keywordTagList.ContainsValue(true))
								{
									lock (mTagFileInformation)
									{
										foreach (DictionaryEntry kw in keywordTagList)
										{
											if ((bool)kw.Value)
											{
												string tag = (string) kw.Key;
												FSTally2Info tallyInfo;

												if (mTagFileInformation.ContainsKey(tag))
												{
													tallyInfo = (FSTally2Info) mTagFileInformation[tag];
												}
												else
												{
													tallyInfo = new FSTally2Info();
												}

												// Counts accumulate within one scan; existing
												// entries are cleared when a rescan of the
												// directory starts.
												tallyInfo.Add(1, fi.Length);
												mTagFileInformation[tag] = tallyInfo;
											}
										}
									}
								}
							}
						}
					}

					// Set after the scan, so a directory written to during the scan may not be
					// rescanned.
					mLastTallied = DateTime.Now;
				}
			}
			else
			{
				throw new FileNotFoundException(path);
			}
		}
	}


	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FSTagTallyCommand : Galvilix.Utility.AsyncOperation
	{
		protected Hashtable mTally;
		protected Hashtable mTallyInfo;
		private bool mRecursive = false;
		private string mSearchDir;
		private ArrayList mTags;
		private Hashtable mTagItems;
		private ArrayList mCancelledTags;
		private bool mRestartRequested;

		public event TagTallyProgressEventHandler Notify;

		public bool RestartRequested
		{
			get
			{
				return mRestartRequested;
			}
			set 
			{
				mRestartRequested = value;
			}
		}

		public ArrayList CancelledTags
		{
			get
			{
				return this.mCancelledTags;
			}
		}

		public string SearchPath
		{
			get
			{
				return mSearchDir;
			}
		}

		public bool Recursive
		{
			get
			{
				return mRecursive;
			}
		}

		/// <summary>
		/// Convinience function to allow the creator of this object to access
		/// the FSTally map instance created for the command
		/// </summary>
		public Hashtable Tally
		{
			get
			{
				return mTally;
			}
		}

		public Hashtable TallyInfo 
		{
			get 
			{
				return mTallyInfo;
			}
		}

		public void AddTag(string tag, Galvilix.EvriMex.UI.QuickPickListViewItem item)
		{
			this.mTags.Add(tag);
			// Each tag gets its own FSTagTally and a zeroed baseline in mTallyInfo, which DoNotify
			// needs before it will report that tag.
			this.mTally[tag] = new FSTagTally(tag);
			this.mTallyInfo[tag] = new FSTally2Info();
			this.mTagItems[tag] = item;

			// Re-adding a cancelled tag clears the cancel so traversal picks it up again.
			if (mCancelledTags.Contains(tag))
			{
				mCancelledTags.Remove(tag);
			}
		}

		public void RemoveTag(string tag)
		{
			if (!mCancelledTags.Contains(tag))
			{
				mCancelledTags.Add(tag);
			}
	
			if (mTags.Contains(tag))
			{
				mTags.Remove(tag);
			}

			// Nulling the baseline stops DoNotify from reporting this tag any further.
			mTally[tag] = null;
			mTallyInfo[tag] = null;
			mTagItems[tag] = null;
		}

		public class TagTallyProgressEventArgs : System.EventArgs
		{
			private FSTally2Info mTally;
			private string mPath;
			private Galvilix.EvriMex.UI.QuickPickListViewItem mTagItem;

			public FSTally2Info Tally
			{
				get
				{
					return mTally;
				}
			}

			public string Path
			{
				get
				{
					return mPath;
				}
			}

			public Galvilix.EvriMex.UI.QuickPickListViewItem TagItem
			{
				get
				{
					return mTagItem;
				}
			}

			public TagTallyProgressEventArgs(FSTally2Info tally, string currentPath, Galvilix.EvriMex.UI.QuickPickListViewItem tagItem)
			{
				mTally = tally;
				mPath = currentPath;
				mTagItem = tagItem;
			}

			public override string ToString()
			{
				ResourceManager rscManager = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());
				System.Text.StringBuilder retVal = new System.Text.StringBuilder();
				// TotalBytes is cast to ulong for formatting, so it must not be negative.
				retVal.AppendFormat(rscManager.GetString("TallyProgress.Text"), mTally.TotalFiles, Formatter.Instance.BytesToKBMBGB((ulong) mTally.TotalBytes), mPath);

				return retVal.ToString();
			}
		}

		public delegate void TagTallyProgressEventHandler(object sender, TagTallyProgressEventArgs args);
		public FSTagTallyCommand(ISynchronizeInvoke isi, Hashtable tally, string path, bool recursive) : base(isi)
		{
			mTally = tally;
			mRecursive = recursive;

			// These two data structure are intended to store information and comparison values like
			// the last valid file size count for a particular tagged directory 
			// 
			// This information is used to suppress the flow of event notifications which the UI consumes.
			mTallyInfo = new Hashtable();
            
			mTags = new ArrayList();
			mCancelledTags = new ArrayList();
			mSearchDir = path;
			mTagItems = new Hashtable();
		}

		override protected void DoWork()
		{
			// Waits one second before the first tally begins.
			System.Threading.Thread.Sleep(1000);

			
			DoTally();

			if (CancelRequested)
			{
				AcknowledgeCancel();
			}
		}

		private void DoTally()
		{
			Hashtable runningTallies = new Hashtable();
			// Forced notify with an empty table sends nothing but marks the start of a run.
			DoNotify(runningTallies, string.Empty, true);

			if (!CancelRequested)
			{
				DoTally(mSearchDir, runningTallies);
				DoNotify(runningTallies, string.Empty, false);
			}

			// A restart re-enters with fresh running totals, recursing once per restart request.
			if (RestartRequested)
			{
				RestartRequested = false;
				DoTally();
			}
		}

		/// <summary>
		/// Starting at the search path tree iterate downwards to process tallys
		/// notify the consumer of this event when a new item has been tallied
		/// </summary>
		/// i.e. everytime a tally item has a higher file count it's consumed by the caller
		/// procedure to be displayed
		/// <param name="path"></param>
		private void DoTally(string path, Hashtable runningTallies)
		{
			// Perform cancel check so the user can stop this procedure
			if (CancelRequested)
			{
				return;
			}

			// Restart the operation due to some tagging proceedure
			if (RestartRequested)
			{
				return;
			}

			if (!Directory.Exists(path))
			{
				DBG.WARNING(string.Format("DoTally: {0} doesn't exist.", path));
				return;
			}

			DirectoryInfo di = new DirectoryInfo(path);

			// The root of a drive is never skipped for its attributes.
			if (di.Parent != null)
			{
				if ((di.Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Temporary | System.IO.FileAttributes.System)) != 0)
				{
					// Hidden, temporary or system folders are still entered when they are a prefix
					// of a well-known user or application data folder, so paths leading to those
					// folders are walked.
					if (         !Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.Desktop).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.Favorites).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).StartsWith(path)
						&&       !Environment.GetFolderPath(Environment.SpecialFolder.Personal).StartsWith(path)
						)
					{
						return;
					}
				}
			}

			// This list may be modified by the main thread,
			// so iterate over a clone while threading
			ArrayList tagCopy = (ArrayList) mTags.Clone();

			foreach (string tag in tagCopy)
			{
				if (!mCancelledTags.Contains(tag))
				{
					// Relies on every tag in mTags having a tally object in mTally; RemoveTag sets
					// it to null but also removes the tag from mTags.
					FSTally2Info tally = ((FSTagTally) mTally[tag]).GetTallyInfo(path, tag, this);

					// Update the current running tallies
					if (tally != null)
					{
						FSTally2Info runningTagTally;

						// Accumulate all the subdirectory information
						if (runningTallies[tag] != null)
						{
							runningTagTally = (FSTally2Info) runningTallies[tag];
						}
						else
						{
							runningTagTally = new FSTally2Info();
						}

						// increment running totals
						runningTagTally.TotalBytes += tally.TotalBytes;
						runningTagTally.TotalFiles += tally.TotalFiles;
						runningTallies[tag] = runningTagTally;
					
						// Only send notification if something changed
						DoNotify(runningTallies, path, false);
					}

					// Need to break out here due to possible modification of mTags
					if (RestartRequested)
					{
						return;
					}
				}
			}

			foreach (string directory in Directory.GetDirectories(path))
			{
				if (CancelRequested || RestartRequested)
				{
					break;
				}
				else
				{
					DoTally(Path.Combine(path, directory), runningTallies);
				}
			}
		}

		public void DoNotify(Hashtable runningTallies, string currentPath, bool forceNotify)
		{
			// Locked so notifications and baseline updates from concurrent calls do not
			// interleave.
			lock(this)
			{
				foreach (DictionaryEntry entry in runningTallies)
				{
					FSTally2Info tally = (FSTally2Info) entry.Value;
					string tag = (string) entry.Key;
					FSTally2Info oldTally = (FSTally2Info) mTallyInfo[tag];

					if (oldTally != null)
					{
						// Events fire only when counts differ from the last reported value,
						// keeping UI updates down; the stored baseline is a copy of the running
						// tally, so later additions to it do not change the baseline.
						if (forceNotify || (tally.TotalFiles != oldTally.TotalFiles) || (tally.TotalBytes != oldTally.TotalBytes))
						{
							// Notify has no null check, so a handler must be attached before
							// running.
							Notify(this, new TagTallyProgressEventArgs(tally, currentPath, (Galvilix.EvriMex.UI.QuickPickListViewItem) mTagItems[tag]));
							mTallyInfo[tag] = new FSTally2Info(tally.TotalBytes, tally.TotalFiles);
						}
					}
				}
			}
		}
	}




	/// <summary>
	/// If this object is not marked serializable, it will not be persisted as XML
	/// </summary>
	[CLSCompliant(false)]
	public class JobListItem
	{
		private string mName;
		private string mInstanceId;
		private XMLSettings.Settings mSettings;
		private IMessageSinkController mController;

		/// <summary>
		/// The name of the job
		/// </summary>
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}

		/// <summary>
		/// The id of the wrapped object
		/// </summary>
		public string InstanceId
		{
			get
			{
				return mInstanceId;
			}
			set
			{
				mInstanceId = value;
			}
		}

		/// <summary>
		/// The wrapped message sink
		/// </summary>
		public IMessageSinkController Controller
		{
			get
			{
				return mController;
			}
		}

		/// <summary>
		/// A reference to the configuration settings object
		/// </summary>
		public XMLSettings.Settings InstanceSettings
		{
			get
			{
				return mSettings;
			}
			set
			{
				mSettings = value;
			}
		}

		/// <summary>
		/// A default constructor which does not set the underlying member variables
		/// </summary>
		public JobListItem()
		{
		}
		
		public JobListItem(string name, string instanceId, IMessageSinkController controller)
		{
			mName = name;
			mInstanceId = instanceId;
			mController = controller;
		}

		/// <summary>
		/// Override the toString implementation to simply return the name of this job
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return mName;
		}
	}
}
