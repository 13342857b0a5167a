using System;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using Galvilix.Interop;
using System.Runtime.InteropServices;
using System.Configuration;



namespace Galvilix.EvriMex
{
    /// <summary>
    /// This class deals with long paths > 259 and implements a sub set of File class
    /// </summary>
    public class LongPathFile
    {

        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private LongPathFile()
        {
        }
        /// <summary>
        /// Paths at or above this length take the native extended-length route, while shorter ones
        /// use System.IO.File.
        /// </summary>
        internal const int MAX_PATH = 260;


        /// <summary>
        /// Determines whether the specified file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Exists(String path)
        {
            // Like File.Exists, this returns false instead of throwing on null or empty input.
            if (path == null) return false;
            if (path.Length == 0) return false;

            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
                return System.IO.File.Exists(path);

            // Only paths of 260 characters or more reach this point, since null, empty and shorter
            // paths are handled above.
            return InternalExists(path);
        }

        private static bool GetAppSettings(string key, bool defaultValue)
        {
            // A missing key yields the default. A value present but not parseable as a boolean
            // makes Convert.ToBoolean throw FormatException.
            if (ConfigurationManager.AppSettings[key] == null)
                return defaultValue;
            else
                return Convert.ToBoolean(ConfigurationManager.AppSettings[key]);
        }

        /// <summary>
        /// Deletes the specified file
        /// </summary>
        /// <param name="path"></param>
        public static void Delete(String path)
        {
            DeleteEx(path, false);
        }

        public static void Delete(string path, bool moveToRecBin)
        {
            DeleteEx(path, moveToRecBin);
        }

        /// <summary>
        /// Deletes the specified file, optionally moving it to the recycle bin
        /// </summary>
        /// <param name="path"></param>
        /// <param name="moveToRecBin"></param>
        private static void DeleteEx(string path, bool moveToRecBin)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
            {
                if (moveToRecBin)
                {
                    // On short paths the recycle bin option goes through Shell32 instead of
                    // File.Delete.
                    Shell32.DeleteToRecycleBin(path);
                }
                else
                {
                    System.IO.File.Delete(path);
                }
                return;
            }

            // Long paths reach the native delete, or the recycle bin when moveToRecBin is set.
            InternalDelete(path, moveToRecBin);
        }

        /// <summary>
        /// Copies an existing file to a new file, overwriting the destination file if it exists.
        /// </summary>
        /// <param name="sourceFileName">The file to copy.</param>
        /// <param name="destFileName">The name of the destination file. This cannot be a directory.</param>
        /// <exception cref="System.IO.IOException">An I/O error has occurred.</exception>
        public static void Copy(String sourceFileName, String destFileName)
        {
            if (sourceFileName == null || destFileName == null)
                throw new ArgumentNullException((sourceFileName == null) ? "sourceFileName" : "destFileName");

            if (sourceFileName.Length == 0 || destFileName.Length == 0)
                throw new System.ArgumentException((sourceFileName.Length == 0) ? "sourceFileName" : "destFileName");

            // falls back to original function
            if (sourceFileName.Length < LongPathFile.MAX_PATH && destFileName.Length < LongPathFile.MAX_PATH)
            {
                System.IO.File.Copy(sourceFileName, destFileName, true);
                return;
            }

            // exception if source is file not found
            if (!InternalExists(sourceFileName))
            {
                // the same as File and DirectoryInfo methods
                Win32Native.WinIOError(Win32Native.ERROR_FILE_NOT_FOUND, sourceFileName);
            }

            // The final false lets CopyFile overwrite an existing destination, which matches the
            // overwrite flag passed on the short-path branch.
            if (!Win32Native.CopyFile(LongPath.PathToLongPath(sourceFileName), LongPath.PathToLongPath(destFileName), false))
            {
                // The last Win32 error is read immediately after the failed call, before another
                // call can overwrite it.
                int errCode = Marshal.GetLastWin32Error();
                Win32Native.WinIOError(errCode, destFileName);
            }

        }

        /// <summary>
        /// Moves a specified file to a new location, providing the option to specify a new file name.
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destFileName"></param>
        public static void Move(string sourceFileName, string destFileName)
        {
            if (sourceFileName == null || destFileName == null)
                throw new ArgumentNullException((sourceFileName == null) ? "sourceFileName" : "destFileName");

            if (sourceFileName.Length == 0 || destFileName.Length == 0)
                throw new System.ArgumentException((sourceFileName.Length == 0) ? "sourceFileName" : "destFileName");

            // falls back to original function
            if (sourceFileName.Length < LongPathFile.MAX_PATH && destFileName.Length < LongPathFile.MAX_PATH)
            {
                System.IO.File.Move(sourceFileName, destFileName);
                return;
            }

            // exception if source is file not found
            if (!InternalExists(sourceFileName))
            {
                // the same as File and DirectoryInfo methods
                Win32Native.WinIOError(Win32Native.ERROR_FILE_NOT_FOUND, sourceFileName);
            }

            // fails if destination exists
            if (!Win32Native.MoveFile(LongPath.PathToLongPath(sourceFileName), LongPath.PathToLongPath(destFileName)))
            {
                int errCode = Marshal.GetLastWin32Error();
                Win32Native.WinIOError(errCode, destFileName);
            }
        }

        #region Stream methods

        /// <summary>
        /// Creates or opens a file for writing UTF-8 encoded text.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static StreamWriter CreateText(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");


            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
                return System.IO.File.CreateText(path);

            // 4096 is the buffer size for the underlying stream. The StreamWriter created this way
            // writes UTF-8 without a byte order mark.
            return new StreamWriter(InternalCreate(path, 4096));
        }


        /// <summary>
        /// Creates or overwrites the specified file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        public static FileStream Create(string path, int bufferSize)
        {
            if (path == null)
                throw new ArgumentNullException("path");


            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
                return System.IO.File.Create(path, bufferSize);

            return InternalCreate(path, bufferSize);
        }

        /// <summary>
        /// <para>Opens an existing file for reading</para>
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        public static FileStream OpenRead(string path)
        {
            // A null path throws NullReferenceException here rather than ArgumentNullException.
            if (path.Length < LongPathFile.MAX_PATH)
                return System.IO.File.OpenRead(path);

            // The file is opened read-only and shared for reading, so other readers can still open
            // it while this stream is held.
            return InternalOpenRead(path, 4096);
        }

        #endregion




        /// <summary>
        /// Determines whether the specified file is in use by another process
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsFileInUse(string file)
        {
            // Any exception from opening counts as "in use", including a missing file, a path too
            // long for the standard function, or denied access.
            bool isFileInUse = false;
            try
            {
                // OpenRead takes the long-path branch when needed, so the check also works on
                // paths of 260 characters or more.
                using (FileStream fs = LongPathFile.OpenRead(file))
                 {
                    isFileInUse = false;
                    fs.Close();

                }
            }
            catch (Exception)
            {
                isFileInUse = true;
            }
            return isFileInUse;
        }

       
        /// <summary>
        /// Sets the specified <see cref="FileAttributes"/> of the file on the specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="attributes"></param>
        public static void SetAttributes(string path, System.IO.FileAttributes attributes)
        {
            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
            {
                System.IO.File.SetAttributes(path, attributes);
                return;
            }

            // fails if errors from Win32
            if (!Win32Native.SetFileAttributes(LongPath.PathToLongPath(path), (int)attributes))
            {
                int errCode = Marshal.GetLastWin32Error();
                if (errCode == Win32Native.ERROR_INVALID_PARAMETER || errCode == Win32Native.ERROR_ACCESS_DENIED)
                {
                    // Invalid-parameter and access-denied errors both surface as
                    // ArgumentException, so callers catching ArgumentException from the short-path
                    // SetAttributes see the same exception type for long paths.
                    throw new ArgumentException("Invalid file attributes"); // net2 fashion on SetAttributes
                }
                
                // Any other Win32 error is turned into the matching .NET IO exception for the
                // path.
                Win32Native.WinIOError(errCode, path);
            }
        }

        /// <summary>
        /// <para>Gets the <see cref="FileAttributes"/> of the file on the path.</para>
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static System.IO.FileAttributes GetAttributes(string path)
        {
            // falls back to original function
            if (path.Length < LongPathFile.MAX_PATH)
                return System.IO.File.GetAttributes(path);

            // The Win32 attribute value is cast directly. A failed call returns -1, which is turned
            // into the matching .NET IO exception for the path.
            int attr = Win32Native.GetFileAttributes(LongPath.PathToLongPath(path));
            if (attr == -1)
            {
                int errCode = Marshal.GetLastWin32Error();
                Win32Native.WinIOError(errCode, path);
                throw new IOException("failed to get file attributes");
            }
            return (FileAttributes)attr;
        }


        #region LongPath File internal methods

        /// <summary>
        /// Determines whether the specified file exist on the specified long path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static bool InternalExists(string path)
        {
            int attr = Win32Native.GetFileAttributes(LongPath.PathToLongPath(path));
            // GetFileAttributes returns -1 when the path cannot be queried, whether the file is
            // missing or another error occurs, so any failure reads as "does not exist". A
            // directory at the path also returns attributes and counts as existing.
            if (attr == -1)
                return false;

            return true;

        }

        /// <summary>
        /// Internally deletes the specified file 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="moveToRecBin"></param>
        /// <exception cref="UnauthorizedAccessException"></exception>
        internal static void InternalDelete(string path, bool moveToRecBin)
        {

            if (moveToRecBin)
            {
                Shell32.DeleteToRecycleBin(path);        
            }
            else

           
            // fails if source file is not existing
            if (!Win32Native.DeleteFile(LongPath.PathToLongPath(path)))
            {
                int errCode = Marshal.GetLastWin32Error();

                // a missing file is not an error
                if (errCode != Win32Native.ERROR_FILE_NOT_FOUND)
                    Win32Native.WinIOError(errCode, path);
            }
        }




        /// <summary>
        /// Creates a new file at the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">path is null</exception>
        internal static System.IO.FileStream InternalCreate(string path, int bufferSize)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // The file is opened for writing and shared for reading only. The Create mode
            // overwrites an existing file instead of failing on it.
            IntPtr handle = Win32Native.CreateFile(
                LongPath.PathToLongPath(path),
                (int)FileAccess.Write,
                (int)FileShare.Read,
                Win32Native.NULL,
                (int)FileMode.Create,
                (int)FileAttributes.Normal,
                Win32Native.NULL);

            // by convention, throw on handle == -1
            if (handle == Win32Native.INVALID_HANDLE_VALUE)
            {
                int errCode = Marshal.GetLastWin32Error();
                Win32Native.WinIOError(errCode, path);
            }
            else
            {
                // The handle is wrapped with ownership set to true, so disposing the returned
                // stream closes the native handle; the caller owns the stream from this point.
                FileStream wrappedFileStream = new FileStream(handle, FileAccess.Write, true, bufferSize, false);
                return wrappedFileStream;
            }


            // This is reached only if WinIOError returns without throwing; it keeps every path out
            // of the method ending in a return or a throw.
            throw new IOException("failed to create file");
        }


        /// <summary>
        /// Opens an existing file for reading
        /// </summary>
        /// <param name="path">a long path to the file</param>
        /// <param name="bufferSize">buffer size</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">path is null</exception>
        internal static System.IO.FileStream InternalOpenRead(string path, int bufferSize)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            IntPtr handle = Win32Native.CreateFile(
                LongPath.PathToLongPath(path),
                (int)FileAccess.Read,
                (int)FileShare.Read,
                Win32Native.NULL,
                (int)FileMode.Open,
                (int)System.IO.FileAttributes.Normal,
                Win32Native.NULL);

            // by convention, throw on handle == -1
            if (handle == Win32Native.INVALID_HANDLE_VALUE)
            {
                int errCode = Marshal.GetLastWin32Error();
                Win32Native.WinIOError(errCode, path);
            }
            else
            {
                // Ownership of the handle passes to the stream, so closing or disposing the stream
                // releases the native handle.
                FileStream wrappedFileStream = new FileStream(handle, FileAccess.Read, true, bufferSize, false);
                return wrappedFileStream;
            }


            // This is reached only if WinIOError returns without throwing, so the method never
            // returns without a stream or an exception.
            throw new IOException("failed to open file");

        }

        #endregion

    }


}
