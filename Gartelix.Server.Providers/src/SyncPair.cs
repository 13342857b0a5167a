/*
 * Keeps two directory trees in step and records the result of each pass in a shared snapshot.
 * SyncSnapshotEntry holds one file's path, write time, length and hash, and compares two entries
 * with a two-second tolerance on write times. SyncPair builds a SyncPointFileSystem for the rule's
 * left directory and one for its right directory, and hands both HandleSyncActionEvent as their
 * action callback. FullSyncWorker chooses a full Sync or a snapshot-driven FastSync from the
 * snapshot's contents and a stored per-instance setting. HandleSyncActionEvent takes one
 * CompareResult and copies, moves or deletes on the other side, updates the snapshot and counts
 * the outcome in stats. The completion delegate gets those stats after every full pass, whether
 * the pass succeeded or threw.
 */
using System;
using System.IO;
using System.Threading;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Policy;

namespace Gartelix.Server.Providers
{
   /// <summary>
   /// A class to hold the information so that we can compare snapshots
   /// (i.e. for renames). Note that we don't need the full IRow info
   /// since we only use these a trivial way.
   /// </summary>
   public class SyncSnapshotEntry
   {
      /// <summary>
      /// Stored as given, and ToString prints this raw value; only the FullPath getter returns a
      /// lowercase copy.
      /// </summary>
      private string fullPath;
      /// <summary>
      /// Lowercased with the current culture on each read, so comparisons through this property
      /// ignore case; reading it before a value is set throws, since the parameterless constructor
      /// leaves the field null.
      /// </summary>
      public string FullPath
      {
         get
         {
            return fullPath.ToLower();
         }
         set
         {
            fullPath = value;
         }
      }

      private string relPath;
      /// <summary>
      /// Same rule as FullPath: the raw value is kept and only the getter lowercases it.
      /// </summary>
      public string RelPath
      {
         get
         {
            return relPath.ToLower();
         }
         set
         {
            relPath = value;
         }
      }

      private DateTime lastWriteTime;
      public DateTime LastWriteTime
      {
         get
         {
            return lastWriteTime;
         }
         set
         {
            lastWriteTime = value;
         }
      }

      private long length;
      public long Length
      {
         get
         {
            return length;
         }
         set
         {
            length = value;
         }
      }
   
      private string hash;
      /// <summary>
      /// Not read by GetDifference, so two entries with different hashes can still compare as
      /// Identical.
      /// </summary>
      public string Hash
      {
         get
         {
            return hash;
         }
         set
         {
            hash = value;
         }
      }

      /// <summary>
      /// Copies the five values from a SyncItem without lowercasing; the case change happens only
      /// when the path properties are read.
      /// </summary>
      public SyncSnapshotEntry(SyncItem item)
      {
         fullPath = item.FullPath;
         relPath = item.RelPath;
         lastWriteTime = item.LastWriteTime;
         length = item.Length;
         hash = item.Hash;
      }

      public SyncSnapshotEntry(string fullPath, string relPath, DateTime lastTime, long length, string hash)
      {
         this.fullPath = fullPath;
         this.relPath = relPath;
         this.lastWriteTime = lastTime;
         this.length = length;
         this.hash = hash;
      }

      /// <summary>
      /// Leaves both paths null, so FullPath and RelPath must be assigned before their getters are
      /// used.
      /// </summary>
      public SyncSnapshotEntry()
      {
      }

      public override string ToString()
      {
         System.Text.StringBuilder outString = new System.Text.StringBuilder();
         outString.AppendFormat("FullPath: {0}\nRelPath: {1}\nLastWriteTime: {2}\nLength: {3}\nHash: {4}", 
            fullPath, relPath, (lastWriteTime.ToString()), length.ToString(), hash);
         return outString.ToString();
      }

      /// <summary>
      /// Results are from the point of view of the entry the method is called on: Newer means this
      /// entry's write time is later than the other's.
      /// </summary>
      public enum Difference
      {
         Identical,
         Older,
         Newer,
         Different
      }

      /// <summary>
      /// Write time decides first; length is checked only when the times fall inside the tolerance
      /// window, and a length mismatch then gives Different. Example: times one second apart with
      /// lengths 100 and 120 give Different, while times five seconds apart give Newer or Older
      /// whatever the lengths.
      /// </summary>
      public Difference GetDifference(SyncSnapshotEntry otherEntry)
      {
         Difference retVal = CompareLastWriteTimes(otherEntry);
         
         if (retVal != Difference.Identical)
            return retVal;
         
         if (this.Length != otherEntry.Length)
            return Difference.Different;
         
         return Difference.Identical;
      }

      public Difference CompareLastWriteTimes(SyncSnapshotEntry otherEntry)
      {
         DateTime thisTime = this.LastWriteTime;
         DateTime otherTime = otherEntry.LastWriteTime;

         // we don't want an exact comparison since different file
         // systems have different rules
         TimeSpan lowSlop = TimeSpan.FromSeconds(-2);
         // The window is open at both ends: otherTime must lie strictly within two seconds of
         // thisTime to count as Identical.
         TimeSpan highSlop = TimeSpan.FromSeconds(2);
         DateTime lowThisTime = thisTime.Add(lowSlop);
         DateTime highThisTime = thisTime.Add(highSlop);

         // Example: thisTime 10:00:05 and otherTime 10:00:03 give bounds 10:00:03 and 10:00:07;
         // 10:00:03 is not above the low bound, so the check fails and the result is Newer.
         if ((highThisTime > otherTime) && (lowThisTime < otherTime))
            return Difference.Identical;

         if (thisTime > otherTime)
            return Difference.Newer;

         if (otherTime > thisTime)
         {

            Console.WriteLine("{0} vs {1}", otherTime.ToString(), thisTime.ToString());
            return Difference.Older;
         }

         return Difference.Identical;
      }
   }

   /// <summary>
   /// Class containing a pair of SyncPointFileSystem instances, used by FileSystemProvider
   /// to do its job. 
   /// </summary>
   public class SyncPair
   {
      public delegate void CompletionDelegate(string destFilePath, ResultCode result);
      public delegate void FullSyncCompletionDelegate(SyncPairStats stats, ResultCode resultCode);
      public delegate void ProgressDelegate(string message, int percentage);
      public delegate void StartDelegate(string sourceFilePath);

      /// <summary>
      /// Copied from the rule at construction and used as the key for per-instance settings;
      /// UseNewSyncRuleAndFileStore does not change it.
      /// </summary>
      string mInstanceID;
      public string InstanceID
      {
         get
         {
            return mInstanceID;
         }
      }

      private IFileStoreSync mFileStore;
      FullSyncCompletionDelegate fullSyncCompletionDelegate;
      StartDelegate startDelegate;
      CompletionDelegate completionDelegate;
      ProgressDelegate progressDelegate;
      private SyncPointFileSystem spLeft;
      private SyncPointFileSystem spRight;
      private SyncActionList currentActionList;
      private SyncActionList previewActionList;
      private SyncPairStats stats;

      /// <summary>
      /// Set and cleared only by SyncThread; Sync returns without doing anything while it is true.
      /// </summary>
      private bool currentlySyncing;
      private Thread syncThread;
      private Thread actionHandlerThread;
      private SyncRule syncRule;
      private SyncSnapshot mSnapshot;
      /// <summary>
      /// Stored by Sync and read by FullSyncWorker to force a full comparison even when a snapshot
      /// exists.
      /// </summary>
      private bool slowSyncRequested;

      /// <summary>
      /// Gates every action in HandleSyncActionEvent and is told, through SetOutlookBackedUp, about
      /// paths whose action set addToSnapshot.
      /// </summary>
      private FilePolicy mPolicy;

      public SyncRule SyncRule
      {
         get
         {
            return syncRule;
         }
      }

      /// <summary>
      /// Both sync points get the same start, progress and completion delegates,
      /// HandleSyncActionEvent as their action callback, and this pair, so events from either side
      /// reach the same handlers, snapshot and stats.
      /// </summary>
      public SyncPair(SyncRule syncRule, IFileStoreSync fileStore, 
          SyncSnapshot snapshot,
          StartDelegate startDelegate, 
          ProgressDelegate progressDelegate,
          FullSyncCompletionDelegate fullSyncCompletionDelegate,
          CompletionDelegate completionDelegate
         )
      {
         mFileStore = fileStore;
         mInstanceID = syncRule.InstanceID;
         currentActionList = new SyncActionList();
         previewActionList = new SyncActionList();
         mSnapshot = snapshot;
         stats = new SyncPairStats();

         spLeft = new SyncPointFileSystem(syncRule.LeftDir, 
            startDelegate, progressDelegate, completionDelegate, new DefaultSyncPointImpl.SyncActionDelegate(HandleSyncActionEvent), this);

         spRight = new SyncPointFileSystem(syncRule.RightDir,
            startDelegate, progressDelegate, completionDelegate, new DefaultSyncPointImpl.SyncActionDelegate(HandleSyncActionEvent), this);

         this.startDelegate = startDelegate;
         this.progressDelegate = progressDelegate;
         this.fullSyncCompletionDelegate = fullSyncCompletionDelegate;
         this.completionDelegate = completionDelegate;
         this.syncRule = syncRule;
         currentlySyncing = false;
         
         mPolicy = new FilePolicy();
      }

      public IFileStoreSync FileStore
      {
         get
         {
            return mFileStore;
         }
         set
         {
            mFileStore = value;
         }
      }

      /// <summary>
      /// True when the file store, the left sync point or the right sync point includes the path.
      /// </summary>
      public bool IsIncluded(string fullPath)
      {
         if (FileStore.IsIncluded(fullPath) || spLeft.IsIncluded(fullPath) || spRight.IsIncluded(fullPath))
            return true;
         else
            return false;
      }

      /// <summary>
      /// Runs the full pass on the caller's thread and returns when it ends; an exception from
      /// FullSyncWorker reaches the caller after the completion delegate has run. The file store
      /// given here replaces the current one for this pass and for later calls.
      /// </summary>
      public void Sync(IFileStoreSync fileStore, bool slowSyncRequested)
      {         
         if (currentlySyncing)
            return;
         
         FileStore = fileStore;
         this.slowSyncRequested = slowSyncRequested;

         this.FullSyncWorker();
      }

      public void Cancel()
      {
      }

      /// <summary>
      /// A snapshot that exists but has no rows counts as missing, which forces a slow sync.
      /// </summary>
      private bool SnapshotExists()
      {
         return (mSnapshot.IsExist() && (long)mSnapshot.GetCount() > 0);
      }

      /// <summary>
      /// A full Sync runs when one is requested, when the snapshot is missing or empty, or when the
      /// stored SnapshotDbIsOK setting is not the exact string True; the setting is saved as True
      /// before that pass. FastSync runs only with a non-empty snapshot, no slow request and the
      /// setting already True.
      /// </summary>
      private void FullSyncWorker()
      {
         ResultCode result = ResultCode.Success;
         try
         {
            stats.Reset();

            // Defaults to False when the setting is absent; the checks below are exact string
            // matches against bool.FalseString and bool.TrueString.
            String rowID = Galvilix.Utility.InstanceManager.Instance.GetSettingStr(mInstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", bool.FalseString);

            if (this.slowSyncRequested || !SnapshotExists())
            {
               if (rowID == bool.FalseString)
               {
                  Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(mInstanceID.ToString(), "ProviderSettings",
                      "SnapshotDbIsOK", bool.TrueString);
               }

               // Cleared before the full pass, so the snapshot starts empty and is refilled as
               // actions are handled.
               mSnapshot.Clear();

               DBG.INFO("FullSyncWorker: SlowSync");
               // The left sync point drives the comparison, with the right one passed as the other
               // side.
               spLeft.Sync(spRight);
               DBG.INFO("FullSyncWorker: SlowSync Complete");
            }
            else
            {
               DBG.INFO("FullSyncWorker: FastSync");

               if (rowID == bool.TrueString)
               {
                  spLeft.FastSync(spRight, mSnapshot);
                  DBG.INFO("FullSyncWorker: FastSync Complete");
               }
               else
               {
                  // Reached when a snapshot has rows but the setting is not True: the setting is
                  // saved first, the snapshot is discarded and a full pass rebuilds it, so the
                  // next call can take the fast path.
                  Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(mInstanceID.ToString(), "ProviderSettings",
                    "SnapshotDbIsOK", bool.TrueString);

                  mSnapshot.Clear();
                  DBG.INFO("FullSyncWorker: SlowSync");
                  spLeft.Sync(spRight);
                  DBG.INFO("FullSyncWorker: SlowSync Complete");
               }
            }

            DBG.INFO(stats.ToString());
         }
         catch (FileStoreException fse)
         {            
            // Each handler logs, records a ResultCode for the completion delegate and rethrows the
            // original exception.
            DBG.ERROR("### SyncPair::FullSyncWorker() - fse msg: " + fse.ToString());
            result = ResultCode.FileStoreError;
            throw;
         }
         catch (NotReadyException nre)
         {
            DBG.ERROR("### SyncPair::FullSyncWorker - nre: " + nre.Message);
            result = ResultCode.GeneralProviderError;
            throw;
         }
         catch (Exception e)
         {
            DBG.ERROR("### SyncPari::FullSyncWorker() - e msg: " + e.ToString());
            result = ResultCode.GeneralProviderError;
            throw;
         }
         finally
         {
            // Runs on success and on failure, so the completion delegate gets the stats gathered
            // so far and the recorded result before any exception leaves this method.
            this.mSnapshot.ResetCounter(); 
            fullSyncCompletionDelegate.Invoke(stats, result);
         }
      }

      /// <summary>
      /// Sync worker thread.
      /// </summary>
      private void SyncThread()
      {
         // The flag covers the whole run and is cleared in finally, so an exception from
         // FullSyncWorker still leaves the pair able to sync again.
         currentlySyncing = true;

         try
         {
            // start syncing
            FullSyncWorker();
         }
         finally
         {
            currentlySyncing = false;
         }
      }

      private bool IsExist(string fullPath)
      {
         SyncSnapshotEntry snap = mSnapshot.FindByFullPath(fullPath);

         if (snap == null)
            return false;

         return true;
      }

      /// <summary>
      /// Acts only when the file store includes the message path. The left sync point is checked
      /// first, so a path both sides include is handled as a left-side change; a path neither sync
      /// point includes is ignored.
      /// </summary>
      public void SyncSingleItem(IFileStoreSync fileStore, Galvilix.EvriMex.MessageQueue.Message msg)
      {
         this.FileStore = fileStore;

         if (this.FileStore.IsIncluded(msg.Path))
         {
            if (spLeft.IsIncluded(msg.Path))
            {
               spLeft.SyncSingleItem(msg, spRight, true);
            }
            else if (spRight.IsIncluded(msg.Path))
            {
               spRight.SyncSingleItem(msg, spLeft, false);
            }
         }
      }

      /// <summary>
      /// Describes the file as it now stands on disk or FTP, for adding to the snapshot; Hash is
      /// always empty here.
      /// </summary>
      public SyncSnapshotEntry NewSyncSnapshotEntry(string rootPath, string relPath)
      {
         string fullPath = FileStore.Combine(rootPath, relPath);
         long length = 0;

         MDriveType dt = MDriveType.Fixed;

         // Plain case-sensitive substring test: any combined path that contains LeftDir anywhere
         // gets the left drive type, every other path the right one.
         if (fullPath.Contains(this.SyncRule.LeftDir))
         {
            dt = this.SyncRule.LeftDriveType;
         }
         else
         {
            dt = this.SyncRule.RightDriveType;
         }

         if (dt == MDriveType.FTP)
         {
            // Converted with ToLocalTime to match the local time that FileInfo.LastWriteTime gives
            // on the non-FTP path.
            DateTime fTime = FileStore.GetFTPFileDateTime(fullPath);
            length = FileStore.GetFTPFileLength(fullPath);

            return new SyncSnapshotEntry(fullPath, relPath, fTime.ToLocalTime(), length, "");
         }

         System.IO.FileInfo fi = FileStore.GetFileInfo(fullPath);

         // When ExistsFile reports no file, the entry keeps length 0.
         if (FileStore.ExistsFile(fi.FullName, dt))
            length = fi.Length;

         return new SyncSnapshotEntry(fullPath, relPath, fi.LastWriteTime, length, "");
      }

      /// <summary>
      /// Exceptions are logged and swallowed, so one failing file does not end the pass; the
      /// closing log line reports SUCCESS or FAILED from addToSnapshot alone.
      /// </summary>
      private void HandleSyncActionEvent(CompareResult compareResult, string relPath, string otherRelPath)
      {
         bool success = false;
         bool addToSnapshot = false;
         string fullPath = null;
         try
         {
            string root;

            // Results where the left side is the source use the left root; every other result,
            // Identical and Conflicts included, uses the right root. This fullPath feeds only the
            // policy check and SetOutlookBackedUp, while snapshot entries are always built from
            // spLeft.Root.
            if ((compareResult == CompareResult.RightDirIsMissing) ||
                (compareResult == CompareResult.LeftIsNewer) ||
                (compareResult == CompareResult.RightIsMissing) ||
                (compareResult == CompareResult.LeftPathIsRenamed) ||
                (compareResult == CompareResult.DeletedRight)
                )
               root = spLeft.Root;
            else
               root = spRight.Root;

            fullPath = FileStore.Combine(root, relPath);

            DBG.VERBOSE(string.Format("***** Sync Action: {0} - File: {1}", compareResult.ToString(), fullPath));
            // A path the policy rejects gets no action, no counter and no snapshot change, and is
            // logged as FAILED.
            if (mPolicy.CheckPolicy(fullPath))
            {
               switch (compareResult)
               {
                  case CompareResult.Identical:
                     // Counters named after the result go up before the action is tried, so they
                     // count reports rather than completed operations.
                     stats.numIdenticals++;
                     addToSnapshot = mSnapshot.Add(NewSyncSnapshotEntry(spLeft.Root, relPath));
                     break;
                  case CompareResult.RightDirIsMissing:
                     stats.numRightDirIsMissing++;
                     // Passes the per-file result RightIsMissing to DirCopyTo; addToSnapshot stays
                     // false, so the directory path is not marked afterwards.
                     spLeft.DirCopyTo(relPath, spRight, CompareResult.RightIsMissing);
                     break;
                  case CompareResult.LeftDirIsMissing:
                     stats.numLeftDirIsMissing++;
                     spRight.DirCopyTo(relPath, spLeft, CompareResult.LeftIsMissing);
                     break;
                  case CompareResult.RightIsNewer:
                     stats.numRightIsNewer++;
                     success = spRight.CopyTo(relPath, spLeft);
                     if (success)
                     {
                        // After a successful copy the entry is rebuilt from the left root, where
                        // the copied file now lies; the flag is then set true whatever Add
                        // returned.
                        addToSnapshot = mSnapshot.Add(NewSyncSnapshotEntry(spLeft.Root, relPath));
                        stats.numCopyRightToLeft++;
                        addToSnapshot = true;
                     }

                     break;
                  case CompareResult.LeftIsMissing:
                     stats.numLeftIsMissing++;
                     success = spRight.CopyTo(relPath, spLeft);
                     if (success)
                     {
                        // In this case the flag keeps the value Add returned.
                        addToSnapshot = mSnapshot.Add(NewSyncSnapshotEntry(spLeft.Root, relPath));
                        stats.numCopyRightToLeft++;
                     }
                     break;
                  case CompareResult.RightIsMissing:
                     stats.numRightIsMissing++;
                     success = spLeft.CopyTo(relPath, spRight);
                     if (success)
                     {
                        // The left root holds the source file here, and the snapshot records that
                        // file.
                        addToSnapshot = mSnapshot.Add(NewSyncSnapshotEntry(spLeft.Root, relPath));
                        stats.numCopyLeftToRight++;
                        addToSnapshot = true;
                     }
                     break;
                  case CompareResult.LeftIsNewer:
                     stats.numLeftIsNewer++;
                     success = spLeft.CopyTo(relPath, spRight);
                     if (success)
                     {
                        addToSnapshot = mSnapshot.Add(NewSyncSnapshotEntry(spLeft.Root, relPath));
                        stats.numCopyLeftToRight++;
                        addToSnapshot = true;
                     }
                     break;
                  case CompareResult.Conflicts:
                     // Only counted; neither side and the snapshot are changed.
                     stats.numConflicts++;
                     break;
                  case CompareResult.RightPathIsRenamed:
                     {
                        // Moves the right side's item from otherRelPath to relPath, then applies
                        // the same rename to the snapshot; on failure the snapshot keeps the old
                        // path.
                        bool moveSuccess = spRight.Move(otherRelPath, relPath);
                        if (moveSuccess)
                        {
                           stats.numRenameLeft++;
                           this.mSnapshot.RenameDir(otherRelPath, relPath);
                           addToSnapshot = true;
                        }
                        break;
                     }
                  case CompareResult.LeftPathIsRenamed:
                     {
                        bool moveSuccess = spLeft.Move(otherRelPath, relPath);
                        if (moveSuccess)
                        {
                           stats.numRenameRight++;
                           this.mSnapshot.RenameDir(otherRelPath, relPath);
                           addToSnapshot = true;
                        }
                        break;
                     }
                  case CompareResult.DeletedLeft:
                     {
                        // The deletion is mirrored on the right and the snapshot entry removed;
                        // when the left no longer has the containing folder, RemoveEmptyFolder is
                        // called for it on the right.
                        bool deleteSuccess = spRight.Delete(relPath);
                        if (deleteSuccess)
                        {
                           addToSnapshot = mSnapshot.Remove(relPath);
                           stats.numDeleteRight++;

                           if (!spLeft.ContainerFolderExists(relPath))
                           {
                              spRight.RemoveEmptyFolder(relPath);
                           }

                           addToSnapshot = true;
                        }
                        break;
                     }
                  case CompareResult.DeletedRight:
                     {
                        // Same steps with the sides swapped: delete on the left, drop the entry,
                        // and call RemoveEmptyFolder on the left when the right lacks the
                        // containing folder.
                        bool deleteSuccess = spLeft.Delete(relPath);
                        if (deleteSuccess)
                        {
                           addToSnapshot = mSnapshot.Remove(relPath);

                           if (!spRight.ContainerFolderExists(relPath))
                           {
                              spLeft.RemoveEmptyFolder(relPath);
                           }

                           stats.numDeleteLeft++;
                           addToSnapshot = true;
                        }
                        break;
                     }
                  default:
                     DBG.ERROR("### Unknown CompareResult: " + compareResult);
                     break;
               }
            }

            if(addToSnapshot)
            {
               // Reached only when an action set addToSnapshot, and uses the root-based path
               // chosen above.
               mPolicy.SetOutlookBackedUp(fullPath);
            }
         }
         catch (Exception e)
         {
            DBG.ERROR("HandleSyncActionEvent: " + e.ToString());
         }
         finally
         {
            DBG.VERBOSE(string.Format("***** Action Result: {0} {1} ", compareResult.ToString(), addToSnapshot ? @"SUCCESS" : @"FAILED"));
         }
      }

      /// <summary>
      /// Repoints both sync points at the new directories and leaves the snapshot, stats, delegates
      /// and instance ID as they were.
      /// </summary>
      public void UseNewSyncRuleAndFileStore(SyncRule newSyncRule, IFileStoreSync newFileStore)
      {
         this.syncRule = newSyncRule;
         this.mFileStore = newFileStore;
         this.spLeft.UpdateRootDir(this.syncRule.LeftDir);
         this.spRight.UpdateRootDir(this.syncRule.RightDir);
      }
   }
}
