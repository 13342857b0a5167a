/*
 * Reads file extension registrations from HKEY_CLASSES_ROOT and tallies the files on disk by
 * extension. GetFileTypes and GetDocTypes both walk the root's subkey names, keep the ones
 * starting with ".", and turn each key's default value into a friendly name through Formatter. The
 * StringDictionary from GetDocTypes fits the fileTypes parameter of TallyFiles. TallyFiles walks
 * each folder tree through the recursive DoTallyFiles, adding to one shared Hashtable that holds a
 * TallyInfo per lowercase extension. Progress goes to an optional ProgressMonitor, and status text
 * is read from resources in the culture named by the CurrentCulture app setting.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Configuration;
using Microsoft.Win32;

namespace Galvilix.Utility
{
	//============================================================
	//				class FileTypeScanner
	//============================================================

	/// <summary>Scans the system for registered file types.</summary>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), 
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FileTypeScanner
	{
		//------------------------------------------------------------
		private FileTypeScanner()
		{
		}

		//------------------------------------------------------------
		//	class FileType
		//------------------------------------------------------------
		public class FileType
		{
			public string Extension;
			public string Name;
			public string Path;
			public ArrayList SubPaths;

			public FileType(string extension, string name)
			{
				this.Extension = extension;
				this.Name = name;
				this.Path = null;
				this.SubPaths = null;
			}

			public FileType(string extension, string name, 
				string path, ArrayList subPaths)
			{
				this.Extension = extension;
				this.Name = name;
				this.Path = path;
				this.SubPaths = subPaths;
			}

			//------------------------------------------------------------
			public override string ToString()
			{
				StringBuilder b = new StringBuilder();
				// For Name "Text Document" and Extension ".txt" this gives "Text Document (.txt)".
				b.AppendFormat("{0} ({1})", this.Name, this.Extension);
				return b.ToString();
			}
		}

		//------------------------------------------------------------
		public static FileType[] GetFileTypes(bool includeAllItem)
		{
			ArrayList list = new ArrayList();

			if (includeAllItem)
			{
				// When requested, this entry is added before any registry entry, so it sits at
				// index 0.
				list.Add(new FileType(".*", " All File Types"));
			}

			string[] subKeyNames = Registry.ClassesRoot.GetSubKeyNames();
			foreach (string subKey in subKeyNames)
			{
				// The loop relies on names arriving in sorted order. A name like "*" sorts before
				// "." and is passed over, while "CLSID" sorts after it and ends the scan at the
				// else branch.
				if (subKey.StartsWith("."))
				{
					RegistryKey rk = Registry.ClassesRoot.OpenSubKey(subKey, false);
					if (rk != null)
					{
						// The default value of an extension key holds its program id, which is
						// null when the key has no default value.
						string progid = (string)rk.GetValue("");
						string desc = Formatter.Instance.ProgramIdToFriendlyName(progid);
						// Extensions whose friendly name is null or empty are left out here,
						// unlike GetDocTypes, which stores them as returned.
						if (desc != null && desc.Length > 0)
						{
							list.Add(new FileType(subKey, desc));
						}
						rk.Close();
					}
				}
				else if (String.Compare(subKey, ".", true, 
					CultureInfo.InvariantCulture) > 0)
				{
					// No more file extensions
					break;
				}
			}

			return (FileType[])list.ToArray(typeof(FileType));
		}

		//------------------------------------------------------------
		public static StringDictionary GetDocTypes()
		{
			// Same scan with no progress reporting.
			return GetDocTypes(null);
		}

		//------------------------------------------------------------
		public static StringDictionary GetDocTypes(ProgressMonitor progress)
		{
			ResourceManager resman = new ResourceManager("Galvilix.Utility.FormStrings", 
				Assembly.GetExecutingAssembly());
			CultureInfo culture = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

			StringDictionary typeList = new StringDictionary();

			string[] subKeyNames = Registry.ClassesRoot.GetSubKeyNames();
			// The count includes every subkey, not only extension keys. Because the loop breaks
			// early, the in-loop percentage seldom nears 100. For example, 5000 keys with a break
			// after 800 last reports 16, which is why a final report of 100 follows the loop.
			double step = 0, numSteps = subKeyNames.Length;
			foreach (string subKey in subKeyNames)
			{
				if (subKey.StartsWith("."))
				{
					RegistryKey rk = Registry.ClassesRoot.OpenSubKey(subKey, false);
					if (rk != null)
					{
						string progid = (string)rk.GetValue("");
						// The value may be null, and TallyFiles then substitutes the "UnknownText"
						// resource string.
						typeList[subKey] = Formatter.Instance.ProgramIdToFriendlyName(progid);
						rk.Close();
					}
				}
				else if (String.Compare(subKey, ".", true, 
					CultureInfo.InvariantCulture) > 0)
				{
					// No more file extensions
					break;
				}

				step++;
				if (progress != null)
				{
					progress.Report(resman.GetString("ScanningRegistry.Text", culture), 
						(int)((step / numSteps) * 100.0));
				}
			}

			if (progress != null)
			{
				progress.Report("Completed registry scan", 100);
			}

			return typeList;
		}

		//------------------------------------------------------------
		[Serializable]
		public class TallyInfo
		{
			/// <summary>
			/// Size is the sum of FileInfo.Length in bytes over Count files. It is cast to ulong
			/// only for formatting.
			/// </summary>
			public string Type;
			public string FriendlyName;
			public int Count;
			public long Size;

			public override string ToString()
			{
				StringBuilder b = new StringBuilder();
				b.AppendFormat("({0}) {1}: {2}, {3}", 
					this.Type, this.FriendlyName, this.Count, 
					Formatter.Instance.BytesToKBMBGB((ulong)this.Size));
				return b.ToString();
			}
		}

		//------------------------------------------------------------
		public static Hashtable TallyFiles(string[] pathsToScan, 
			StringDictionary exclusionList, StringDictionary fileTypes, 
			ProgressMonitor monitor)
		{
			ResourceManager resman = new ResourceManager("Galvilix.Utility.FormStrings", 
				Assembly.GetExecutingAssembly());
			CultureInfo culture = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

			Hashtable tally = new Hashtable();
			if (monitor != null)
			{
				// Pushed once for the whole scan, with a value of one over the number of paths.
				// For four paths that is 0.25. An empty array gives infinity.
				monitor.Push(1.0f / (float)pathsToScan.Length);
			}

			foreach (string pathToScan in pathsToScan)
			{
				// StartsWith here is case-sensitive, so only upper-case "A:\" and "B:\" paths are
				// skipped.
				if (pathToScan.StartsWith(@"A:\") || pathToScan.StartsWith(@"B:\"))
				{
					DBG.VERBOSE("Skipping " + pathToScan);
				}
				else
				{
					// Every path adds to the same tally, so counts for an extension are summed
					// across all paths.
					DoTallyFiles(pathToScan, exclusionList, 
						fileTypes, tally, monitor);
				}
			}

			if (monitor != null)
			{
				monitor.Pop();
				monitor.Report(resman.GetString("FinishedScanning.Text", culture), 100);
			}

			return tally;
		}

		//------------------------------------------------------------
		private static void DoTallyFiles(string pathToScan, 
			StringDictionary exclusionList, StringDictionary fileTypes, 
			Hashtable tally, ProgressMonitor monitor)
		{
			ResourceManager resman = new ResourceManager("Galvilix.Utility.FormStrings", 
				Assembly.GetExecutingAssembly());
			CultureInfo culture = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

			DirectoryInfo info = null;
			try
			{
				info = new DirectoryInfo(pathToScan);
				DBG.VERBOSE("Processing " + info.FullName);
				string extension;
				TallyInfo ti;

				FileInfo[] fileInfos = info.GetFiles();
				foreach (FileInfo fileInfo in fileInfos)
				{
					// Lowercasing makes ".JPG" and ".jpg" count as one type. Files with no
					// extension have an empty Extension and count only if fileTypes holds an empty
					// key.
					extension = fileInfo.Extension.ToLower();
					if (fileTypes.ContainsKey(extension))
					{
						if (tally.ContainsKey(extension))
						{
							ti = (TallyInfo)tally[extension];
						}
						else
						{
							ti = new TallyInfo();
							ti.Type = extension;
							// A key that is present with a null value gets the localized
							// unknown-type text instead of a null name.
							if (fileTypes[extension] == null)
							{
								ti.FriendlyName = resman.GetString("UnknownText.Text", culture);
							}
							else
							{
								ti.FriendlyName = fileTypes[extension];
							}
							// The TallyInfo is stored once, and the Count and Size updates below
							// go to that same object on every later match.
							tally[extension] = ti;
						}
						ti.Count++;
						ti.Size += fileInfo.Length;
					}
				}

			}
			catch (UnauthorizedAccessException uae)
			{
				DBG.ERROR(uae.Message);
			}
			catch (IOException ioe)
			{
				DBG.ERROR(ioe.Message);
			}
			catch (System.Exception e)
			{
				DBG.ERROR(e.Message);
			}
			finally
			{
				if (monitor != null)
				{
					// Each folder reports 50 after its files and 100 after its subfolders, so the
					// percentage moves up and down folder by folder rather than growing steadily.
					monitor.Report(resman.GetString("ScanningFiles.Text", culture), 50);
				}
			}

			try
			{
				// If the DirectoryInfo constructor threw, info is still null here and no
				// subfolders are scanned.
				DirectoryInfo[] dirInfos = info != null ? info.GetDirectories() : new DirectoryInfo[0];
				// If GetDirectories throws UnauthorizedAccessException or IOException, this
				// folder's remaining subfolders are skipped without logging. Errors listing a
				// subfolder's own files are caught and logged inside the recursive call.
				foreach (DirectoryInfo dirInfo in dirInfos)
				{
					// Folders flagged hidden, system or temporary, and the folders of the
					// exclusion list, are skipped along with everything under them.
					if ((dirInfo.Attributes & 
						(FileAttributes.Hidden | FileAttributes.System | 
						FileAttributes.Temporary)) == 0 &&
						(exclusionList == null || !exclusionList.ContainsKey(dirInfo.FullName)))
					{
						// Recursion depth follows folder depth, and each level shares the same
						// tally and monitor.
						DoTallyFiles(dirInfo.FullName, exclusionList, 
							fileTypes, tally, monitor);
					}
					else
					{
						DBG.INFO("Skipping " + dirInfo.FullName);
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (IOException)
			{
			}
			finally
			{
				if (monitor != null)
				{
					monitor.Report(resman.GetString("ScanningFolders.Text", culture), 100);
				}
			}
		}
	}
}
