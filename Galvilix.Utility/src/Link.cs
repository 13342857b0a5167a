using System;
using System.IO;
using IWshRuntimeLibrary;


namespace Galvilix.Utility
{
    /// <summary>
    /// Create a link class to create System File Links.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Returns true if a link exists and false otherwise.
        /// </summary>
        /// <param name="DirectoryPath">Application directory path.</param>
        /// <param name="LinkPathName">Link path and name of the link ie My Computer.</param>
        public static bool Exists(string DirectoryPath, string LinkPathName)
        {
            DirectoryInfo directory = new DirectoryInfo(DirectoryPath);

            //Get the name of the shortcut.
            FileInfo shortcut = new FileInfo(LinkPathName);

            // Only the file name of LinkPathName is kept; any folder part is dropped and ".lnk" is
            // appended, so "Tools\My Computer" checks DirectoryPath\My Computer.lnk.
            string linkPathName = directory.FullName + "\\" + shortcut.Name + ".lnk";
            FileInfo linkFileInfo = new FileInfo(linkPathName);
            return linkFileInfo.Exists;
        }
        /// <summary>
        /// Resolves the special folder to a path and delegates, so both overloads follow the same
        /// naming rule.
        /// </summary>
        public static bool Exists(Environment.SpecialFolder folder, string LinkPathName)
        {
            return Link.Exists(Environment.GetFolderPath(folder), LinkPathName);
        }
        public static string Update(Environment.SpecialFolder folder, string TargetPathName, string arguments,
                                       string LinkPathName, bool install)
        {

            return Update(Environment.GetFolderPath(folder), TargetPathName, arguments, LinkPathName, install);
        }
        /// <summary>
        /// Returns the full .lnk path when a shortcut exists or was created, and null after a
        /// removal, a failed creation or a removal of a missing link.
        /// </summary>
        public static string Update(string DirectoryPath, string TargetPathName, string arguments,
                               string LinkPathName, bool Create)
        {
            DirectoryInfo directory = new DirectoryInfo(DirectoryPath);

            //Get the name of the shortcut.
            FileInfo shortcut = new FileInfo(LinkPathName);

            // Built the same way as in Exists, so a link created here is the one Exists reports.
            string linkPathName = directory.FullName + "\\" + shortcut.Name + ".lnk";

            FileInfo linkFileInfo = new FileInfo(linkPathName);

            if (Create)
            {
                // An existing shortcut is left untouched, even if its target or arguments differ
                // from the ones passed.
                if (linkFileInfo.Exists)
                    return linkFileInfo.FullName ;
                
                try
                {
                    //Create WshShell object
                    WshShell shell = new WshShell();

                    //Create the shortcut
                    IWshShortcut link = (IWshShortcut)shell.CreateShortcut(linkFileInfo.FullName);

                    //Set target of the link
                    link.TargetPath = TargetPathName;
                    link.Arguments = arguments;

                    //Save the link to file system
                    link.Save();
                }
                catch
                {
                    DBG.ERROR("Unable to create link in special directory: " + linkPathName);
                    linkPathName = null;
                }
            }
            else
            {
                if (!linkFileInfo.Exists)
                    return null;

                try
                {
                    linkFileInfo.Delete();
                }
                catch
                {
                    // A failed delete is only logged; the method still returns null as if the link
                    // were gone.
                    DBG.ERROR("Error deleting link in special directory: " + linkPathName);
                }

                linkPathName = null;
            }
            return linkPathName;
        }
    }
}
