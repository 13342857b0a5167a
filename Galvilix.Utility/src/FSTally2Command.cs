/*
 * Counts files and bytes under a set of folders as a background operation, either as one running
 * total or split by extension, and reports progress through two events. DoWork pauses, then
 * DoTally walks each search path, calling one of two recursive DoTally overloads chosen by
 * TallyForCollection. Each overload skips missing, hidden-or-system and excluded folders, asks the
 * shared FSTally2 object for counts at that folder, adds them into a running accumulator and
 * recurses into subfolders that are not links. After each folder the accumulator goes to a
 * DoNotify overload, which raises an event only when the totals differ from the last reported
 * snapshot in mTallyInfo. Cancellation is polled between folders and acknowledged once the walk
 * returns.
 */
using System;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Security.Permissions;

namespace Galvilix.Utility
{
	// EXTERNALLY VISIBLE
	[PermissionSetAttribute( SecurityAction.InheritanceDemand, Name = "FullTrust" )]
	[PermissionSetAttribute( SecurityAction.LinkDemand, Name="FullTrust")]
    public class FSTally2Command : AsyncOperation
    {
        /// <summary>
        /// Raised in single-total mode. The add and remove accessors are Synchronized, which locks
        /// on this instance, the same lock DoNotify takes, so a subscription change never runs
        /// while an event is being raised.
        /// </summary>
        public event Tally2ProgressEventHandler Notify
        {
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            add { mTally2ProgressEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            remove { mTally2ProgressEventHandler -= value; }
        }

        /// <summary>
        /// Raised in per-extension mode, when TallyForCollection is true. Its accessors share the
        /// instance lock with DoNotify in the same way as Notify.
        /// </summary>
        public event Tally2CollectionProgressEventHandler NotifyCollection
        {
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            add { mTally2CollectionProgressEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            remove { mTally2CollectionProgressEventHandler -= value; }
        }

        /// <summary>
        /// Carries a totals snapshot and the folder just counted. An empty Path marks the opening
        /// and closing reports that DoTally() sends.
        /// </summary>
        public class Tally2ProgressEventArgs : EventArgs
        {
            private FSTally2Info mTally;
            private String mPath;

            public FSTally2Info Tally { get { return mTally; } }
            public String Path { get { return mPath; } }

            public Tally2ProgressEventArgs( FSTally2Info tally, String currentPath )
                : base()
            {
                mTally = tally;
                mPath = currentPath;
            }

            /// <summary>
            /// Fills the TallyProgress.Text format from the FormStrings resources with, in order,
            /// the file count, the byte total made readable by Formatter, and the path. A new
            /// ResourceManager is created on every call.
            /// </summary>
            public override String ToString()
            {
                ResourceManager rm = new ResourceManager( "Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly() );

                StringBuilder sb = new StringBuilder();

                sb.AppendFormat(
                    rm.GetString( "TallyProgress.Text" ),
                    mTally.TotalFiles,
                    Formatter.Instance.BytesToKBMBGB((UInt64)mTally.TotalBytes ),
                    mPath
                    );

                return sb.ToString();
            }
        }

        /// <summary>
        /// Collection counterpart of Tally2ProgressEventArgs, holding the per-extension snapshot
        /// taken in DoNotify.
        /// </summary>
        public class Tally2CollectionProgressEventArgs : EventArgs
        {
            private FSTally2Collection mTallyCollection;
            private String mPath;

            public FSTally2Collection TallyCollection { get { return mTallyCollection; } }
            public String Path { get { return mPath; } }

            public Tally2CollectionProgressEventArgs( FSTally2Collection tallyCollection, String currentPath )
                : base()
            {
                mTallyCollection = tallyCollection;
                mPath = currentPath;
            }

            public override String ToString()
            {
                ResourceManager rm = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());

                StringBuilder sb = new StringBuilder();

                // Only the collection's grand total appears in the text; the per-extension entries
                // are not shown.
                FSTally2Info tally = mTallyCollection.Total;

                sb.AppendFormat(
                    rm.GetString( "TallyProgress.Text" ),
                    tally.TotalFiles,
                    Formatter.Instance.BytesToKBMBGB((UInt64)tally.TotalBytes),
                    mPath
                    );

                return sb.ToString();
            }
        }
        
        #region Protected Members
        protected FSTally2 mTally;
        /// <summary>
        /// Last totals passed to a progress event and the baseline DoNotify compares against. It is
        /// rebuilt as a new object on each report, so a handler that keeps an earlier one does not
        /// see later additions.
        /// </summary>
        protected FSTally2Info mTallyInfo;
        /// <summary>
        /// New collection built from the running collection's table and total at the last
        /// per-extension report.
        /// </summary>
        private FSTally2Collection mTallyCollection;
        
        private Tally2ProgressEventHandler mTally2ProgressEventHandler;
        private Tally2CollectionProgressEventHandler mTally2CollectionProgressEventHandler;
        
        private bool mRecursive;
        private String[] mSearchDirs;
        /// <summary>
        /// Folders to skip, matched in the DoTally overloads as case-insensitive text prefixes of
        /// the folder path plus a trailing backslash.
        /// </summary>
        private PathSpec[] mExcludedPaths;
        private String[] mExtensionFilters;
        /// <summary>
        /// Passed unchanged to FSTally2 on every folder query.
        /// </summary>
        private bool mCountall;
        private String mTag;
        private int mRating;

        /// <summary>
        /// Chooses between the per-extension walk and the single-total walk.
        /// </summary>
        private bool mTallyForCollection;

        public delegate void Tally2ProgressEventHandler( object sender, Tally2ProgressEventArgs args );
        public delegate void Tally2CollectionProgressEventHandler( object sender, Tally2CollectionProgressEventArgs args );
        #endregion

        #region Construction
        /// <summary>
        /// Stores the settings as given; the tag stays null, and the reported snapshot starts at
        /// zero files and zero bytes.
        /// </summary>
        public FSTally2Command( System.ComponentModel.ISynchronizeInvoke isi,
                                    FSTally2 tally,
                                    String[] paths,
                                    Boolean recursive,
                                    Boolean countall,
                                    String[] fileExtensions,
                                    PathSpec[] excludedPaths
                                    )
            : base( isi )
        {
            mTally = tally;
            mRecursive = recursive;
            mCountall = countall;
            mTallyInfo = new FSTally2Info(0,0);
            mTag = null;
            mSearchDirs = paths;
            mExcludedPaths = excludedPaths;
            mExtensionFilters = fileExtensions;
        }

        /// <summary>
        /// With this overload the rating stays at 0.
        /// </summary>
        /// <summary>
        /// As the engine's scanner builds it: every file under paths, folders in excludedPaths
        /// and blacklisted paths left out.
        /// </summary>
        public FSTally2Command( System.ComponentModel.ISynchronizeInvoke isi,
                                    FSTally2 tally,
                                    String[] paths,
                                    Boolean recursive,
                                    String[] includePatterns,
                                    String excludePattern,
                                    PathSpec[] excludedPaths,
                                    IBlacklist blacklist,
                                    Boolean skipBackupChecks,
                                    Boolean strongTyping
                                    )
            : this( isi, tally, paths, recursive, true, includePatterns, excludedPaths )
        {
            // Chains to the first constructor with countall set to true, then stores the blacklist
            // on the FSTally2 object passed in rather than on this command.
            tally.Blacklist = blacklist;
        }

        /// <summary>
        /// As the sync confirm page builds it (ConfirmSelectionsSync): without type checks.
        /// </summary>
        public FSTally2Command( System.ComponentModel.ISynchronizeInvoke isi,
                                    FSTally2 tally,
                                    String[] paths,
                                    Boolean recursive,
                                    String[] includePatterns,
                                    String excludePattern,
                                    PathSpec[] excludedPaths,
                                    IBlacklist blacklist,
                                    Boolean skipBackupChecks
                                    )
            : this( isi, tally, paths, recursive, includePatterns, excludePattern, excludedPaths, blacklist, skipBackupChecks, false )
        {
        }

        /// <summary>
        /// Same as the first constructor, but with a tag that is handed to FSTally2 on each folder
        /// query.
        /// </summary>
        public FSTally2Command( System.ComponentModel.ISynchronizeInvoke isi,
                                    FSTally2 tally,
                                    String[] paths,
                                    Boolean recursive,
                                    Boolean countall,
                                    String[] fileExtensions,
                                    String tag,
                                    PathSpec[] excludedPaths
                                    )
            : base( isi )
        {
            mTally = tally;
            mRecursive = recursive;
            mCountall = countall;
            mTallyInfo = new FSTally2Info(0,0);
            mTag = tag;
            mSearchDirs = paths;
            mExcludedPaths = excludedPaths;
            mExtensionFilters = fileExtensions;
        }

        /// <summary>
        /// Same as the tagged constructor, with a rating that is also handed to FSTally2 on each
        /// folder query.
        /// </summary>
        public FSTally2Command( System.ComponentModel.ISynchronizeInvoke isi,
                                    FSTally2 tally,
                                    String[] paths,
                                    Boolean recursive,
                                    Boolean countall,
                                    String[] fileExtensions,
                                    String tag,
                                    int rating,
                                    PathSpec[] excludedPaths
                                    )
            : base( isi )
        {
            mTally = tally;
            mRecursive = recursive;
            mCountall = countall;
            mTallyInfo = new FSTally2Info(0,0);
            mTag = tag;
            mRating = rating;
            mSearchDirs = paths;
            mExcludedPaths = excludedPaths;
            mExtensionFilters = fileExtensions;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Must be set before the work starts. DoTally() reads it for each search path and again
        /// for the closing report.
        /// </summary>
        public bool TallyForCollection
        {
            get { return mTallyForCollection; }
            set { mTallyForCollection = value; }
        }

        /// <summary>
        /// Returns the array the caller passed in, not a copy.
        /// </summary>
        public String[] Paths { get { return mSearchDirs; } }

        public Boolean Recursive { get { return mRecursive; } }

        public FSTally2 Tally { get { return mTally; } }

        /// <summary>
        /// Replaced under the instance lock each time DoNotify reports, so it holds the latest
        /// reported totals.
        /// </summary>
        public FSTally2Info TallyInfo { get { return mTallyInfo; } }

        public String[] ExtensionFilters { get { return mExtensionFilters; } }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Runs the whole walk after a one-second pause. AcknowledgeCancel is called only after
        /// DoTally has returned, whether it stopped early or finished.
        /// </summary>
        protected override void DoWork()
        {
            System.Threading.Thread.Sleep( 1000 );
            DoTally();

            if ( CancelRequested )
                AcknowledgeCancel();
        }

        /// <summary>
        /// Forces an opening report so listeners get an event before anything is counted. Every
        /// search path then feeds one shared accumulator, so totals add up across paths.
        /// </summary>
        private void DoTally()
        {
            FSTally2Info thisTally = new FSTally2Info();
            FSTally2Collection thisCollection = new FSTally2Collection();
            
            DoNotify( thisTally, String.Empty, true );

            if ( !CancelRequested )
            {
                foreach( String path in mSearchDirs )
                {
                    // A null entry is logged and skipped; the remaining paths are still counted.
                    if ( path == null )
                        DBG.ERROR( "path is null in mSearchDirs in DoTally" );
                    else
                    {
                        // Returning here also skips the closing report, so a cancelled run ends on
                        // the last per-folder event.
                        if ( CancelRequested )
                            return;

                        // The collection walk receives mCountall as an argument, and its recursion
                        // passes mCountall again, so every level uses the same value.
                        if ( mTallyForCollection )
                            DoTally( path, thisCollection, mCountall );
                        else
                            DoTally( path, thisTally );
                    }
                }

                // The closing report is not forced. It fires only if the totals differ from the
                // last per-folder report, which the per-folder reports normally make them equal
                // to.
                if ( mTallyForCollection )
                    DoNotify( thisCollection, String.Empty, false );
                else
                    DoNotify( thisTally, String.Empty, false );
            }
        }

        /// <summary>
        /// Depth-first walk that shares one runningTally object across all levels. It checks
        /// cancel, existence, hidden-or-system status and exclusions, then adds this folder's
        /// counts, reports them and recurses.
        /// </summary>
        private void DoTally( String path, FSTally2Info runningTally )
        {
            if ( CancelRequested )
                return;
            
            if ( !Directory.Exists( path ) )
            {
                DBG.WARNING( String.Format( "DoTally: {0} doesn't exist.", path ) );
                return;
            }

            // check to see if this is a system dir.
		    DirectoryInfo di = new DirectoryInfo( path );
		    bool shouldTally = true;
            if( di.Parent != null && ( ( di.Attributes & ( FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary ) ) != 0 ) )
            {
			    shouldTally = false;
                if(	Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Desktop ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Favorites ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Personal ).StartsWith( path ) )
                    shouldTally = true;
		    }

            if( shouldTally == false )
                return;

            // The trailing backslash lets a spec written as a folder match that folder itself. For
            // example, path "C:\Data\Temp" becomes "C:\Data\Temp\", which spec "c:\data\" matches
            // after both are lowered, so the folder and everything below it are skipped.
            if ( mExcludedPaths != null )
            {
                String testPath = path;
                if ( !testPath.EndsWith( "\\" ) )
                    testPath += "\\";

                foreach ( PathSpec spec in mExcludedPaths )
                {
                    if ( spec.Path.Length <= 3 )
                        continue; // don't exclude an entire drive/volume (C:\, F:\, etc...)

                    if ( testPath.ToLower().StartsWith( spec.Path.ToLower() ) )
                        return;
                }
            }

            // Extension filters, count-all flag, tag and rating all go to FSTally2, which decides
            // what counts at this folder.
            FSTally2Info tallyInfo = mTally.GetTallyInfo( path, mExtensionFilters, mCountall, mTag, mRating );
            
            // A null result ends the walk here: no counts are added, no report is sent and no
            // subfolders are visited.
            if ( tallyInfo != null )
            {
                runningTally.TotalBytes += tallyInfo.TotalBytes;
                runningTally.TotalFiles += tallyInfo.TotalFiles;

                DoNotify( runningTally, path, false );

                foreach( String d in Directory.GetDirectories( path ) )
                {
                    // A cancel stops the remaining sibling folders. Deeper calls return at their
                    // own first check, so the walk unwinds without further counting.
                    if ( CancelRequested )
                        break;
                    // A linked folder (a junction, a symbolic link such as /proc/self/root) is
                    // the folder it points to: following it counts files twice or walks in a circle.
                    if ( ( File.GetAttributes( d ) & FileAttributes.ReparsePoint ) != 0 )
                        continue;
                    DoTally( Path.Combine( path, d ), runningTally );
                }
            }
        }

        /// <summary>
        /// Applies the same folder filtering as the single-total overload. Counts arrive per
        /// extension and are merged by key into tallyCollection, and the grand total is added
        /// separately.
        /// </summary>
        private void DoTally( String path, FSTally2Collection tallyCollection, bool countall )
        {
            if ( CancelRequested )
                return;
            
            if ( !Directory.Exists( path ) )
            {
                DBG.WARNING( String.Format( "DoTally: {0} doesn't exist.", path ) );
                return;
            }

            // check to see if this is a system dir.
		    DirectoryInfo di = new DirectoryInfo( path );
		    bool shouldTally = true;
            // Same hidden, system and temporary rule as in the single-total overload, with the
            // same special-folder exceptions.
            if( di.Parent != null && ( ( di.Attributes & ( FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary ) ) != 0 ) )
            {
			    shouldTally = false;
                if( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Desktop ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Favorites ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ).StartsWith( path ) )
                    shouldTally = true;
                else if( Environment.GetFolderPath( Environment.SpecialFolder.Personal ).StartsWith( path ) )
                    shouldTally = true;
		    }

            if( shouldTally == false )
                return;

            // Same exclusion matching as in the single-total overload: case-insensitive prefixes,
            // with specs of three characters or fewer ignored.
            if ( mExcludedPaths != null )
            {
                String testPath = path;
                if ( !testPath.EndsWith( "\\" ) )
                    testPath += "\\";

                foreach ( PathSpec spec in mExcludedPaths )
                {
                    if ( spec.Path.Length <= 3 )
                        continue; // don't exclude an entire drive/volume (C:\, F:\, etc...)

                    if ( testPath.ToLower().StartsWith( spec.Path.ToLower() ) )
                        return;
                }
            }

            // Returns this folder's counts keyed by extension, along with a Total for the folder.
            FSTally2Collection tallyInfoCollection = mTally.GetTallyInfoCollection( path, mExtensionFilters, countall, mTag, mRating );

            // As in the single-total overload, a null result stops both counting and descent at
            // this folder.
            if ( tallyInfoCollection != null )
            {
                // Merges by key. For example, a running ".jpg" entry of 3 files and 600 bytes plus
                // this folder's 2 files and 400 bytes becomes 5 files and 1000 bytes.
                foreach ( String extension in tallyInfoCollection.TallyInformation.Keys )
                {
                    FSTally2Info runningTally;

                    // No existing entry for this extension starts a fresh zero entry.
                    if ( tallyCollection.TallyInformation[ extension ] != null )
                        runningTally = (FSTally2Info) tallyCollection.TallyInformation[ extension ];
                    else
                        runningTally = new FSTally2Info( 0,0 );
                    
                    FSTally2Info tallyInfo = (FSTally2Info) tallyInfoCollection.TallyInformation[ extension ];

                    runningTally.TotalBytes += tallyInfo.TotalBytes;
                    runningTally.TotalFiles += tallyInfo.TotalFiles;
                    // Writing the entry back is what adds a newly created entry to the running
                    // table.
                    tallyCollection.TallyInformation[extension] = runningTally;
                }

                // The grand total takes the folder's own Total; it is not summed from the
                // per-extension entries.
                tallyCollection.Total.Add( tallyInfoCollection.Total.TotalFiles, tallyInfoCollection.Total.TotalBytes );

                DoNotify( tallyCollection, path, false );

                foreach( String d in Directory.GetDirectories( path ) )
                {
                    if ( CancelRequested )
                        break;
                    // Linked folders are skipped here for the same reason as in the single-total
                    // walk.
                    if ( ( File.GetAttributes( d ) & FileAttributes.ReparsePoint ) != 0 )
                        continue;
                    DoTally( Path.Combine( path, d ), tallyCollection, mCountall );
                }
            }
        }

        /// <summary>
        /// Reports only on change unless forced. For example, with a last report of 10 files and
        /// 2048 bytes, a running tally of 10 files and 2048 bytes raises nothing, while 11 files
        /// and 3072 bytes raises Notify.
        /// </summary>
        public void DoNotify( FSTally2Info runningTally, String currentPath, bool forceNotify )
        {
            // Takes the same instance lock as the Synchronized event accessors, so the handler
            // field cannot change between the null check and the call.
            lock ( this )
            {
                if ( forceNotify ||
                    ( runningTally.TotalFiles != mTallyInfo.TotalFiles ) ||
                    ( runningTally.TotalBytes != mTallyInfo.TotalBytes ) )
                {
                    mTallyInfo = new FSTally2Info( runningTally.TotalBytes, runningTally.TotalFiles );
                    if ( mTally2ProgressEventHandler != null )
                    {
                        // The handler runs on the thread doing the walk, while this lock is held.
                        mTally2ProgressEventHandler( this, new Tally2ProgressEventArgs( mTallyInfo, currentPath ) );
                    }
                }
            }
        }

        /// <summary>
        /// Change detection compares only the collection's grand total with mTallyInfo. A report
        /// then refreshes both the totals snapshot and the collection copy.
        /// </summary>
        public void DoNotify( FSTally2Collection tallyCollection, String currentPath, bool forceNotify )
        {
            lock ( this )
            {
                FSTally2Info tally = tallyCollection.Total;

                if ( forceNotify ||
                    ( tally.TotalFiles != mTallyInfo.TotalFiles ) ||
                    ( tally.TotalBytes != mTallyInfo.TotalBytes ) )
                {
                    mTallyInfo = new FSTally2Info( tally.TotalBytes, tally.TotalFiles );
                    // Handlers receive this copy rather than the running collection that the walk
                    // keeps changing.
                    mTallyCollection = new FSTally2Collection( tallyCollection.TallyInformation, tallyCollection.Total );
                    if ( mTally2CollectionProgressEventHandler != null )
                    {
                        mTally2CollectionProgressEventHandler( this, new Tally2CollectionProgressEventArgs( mTallyCollection, currentPath ) );
                    }
                }
            }
        }

        #endregion
    }
}
