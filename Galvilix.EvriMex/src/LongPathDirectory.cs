#define TRACE

using System;
using System.IO;
using System.Collections;
using System.Configuration; 
using System.Globalization;
using System.Runtime.InteropServices;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A subset of the .NET Framework DirectoryInfo class reimplemented to
	/// permit manipulation of files and directories with long pathnames. (Longer than MAX_PATH)
    /// 
    /// Long pathnames implement the Unicode specification and must be prefixed
    /// with the character sequence "\\?\". The sequence informs the Kernel that the pathname
    /// may contain unicode characters and relaxes the MAX_PATH limit.
    /// 
    /// Long pathnames do not get the .NET Framework 'treatment'. There is no parsing of of file and 
    /// directory pathnames.
    /// </summary>
    public class LongPathDirectory
    {
        // disable default constructor
        private LongPathDirectory() { }

        /// <summary>
        /// Gets a value indicating whether the directory exists.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Exists(string path)
        {
            if (path == null)
            {
                return false;
            }

            if (path.Length == 0)
            {
                return false;
            }

            // Paths shorter than MAX_PATH go to the framework; anything at or above it is looked
            // up with the long path prefix, because Directory.Exists would report false for it.
            if (path.Length < EvriMex.LongPath.MAX_PATH)
            {
                // candidate for normal access
                return Directory.Exists(path);
            }
            // search for long path directory
            return LongPathFile.InternalExists(path);
        }

        /// <summary>
        /// Returns the parent without touching the disk for long paths. Returns null for a null
        /// path and for a long path that has nothing after its root.
        /// </summary>
        public static string GetParent(string path)
        {
            if (path != null)
            {
                if (path.Length < EvriMex.LongPath.MAX_PATH)
                {
                    DirectoryInfo parent = Directory.GetParent(path);
                    return parent == null ? null : parent.FullName;
                }
                else
                {
                    // search for beginning of root sequence
                    int rootLength = EvriMex.LongPath.GetRootLength(path);

                    // there is something after the root
                    if (path.Length > rootLength)
                    {
                        // This test can never be true inside the enclosing branch, so the
                        // top-level case is actually handled by the outer condition.
                        int length = path.Length;
                        if (length == rootLength)
                        {
                            // i am at the top already
                            return null;
                        }
                        // look for end of the parent of path
                        while ( length > rootLength &&
                                (path[--length] != Path.DirectorySeparatorChar) &&
                                (path[length] != Path.AltDirectorySeparatorChar))
                        {}
                        // The scan stops on the last separator, so "\\?\C:\a\b" gives "\\?\C:\a".
                        // With no separator after the root, the result is just the root.
                        return (path.Substring(0, length));
                    }
                }              
            }
            return null;
        }

        /// <summary>
        /// Moves a Long Path file or directory and its contents to a new location.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        public static void Move(string sourceDirName, string destDirName)
        {
            if (sourceDirName == null)
                throw new ArgumentNullException("sourceDirName");

            if (sourceDirName.Length == 0)
                throw new ArgumentException("empty parameter", "sourceDirName");

            if (destDirName == null)
                throw new ArgumentNullException("destDirName");

            if (destDirName.Length == 0)
                throw new ArgumentException("empty parameter", "destDirName");

            // if the paths are normal allow .NET to move
            if (sourceDirName.Length < EvriMex.LongPath.MAX_PATH && destDirName.Length < EvriMex.LongPath.MAX_PATH)
            {
                Directory.Move(sourceDirName, destDirName);
                return;
            }

            // Must add backslashes - if the strings lack them, MoveFile will move the folder to be dest, not as a subfolder.
            String sourceDirectory, destDirectory;
            // A trailing backslash is added to both paths only for the comparisons below. MoveFile
            // is still passed the paths as the caller gave them.
            String sourceName = sourceDirName;
            String destName = destDirName;

            if (sourceName.EndsWith("\\"))
                sourceDirectory = sourceName;
            else
                sourceDirectory = sourceName + '\\';

            if (destName.EndsWith("\\"))
                destDirectory = destName;
            else
                destDirectory = destName + '\\';

            // The comparison ignores case, so "C:\A" and "c:\a\" count as the same directory and
            // the move is refused.
            if (CultureInfo.InvariantCulture.CompareInfo.Compare(sourceDirectory, destDirectory, CompareOptions.IgnoreCase) == 0)
                throw new IOException("source and dest must be different");

            // calculate the root of the source and dest directories
            string sourceRoot = InternalGetDirectoryRoot(sourceDirectory);
            // MoveFile cannot move a directory to another volume, so both roots must match before
            // the call.
            string destRoot = InternalGetDirectoryRoot(destDirectory);

            // the two roots must be the same
            if (CultureInfo.InvariantCulture.CompareInfo.Compare(sourceRoot, destRoot, CompareOptions.IgnoreCase) != 0)
                throw new IOException("source and dest must have same root");

            //backup of dest root
            string destRootBackup = InternalGetDirectoryRoot(destDirName);

            // see if the root still exists?
            if (!LongPathFile.InternalExists(destRootBackup))
                throw new DirectoryNotFoundException(destDirName);

            // Reached only when at least one path is MAX_PATH or longer. Both paths get the long
            // path prefix so the kernel does not apply the length limit.
            if (!Interop.Win32Native.MoveFile(EvriMex.LongPath.PathToLongPath(sourceDirName), EvriMex.LongPath.PathToLongPath(destDirName)))
            {
                int hr = Marshal.GetLastWin32Error();
                // A missing source is remapped to a path-not-found error, so callers get a
                // directory error rather than a file error.
                if (hr == (int)Interop.Win32Error.ERROR_FILE_NOT_FOUND)
                {
                    // we need to return a DirectoryNotFoundException instead of a 
                    // FileNotFoundException when src points to something that doesn't exist.
                    hr = (int)Interop.Win32Error.ERROR_PATH_NOT_FOUND;
                    // Assumes WinIOError always throws; otherwise execution would continue with
                    // the remapped code.
                    Interop.Win32Native.WinIOError(hr, sourceDirName);
                }
                if (hr == (int)Interop.Win32Error.ERROR_ACCESS_DENIED )
                    throw new IOException(String.Format("access denied", sourceDirName));

                // Throw an IOException...we don't have a good mapping
                // for this error.
                Interop.Win32Native.WinIOError(hr, String.Empty);            
            }
        }

        /// <summary>
        /// Returns a value from the configuration file. If no value was found, it returns
        /// the default value given in the parameter.
        /// </summary>
        /// <param name="key">The name of the key to getValue.</param>
        /// <param name="defaultValue">The value to return when the key is not found in the configuration file.</param>
        /// <returns></returns>
        private static bool GetAppSettings(String key, bool defaultValue)
        {
            // When the key is absent, the default is used. A present value that is not "true" or
            // "false" makes Convert.ToBoolean throw a FormatException.
            if ( ConfigurationManager.AppSettings[key] == null )
            {
                return defaultValue;
            }
            else
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings[key]);
            }
        }

        /// <summary>
        /// Deletes a directory from a specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recursive"></param>
        public static void Delete(string path, bool recursive)
        {
            // The recycle bin choice comes from the application configuration, not from the
            // caller, and defaults to a permanent delete.
            bool moveToRecBin = GetAppSettings("DeleteToRecycleBin", false); 
            DeleteEx(path, recursive, moveToRecBin);
        }

        /// <summary>
        /// Deletes a directory from a specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recursive"></param>
        /// <param name="moveToRecBin"></param>
        private static void DeleteEx(string path, bool recursive, bool moveToRecBin)
        {
            // candidate for normal delete operation
			if (path.Length < EvriMex.LongPath.MAX_PATH)
			{
				// attempt a normal delete operation
				try	
				{
                    // Short paths try the framework or shell first. An IOException drops through
                    // to the long path delete below instead of being rethrown.
                    if (moveToRecBin)
                    {
                        Galvilix.Interop.Shell32.DeleteToRecycleBin(path);
                    }
                    else
                    {
					    System.IO.Directory.Delete(path, recursive);
                    }
                    return;
				}
                catch(System.IO.IOException)
				{
                    // fall through, we're dealing with a LP file
				}
            }

            // A directory that no longer exists is skipped without an error, so deleting twice
            // does not throw.
            string fullName = path;

            // is there is anything to delete?
            if (Exists(fullName))
				DeleteHelper(fullName, fullName, recursive, moveToRecBin);
		}

        /// <summary>
        /// Gets an array of file names matching the specified parameters.
        /// </summary>
        /// <param name="path">The path to search in.</param>
        /// <param name="searchPattern">The search expression.</param>
        /// <returns>An array of file names matching the specified parameters.</returns>
        public static String[] GetFiles(String path, String searchPattern)
        {
            if (path == null) {
                throw new ArgumentNullException("path");
            }

            // This test reads searchPattern.Length before the null check below, so a null pattern
            // throws NullReferenceException here, not ArgumentNullException. The +1 allows for the
            // separator between path and pattern.
            if ((path.Length + searchPattern.Length + 1) < EvriMex.LongPath.MAX_PATH)
            {
                return System.IO.Directory.GetFiles(path, searchPattern);
            }

            if (searchPattern == null)
            {
                throw new ArgumentNullException("searchPattern");
            }

            // With an empty array, TrimEnd removes trailing white space, so a pattern of only
            // blanks returns an empty result.
            searchPattern = searchPattern.TrimEnd(new char[0]);

            if (searchPattern.Length == 0)
            {
                return new String[0];
            }
            
            String tempPath = path;

            // A pattern such as "sub\*.txt" moves the search into "sub". The returned names are
            // then combined with that adjusted path.
            String dirName = EvriMex.LongPath.GetDirectoryName(searchPattern);
            if (dirName != null && dirName != String.Empty) {
                path = EvriMex.LongPath.InternalCombinePaths(path, dirName);
            }
            
            // The search uses the original path plus the full pattern, while errors and the result
            // prefixes use the adjusted path.
            String[] files = InternalGetFiles(tempPath, path, searchPattern);

            for(int i = 0; i < files.Length; ++i) {
                files[i] = EvriMex.LongPath.InternalCombinePaths(path, files[i]);  
            }
            return files;
        }
            
        /// <summary>
        /// Gets an array of file names matching the specified parameters.
        /// </summary>
        /// <param name="path">The path to search in.</param>
        /// <returns>An array of file names matching the specified parameters.</returns>
        public static String[] GetFiles(String path)
        {
            return GetFiles(path,"*");
        }

        /// <summary>
        /// Gets an array of directory names matching the specified parameters.
        /// </summary>
        /// <param name="path">The path to search in.</param>
        /// <param name="searchPattern">The search expression.</param>
        /// <returns>An array of directory names matching the specified parameters.</returns>
        public static String[] GetDirectories(String path, String searchPattern)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // for short paths pass to .NET Framework
            if ((path.Length + searchPattern.Length + 1) < EvriMex.LongPath.MAX_PATH)
            {
                return System.IO.Directory.GetDirectories(path, searchPattern);
            }

            if (searchPattern == null)
                throw new ArgumentNullException("searchPattern");
            
            searchPattern = searchPattern.TrimEnd(new Char[0]);
            if (searchPattern.Length == 0)
                return new String[0];

            String tempPath = path;

            // Unlike GetFiles, this uses Path.GetDirectoryName and Path.Combine, which apply the
            // framework's path checks to the pattern and path.
            String dirName = Path.GetDirectoryName(searchPattern);
            if (dirName != null && dirName != String.Empty) {
                path = Path.Combine(path, dirName);
            }
            String[] directories = InternalGetDirectories(tempPath, path, searchPattern);

            for (int i = 0; i < directories.Length; ++i)
            {
                directories[i] = EvriMex.LongPath.InternalCombinePaths(path, directories[i]);
            }
            
            return directories;
        }
            
        /// <summary>
        /// Gets an array of directory names matching the specified parameters
        /// </summary>
        /// <param name="path">The path to search in.</param>
        /// <returns>An array of directory names matching the specified parameters.</returns>
        public static String[] GetDirectories(String path)
        {
            return GetDirectories(path, "*");
        }

        /// <summary>
        /// Creates a directory for a given path.
        /// </summary>
        /// <param name="path"></param>
        public static void CreateDirectory(String path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (path.Length == 0)
                throw new ArgumentException("path empty");

            // if path is a normal path call the framework
            if (path.Length < EvriMex.LongPath.MAX_PATH)
            {
                System.IO.Directory.CreateDirectory(path);
                return;
            }

            String fullName = path;

            InternalCreateDirectory(fullName, path);
        }

        /// <summary>
        /// Sets the given FileAttributes for the file or directory.
        /// </summary>
        /// <param name="path">The Long Path.</param>
        /// <param name="attributes">One or more <see cref="System.IO.FileAttributes"/>.</param>
        public static void SetAttributes(string path, FileAttributes attributes)
        {
            // There is no null check, so a null path throws NullReferenceException. Short paths
            // use File.SetAttributes, which works for directories too.
            if (path.Length < EvriMex.LongPath.MAX_PATH )
            {
                // perform a .NET set attributes
                System.IO.File.SetAttributes(path, attributes);
                return;
            }

            // Invalid parameter and access denied are both reported as ArgumentException rather
            // than as I/O errors.
            if (!Interop.Win32Native.SetFileAttributes(EvriMex.LongPath.PathToLongPath(path), (int)attributes)) 
            {
                int hr = Marshal.GetLastWin32Error();
                // Don't let users pass in attributes that we don't understand.
                if (hr == (int)Interop.Win32Error.ERROR_INVALID_PARAMETER || hr == (int)Interop.Win32Error.ERROR_ACCESS_DENIED)
                    throw new ArgumentException("Invalid file attributes");  
                Interop.Win32Native.WinIOError(hr, path);
            }      
        }

        /// <summary>
        /// Gets the attributes for the file or directory.
        /// </summary>
        /// <param name="path">The Long Path.</param>
        /// <returns>The FileAttributes for the file or directory.</returns>
        public static FileAttributes GetAttributes(string path) 
        {
            if (path.Length < EvriMex.LongPath.MAX_PATH)
            {
                // perform a .NET get attributes
                return System.IO.File.GetAttributes(path);
            }

            // A failed call is reported as an I/O error rather than returned as attributes.
            int atts = Interop.Win32Native.GetFileAttributes(EvriMex.LongPath.PathToLongPath(path));
            if (atts == -1)
                Interop.Win32Native.WinIOError(Marshal.GetLastWin32Error(), path);
            return (FileAttributes)atts;
        }


        /// <summary>
        /// Recursively deletes a directory tree.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="userPath"></param>
        /// <param name="recursive"></param>
        /// <param name="moveToRecBin"></param>
        private static void DeleteHelper(String fullPath, String userPath, bool recursive, bool moveToRecBin)
        {
            // Depth-first delete. The first child failure is kept while the rest of the tree is
            // still tried, and it is rethrown after the search handle is closed.
            int hr;
            Exception ex=null;

            if ( recursive ) 
            {
                Interop.Win32Native.WIN32_FIND_DATA data = new Interop.Win32Native.WIN32_FIND_DATA();

                // Searches "fullPath\*" with the prefix, so the "." and ".." entries come back and
                // must be skipped below.
                IntPtr handle = Interop.Win32Native.FindFirstFile(EvriMex.LongPath.PathToLongPath(fullPath + Path.DirectorySeparatorChar + "*"), data);

                if (handle == Interop.Win32Native.INVALID_HANDLE_VALUE) 
                {
                    hr = Marshal.GetLastWin32Error();
					// search failed - throw an error
					Interop.Win32Native.WinIOError(hr,userPath);
                }

				// loop through until end of directory
                do 
                {
                    // Only directory entries recurse. Everything else, including reparse points
                    // that are not directories, goes through the file branch.
                    if ((data.dwFileAttributes & (int)System.IO.FileAttributes.Directory ) == (int)System.IO.FileAttributes.Directory)
                    {
                        if (!data.cFileName.Equals(".") && !data.cFileName.Equals(".."))  
                        {
							// create absolute paths from old paths and the find data
                            String newFullPath = EvriMex.LongPath.InternalCombinePaths(fullPath, data.cFileName);
                            String newUserPath = EvriMex.LongPath.InternalCombinePaths(userPath, data.cFileName);
                            try 
                            {
                                DeleteHelper(newFullPath, newUserPath, recursive, moveToRecBin);             
                            }
                            catch(Exception e)
                            {
                                // Only the first exception is kept; later ones are dropped so the
                                // original cause is reported.
                                if (ex == null)
                                {
                                    ex = e;
                                }
                            }
                        }
                    }
                    else
                    {
                        String fullFileName = fullPath + Path.DirectorySeparatorChar + data.cFileName;
                        if (moveToRecBin)
                        {
                            // send it to the recycle bin
                            Galvilix.Interop.Shell32.DeleteToRecycleBin(EvriMex.LongPath.PathToLongPath(fullFileName));
                        }
                        else
                        {
                            // perform a delete on the file
                            if (!Interop.Win32Native.DeleteFile(EvriMex.LongPath.PathToLongPath(fullFileName)))
                            {
                                hr = Marshal.GetLastWin32Error();
                                try
                                {
                                    // pass back the name of the file not the fully qualified name
                                    Interop.Win32Native.WinIOError(hr, data.cFileName);
                                }
                                catch(Exception e)
                                {
                                    if (ex == null)
                                    {
                                        ex = e;
                                    }
                                }
                            }
                        }
                    }
                } while (Interop.Win32Native.FindNextFile(handle, data));
                // The error is read right after FindNextFile returns false, before FindClose can
                // overwrite it.
                hr = Marshal.GetLastWin32Error();
                // tidy up with the parent directory
                Interop.Win32Native.FindClose(handle);
                
                // attempt to throw back the last exception
                if (ex != null)
                {
                    throw ex;
                }

                // ERROR_NO_MORE_FILES is the normal end of the listing. Any other code means the
                // enumeration stopped early.
                if ( hr != Interop.Win32Error.ERROR_SUCCESS 
						&& hr != Interop.Win32Error.ERROR_NO_MORE_FILES )
				        Interop.Win32Native.WinIOError(hr, userPath);
            } 

            // Directory must be empty by now and we thus must call
            // RemoveDirectory instead of DeleteFile in order for symbolic links
            // to be correctly deleted.
            bool r = Interop.Win32Native.RemoveDirectory(EvriMex.LongPath.PathToLongPath(fullPath));
            // The error is read even when RemoveDirectory succeeds, so it may hold a value left
            // over from an earlier call. This is why an access-denied result throws whether or not
            // r is false.
            hr = Marshal.GetLastWin32Error();
            if (hr == Interop.Win32Error.ERROR_FILE_NOT_FOUND) 
			    hr = Interop.Win32Error.ERROR_PATH_NOT_FOUND;

            if (hr == Interop.Win32Error.ERROR_ACCESS_DENIED)
                throw new IOException(userPath);

            if (!r)
                Interop.Win32Native.WinIOError(hr, userPath);
        }

        /// <summary>
        /// Private utility routine to get an array of all file names.
        /// </summary>
        /// <param name="path">The path to be searched.</param>
        /// <param name="userPath"></param>
        /// <param name="searchPattern">The search expression.</param>
        /// <returns>An array of file names.</returns>
        internal static String[] InternalGetFiles(String path, String userPath, String searchPattern)
        {
            String searchPath = EvriMex.LongPath.InternalCombinePaths(path, searchPattern);
            return InternalGetFileDirectoryNames(searchPath, userPath, true);
        }

        /// <summary>
        /// Private utility routine to get an array of all directory names.
        /// </summary>
        /// <param name="path">The path to be searched.</param>
        /// <param name="userPath"></param>
        /// <param name="searchPattern">The search expression.</param>
        /// <returns>An array of directory names.</returns>
        internal static String[] InternalGetDirectories(String path, String userPath, String searchPattern)
        {
            String searchPath = EvriMex.LongPath.InternalCombinePaths(path, searchPattern);
            return InternalGetFileDirectoryNames(searchPath, userPath, false);
        }

        /// <summary>
        /// Gets all directory or file names.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="userPath"></param>
        /// <param name="file">Indicates file or directory mode (true for file search).</param>
        /// <returns></returns>
        internal static String[] InternalGetFileDirectoryNames(String fullPath, String userPath, bool file)
        {
            int hr;
            // Throws IndexOutOfRangeException for an empty fullPath. A trailing separator or colon
            // gets "*" added, so "C:\dir\" lists the contents of the directory.
            char lastChar = fullPath[fullPath.Length - 1];
            if (lastChar == Path.DirectorySeparatorChar || lastChar == Path.AltDirectorySeparatorChar || lastChar == Path.VolumeSeparatorChar)
                fullPath = fullPath + '*';

            // Starts at 10 entries and doubles whenever it is full: 10, 20, 40, and so on.
            String[] fileArr = new String[ 10 ];
            int count = 0;

            Galvilix.Interop.Win32Native.WIN32_FIND_DATA data = new Galvilix.Interop.Win32Native.WIN32_FIND_DATA();

            IntPtr handle = Galvilix.Interop.Win32Native.FindFirstFile(EvriMex.LongPath.PathToLongPath(fullPath), data);

            if (handle==Galvilix.Interop.Win32Native.INVALID_HANDLE_VALUE) {
                hr = Marshal.GetLastWin32Error();
                // A search that matches nothing returns an empty array rather than an error.
                if (hr == Galvilix.Interop.Win32Error.ERROR_FILE_NOT_FOUND)
                    return new String[0];
                Galvilix.Interop.Win32Native.WinIOError(hr, userPath);
            }

            int numEntries = 0;
            bool includeThis;
            do {
                // find a file, check if it's a directory
                if (file) {
                    // File mode keeps every entry that is not a directory. Directory mode also
                    // removes "." and "..".
                    includeThis = 0==(data.dwFileAttributes & (int)System.IO.FileAttributes.Directory);
                }
                else {
                    includeThis = (data.dwFileAttributes & (int)System.IO.FileAttributes.Directory) == (int)System.IO.FileAttributes.Directory;
                    if (includeThis) {
                        if (data.cFileName.Equals(".") || data.cFileName.Equals(".."))
                            includeThis = false;
                    }
                }
                // accept that we've found a file/directory
                if (includeThis) {
                    numEntries++;

                    if (count == fileArr.Length)
                    {
                        // create a new resized version
                        string[] newArray = new String[fileArr.Length * 2];
                        System.Array.Copy(fileArr, 0, newArray, 0, count);
                        fileArr = newArray;
                    }
                    fileArr[count++] = data.cFileName;
                }
            } while (Galvilix.Interop.Win32Native.FindNextFile(handle, data));

            hr = Marshal.GetLastWin32Error();

			Galvilix.Interop.Win32Native.FindClose(handle);

            // the end of the search has occurred if we get to here,
			// any other error should throw an exception. It is only
			// an error if we are looking for some actual data (files).
			// otherwise we will pass back and empty sting array on return
			switch (hr)
			{
				case Interop.Win32Error.ERROR_NO_MORE_FILES:
					break;
				case Interop.Win32Error.ERROR_SUCCESS:
					break;
				default:
					Galvilix.Interop.Win32Native.WinIOError(hr, userPath);
					break;
			}

			// data holds the last entry returned. In directory mode a single match returns that
			// entry's name directly.
			if (!file && numEntries == 1 && (data.dwFileAttributes & (int)System.IO.FileAttributes.Directory) != 0)
            {
                String[] dacl = new String[1];
                dacl[0] = data.cFileName;
                return dacl;
            }

            // When the buffer is exactly full, it is returned as is, with no trimming copy.
            if (count == fileArr.Length)
            {
                return fileArr;
            }
            String[] result = new String[ count ];
            Array.Copy(fileArr, 0, result, 0, count);
            return result;
        }
                
        /// <summary>
        /// Creates the directory for this instance.
        /// </summary>
        /// <param name="fullPath">The fully normalized pathname.</param>
		/// <param name="path">The User Path.</param>
		internal static void InternalCreateDirectory(String fullPath, String path)
        {
            // One trailing separator is ignored, so "a\b\" and "a\b" build the same list of
            // prefixes.
            int length = fullPath.Length;
            if (length >= 2 && EvriMex.LongPath.IsDirectorySeparator(fullPath[length - 1]))
                length--;

            int rootLength = EvriMex.LongPath.GetRootLength(fullPath);
            // A two-character path whose second character is a separator, such as "\\", has no
            // directory to create and is rejected.
            if (length == 2 && EvriMex.LongPath.IsDirectorySeparator(fullPath[1]))
                throw new IOException(path);

            ArrayList stackDir = new ArrayList();

            String name;

            // Walks one component at a time after the root and records every prefix that is
            // missing, shortest first, so parents are created before their children.
            while (rootLength < length) 
            {      
                rootLength++;
                for (; rootLength < length; rootLength++)
                {
                    if (fullPath[rootLength] == Path.DirectorySeparatorChar || fullPath[rootLength] == Path.AltDirectorySeparatorChar)
                        break;
                }

                name = fullPath.Substring(0, rootLength);
                if (!Exists(name)) 
                {
                    stackDir.Add(name);
                }
            }

            // If the root itself is missing, the whole path is reported as not found before any
            // directory is created.
            String dirName = InternalGetDirectoryRoot(fullPath);
            if (!Exists(dirName))
                // read-only volume?
                Galvilix.Interop.Win32Native.WinIOError(Interop.Win32Error.ERROR_PATH_NOT_FOUND, InternalGetDirectoryRoot(path));

            bool r = true;
            int firstError = 0;
            // create all the directories
            for(int i=0; i < stackDir.Count; ++i) 
            {
                string currentName = (string)stackDir[i];
                r = Galvilix.Interop.Win32Native.CreateDirectory(EvriMex.LongPath.PathToLongPath(currentName), 0);
                
                // Only the first real failure is kept. ERROR_ALREADY_EXISTS is ignored, so a
                // directory created by someone else in the meantime is not treated as an error.
                if (!r && firstError == 0) 
                {
                    int currentError = Marshal.GetLastWin32Error();
                    // While we tried to avoid creating directories that don't 
                    // exist, it's either for speed (i.e. user set hidden directories) 
                    // or a race condition with another app (i.e. world writable directories).
                    // We don't loop around to try to create this directory because
                    // failure here may be a security problem (i.e. we sometimes get
                    // a "access denied" error when trying to create this directory - 
                    // if we aren't able to create a directory under a hidden parent, 
                    // it's not our directory), and it may just be a disk full error.
                    // So if it's not already there, let's error out and see what 
                    // happens.
                    if (currentError != Interop.Win32Error.ERROR_ALREADY_EXISTS)
                        firstError = currentError;
                }
            }

            // Throws only when the last CreateDirectory call failed. An earlier failure followed
            // by a success for a deeper prefix is not reported.
            if (!r && firstError != 0) 
            {
                Galvilix.Interop.Win32Native.WinIOError(firstError, path);
            }          
        }

        /// <summary>
        /// Gets a root name from a pathname.
        /// </summary>
        /// <param name="path">The pathname.</param>
        /// <returns>The root name of path.</returns>
        internal static String InternalGetDirectoryRoot(String path)
		{ 
			if (path == null) 
				return null;

			// Returns just the root part that LongPath.GetRootLength measures, for example the
			// drive or prefix part.
			return path.Substring( 0, EvriMex.LongPath.GetRootLength(path) );
        }
    }
}
