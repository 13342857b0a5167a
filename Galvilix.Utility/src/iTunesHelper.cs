using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Resources;

using iTunesLib;

namespace Galvilix.Utility
{
	//
	// ref --
	// http://developer.apple.com/tv/windowscom/api-b.html#iTunesCOM
	// http://developer.apple.com/sdk/itunes/windowscom/api-l.html#CreatePlaylist
	
	public class SpecialFileAttributes
	{
		public const string ITUNES_PURCHASED = "[iTunesPurchased]";
	}

	public class iTunesManager
	{
		#region Singleton implementation
		public static readonly iTunesManager Instance = new iTunesManager();
		#endregion
		
		ResourceManager resourcesFormStrings = new ResourceManager( "Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());
		private string	miTunesLibraryXMLPath = string.Empty;
		/// <summary>
		/// True only when the iTunes install key has a non-empty ProgramFolder value.
		/// </summary>
		public static bool HasiTunes
		{
			get
			{
				string							keyName;
				string							progFolder;
					
				// For an iPod
				//
				keyName		= @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Computer, Inc.\iTunes";
				progFolder	= Microsoft.Win32.Registry.GetValue( keyName, "ProgramFolder", "" ) as string;

				// returns "" or string
				if ( string.IsNullOrEmpty( progFolder ) )
				{
					return false;
				}
				return true;
			}
		}

		public static bool	iTunesLinkLibraryIsAvailable()
		{
			iTunesApp   iTunesApp	= null;
			bool		result      = false;
	
			try
			{
				// Creating the COM object is the test itself; when it succeeds the instance is
				// just dropped.
				iTunesApp = new iTunesAppClass();
				result = true;
			}
			catch ( Exception e )
			{
				DBG.ERROR( "iTunesManager::iTunesLinkLibraryIsAvailable - Can't use iTunes link library " + e.ToString() );
			}

			return result;
		}
		public string iTunesLibraryXMLPath
		{
			get
			{
				// A path is cached only when it is found, so after a failure each call tries
				// iTunes again.
				if ( miTunesLibraryXMLPath == string.Empty )
				{
					iTunesApp   iTunesApp	= null;

					try
					{
						iTunesApp = new iTunesAppClass();

						miTunesLibraryXMLPath = iTunesApp.LibraryXMLPath;
					}
					catch ( Exception e )
					{
						DBG.ERROR( "iTunesManager::GetiTunesLibraryXMLPath - Unable to get iTunes library path " + e.ToString() );
					}
					finally
					{
						iTunesApp = null;
					}
				}
				return miTunesLibraryXMLPath;
			}
		}

		public static string iTunesLibraryPath
		{
			get
			{
				string		result		= string.Empty;
				iTunesApp   iTunesApp	= null;

				try
				{
					iTunesApp = new iTunesAppClass();
					string iTunesLibPath = iTunesApp.LibraryXMLPath;
					result =  System.IO.Path.GetDirectoryName( iTunesLibPath );
					
				}
				catch ( Exception e )
				{
					DBG.ERROR( "iTunesManager::GetiTunesLibraryPath - Unable to get iTunes library path " + e.ToString() );
				}
				finally
				{
					iTunesApp = null;
				}

				return result;
			}
		}

		Hashtable	mPlayListLibraries;

		private iTunesManager()
		{
			mPlayListLibraries = new Hashtable();
		}
		public IITPlaylistCollection GetiTunesPlayLists()
		{
			IITPlaylistCollection result	= null;
			iTunesApp   iTunesApp			= null;

			try
			{
				iTunesApp = new iTunesAppClass();

				result = iTunesApp.LibrarySource.Playlists;
			}
			catch ( Exception e )
			{
				DBG.ERROR( "iTunesManager::GetiTunesPlayLists - Unable to get iTunes play lists " + e.ToString() );
			}
			finally
			{
				iTunesApp = null;
			}
			return result;
		}
		
		// Retrieves purchased music library files
		public Hashtable	GetPurchasedFiles( Guid jobId )
		{
			Hashtable				result				= null;
			IITPlaylistCollection	playLists			= GetiTunesPlayLists();

			IITPlaylist				purchasedPlaylist	= null;
			
			if ( playLists == null )
				return result;

			foreach( IITPlaylist pl in playLists )
			{
				// The Purchased playlist is found by its localized name from the resource strings,
				// so a UI language that differs from the iTunes language finds nothing and returns
				// null.
				if ( pl.Name == resourcesFormStrings.GetString( "Purchased.Text" ) )
				{
					DBG.INFO( "iTunesManager::GetPurchasedFiles - Playlist ID:" + pl.playlistID );
					purchasedPlaylist = pl;
					break;
				}
			}
			
			if ( purchasedPlaylist != null )
			{
				result = GetiTunesFiles( purchasedPlaylist , jobId);
			}
			
			return result;
		}
		
		// Retrieves new purchased music library files only
		public Hashtable	GetNewPurchasedFiles( Guid jobId )
		{
			Hashtable				result						= null;
			IITPlaylistCollection	playLists					= GetiTunesPlayLists();
			
			IITPlaylist				purchasedPlaylist			= null;
			
			if ( playLists == null )
				return result;

			foreach( IITPlaylist pl in playLists )
			{
				if ( pl.Name == resourcesFormStrings.GetString( "Purchased.Text" ) )
				{
					DBG.INFO( "iTunesManager::GetPurchasedFiles - Playlist ID:" + pl.playlistID );
					purchasedPlaylist = pl;
					break;
				}
			}
			
			if ( purchasedPlaylist != null )
			{
				result = GetNewiTunesFiles( purchasedPlaylist , jobId);
			}
			
			return result;
		}
		
		// Retrieves the file paths from playlist that are not yet
		//	cached for the job
		public Hashtable GetNewiTunesFiles( IITPlaylist playlist , Guid jobId)
		{
			Hashtable		result			= null;
			Hashtable		originalCache	= null;
			Hashtable		updatedCache	= null;
			
			// get a reference to the appropriate playlist
			if ( mPlayListLibraries[ jobId ] != null && ((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ] != null)
			{
				result			= (Hashtable)((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ];
			}
			else
			{
				result			= new Hashtable();
			}

			// create new updated list
			updatedCache	= new Hashtable();

			// cache for easy compare
			originalCache	= result;

			IITTrackCollection	tracks = playlist.Tracks;
			// The COM track collection is indexed from 1, up to and including Count.
			for ( int trackCount = tracks.Count, i = 1; i <= trackCount; i++ )
			{							
				IITTrack track = tracks[ i ];
			
				
				// we are only checking files, so the track must be of type file
				if ( track.Kind == ITTrackKind.ITTrackKindFile)
				{					
					IITFileOrCDTrack	track2	= (IITFileOrCDTrack)track;
		
					
					// make sure track location has a value
					if ( track2.Location != null)
					{
			
						// track is new, add to new files result
						if ( result[ track2.Location ] == null || (int)result[ track2.Location ] != 1 )
						{
							updatedCache[ track2.Location ] = 1;
						}

						// remember track in the cache
						originalCache[ track2.Location ] = 1;
					}
				}
					
			} // done checking all tracks
			

			// update playlist for this job
			if ( mPlayListLibraries[ jobId ] == null )
			{
				mPlayListLibraries[ jobId ] = new Hashtable();
			}	
			((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ] = originalCache;
			
			// return only new files
			return updatedCache;
		} // end GetNewiTunesFiles
		
				
		// Retrieves all music library files
		public Hashtable GetAllLibraryFiles( Guid jobId )
		{
			Hashtable	result		= null;
			iTunesApp   iTunesApp	= null;

			try
			{
				iTunesApp = new iTunesAppClass();
			
				result = GetiTunesFiles( iTunesApp.LibraryPlaylist, jobId );
			}
			catch ( Exception e )
			{
				DBG.ERROR( "iTunesManager::GetiTunesPlayLists - Unable to get iTunes play lists " + e.ToString() );
			}
			finally
			{
				iTunesApp = null;
			}
			return result;
		}
		
		// Retrieves the file paths from playlist and caches them
		//	for the job
		public Hashtable GetiTunesFiles( IITPlaylist playlist, Guid jobId)
		{
			Hashtable		result = null;
		
			
			// get a reference to the appropriate playlist
			if ( mPlayListLibraries[ jobId ] != null && ((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ]  != null)
			{
				result = (Hashtable)((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ];
			}
			else
			{
				result = new Hashtable();
			}
		
		
			IITTrackCollection	tracks = playlist.Tracks;

			for ( int trackCount = tracks.Count, i = 1; i <= trackCount; i++ )
			{							
				IITTrack track = tracks[ i ];
			
				// we are only checking files, so the track must be of type file
				if ( track.Kind == ITTrackKind.ITTrackKindFile )
				{					
					IITFileOrCDTrack	track2	= (IITFileOrCDTrack)track;
		
					// make sure track location has a value
					if ( track2.Location != null)
					{
						// add path and continue onto next track
						result[ track2.Location ] = 1;	
					}
				}
			} // end for trackCount
	
			// update playlist for this job
			if ( mPlayListLibraries[ jobId ] == null )
			{
				mPlayListLibraries[ jobId ] = new Hashtable();
			}	
			((Hashtable)mPlayListLibraries[ jobId ])[ playlist.Name ] = result;

			return result;
		} // end GetiTunesFiles
		
	}
}
