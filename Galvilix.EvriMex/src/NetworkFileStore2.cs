using System;
using System.IO;


namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for NetworkFileStore2.
	/// </summary>
	public class NetworkFileStore2 : FSFileStore2
	{
		public NetworkFileStore2( string baseDir, string userDir, string instanceID ) : base(baseDir, userDir, instanceID)
		{

		}


		/// <summary>
		/// Copies the file directly into the user directory.
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="bHidden"></param>
		public override void PutFile(string sourceFile, bool bHidden)
		{
			lock (mSyncRoot)
			{
				// Returns silently when the share cannot be reached, so no copy is made.
				if( EnsureConnected() == false )
				{
					return;
				}

				// Both null and empty paths are rejected.
				if( sourceFile==null || sourceFile==string.Empty )
					throw new System.ArgumentNullException("Source file does not exist");

				string destinationFile = AppendPath(mUserDir, System.IO.Path.GetFileName(sourceFile));				
				System.IO.File.Copy( sourceFile, destinationFile, true );
				if( bHidden )
				{
					HideFile( destinationFile );
				}
			}
		}


	}
}
