/*
 * Starts the updater: it sets up a log file, checks for an available update, and then shows an
 * update dialog. When the update is marked for direct download, the installer file is fetched into
 * a temp folder under the app data directory, or reused if already present, and its path is stored
 * in UpdatePath before UpdateForm opens. Otherwise the dialog is built from the update URL alone.
 * Failures are logged and swallowed, so the process just exits.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Galvilix.Utility;

namespace ElneRel
{
  static class Program
  {
    /// <summary>
    /// Stays empty unless a direct-download file was found or downloaded; it is set just before
    /// UpdateForm is shown.
    /// </summary>
    public static string UpdatePath = string.Empty;
    /// <summary>
    /// Point d'entrée principal de l'application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      try
      {
        // The log is named after the executable, e.g. ElneRel.exe.log; a logging failure is
        // ignored so the updater still runs.
        string filename = Path.GetFileName(Application.ExecutablePath) + ".log";
        DBG.AddListener(filename);
        DBG.PrintHeader = true;
        DBG.INFO("ElneRel has been launched.");
      }
      catch (Exception)
      {
      }

      try
      {
        // Set before any form is created so the dialogs use the branded language.
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Branding.Instance.Language);
        UpdateManager manager = new UpdateManager();
        if (manager.HasUpdates() == CheckUpdateResultCode.Ok)
        {
          // This is an exact string match against "True", so other casings take the else branch.
          if(manager.UpdateVersion.DirectDownload == bool.TrueString)
          {
             try
             {
                string destPath = string.Empty;
                try
                {

                  // If this throws, destPath stays empty and the file is later resolved against
                  // the current directory.
                  destPath = Path.Combine(ConfigurationInfo.GetAppDataSubDir(), "temp");
                }
                catch (Exception ex) { DBG.ERROR("### ElneRel::Main() - " + ex.ToString()); }

                try
                {
                  if (false == Directory.Exists(destPath))
                  {
                    DBG.INFO("ElneRel::Main() - Creating directory " + destPath);
                    Directory.CreateDirectory(destPath);
                  }
                }
                catch (Exception ex) { DBG.ERROR("### ElneRel::Main() - " + ex.ToString()); }

                System.Windows.Forms.Form form;
                int pos = manager.UpdateVersion.URL.LastIndexOf("/");
                // Takes the text after the last slash, e.g. ".../files/setup.exe" gives
                // "setup.exe"; with no slash pos is -1 and the whole URL is used.
                string filename = manager.UpdateVersion.URL.Substring(pos + 1, manager.UpdateVersion.URL.Length - pos - 1);
                string fullpath = @Path.Combine(destPath, filename);

                //On fait le téléchargement si le fichier n'existe pas déjà
                DBG.INFO("ElneRel::Main() - Checking if " + fullpath + " exists");
                // A file from an earlier run is reused without downloading again.
                if (File.Exists(fullpath))
                {
                  UpdatePath = fullpath;
                  DBG.INFO("ElneRel::Main() - " + fullpath + " exists, showing dialog");
                  form = new UpdateForm();
                  form.ShowDialog();
                 
                }
                else
                {
                  try
                  {
                    string path = Path.GetTempFileName();
                    System.Net.WebClient webClient = new System.Net.WebClient();
                    DBG.INFO("ElneRel::Main() - download path :  " + manager.UpdateVersion.URL + " to : " + path);
                    // Downloads to a temporary file first, so fullpath only receives a complete
                    // copy.
                    webClient.DownloadFile(manager.UpdateVersion.URL, path);

                    File.Copy(path, fullpath, true);
                    if (File.Exists(path))
                      File.Delete(path);

                    DBG.INFO("ElneRel::Main() - The major update was successfully downloaded, showing dialog");
                    UpdatePath = fullpath;
                    form = new UpdateForm();
                    form.ShowDialog();
                  }
                  catch (Exception ex)
                  {
                    DBG.ERROR("### ElneRel::Main() - " + ex.Message);
                  }
                }
              }
              catch (Exception ex)
              {
                DBG.ERROR("### ElneRel::Main() - " + ex.ToString());
              }
          }
          else
          {
            System.Windows.Forms.Form form = new UpdateForm(false, manager.UpdateVersion.URL);
            form.ShowDialog();
          }
        }
      }
      catch (Exception ex) { DBG.ERROR("### ElneRel::Main() - " + ex.ToString()); }
    }
  }
}
