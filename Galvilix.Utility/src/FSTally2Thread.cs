/*
 * Runs a background thread that adds up bytes, files and a per-extension distribution over a list
 * of root paths, with one running total shared by all of them. For each directory it asks
 * FSTally2.GetTallyInfo for counts, then descends into subfolders when Recursive is set. A
 * directory is skipped if it is blacklisted, unreadable, missing, hidden while CountHidden is off,
 * excluded, or a system or temporary folder with no .pst files outside the listed user folders.
 * Changes reach Notify as snapshots kept in TallyInfo. Once CancelRequested is set, the walk stops
 * and no further notices go out.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace Galvilix.Utility
{
	//---------------------------------------------------------------
	//
	//	FSTally2Thread
	//
	//!	Super-class of class for calculating structure of given content
	//
	//		Methods
	//			Run				Start the thread
	//			Suspend			Pause the thread
	//			Resume			Resume a suspended thread
	//			
	//---------------------------------------------------------------
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]

	public class FSTally2Thread
	{
		public delegate void	Tally2ProgressEventHandler( Object sender, FSTally2Command.Tally2ProgressEventArgs args );

		public event		Tally2ProgressEventHandler	Notify;

		bool		mRecursive;
		string[]	mSearchDirs;
		PathSpec[]  mExcludedPaths;
		string[]	mExtensionFilters;
		string		mTag;
		Thread		mThread;
		protected	IBlacklist	mBlacklist;
		protected	FSTally2	mTally;
		/// <summary>
		/// The last snapshot sent to listeners. DoNotify replaces it with a new object on every
		/// notice.
		/// </summary>
		protected	FSTally2Info	mTallyInfo;
		protected	bool		bCountHidden;
		public	bool		CountHidden
		{
			get { return bCountHidden; }
			set { bCountHidden = value; }
		}

		protected	bool		bNeedExtensionDetails;

		public	bool		CancelRequested;
		public	bool		IsDone = true;
		
		public	string[]	Paths
		{
			get { return mSearchDirs; }
		}

		public	bool		Recursive
		{
			get {return mRecursive; }
		}

		public FSTally2		Tally
		{
			get { return mTally; }
		}
		public FSTally2Info TallyInfo
		{
			get { return mTallyInfo; }
		}
		public string[] ExtensionFilters
		{
			get {return mExtensionFilters; }
		}

		public FSTally2Thread( FSTally2 tally, string[] paths, bool recursive, string[] fileExtensions, string tag, PathSpec[] excludedPaths, IBlacklist blacklist, bool countHidden )
		{
			mTally				= tally;
			mRecursive			= recursive;
			mTallyInfo			= new FSTally2Info( 0, 0 );
			mTag				= tag;
			mSearchDirs			= paths;
			mExcludedPaths		= excludedPaths;
			mExtensionFilters	= fileExtensions;
			mBlacklist			= blacklist;
			bCountHidden		= countHidden;
			mThread				= new Thread( new ThreadStart( DoWork ) );
		}
		/// <summary>
		/// needExtensionDetails is passed through to GetTallyInfo. The other constructor leaves it
		/// false.
		/// </summary>
		public FSTally2Thread( FSTally2 tally, string[] paths, bool recursive, string[] fileExtensions, string tag, PathSpec[] excludedPaths, IBlacklist blacklist, bool countHidden, bool needExtensionDetails ) : this( tally, paths, recursive, fileExtensions, tag, excludedPaths, blacklist, countHidden )
		{
			bNeedExtensionDetails = needExtensionDetails;
		}

		/// <summary>
		/// A Thread can be started only once, so calling Run a second time on the same instance
		/// makes Start throw.
		/// </summary>
		public void	Run()
		{
			IsDone = false;
			mThread.Start();
		}

		public void Suspend()
		{
			if ( mThread.ThreadState == System.Threading.ThreadState.Running )
			{
				mThread.Suspend();
			}
		}

		public void	Resume()
		{
			if ( mThread.ThreadState == System.Threading.ThreadState.Suspended )
			{
				mThread.Resume();
			}
		}

		private	void	DoWork()
		{
			Thread.Sleep(1000);
			IsDone = false;
			DoTally( bNeedExtensionDetails );
			if ( CancelRequested )
			{
				IsDone = true;
				return;
			}
			IsDone = true;
		}

		
		/// <summary>
		/// A single running tally collects totals across every root path. Null entries are logged
		/// and skipped, and a final notice goes out at the end.
		/// </summary>
		private void DoTally( bool needExtensionDetails )
		{
			FSTally2Info runningTally = new FSTally2Info();
			DoNotify( runningTally, String.Empty, true );
			if ( CancelRequested )
			{
				IsDone = true;
				return;
			}
			foreach ( string path in mSearchDirs )
			{
				if ( path == null )
				{
					DBG.ERROR( "### FSTally2Thread::DoTally() - Path is null in mSearchDirs" );
					continue;
				}
				if ( CancelRequested )
				{
					IsDone = true;
					return;
				}
				DoTally( path, runningTally, needExtensionDetails );
			}

			DoNotify( runningTally, String.Empty, false );
		}

		private void DoTally( string path, FSTally2Info runningTally, bool needExtensionDetails )
		{
			try
			{
				if ( mBlacklist != null && mBlacklist.IsBlacklisted( path ) )
				{
					DBG.VERBOSE( "FSTally2Thread::DoTally() - Can't tally, path is blacklisted - " + path );
					return;
				}

				if ( IOPermissions.HasPermission( path, System.Security.AccessControl.FileSystemRights.Read ) == false )
				{
					DBG.VERBOSE( "FSTally2Thread::DoTally() - Can't tally, no Read permissions to path " + path );
					return;
				}

				bool	noOutlook = false;

				if ( CancelRequested )
				{
					IsDone = true;
					return;
				}
				if ( Directory.Exists( path ) == false )
				{
					DBG.WARNING( "*** FSTally2Thread::DoTally() - path doesn't exist - " + path );
					return;
				}

				DirectoryInfo info = new DirectoryInfo( path );
				// A system or temporary folder that has .pst files anywhere below it is always
				// walked, with noOutlook set. One with no .pst files gets the hidden and
				// user-folder checks. A folder that is only hidden falls to the else branch.
				if ( info.Parent != null && ( (info.Attributes & ( FileAttributes.System | FileAttributes.Temporary )) != 0 ) )
				{
					FileInfo[] pstFiles;
					try
					{
						// Searching all subfolders can fail on one unreadable folder, and that
						// skips the whole directory.
						pstFiles = info.GetFiles("*.pst", SearchOption.AllDirectories);
					}
					catch ( Exception e )
					{
						DBG.VERBOSE( "FSTally2Thread::DoTally() - Can't tally path " + path + " - " + e.ToString() );
						return;
					}
					if (( pstFiles != null ) && ( pstFiles.Length == 0 ))
					{
						if ( bCountHidden == false && ( (info.Attributes & ( FileAttributes.Hidden )) != 0 ) )
						{
							return;
						}
						// We need to check these files to make sure
						// that some application doesn't mark it's users' files with the Hidden/System/Temporary attribute
						if ( !Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ).StartsWith( path )  &&
							!Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ).StartsWith( path )  &&
							!Environment.GetFolderPath( Environment.SpecialFolder.Desktop ).StartsWith( path ) &&
							!Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ).StartsWith( path ) &&
							!Environment.GetFolderPath( Environment.SpecialFolder.Favorites ).StartsWith( path ) &&
							!Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ).StartsWith( path ) &&
							!Environment.GetFolderPath( Environment.SpecialFolder.Personal ).StartsWith( path ) )
						{
							return;
						}
					}
					else
					{
						noOutlook = true;
					}
				}
				else
				{
					if (( info.Parent != null ) && (bCountHidden == false) && ( (info.Attributes & ( FileAttributes.Hidden )) != 0 ) )
					{
						return;
					}
				}

				if ( mExcludedPaths != null )
				{
					// The added backslash makes a spec of "C:\Data\" match "C:\Data" but not
					// "C:\Database". The comparison ignores case.
					string compare = path;
					if ( compare.EndsWith( @"\" ) == false )
						compare += @"\";

					foreach ( PathSpec p in mExcludedPaths )
					{
						if ( compare.ToLower().StartsWith( p.Path.ToLower() ) )
						{
							return;
						}
					}
				}
			
				mTally.Blacklist = mBlacklist;
				FSTally2Info fileTally = mTally.GetTallyInfo( path, mExtensionFilters, mTag, noOutlook, needExtensionDetails );

				// A null result means nothing is added and the subfolders are not walked.
				if ( fileTally != null )
				{
					runningTally.TotalBytes += fileTally.TotalBytes;
					runningTally.TotalFiles += fileTally.TotalFiles;
					// The first non-empty distribution is taken over as it is. Later merges add
					// into the TotalTally objects it holds.
					if ( runningTally.FileTypeDistribution.Count == 0 )
						runningTally.FileTypeDistribution = fileTally.FileTypeDistribution;
					else
					{
						foreach( string n in fileTally.FileTypeDistribution.Keys )
						{
							if ( runningTally.FileTypeDistribution.ContainsKey( n ) )
							{
								((TotalTally)runningTally.FileTypeDistribution[n]).TotalFiles += ((TotalTally)fileTally.FileTypeDistribution[n]).TotalFiles;
								((TotalTally)runningTally.FileTypeDistribution[n]).TotalBytes += ((TotalTally)fileTally.FileTypeDistribution[n]).TotalBytes;
							}
							else
							{
								runningTally.FileTypeDistribution.Add( n, (TotalTally)fileTally.FileTypeDistribution[n] );
							}
						}
					}
					DoNotify( runningTally, path, false );

					if ( mRecursive )
					foreach ( string sub in Directory.GetDirectories( path ) )
					{
						if ( CancelRequested )
						{
							IsDone = true;
							return;
						}
						DoTally( sub, runningTally, needExtensionDetails );
					}
				}

				return;
			}

			catch ( Exception e )
			{
				// An exception ends only this directory's branch, and the caller continues with
				// the next sibling or root.
				Trace.WriteLine( "FSTally2Thread::DoTally - " + e.ToString() + "\n" + path  );
			}
		}
		
		/// <summary>
		/// Once a cancel is asked for, no more notices go out, including the final one. Each notice
		/// sends a new snapshot of the byte and file counts and of the distribution.
		/// </summary>
		public void	DoNotify( FSTally2Info runningTally, string currentPath, bool forceNotify )
		{
			// For example, with 5 files and 1000 bytes already reported, a running total of 5 and
			// 1000 is sent only when forced.
			lock( this )
			{
				if ( CancelRequested )
					return;

				if ( forceNotify || 
					( runningTally.TotalFiles != mTallyInfo.TotalFiles ||
						runningTally.TotalBytes != mTallyInfo.TotalBytes ) )
				{
					mTallyInfo	= new FSTally2Info( runningTally.TotalBytes, runningTally.TotalFiles );
					foreach ( System.Collections.DictionaryEntry n in runningTally.FileTypeDistribution )
						mTallyInfo.FileTypeDistribution.Add( n.Key, new TotalTally( ((TotalTally)n.Value).TotalBytes, ((TotalTally)n.Value).TotalFiles ) );
					if ( Notify != null )
					{
						Notify( this, new FSTally2Command.Tally2ProgressEventArgs( mTallyInfo, currentPath ) );
					}
				}
			}
		}
	}
}
