/*
 * Saves a DataSet as XML without its schema. It writes to a temp file first, moves any existing
 * target file to a ".bkp" copy, and then moves the temp file into place. Any exception is logged
 * with its stack trace and not rethrown, so callers get no sign that the save failed.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;

namespace Galvilix.Utility
{
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    public sealed class SafeSave
    {
        private SafeSave() {}

        #region Static Methods
        public static void Save(DataSet d, string file)
        {
            try
            {
                // Because the data is serialized to a temp file first, a failure in WriteXml
                // leaves the existing target file untouched.
                string tempPath = FileUtilities.GetTempFile();
                System.IO.Stream s = System.IO.File.OpenWrite(tempPath);
                d.WriteXml(s, XmlWriteMode.IgnoreSchema);
                s.Close();
                
                // see if older file exists, if so then move it to .bkp
                if (File.Exists(file))
                {
                    // File.Move throws if the destination exists, so the old backup is deleted
                    // first; only one previous version is ever kept.
                    if (File.Exists(file + ".bkp"))
                    {
                        File.Delete(file + ".bkp");
                    }
                    File.Move(file, file + ".bkp");
                }
             
                // The directory step is skipped when the path has no directory part, as with a
                // bare file name.
                if (!String.IsNullOrEmpty(Path.GetDirectoryName(file)) && !Directory.Exists(Path.GetDirectoryName(file)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                }
                
                // If this move fails, the target name no longer exists and the previous data
                // survives only in the ".bkp" file.
                File.Move(tempPath, file);

            }
            catch(Exception ex)
            {
                DBG.ERROR(ex.Message + ex.StackTrace);
            }

        }
        #endregion

    }
}
