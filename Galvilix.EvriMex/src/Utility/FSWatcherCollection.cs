using System;
using System.IO;
using System.Collections;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using TUtil = Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Callers and subclasses need full trust because this type creates file system watchers over
	/// arbitrary paths.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FSWatcherCollection : System.IDisposable 
	{		
		#region Private Members
		private bool	IsDisposed = false;
		private bool	bCDrivePathAdded = false;

		// list of watchers to associate events with.
		private Hashtable				mWatchers;		
		private StringCollection		mBlacklistedPaths = new StringCollection();

		// to hold all root directories under current drive
		private Hashtable				mDirRootList = new Hashtable();
		// event handlers added
		FSWatcherEventHandler ad;
		FSWatcherErrorHandler ae;

		/// <summary>
		/// Buffer size in bytes handed to every watcher created here; 65536 is 64 KB.
		/// </summary>
		private int bufferSize = 65536;
		#endregion

		#region Properties
		// dirty hack to make it enumerable
		public IDictionaryEnumerator Watchers {
			// The enumerator is over the live table, so a later WatchThese call replaces the table
			// it walks.
			get { if(IsDisposed) throw new ObjectDisposedException("Object Disposed"); return mWatchers.GetEnumerator();}
		}
				
		#endregion	

		#region Constructors and Destructors
		public FSWatcherCollection()
		{
			mWatchers = new Hashtable();
		}

		~FSWatcherCollection()
		{
			Dispose(false);
		}
		#endregion	

		#region Events
		public event FSWatcherEventHandler Notify 
		{
			// Synchronized accessors lock on this instance, the same monitor WatchThese takes, so
			// subscribing waits for a rebuild.
			[MethodImpl(MethodImplOptions.Synchronized)] add {ad += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {ad -= value;}
		}

		public event FSWatcherErrorHandler Error 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add {ae += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {ae -= value;}
		}
		#endregion

		#region Methods - Public

		/// <summary>
		/// Adds a watcher for every sub directory of the given directory
		/// </summary>
		/// <param name="watcherList">the actual list container</param>
		/// <param name="parentDir">the root directory</param>
		public void GetWatchListForDir(Hashtable watcherList, string parentDir)
		{
			foreach (string dir in Directory.GetDirectories(parentDir))
			{
				if(!Blacklist.Instance.PathIsSysHiddenTemp(dir))
				{
					TUtil.DBG.INFO(String.Format("Path: {0}", dir));
					this.AddWatcher(watcherList, dir, bufferSize, true);
				}
				else
					TUtil.DBG.INFO(String.Format("Path is System, Hidden or Temp: {0}", dir));
			}
		}

		/// <summary>
		/// Adds all root directories of the system drive to list
		/// </summary>
		/// <param name="watcherList">the actual list container</param>
		public void AddRootDirectoriesToWatchList(Hashtable watcherList)
		{
			Hashtable table = new Hashtable();
			table = this.BuildRootDirectoriesList();

			IDictionaryEnumerator enumerator = table.GetEnumerator();

			while (enumerator.MoveNext())
			{
				this.AddWatcher(watcherList, enumerator.Key.ToString(), bufferSize, true);
			}
		}



		/// <summary>
		/// Checks whether the system drive is one of the paths to watch.
		/// </summary>
		/// <param name="pathsToWatch">an array of paths to watch</param>
		private bool IsCDriveExist(TUtil.PathSpec[] pathsToWatch)
		{
			string systemDrivePath = TUtil.SpecialPaths.GetSpecialPath("[SystemDrive]");
			bool bCDriveExist = false;

			foreach(TUtil.PathSpec pathSpec in pathsToWatch)
			{
				string source = pathSpec.Path;
						
				if(source == systemDrivePath)
				{
					bCDriveExist = true;
					break;
				}
			}

			return bCDriveExist;
		}

		/// <summary>
		/// Watch the directories and modify the watcher collection accordingly.
		/// Doesn't stop the watchers by default; that must be a separate call.
		/// </summary>
		/// <param name="pathsToWatch">an array of paths to watch</param>
		/// <param name="autoStart">auto start file system watchers</param>
		public void WatchThese(TUtil.PathSpec[] pathsToWatch, bool autoStart)
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			// An empty or null list stops and drops every watcher without disposing them.
			if(pathsToWatch == null || pathsToWatch.Length == 0)
			{
				StopWatchers();
				mWatchers.Clear();
				return;
			}

			lock(this)
			{
				Hashtable oldWatchers, newWatchers;
				FSWatcher tempWatcher;

				// make a local reference to the old watchers list
				//
				oldWatchers = mWatchers;
				newWatchers = new Hashtable();

				// fill the new list with the paths that we want to watch
				//
				foreach(TUtil.PathSpec pathSpec in pathsToWatch)
				{
					string source = pathSpec.Path;

					// Paths that exist neither as a directory nor as a file are logged and skipped
					// rather than failing the whole call.
					if( Directory.Exists(source) || File.Exists(source) )
					{						
						//if drive C entry specified - watch sub directories
						if(TUtil.SpecialPaths.IsSystemDrivePath(source))
						{				
							// For the system drive, each allowed top-level and profile folder gets
							// a recursive watcher, and the drive itself is watched below without
							// subdirectories so only its own entries are reported.
							AddRootDirectoriesToWatchList(newWatchers);

							//add watcher for drive C
							this.AddWatcher(newWatchers, source, bufferSize, false);
						}
						// watcher already exists
						else if((tempWatcher = (FSWatcher) oldWatchers[source]) != null)
						{
							// If the watcher was already in our list, we just transfer it unmodified.
							oldWatchers.Remove(source);
							newWatchers.Add(source, tempWatcher);
						}
						// this is a new watcher
						else
						{
							AddWatcher(newWatchers, source, bufferSize, true);
						}
					}
					else
					{
						TUtil.DBG.INFO(
							String.Format("Ignoring path '{0}' in FSWatcherCollection because it doesn't exist", source));
					}
				}
				
				// install the new watchers
				//
				mWatchers = newWatchers;
				
				// start them up if need be
				//
				if(autoStart)
				{
					StartWatchers();
				}
				
				// get rid of any unreferenced watchers
				//
				foreach(string path in oldWatchers.Keys)
				{
					StopWatcher(oldWatchers, path);
                    tempWatcher = oldWatchers[path] as FSWatcher;
					if(tempWatcher != null) tempWatcher.Dispose();
				}
				oldWatchers.Clear();
			}
			
		}

		public void StopWatchers()
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			foreach(string path in mWatchers.Keys)
			{
				StopWatcher(mWatchers, path);
			}
		}

		public void StartWatchers()
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			foreach(string path in mWatchers.Keys)
			{
				StartWatcher(mWatchers, path);
			}
		}
				
		public void StopWatchers(TUtil.PathSpec[] pathList)
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			foreach(TUtil.PathSpec pathSpec in pathList)
			{
				StopWatcher(mWatchers, pathSpec.Path);
			}
		}
				
		public void StartWatchers(TUtil.PathSpec[] pathList)
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			foreach(TUtil.PathSpec pathSpec in pathList)
			{
				StartWatcher(mWatchers, pathSpec.Path);
			}
		}
				
		#endregion

		#region Methods - Protected

		protected FSWatcher AddWatcher(Hashtable list, string path, int bufferSize, bool includeSubdirs)
		{
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			// A path already in the table returns the existing watcher, so the system drive and
			// its folders are not watched twice.
			if(list.Contains(path))
			{
				TUtil.DBG.INFO("AddWatcher: already exist - " + path);
				return (FSWatcher)list[path];
			}

			FSWatcher w = null;
			try
			{
				// The watcher is placed on the parent directory with the last path segment as
				// filter, so C:\Data\Docs watches C:\Data filtered to Docs.
				string parentDir = System.IO.Path.GetDirectoryName(path);
			
				// if the directory does not exist, use the current directory for the watch
				//
				if(parentDir=="")
				{
					parentDir = System.IO.Directory.GetCurrentDirectory();
				}

				// A null parent means the path is a root such as C:\, which is then watched
				// directly. So is an existing folder, whose own files are the changes to report
				// (a watcher filtered to the folder's name sees no change inside it under Mono).
				bool direct = parentDir == null || System.IO.Directory.Exists(path);
				w = new FSWatcher(
					direct ? path : parentDir, 
					direct ? String.Empty : System.IO.Path.GetFileName(path), 
					includeSubdirs, 
					System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.LastWrite, 
					bufferSize);

				list.Add(path, w);
				
				w.Notify += new FSWatcherEventHandler(watcher_Notify);
				w.Error  += new FSWatcherErrorHandler(w_Error);				
			}
			catch(ArgumentException argEx)
			{
				TUtil.DBG.ERROR("Failed to add watcher: " + argEx.ToString());
			}
			
			return w;
		}

		/// <summary>
		/// Stops a particular watcher in the list
		/// </summary>
		/// <param name="list">the list</param>
		/// <param name="path">the watcher path</param>
		protected static void StopWatcher(Hashtable list, string path)
		{
			FSWatcher w = (FSWatcher)list[path];

			if(w != null)
			{
				w.Stop();
			}
		}
		
		/// <summary>
		/// Starts a particular watcher in the list
		/// </summary>
		/// <param name="list">the list</param>
		/// <param name="path">the watcher path</param>
		protected static void StartWatcher(Hashtable list, string path)
		{
			FSWatcher w = (FSWatcher)list[path];

			if(w != null)
			{
				w.Start();
			}
		}
		
		private void w_Error(object sender, FSWatcherErrorArgs args)
		{
			if(ae != null) ae(sender, args);
		}
		
		protected void watcher_Notify(object sender, FileSystemEventArgs e)
		{
			// Events arriving after disposal throw on the watcher's callback thread instead of
			// reaching listeners.
			if(IsDisposed) throw new ObjectDisposedException("Object Disposed");
			if(ad != null)
				ad(sender, e);
		}		
		#endregion
		#region Methods - Public Utilities

		public Hashtable BuildRootDirectoriesList()
		{
			string programFilesDir = TUtil.SpecialPaths.GetSpecialPath("[ProgramFiles]");
			string windowsDir = TUtil.SpecialPaths.GetSpecialPath("[SystemRoot]");
			string documentAndSettingsDir = TUtil.SpecialPaths.GetSpecialPath("[DocumentsAndSettingsFolder]");

			Hashtable hashtable = new Hashtable();

			string systemDrivePath = TUtil.SpecialPaths.GetSpecialPath("[SystemDrive]");
					
			// Append the separator so enumeration is from the drive root, since a bare C: names
			// the current directory on that drive.
			if(systemDrivePath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
				systemDrivePath += Path.DirectorySeparatorChar;

			foreach (string dir in Directory.GetDirectories(systemDrivePath))
			{
				if(TUtil.PathSpec.PathIsSysHiddenTemp(dir))
				{
					TUtil.DBG.INFO(String.Format("Path is System, Hidden or Temp: {0}", dir));
					continue;
				}

				// Comparison is case-insensitive because Windows paths are; the drive-level
				// program, system and profile folders are skipped.
				if (String.Compare(programFilesDir, dir, true) == 0)
				{
					TUtil.DBG.INFO(String.Format("Skip: {0}", dir));
					continue;
				}
				if (String.Compare(windowsDir, dir, true) == 0)
				{
					TUtil.DBG.INFO(String.Format("Skip: {0}", dir));
					continue;
				}
				if (String.Compare(documentAndSettingsDir, dir, true) == 0)
				{
					TUtil.DBG.INFO(String.Format("Skip: {0}", dir));
					continue;
				}

				TUtil.DBG.INFO(String.Format("Path: {0}", dir));
				string dirName = dir;
				// Keys get a trailing separator, so later lookups must use the same form to match.
				if(dirName.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
					dirName += Path.DirectorySeparatorChar;

				hashtable.Add(dirName, dirName);
			}

			// All-users and current-user folders are added back individually after the profile
			// root was excluded above.
			this.AddChildDirectoriesToWatchList(hashtable, TUtil.SpecialPaths.GetSpecialPath("[AllUsersFolder]"));
			this.AddChildDirectoriesToWatchList(hashtable, TUtil.SpecialPaths.GetSpecialPath("[CurrentUserFolder]"));

			return hashtable;
		}

		public void AddChildDirectoriesToWatchList(Hashtable listPath, string parentDir)
		{
			if (Directory.Exists(parentDir))
			{
				// Hashtable.Add throws on a duplicate key, so a parent already present, or both
				// profile folders resolving alike, would raise ArgumentException.
				listPath.Add(parentDir, parentDir);

				foreach (string dir in Directory.GetDirectories(parentDir))
				{
					if(TUtil.PathSpec.PathIsSysHiddenTemp(dir))
					{
						TUtil.DBG.INFO(String.Format("Path is System, Hidden or Temp: {0}", dir));
						continue;
					}

					TUtil.DBG.INFO(String.Format("Path: {0}", dir));
					string dirName = dir;

					if(dirName.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
						dirName += Path.DirectorySeparatorChar;

					listPath.Add(dirName, dirName);				
				}
			}
			else
			{
				TUtil.DBG.WARNING("GetChildDirectoriesToWatchList: directory doesn't exist - " + parentDir);
			}
		}
		
		#endregion

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer passes false so watchers, which may already be finalized, are not touched
		/// from that thread.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if(!IsDisposed)
			{
				if(disposing) 
				{
					// Release all managed resources.
					foreach(FSWatcher w in mWatchers.Values) {
						w.Dispose();
					}
				}
			}
			// Set even when already disposed; every public member checks this flag and throws
			// afterward.
			IsDisposed = true;
	    
		}
	}
}
