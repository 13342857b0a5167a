/*
 * Exposes directory operations through IDirectory as a remotable object, passing most calls to
 * LongPathDirectory and a few to System.IO.Directory or DirectoryInfo. Several methods catch
 * IOException and then log it or ignore it, so a failure shows up as false or as nothing happening
 * rather than as an exception. The calls keep no state between them apart from the disposal flag,
 * so they can be made in any order.
 */
using System;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for IODirectory.
	/// </summary>
  [CLSCompliant(false)]
  public class IODirectory : MarshalByRefObject, Galvilix.EvriMex.IDirectory
	{
    private bool IsDisposed = false;

		public IODirectory()
		{
		}

    #region IDirectory Members

    /// <summary>
    /// Only IOException is caught and logged, which leaves the directory absent afterwards; other
    /// exception types still reach the caller.
    /// </summary>
    public void CreateDirectory(string dirPath)
    {
      try
      {
        LongPathDirectory.CreateDirectory(dirPath);
      }
      catch(System.IO.IOException)
      {
        DBG.ERROR("Unable to create directory: "+ dirPath);
      }
    }

    /// <summary>
    /// A missing directory is a no-op. DirectoryNotFoundException is caught before IOException
    /// because it derives from it, and both are dropped silently.
    /// </summary>
    public void DeleteDirectory(string dirPath, bool recursive)
    {
      try
      {
        if( LongPathDirectory.Exists(dirPath)) 
          LongPathDirectory.Delete(dirPath, recursive);
      }
      catch(System.IO.DirectoryNotFoundException)
      {
      }
      catch(System.IO.IOException)
      {
      }
    }

    public bool ExistsDirectory(string pathToDir)
    {
      // Returns false both when the directory is absent and when the check throws IOException,
      // which is logged.
      bool bExist = false;
      try
      {
        bExist = LongPathDirectory.Exists(pathToDir);
      }
      catch(System.IO.IOException e)
      {
        DBG.ERROR(e.ToString());
      }
      return bExist;
    }

    public string[] GetDirectories(string path)
    {
      return LongPathDirectory.GetDirectories(path);
    }

    public System.IO.DirectoryInfo[] GetDirectories(System.IO.DirectoryInfo dir)
    {
      return dir.GetDirectories();
    }

    public string GetDirectoryRoot(string path)
    {
      return Directory.GetDirectoryRoot(path);
    }

    public System.IO.FileInfo[] GetFiles(System.IO.DirectoryInfo dir)
    {
      return dir.GetFiles();
    }

    public string[] GetFiles(string path)
    {
      return LongPathDirectory.GetFiles(path);
    }

    public string[] GetLogicalDrives()
    {
      return Directory.GetLogicalDrives();
    }

		/// <summary>
		/// Moves sourceDir to destDir and replaces whatever file or directory already sits at
		/// destDir. It does nothing if sourceDir is missing, and any failure is logged instead of
		/// thrown.
		/// </summary>
		public void MoveDirectory(string sourceDir, string destDir)
		{
			if (LongPathDirectory.Exists(sourceDir))
			{
				// Directory.Move doesn't allow you to do a case-only change to the folder name, so an intermediate rename
				// is necessary.
				if (String.Compare(sourceDir, destDir, true) == 0) // case-preserved case-insensitive string match
				{
					try
					{
            // For example, moving C:\Data\store to C:\Data\STORE goes through C:\Data\_ren_, a
            // sibling of the source, because the two paths match when case is ignored.
            string parent = LongPathDirectory.GetParent(sourceDir);
						string tempDir = System.IO.Path.Combine(parent, "_ren_");

            LongPathDirectory.Move(sourceDir, tempDir);
            LongPathDirectory.Move(tempDir, destDir);
					}
					catch(Exception e)
					{
						DBG.ERROR(string.Format("DoMoveDirectory failed: {0} to {1}", sourceDir, destDir));
						DBG.ERROR(e.ToString());
					}
				}
				else
				{
					try
					{
						// Whatever occupies the destination is removed first, a directory together
						// with all its contents, so the move does not collide with it.
						if (LongPathDirectory.Exists(destDir))
						{
							DBG.INFO("Removing previous store directory at: " + destDir);
							LongPathDirectory.Delete(destDir, true); 
						}
						else if (LongPathFile.Exists(destDir))
						{
							DBG.INFO("Removing previous store file at: " + destDir);
							LongPathFile.Delete(destDir);
						}
            LongPathDirectory.Move(sourceDir, destDir);
					}
					catch(Exception e)
					{
						DBG.ERROR(string.Format("DoMoveDirectory failed: {0} to {1}", sourceDir, destDir));
						DBG.ERROR(e.ToString());
					}
				}
			}
		}

    public DirectoryInfo GetDirectoryInfo(string path)
    {
      return new DirectoryInfo(path);
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {

      }
      IsDisposed = true;
    }

    #endregion
    
    /// <summary>
    /// A null lease means a remoted instance is not reclaimed when a lease expires; it lives as
    /// long as its app domain.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
