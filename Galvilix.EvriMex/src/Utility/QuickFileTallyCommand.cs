using System;
using System.IO;

using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility 
{
	/// <summary>
	/// The QuickFileTally command extends AsyncCommand by walking a hierarchy and totaling the file sizes.
	/// </summary>
	[CLSCompliant(false)]
	public class QuickFileTallyCommand : AsyncCommand
	{
		/// <summary>
		/// Running sum of file sizes in bytes, only ever increased, so it is never reset and a
		/// rerun of the same instance adds on top of the old total.
		/// </summary>
		protected ulong mTotal = 0;
		public ulong Total { get {return mTotal;} }
		override public string ToString()
		{
			return mTotal.ToString();
		}

		private string mPath = null;
		private string mFilter = null;
		private bool mRecursive = false;

		public QuickFileTallyCommand( string path, string filter, bool recursive ) : base()
		{
			mPath = path;
			mFilter = filter;
			mRecursive = recursive;
		}

		public event QuickFileTallyEventHandler TallyNotify;

		/// <summary>
		/// Only IOException is swallowed here; TallyDirectory already catches access and IO errors
		/// per folder, so this guards the top-level call.
		/// </summary>
		protected override void DoCommand()
		{
			// wrap in exception handler to avoid unhandled exceptions
			// in call to mCompletedHandler.BeginInvoke(..)
			try
			{
				TallyDirectory( mPath );
			}
			catch (IOException)
			{}

			// Set even when the walk was cancelled or failed, so the total may be partial.
			mDone = true;
		}

		/// <summary>
		/// Cancellation is checked once per folder, so a folder's files are always finished before
		/// the stop takes effect.
		/// </summary>
		protected void TallyDirectory( string path )
		{
			DBG.VERBOSE( "Processing " + path );

			// the tally can take a while, so check to see if we've been cancelled
			if ( mCancelled )
				return;

			// A path that is not a directory returns with nothing added.
			if ( Directory.Exists( path) )
			{
				// we don't want to inspect system folders... typically, a
				// drive root folder is inaccessible and any child folders
				// are extremely large which would make the process seem rather
				// endless in its duration.
				if ( ! path.EndsWith(":\\") )
				{
					DirectoryInfo di = new DirectoryInfo( path );
					DBG.VERBOSE( "Permissions = " + di.Attributes );
					// skip all system folders
					const FileAttributes match = FileAttributes.System | FileAttributes.Hidden;
					// Drive roots skip this attribute check, and the root folder itself is still
					// tallied.
					if( (di.Attributes & match) != 0 )
					{
						DBG.INFO( "Skipping " + path );
						return;
					}
				}
			}
			else
				return;

			// tally the files in the directory
			try
			{
				// An error while listing or recursing abandons the rest of this folder, but the
				// sizes already added stay in the total.
				foreach ( string fileName in Directory.GetFiles( path, mFilter ) )
					TallyFile( fileName );
	
				// if required, recurse into child directories
				if ( mRecursive )
				{
					foreach( string dirName in Directory.GetDirectories( path ) )
						TallyDirectory( dirName );
				}
			}
			catch (UnauthorizedAccessException uaex)
			{
				DBG.VERBOSE( uaex.Message );
			}
			catch (IOException ex)
			{
				DBG.INFO( ex.Message );
			}
		}

		protected void TallyFile( string path )
		{
			DBG.VERBOSE( "Processing " + path );
			FileInfo fi = new FileInfo( path );
			// The long length is cast to ulong; file lengths are not negative, so the sum only
			// grows.
			mTotal += (ulong)fi.Length;

			// Fires once per file, so handlers are called very often during a large walk.
			DoTallyNotify( this );
		}

		protected void DoTallyNotify( object sender )
		{
			// No event is raised after cancellation, even if a file was just counted.
			if ( TallyNotify != null )
				if ( ! mCancelled )
					TallyNotify( sender, new QuickFileTallyEventArgs( mTotal ) );
		}

	} // class QuickFileTallyCommand

} // namespace Galvilix.EvriMex.Utility
