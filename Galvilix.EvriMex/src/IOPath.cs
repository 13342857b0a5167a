/*
 * Implements IPath as a remotable object that passes path operations to System.IO.Path, except
 * GetDirectoryName, which uses LongPath.
 */
using System;
using System.IO;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for IOPath.
	/// </summary>
  [CLSCompliant(false)]
  public class IOPath : MarshalByRefObject, Galvilix.EvriMex.IPath
	{
		private bool IsDisposed = false;

		public IOPath()
		{
		}

		#region IPath Members

    public string Combine(string path1, string path2)
    {
      return Path.Combine(path1, path2);
    }

    public string GetDirectoryName(string filePath)
    {
      string path = null;
      // If LongPath.GetDirectoryName throws IOException, the method returns null instead of
      // throwing.
      try
      {
        path = LongPath.GetDirectoryName(filePath);
      }
      catch (IOException)
      {
      }
      return path;
    }

    public string GetExtension(string path)
    {
      return Path.GetExtension(path);
    }

    public string GetFileName(string filePath)
    {
      // Stays null if an IOException is thrown, so callers must allow for a null name.
      string fileName = null;
      try
      {
        fileName = Path.GetFileName(filePath);
      }
      catch (IOException)
      {
      }
      return fileName;
    }

    public string GetFileNameWithoutExtension(string path)
    {
      return System.IO.Path.GetFileNameWithoutExtension(path);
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
    /// A null lease keeps a remoted instance alive for the life of its app domain.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
