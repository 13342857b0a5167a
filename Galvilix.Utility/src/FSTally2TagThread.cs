/*
 * Runs a background thread that walks a directory tree and, for every tag added with AddTag, adds
 * up the bytes and files that the tag's FSTally2Tag object reports for each directory. Each pass
 * keeps its own table of running totals per tag. DoNotify compares those totals with the last
 * reported ones in TallyInfo and raises Notify when they differ. RemoveTag cancels a tag so the
 * walk skips it, and removing the last tag sets CancelRequested. Setting RestartRequested makes
 * the current walk unwind, after which DoTally starts a fresh pass from zero.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Galvilix.Utility
{
	//---------------------------------------------------------------
	//
	//	FSTally2TagThread
	//
	//!	Super-class of class for calculating tags
	//
	//	Public interface:
	//		Methods
	//			Run				Start the thread
	//			Suspend			Pause the thread
	//			Resume			Resume a suspended thread
	//			
	//---------------------------------------------------------------
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]

	public class FSTally2TagThread
	{
		/// <summary>
		/// Progress notice for one tag: its running totals, the directory where they last changed
		/// (empty for the start and end notices), and the tag name.
		/// </summary>
		public class FSTally2TagProgressEventArgs : EventArgs
		{
			#region Fields (3) 

 			private FSTally2Info mTally;
			private	string	mPath;
			private	string	mTag;
			#endregion Fields 

			#region Properties (3) 

			public FSTally2Info Tally
			{ get { return mTally; }}
			public string Path
			{ get { return mPath; }}
			public string TagItem
			{ get { return mTag; }}
			#endregion Properties 

			#region Ctors (1) 

			public FSTally2TagProgressEventArgs( FSTally2Info tally, string currentPath, string tagItem)
			{
				mTally	= tally;
				mPath	= currentPath;
				mTag	= tagItem;
			}
			#endregion Ctors 

			#region Methods (1) 

			// Public Methods (1) 

			public override string ToString()
			{
				ResourceManager rm	= new ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
				System.Text.StringBuilder result = new System.Text.StringBuilder();
				// The resource format receives the file count, the byte total as a KB/MB/GB string
				// and the path as arguments 0, 1 and 2. The tag is not passed to it.
				result.AppendFormat( rm.GetString("TallyProgress.Text"), mTally.TotalFiles, Formatter.Instance.BytesToKBMBGB((ulong)mTally.TotalBytes), mPath);
				return result.ToString();
			}
			#endregion Methods 
		}
		public delegate void	Tally2ProgressEventHandler( Object sender, FSTally2Command.Tally2ProgressEventArgs args );
		public delegate void	TagTallyProgressEventHandler( Object sender, FSTally2TagProgressEventArgs args );
		
		public event		TagTallyProgressEventHandler	Notify;

		/// <summary>
		/// Filled in place with the FSTally2Tag object for each tag. The table comes from the
		/// constructor's caller, so that caller sees the entries AddTag and RemoveTag write.
		/// </summary>
		protected	Hashtable	mTally;
		/// <summary>
		/// Last totals reported per tag. DoNotify skips tags whose entry is null, so a removed tag
		/// gets no further notices.
		/// </summary>
		protected	Hashtable	mTallyInfo;

		bool		mRecursive;
		string		mSearchDir;
		ArrayList	mTags;
		/// <summary>
		/// A tag maps to true once RemoveTag cancels it. AddTag resets it to null. Both the walk
		/// and the TagRemoved callback read it.
		/// </summary>
		Hashtable	mCancelledTags;
		Thread		mThread;

		bool		mRestartRequested;
		public	bool		RestartRequested
		{
			get { return mRestartRequested; }
			set { mRestartRequested = value; }
		}
		public	bool		CancelRequested;
		public	bool		IsDone = true;
		
		public	Hashtable	CancelledTags
		{ 
			get { return mCancelledTags; }
		}

		public	string		SearchPath
		{
			get { return mSearchDir; }
		}
		
		public	bool		Recursive
		{
			get {return mRecursive; }
		}

		public Hashtable	Tally
		{
			get { return mTally; }
		}
		public Hashtable	TallyInfo
		{
			get { return mTallyInfo; }
		}

		/// <summary>
		/// The thread is only created here. Nothing runs until Run is called.
		/// </summary>
		public FSTally2TagThread( Hashtable tally, string path, bool recursive )
		{
			mTally			= tally;
			mRecursive		= recursive;
			mTallyInfo		= new Hashtable();
			mTags			= new ArrayList();
			mCancelledTags	= new Hashtable();

			mSearchDir = path;
			mThread = new Thread( new ThreadStart( DoWork ) );
		}

		/// <summary>
		/// A duplicate tag is ignored. A new or re-added tag gets a fresh FSTally2Tag, zero
		/// reported totals and its cancel mark cleared.
		/// </summary>
		public void	AddTag( string tag )
		{
			if ( mTags.Contains( tag ) == false )
			{
				mTags.Add( tag );
				mTally[ tag ] = new FSTally2Tag( tag, new TagRemoved( TagRemoved ) );
				mTallyInfo[ tag ] = new FSTally2Info();

				if ( mCancelledTags[ tag ] != null )
				{
					mCancelledTags[ tag ] = null;
				}
			}
		}

		/// <summary>
		/// Handed to each FSTally2Tag as its callback. It answers true only while the tag is marked
		/// cancelled.
		/// </summary>
		bool	TagRemoved( string tag )
		{
			bool	result = false;
			if ( mCancelledTags[ tag ] != null )
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// After this the walk skips the tag and DoNotify ignores it. When no tags remain, the
		/// whole walk is cancelled.
		/// </summary>
		public void	RemoveTag( string tag )
		{
			if ( mCancelledTags[ tag ] == null )
			{
				mCancelledTags[ tag ] = true;
			}

			if ( mTags.Contains( tag ) )
			{
				mTags.Remove( tag );
			}
			mTally[ tag ] = null;
			mTallyInfo[ tag ] = null;

			if ( mTags.Count == 0 )
			{
				CancelRequested = true;
			}
		}

		/// <summary>
		/// A stopped thread cannot be started again, so a new one is built. It is started only if
		/// it is not already alive, and the cancel and done flags are reset first.
		/// </summary>
		public void	Run()
		{
			if ( mThread.ThreadState == System.Threading.ThreadState.Stopped )
			{
				mThread = new Thread( new ThreadStart( DoWork ) );
			}
			if ( mThread.ThreadState != System.Threading.ThreadState.Running && mThread.IsAlive == false )
			{
				CancelRequested = false;
				IsDone = false;
				mThread.Start();
			}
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

		/// <summary>
		/// Sleeps one second before tallying. Any exception is traced and IsDone is still set, so a
		/// caller polling IsDone sees the end.
		/// </summary>
		private	void	DoWork()
		{
			System.Threading.Thread.Sleep(1000);

			try
			{
				DoTally();
				if ( CancelRequested )
				{
					IsDone = true;
					return;
				}
				IsDone = true;
			}
			catch( Exception e )
			{
				Trace.WriteLine( "FSTally2TagThread::DoWork - " + e.ToString() );
				IsDone = true;
			}
		}

		/// <summary>
		/// Each pass starts with an empty table, so a restart counts from zero. If a restart was
		/// requested during the walk, the flag is cleared and the whole pass runs again.
		/// </summary>
		private void DoTally()
		{
			Hashtable runningTallies = new Hashtable();
			DoNotify( runningTallies, String.Empty, true );
			if ( CancelRequested )
			{
				IsDone = true;
				return;
			}
			DoTally( mSearchDir, runningTallies );
			DoNotify( runningTallies, String.Empty, false );
			if ( RestartRequested )
			{
				RestartRequested = false;
				DoTally();
			}
		}

		private void DoTally( string path, Hashtable runningTallies )
		{
			try
			{
				if ( CancelRequested )
				{
					IsDone = true;
					return;
				}
				if ( RestartRequested )
					return;

				if ( Directory.Exists( path ) == false )
				{
					DBG.WARNING( String.Format( "DoTally: {0} doesn't exist.", path ) );
					return;
				}

				DirectoryInfo info = new DirectoryInfo( path );
				// A hidden, system or temporary folder that is not a drive root is skipped, unless
				// one of the listed user folders starts with its path. For example, a hidden
				// C:\Users\a\AppData is still walked because the ApplicationData folder lies
				// inside it.
				if ( info.Parent != null && ( (info.Attributes & ( FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary )) != 0 ) )
				{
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

				// The walk iterates a copy because AddTag and RemoveTag can change mTags from
				// another thread. Changing an ArrayList while enumerating it throws.
				ArrayList tags = (ArrayList)mTags.Clone();
				FSTally2Info	fTallyInfo;
				FSTally2Info	runningTally;

				// Find matching files in this directory
				foreach ( string tag in tags )
				{
					if ( mCancelledTags[ tag ] == null )
					{
						// Asks the tag's own object for this directory's counts. A null result
						// adds nothing for that tag.
						fTallyInfo = ((FSTally2Tag)mTally[ tag ]).GetTallyInfo( path, tag );

						if ( fTallyInfo != null )
						{
							if ( runningTallies[ tag ] != null )
								runningTally = (FSTally2Info)runningTallies[ tag ];
							else
								runningTally = new FSTally2Info();

							runningTally.TotalBytes += fTallyInfo.TotalBytes;
							runningTally.TotalFiles += fTallyInfo.TotalFiles;

							// Stored back because the first hit for a tag creates the running
							// entry. The notice then reports this path.
							runningTallies[ tag ] = runningTally;
							DoNotify( runningTallies, path, false );
						}

						if ( RestartRequested )
							return;
					}

				}

				// Loop through each sub-folder in this path
				foreach ( string sub in Directory.GetDirectories( path ) )
				{
					if ( CancelRequested )
					{
						IsDone = true;
						return;
					}
					if ( RestartRequested )
						return;

					DoTally( Path.Combine( path, sub ), runningTallies );
				}
				return;
			}

			catch( Exception e )
			{
				// An exception ends only this directory's branch. The parent's loop carries on
				// with its remaining subfolders.
				Trace.WriteLine( String.Format( "FSTally2TagThread::DoTally( {0} ) - {1}", path, e.ToString() ) );
			}
		}
		
		/// <summary>
		/// Locked so notices from the worker and any outside caller do not interleave. A copy is
		/// stored, so later additions to the running object do not change the saved totals. For
		/// example, with 10 files and 4096 bytes saved, a running total of 10 and 4096 sends
		/// nothing unless forced, while 11 files sends a notice and saves 11.
		/// </summary>
		public void	DoNotify( Hashtable runningTallies, string currentPath, bool forceNotify )
		{
			lock( this )
			{
				try
				{
					foreach ( DictionaryEntry de in runningTallies )
					{
						FSTally2Info runningTally = (FSTally2Info)de.Value;
						string tag = (string)de.Key;

						FSTally2Info previousTally = (FSTally2Info)mTallyInfo[ tag ];
						if ( previousTally != null )
						{
							if ( forceNotify || 
								 ( runningTally.TotalFiles != previousTally.TotalFiles ||
									runningTally.TotalBytes != previousTally.TotalBytes ) )
							{
								if ( Notify != null )
								{
									Notify( this, new FSTally2TagProgressEventArgs( runningTally, currentPath, tag ) );
								}

								FSTally2Info storedTally = new FSTally2Info();
								storedTally.TotalBytes = runningTally.TotalBytes;
								storedTally.TotalFiles = runningTally.TotalFiles;
								mTallyInfo[ tag ] = storedTally;
							}
						}
					} // end foreach
				}
				catch( Exception e )
				{
					Trace.WriteLine( "FSTally2TagThread::DoPostUpdate - " + e.ToString() );
				}
			}
		}
	}
}
