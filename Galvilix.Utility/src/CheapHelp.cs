using System;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Configuration;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.IO;

namespace Galvilix.Utility
{
    [PermissionSet(SecurityAction.LinkDemand,       Name = "FullTrust"),
     PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class CheapHelp
    {
        private static int procId = 0;
        #region Public interface

        #region Construction, initialization, destruction

        #endregion Construction, initialization, destruction

        #region Properties

        #endregion Properties

        #region Methods

        /// <summary>
        /// Shows the help.
        /// </summary>
        public static int ShowHelp(string path)
        {
            // non overloaded method defaults to the fragment-less version
            return ShowHelp(path, string.Empty);
        }

        /// <summary>
        /// Shows the help.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fragment">The fragment.</param>
        public static int ShowHelp(string path, string fragment)
        {
            // Built before the try, so a missing or unknown CurrentCulture setting throws to the
            // caller instead of showing the error box.
            CultureInfo ci = new CultureInfo
                                 (System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"],
                                  false);
        
            ResourceManager rm = new ResourceManager( "Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly() );

            // Returns the started browser's process ID, or 0 for a web link and on any failure.
            try
            {
                //If http then just open the browser with the page
                if (path.StartsWith("http://") || path.StartsWith("https://"))
                {
                    InternetBrowser.LaunchBrowser(path);
                    return 0;
                }
                
                // If it is not a URL then it must be a path to a local file
                if ( !File.Exists(path) )
                {
                    // Cuts off the file name, its backslash and the five characters before it,
                    // then appends the default guide name. For example,
                    // C:\docs\en-US\Guide.en-US.htm becomes C:\docs\ plus the default. With fewer
                    // than five characters before the last backslash, Substring throws and the
                    // error box is shown.
                    int iPos = path.LastIndexOf('\\');
                    int iTemp = iPos - 5;
                    path = path.Substring(0, iTemp) + GetHelpFileName(true);
                }

                //Now that we know it is a local file, make sure that it is valid
                if ( !FileIsValid(path, fragment) )
                {
                    // An invalid file goes to the same catch as any other failure, so the user
                    // sees the no-help message.
                    throw new Exception();
                }

                // create a uri from the path
                UriBuilder uri = new UriBuilder();
                uri.Scheme = Uri.UriSchemeFile;
                uri.Host = null;
                uri.Path = path;
                uri.Fragment = fragment;
                
                // pass the uri to IE
                ProcessStartInfo psi = new ProcessStartInfo( "iexplore.exe", uri.Uri.AbsoluteUri.ToString() );

                Process p =  Process.Start( psi );
                // procId keeps the ID of the last help browser started.
                procId = p.Id;
                return procId;
            }
            catch (Exception e)
            {
                DBG.ERROR( e.ToString() );

                MessageBox.Show(null, rm.GetString("NoHelpText.Text", ci),
                                rm.GetString("NoHelpWindowtitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return 0;
        }
        public static string GetHelpFileName()
        {
            return GetHelpFileName(false);
        }
        /// <summary>
        /// With bGetDefault the name has no folder; otherwise it sits under a culture folder, e.g.
        /// fr-FR\GartelixAutoBackupUserGuide.fr-FR.htm. AutoShare always returns a full path from
        /// PathToConfig and ignores bGetDefault. The build type is compared ignoring case.
        /// </summary>
        public static string GetHelpFileName(bool bGetDefault)
        {
            CultureInfo ci = new CultureInfo
                                 (System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"],
                                 false);

            string szHelpFile;
            string szBuildType = VersionInfo.GetBuildType();
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                if (bGetDefault == true)
                    szHelpFile = "GartelixAutoSyncUserGuide.htm";
                else
                    szHelpFile = ci.Name + "\\" + "GartelixAutoSyncUserGuide." + ci.Name + ".htm";
            }
            else if (ConfigManager.Instance.ProductType == "AutoShare")
            {
                szHelpFile = ConfigManager.Instance.PathToConfig( "docs\\GartelixAutoShareUserGuide.htm");
            }
            else if ((String.Compare(szBuildType,"iextend",true,System.Globalization.CultureInfo.InvariantCulture) == 0) ||
                        (String.Compare(szBuildType, "iextend_telranix", true, System.Globalization.CultureInfo.InvariantCulture) == 0))
            {
                if (bGetDefault == true)
                    szHelpFile = "MemeoiExtendUserGuide.htm";
                else
                    szHelpFile = ci.Name + "\\" + "MemeoiExtendUserGuide." + ci.Name + ".htm";
            }
            else
            {
                if (bGetDefault == true)
                    szHelpFile = "GartelixAutoBackupUserGuide.htm";
                else
                    szHelpFile = ci.Name + "\\" + "GartelixAutoBackupUserGuide." + ci.Name + ".htm";
            }
            return szHelpFile;
        }

        /// <summary>
        /// Files is valid.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fragment">The fragment.</param>
        private static bool FileIsValid(string path, string fragment)
        {
            if (!File.Exists(path))
                return false;

            // can we return the help we want?
            try
            {
                FileInfo fi = new FileInfo(path);
                string extension = fi.Extension; 

                // Fragments are passed on only for HTML and PDF files. A text file is accepted
                // only when there is no fragment, and any other extension is rejected.
                if (String.Compare(extension, ".html", true) == 0 ||
                    String.Compare(extension, ".htm", true) == 0 ||
                    String.Compare(extension, ".pdf", true) == 0)
                    return true;
                
                if (String.Compare(extension, ".txt", true) == 0)
                {
                    if (fragment == null || fragment == String.Empty)
                        return true;
                }
            }
            catch
            {
                // eat it
            }


            // if we've fallen through the logic above, return false
            return false;
        }
        #endregion Methods

        #endregion Public interface
    }
    }
