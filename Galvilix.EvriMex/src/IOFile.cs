/*
 * Implements IFile as a remotable wrapper over file operations, passing most calls to LongPathFile
 * and a few to System.IO.File or FileInfo. The boolean methods report true unless a caught
 * exception occurs, so a missing source file counts as success, and every caught exception is
 * logged. RenameFile handles both files and directories and clears the destination before moving.
 */
using System;
using System.IO;
using Galvilix.Utility;
using Galvilix.Interop;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for IOFile.
	/// </summary>
  [CLSCompliant(false)]
  public class IOFile : MarshalByRefObject, Galvilix.EvriMex.IFile
	{
	  private bool IsDisposed = false;

		public IOFile()
		{
		}

		#region IFile Members

    public void CopyFile(string sourceFile, string destFile)
    {
      // When the source file does not exist, the copy is skipped and the caller gets no signal.
      if( LongPathFile.Exists(sourceFile) )
        LongPathFile.Copy(sourceFile, destFile);
    }

    public bool CopyFile(string sourceFile, string destFile, bool overwrite, bool temp)
    {
      bool _bIsFileCopied = true;
      
        if (LongPathFile.Exists(sourceFile))
          LongPathFile.Copy(sourceFile, destFile);
        
      return _bIsFileCopied;
    }

    public System.IO.FileStream CreateFile(string file, int bufferSize)
    {
      return LongPathFile.Create(file, bufferSize);
    }

    /// <summary>
    /// Returns true when the file is deleted or was never there, and false only when deletion
    /// throws IOException.
    /// </summary>
    public bool DeleteFile(string file)
    {
      bool _deleted = true;
      try
      {
        if (LongPathFile.Exists(file))
          LongPathFile.Delete(file);
      }
      catch (System.IO.IOException e)
      {
        DBG.ERROR(e.ToString());
        _deleted = false;
      }
      return _deleted;
    }

    public bool DeleteFile(string file, bool moveToRecBin)
    {
      bool _deleted = true;
      try
      {
        // moveToRecBin is passed unchanged to LongPathFile.Delete; as in the other overload, a
        // missing file still yields true.
        if (LongPathFile.Exists(file))
          LongPathFile.Delete(file, moveToRecBin);
      }
      catch (System.IO.IOException e)
      {
        DBG.ERROR(e.ToString());
        _deleted = false;
      }
      return _deleted;
    }

    public bool ExistsFile(string file)
    {
      bool _exist = false;
      try
      {
        // An IOException during the check is logged and reported as false, the same result as a
        // missing file.
        _exist = LongPathFile.Exists(file);
      }
      catch (System.IO.IOException e)
      {
        DBG.ERROR(e.ToString());
      }
      return _exist;
    }

    /// <summary>
    /// Unlike the other methods, this one catches every exception type, so any failure returns
    /// false rather than throwing. A missing source still returns true.
    /// </summary>
    public bool MoveFile(string sourceFile, string destFile)
    {
      bool _bMoved = true;
      try
      {
        if (LongPathFile.Exists(sourceFile))
          LongPathFile.Move(sourceFile, destFile);
      }
      catch (Exception e)
      {
        DBG.ERROR(string.Format("DoMoveFile - Source: {0} destFile: {1} - Error: {2}", sourceFile, destFile, e.ToString()));
        _bMoved = false;
      }
      return _bMoved;
    }

    public FileInfo GetFileInfo(string file)
    {
      return new System.IO.FileInfo(file);
    }

    public void SetAttributes(string file, System.IO.FileAttributes fileAttributes)
    {
      File.SetAttributes(file, fileAttributes);
    }

    public FileAttributes GetAttributes(string file)
    {
      return File.GetAttributes(file);
    }

		/// <summary>
		/// Renames either a file or a directory; if sourcePath is neither, nothing happens. Only
		/// IOException is caught and logged, and other exception types propagate.
		/// </summary>
		public void RenameFile(string sourcePath, string destPath)
		{
			try
			{
        if (LongPathFile.Exists(sourcePath))
				{
          // The destination is cleared first whatever kind of entry it is, so a file can replace a
          // directory (removed with all its contents) and a directory can replace a file.
          if (LongPathFile.Exists(destPath))
					{
						DBG.VERBOSE("Removing previous store file at: " + destPath);
            LongPathFile.Delete(destPath);
					}
          else if (LongPathDirectory.Exists(destPath))
					{
						DBG.VERBOSE("Removing previous store directory at: " + destPath);
            LongPathDirectory.Delete(destPath, true);
					}

          LongPathFile.Move(sourcePath, destPath);
        }
        else if(LongPathDirectory.Exists(sourcePath))
      	{
          if (LongPathFile.Exists(destPath))
        	{
        		DBG.VERBOSE("Removing previous store file at: " + destPath);
            LongPathFile.Delete(destPath);
        	}
          else if (LongPathDirectory.Exists(destPath))
        	{
        		DBG.VERBOSE("Removing previous store directory at: " + destPath);
            LongPathDirectory.Delete(destPath, true);
        	}
      		LongPathDirectory.Move(sourcePath, destPath);
        }
			}
			catch(System.IO.IOException e)
			{
        DBG.ERROR(e.ToString());
			}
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
    /// A null lease keeps a remoted instance alive for the lifetime of its app domain instead of
    /// letting it expire.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
