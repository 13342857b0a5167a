/*
 * Gathers product, system and per-plan details from configuration, the registry and each backup
 * plan's controller, and joins them into a sequence of XML elements. It then posts that text as
 * one form field to a configured URL. SendInformation is the entry point: it calls the small Get*
 * helpers for the summary values, then GetPlanInformation. GetPlanInformation asks
 * GetPlanInformationFromMessageSinkController for one PlanInformation per controller. That method
 * reads the plan's settings file, provider space, status and manifest database, and maps the
 * plan's enabled include rules to flags. Most helpers catch their own failures and return an empty
 * or default value, so a missing setting gives an empty element instead of aborting the send.
 */
using System;
using System.Collections;
using System.Resources;
using System.ServiceProcess;
using System.Globalization;
using System.Configuration;
using System.Reflection;
using System.Net;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ProcessingRules = Galvilix.EvriMex.DataAccess.ProcessingRules;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;

namespace Galvilix.BMU.Tools
{
    public class LogPlanInformationManager
    {
        /// <summary>
        /// One client is reused for every send; its headers are cleared at the start of each
        /// SendInformation so they do not pile up across calls.
        /// </summary>
        private WebClientNoKeepAlive mWebClient;
        /// <summary>
        /// Set only in the constructor, so a later configuration change reaches only new instances
        /// of this class.
        /// </summary>
        private string mURL = String.Empty;
        private CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
        /// <summary>
        /// Holds the localized status texts (scanning prefix, paused, backup complete); GetString
        /// looks them up in the thread's current UI culture and returns null for a missing key.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());

        public LogPlanInformationManager()
        {
            // A built-in default address is used when the section or key is absent from the
            // instance configuration.
            mURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Instance, "LogPlanInformation", "URL", "http://plans.example/php/PlanInformation.php");
            mWebClient = new WebClientNoKeepAlive();
        }

        protected string GetRegistrationDate()
        {
            // The registry value is read as a string of DateTime ticks.
            long regDate = 0;
            try
            {
                regDate = Convert.ToInt64((string)RegistryConfigInfo.Instance.GetValue("RegistrationDate", "0"));
            }
            catch { /* Ignore */ }
            // A missing, non-numeric or zero value gives an empty string instead of a date. A
            // valid value is formatted as a four-digit year, two-digit month and two-digit day
            // joined by literal dashes.
            if (regDate == 0) return String.Empty;
            DateTime dateTime = new DateTime(regDate);
            return dateTime.ToString("yyyy'-'MM'-'dd");
        }

        protected string GetESellerId()
        {
            // Falls back to a single space, not an empty string, when the setting is absent.
            return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Instance, "eSellerate", "eSellerId", " ");
        }

        protected string GetBuildType()
        {
            string buildType = String.Empty; // OEM, Beta, Demo, Online, Offline, CD, Retail

            // Any exception from the version lookup gives an empty string rather than stopping the
            // send.
            try
            {
                buildType = VersionInfo.GetBuildType();
            }
            catch { /* Ignore */ }

            return buildType;
        }

        protected string GetBuildVersion()
        {
            string buildVersion = String.Empty;

            // Same pattern as GetBuildType: a failed lookup gives an empty version.
            try
            {
                buildVersion = VersionInfo.GetBuildVersion();
            }
            catch { /* Ignore */ }

            return buildVersion;
        }

        protected string GetOS()
        {
            string sOS = String.Empty;
            OSVersion.OSType osType = OSVersion.OSType.None;
            try
            {
                // A failed detection leaves osType at None.
                osType = OSVersion.GetOSVersion();
            }
            catch { /* Ignore */ }
            // Maps the detected version to a short tag. None, and any version not listed among
            // these cases, falls through to "Unknown".
            switch (osType)
            {
                case OSVersion.OSType.Windows_XP:
                    sOS = "WinXP";
                    break;
                case OSVersion.OSType.Windows_Vista:
                    sOS = "WinVista";
                    break;
                case OSVersion.OSType.Windows_ME:
                    sOS = "WinME";
                    break;
                case OSVersion.OSType.Windows_98:
                    sOS = "Win98";
                    break;
                case OSVersion.OSType.Windows_95:
                    sOS = "Win95";
                    break;
                case OSVersion.OSType.Windows_2000:
                    sOS = "Win2000";
                    break;
                case OSVersion.OSType.None:
                default:
                    sOS = "Unknown";
                    break;
            }

            return sOS;
        }

        protected int GetNumPlans()
        {
            int numPlans = 0;
            try
            {
                String instanceDir = ConfigManager.Instance.InstanceDir;
                // Every .xml file anywhere under the instance directory, searched recursively,
                // counts as one plan, whatever its content.
                if (instanceDir != null && Directory.Exists(instanceDir))
                {
                    string[] xmlFiles = Directory.GetFiles(instanceDir, "*.xml", SearchOption.AllDirectories);
                    numPlans = xmlFiles.Length;
                }
                else
                {
                    // A null or missing directory gives 0 after logging. Any I/O error gives 0
                    // through the catch below.
                    DBG.VERBOSE("LogPlanInformationManager::GetNumPlans() - " + instanceDir);
                    numPlans = 0;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("UpdateMetricManager::GetNumPlans - " + ex.ToString());
                numPlans = 0;
            }
            return numPlans;
        }

        protected string[] ReplaceSubstringInStringArray(string[] stringArray, string stringToReplace, string replacementString)
        {
            // Edits the given array in place and returns the same instance; every occurrence in
            // each element is replaced. For example, "*.doc" with "*." replaced by "" becomes
            // "doc".
            for (int n = 0; n < stringArray.Length; n++)
            {
                stringArray[n] = stringArray[n].Replace(stringToReplace, replacementString);
            }
            return stringArray;
        }

        /// <summary>
        /// Check if the given message is from ScanningStatusMonitor
        /// </summary>
        /// <param name="message">incoming message</param>
        /// <returns>true:in ScaningStatusMonitor, false:not in ScaningStatusMonitor</returns>
        private bool CheckMessageIfScanning(string message)
        {
            bool isScanning = false;
            // Messages of three characters or fewer never count as scanning.
            if (message != null && message.Length > 3)
            {
                // A message counts as scanning when it starts with the localized scanning text or
                // looks like a drive path. For "C:\Data", Substring(1) is ":\Data", which starts
                // with ":\".
                if (message.StartsWith(resourcesFormStrings.GetString("Scanning.Text")) ||
                        message.Substring(1).StartsWith(":\\"))
                {
                    isScanning = true;
                }
            }
            return isScanning;
        }

        protected string GetFriendlyStatus(StatusCode status, string message)
        {
            string friendlyStatus = String.Empty;
            // Only the state bits select the case. In the paused, cancelled, not-connected and
            // idle states, a progress message that looks like scanning turns the result into the
            // running text.
            switch (status & StatusCode.StateFilter)
            {
                // A cancelled plan is reported the same way as a user pause.
                case StatusCode.Cancelled:
                case StatusCode.PausedUser:
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        friendlyStatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        friendlyStatus = resourcesFormStrings.GetString("Paused.Text");
                    }
                    break;
                case StatusCode.Error:
                    friendlyStatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    break;
                case StatusCode.PausedError:
                    // Shows the progress message itself. With a null or empty message the result
                    // stays empty, because this case has no fallback.
                    if (message != null && message != String.Empty)
                    {
                        friendlyStatus = message;
                    }
                    break;
                case StatusCode.NotConnected:
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        friendlyStatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        friendlyStatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    }

                    // Falls back to the pending text when the formatter gives nothing.
                    if (String.IsNullOrEmpty(friendlyStatus))
                    {
                        friendlyStatus = StatusCodeFormatter.pendingString;
                    }

                    break;
                case StatusCode.Idle:
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        friendlyStatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        friendlyStatus = StatusCodeFormatter.ToFriendlyString(status, true);
                        // The formatter's plain idle text is replaced by the localized
                        // backup-complete text, and an empty result becomes the idle text.
                        if (friendlyStatus.Equals(StatusCodeFormatter.idleString)) // Match BMU behavior
                        {
                            friendlyStatus = resourcesFormStrings.GetString("BackupComplete.Text");
                        }
                        else if (friendlyStatus == String.Empty)
                        {
                            friendlyStatus = StatusCodeFormatter.idleString;
                        }
                    }

                    // Also covers a null from the BackupComplete resource lookup, which the branch
                    // above can produce.
                    if (String.IsNullOrEmpty(friendlyStatus))
                    {
                        friendlyStatus = StatusCodeFormatter.idleString;
                    }

                    break;
                case StatusCode.Active:
                    friendlyStatus = StatusCodeFormatter.runningString;
                    break;
                default:
                    // Any other state uses the formatter, with the pending text when the formatter
                    // returns null or empty.
                    friendlyStatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    if (String.IsNullOrEmpty(friendlyStatus))
                    {
                        friendlyStatus = StatusCodeFormatter.pendingString;
                    }
                    break;
            }
            return friendlyStatus;
        }

        protected Hashtable GetPlanInformation(IMessageSinkController[] messageSinkControllers)
        {
            // Keyed by PlanId. Hashtable does not keep insertion order, so plans reach the output
            // in no particular order.
            Hashtable planInformationTable = new Hashtable();
            PlanInformation planInformation;
            foreach (IMessageSinkController messageSinkController in messageSinkControllers)
            {
                planInformation = GetPlanInformationFromMessageSinkController(messageSinkController);
                // Controllers whose details could not be gathered return null and are skipped.
                // Hashtable.Add throws on a duplicate key, so two controllers reporting the same
                // name make this method, and SendInformation, throw.
                if (planInformation != null) planInformationTable.Add(planInformation.PlanId, planInformation);
            }
            return planInformationTable;
        }

        protected PlanInformation GetPlanInformationFromMessageSinkController(IMessageSinkController messageSinkController)
        {
            // Stays null until the constructor call below. Any exception before that call returns
            // null and drops the plan. An exception after it, in the rules loop, returns the
            // object with only the flags set so far.
            PlanInformation planInformation = null;
            try
            {
                String[] fileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("4510D4AF-2510-402C-80B5-BAE99A74DDEE"));
                fileTypes = ReplaceSubstringInStringArray(fileTypes, "*.", "");

                String[] photoTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("951B8A15-B83B-4AD3-B0D6-0F0D594F6B12"));
                photoTypes = ReplaceSubstringInStringArray(photoTypes, "*.", "");

                String[] audioTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("49475A5B-129F-4AC9-A528-8412B453B561"));
                audioTypes = ReplaceSubstringInStringArray(audioTypes, "*.", "");

                String[] videoTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("9C7D0D25-8943-45E9-A484-951A8F6A2315"));
                videoTypes = ReplaceSubstringInStringArray(videoTypes, "*.", "");

                String[] officeTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("D339F6A9-9BAF-4DD5-934E-8DF22F3096F9"));
                officeTypes = ReplaceSubstringInStringArray(officeTypes, "*.", "");

                String[] blueprintTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("051DD89F-C233-4E82-BC45-E106357157EA"));
                blueprintTypes = ReplaceSubstringInStringArray(blueprintTypes, "*.", "");

                String[] mailboxTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("720C5881-0387-4C1E-A572-C70E93680CD1"));
                mailboxTypes = ReplaceSubstringInStringArray(mailboxTypes, "*.", "");

                // The plan's own settings file supplies the instance id, name, encryption flag and
                // one-click flag.
                XMLSettings.Settings instanceXmlSettings = new XMLSettings.Settings(String.Empty, messageSinkController.PathToSettings());
                String instanceId = instanceXmlSettings.GetSettingStr("ProviderSettings", "InstanceID", null);
                String planId = messageSinkController.GetName();
                IProvider provider = messageSinkController.GetProvider();
                UInt64 providerFreeSpace = 0, providerUsedSpace = 0;
                // Provider free and used space stay 0 unless the provider is a backup provider.
                if (provider is IBackupProvider)
                {
                    IBackupProvider backupProvider = (IBackupProvider)provider;
                    providerUsedSpace = backupProvider.GetUsedSpace();
                    providerFreeSpace = backupProvider.GetFreeSpace();
                }

                messageSinkController.GetProviderType();
                String planName = instanceXmlSettings.GetSettingStr("Instance", "Name", null);
                // The Guid constructor throws if the provider's TypeId is not a valid Guid string,
                // and the outer catch then drops this plan.
                String planProvider = RegisteredProvider.GetRegisteredProvider(new Guid(provider.GetInfo().TypeId)).FriendlyName;
                UInt64 planTotalSpace = messageSinkController.GetTotalSpace();
                // Plan used space is total minus the controller's free space; with 500 total and
                // 120 free it is 380.
                UInt64 planUsedSpace = planTotalSpace - messageSinkController.GetFreeSpace();

                // Both times are looked up under the controller's message sink id. An empty value
                // leaves the matching DateTime at its default, DateTime.MinValue.
                String planPauseUntilTime = InstanceManager.Instance.GetSettingStr(messageSinkController.GetMessageSinkId().ToString(), "Instance", "PauseUntilTime", String.Empty);
                String lastUpdateTime = InstanceManager.Instance.GetSettingStr(messageSinkController.GetMessageSinkId().ToString(), "Instance", "LastUpdateTime", String.Empty);
                DateTime planLastBackupDate = new DateTime();

                if (lastUpdateTime != String.Empty)
                {
                    try
                    {
                        // Invariant culture is tried first, then the current culture. If both
                        // parses fail, the outer catch returns null for the whole plan.
                        planLastBackupDate = System.Convert.ToDateTime(lastUpdateTime, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        planLastBackupDate = System.Convert.ToDateTime(lastUpdateTime);
                    }
                }
             

                DateTime planPauseUntilDate = new DateTime();
                if (planPauseUntilTime != String.Empty)
                {
                    try
                    {
                        // Same two-step parse as the last backup time, with the same outcome when
                        // both parses fail.
                        planPauseUntilDate = System.Convert.ToDateTime(planPauseUntilTime, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        planPauseUntilDate = System.Convert.ToDateTime(planPauseUntilTime);
                    }
                    
                }
                // Convert.ToBoolean accepts only "True" or "False" text, in any letter case. Any
                // other stored value throws and drops the plan.
                bool planEncrypted = System.Convert.ToBoolean(instanceXmlSettings.GetSettingStr("ProviderSettings", "secure", Boolean.FalseString));
                // The status and the current progress message go through GetFriendlyStatus, where
                // the message can make scanning override the state.
                StatusCode status = messageSinkController.GetStatus();
                string message = messageSinkController.GetCurrentProgress();
                String planStatus = GetFriendlyStatus(status, message);
                IManifest manifest = null;
                // The manifest database sits in the plan's instance directory under a fixed file
                // name. instanceId comes from the settings file read above.
                String databaseFilename = Path.Combine(ConfigManager.Instance.PathToInstance(instanceId), "manifest.db3");

                SqlManifestFactory manifestFactory = SqlManifestFactory.Instance;
                manifest = manifestFactory.GetManifest(databaseFilename, "sqlite", false);

                long filesDocumentsCount = 0;
                long filesPhotosCount = 0;
                long filesMusicCount = 0;
                long filesVideosCount = 0;
                long filesMailboxCount = 0;
                long filesBlueprintCount = 0;
                long filesMyMusicCount = 0;

                // Per-category counts come from the manifest. A missing key yields null, which
                // Convert.ToInt64 turns into 0.
                Hashtable hash = manifest.GetTotalFileTypesCount();
                if (hash != null && hash.Count > 0)
                {
                    filesDocumentsCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.Document]);
                    filesPhotosCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.Photo]);
                    filesMusicCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.Music]);
                    filesVideosCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.Video]);
                    filesMailboxCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.MessageBox]);
                    filesBlueprintCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.Blueprint]);
                    filesMyMusicCount = Convert.ToInt64(hash[Galvilix.Utility.BackUpFileTypes.FileType.MyMusic]);
                }

                long filesTotalCount = manifest.GetFileCount();
                // Counts files not in any of the seven categories. For example, 100 files with 40
                // documents, 25 photos and no others gives 35.
                long filesOtherCount = filesTotalCount -
                    (filesDocumentsCount + filesPhotosCount +
                    filesMusicCount + filesVideosCount + filesMailboxCount + filesBlueprintCount + filesMyMusicCount);
                // The connection is closed once counting is done, before the rules loop, which
                // needs only the rule data.
                manifest.CloseDbConnection();

                planInformation = new PlanInformation(instanceId, planId, planName, planProvider,
                    filesDocumentsCount, filesPhotosCount, filesMusicCount, filesVideosCount, filesMailboxCount, filesBlueprintCount, filesMyMusicCount, filesOtherCount,
                    providerFreeSpace, providerUsedSpace, planUsedSpace, planTotalSpace, planLastBackupDate, planPauseUntilDate, planStatus, planEncrypted);

                // Only rules belonging to this plan's instance id are examined.
                ProcessingRules processingRules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, instanceId, true);
                // Each enabled include rule sets at most one flag. A rule from the default rule
                // set is matched by ID; otherwise the rule is tested for tags, then its
                // Description is treated as a local root, a local subfolder or a UNC network path.
                foreach (ProcessingRules.ProcessingRuleRow processingRule in processingRules.ProcessingRule)
                {
                    if (processingRule.Enabled && processingRule.Action == "Include") // we are only interested in included rules
                    {
                        // Rules found in the default rule set are only matched against the known
                        // IDs below. A default rule whose ID matches none of them sets no flag.
                        if (ProcessingRulesHelper.IsRuleItemExist(ProcessingRulesHelper.GetDefaultRule(null), processingRule.ID))
                        {
                            // The comparison ignores case, because the known IDs are written with
                            // mixed letter case.
                            if (String.Compare(processingRule.ID, "213D358D-D0C0-40E9-86D9-914ADD631CDE", true) == 0) /*documents*/
                            {
                                planInformation.SPDocuments = true;
                            }
                            else if (String.Compare(processingRule.ID, "3D39CBB5-8CC3-422e-BC5F-BC8346F52BDD", true) == 0) /*mypictures*/
                            {
                                planInformation.SPMyPictures = true;
                            }
                            else if (String.Compare(processingRule.ID, "F5C85849-26D2-4942-8382-9A3532E8ED59", true) == 0) /*desktop*/
                            {
                                planInformation.SPDesktop = true;
                            }
                            else if (String.Compare(processingRule.ID, "7C1D9506-70B4-41c3-B1BC-7363EB1BD071", true) == 0) /*ie_favorites*/
                            {
                                planInformation.SPIEFavorites = true;
                            }
                            else if (String.Compare(processingRule.ID, "53626F3D-382A-4fbf-9B4E-D5161555E963", true) == 0) /*outlook*/
                            {
                                planInformation.SPOutlookFull = true;
                            }
                            else if (String.Compare(processingRule.ID, "24E2DABF-597E-42b1-8F35-29852558CA72", true) == 0) /*outlook express*/
                            {
                                planInformation.SPOutlookExpress = true;
                            }
                            else if (String.Compare(processingRule.ID, "8FA9D762-2301-4A4C-AB57-58CA500FB529", true) == 0) /*windows mail*/
                            {
                                planInformation.SPWindowsMail = true;
                            }
                            else if (String.Compare(processingRule.ID, "9D497816-F451-4319-BC8A-A29F54D13A88", true) == 0) /*miscdoc*/
                            {
                                planInformation.SPOfficeDocs = true;
                            }
                            else if (String.Compare(processingRule.ID, "C9C76660-0E60-4549-B310-0D71C586C5F6", true) == 0) /*miscfinancial*/
                            {
                                planInformation.SPFinancialFiles = true;
                            }
                            else if (String.Compare(processingRule.ID, "5DE283E7-7E31-4c19-800A-0EDF9CEE3664", true) == 0) /*miscphotos*/
                            {
                                planInformation.SPPhotos = true;
                            }
                            else if (String.Compare(processingRule.ID, "891FD160-92B3-4c13-BCDB-6688053906FF", true) == 0) /*miscsound*/
                            {
                                planInformation.SPSound = true;
                            }
                            else if (String.Compare(processingRule.ID, "631E23D7-B381-44d5-8201-4204FE508CF3", true) == 0) /*miscvideo*/
                            {
                                planInformation.SPVideo = true;
                            }
                            else if (String.Compare(processingRule.ID, "FB056C24-BBCE-4790-8112-0080980430A0", true) == 0) /*firefoxBookmarks*/
                            {
                                planInformation.SPFirefoxBookmarks = true;
                            }
                            else if (String.Compare(processingRule.ID, "D3426A11-4DA5-43bd-946B-B66F6907C30A", true) == 0) /*MyComputer*/
                            {
                                planInformation.SPMyComputer = true;
                            }
                            else if (String.Compare(processingRule.ID, "82DFDF34-B909-46D9-A24F-2977D3F4D4A7", true) == 0) /*RSSNews*/
                            {
                                planInformation.SPRSSNews = true;
                            }
                            else if (String.Compare(processingRule.ID, "73C40A35-1431-4A67-9A6A-177EE099444F", true) == 0) /*OutlookContactIpod*/
                            {
                                planInformation.SPOutlookContactIpod = true;
                            }
                            else if (String.Compare(processingRule.ID, "79E5B59F-E2CB-4A70-919E-30BE4999A449", true) == 0) /*OutlookEmailIpod*/
                            {
                                planInformation.SPOutlookEmailIpod = true;
                            }
                            else if (String.Compare(processingRule.ID, "07DE00DA-6918-44F5-9ECA-628A3B3A6F81", true) == 0) /*RecentPics*/
                            {
                                planInformation.SPRecentPics = true;
                            }
                        }
                        else if(ProcessingRulesHelper.HasTags(processingRule))
                        {
                            planInformation.HasTagRule = true;
                        }
                        else if (!NetHelper.IsUNC(processingRule.Description))
                        {
                            // A path counts as a root when its root equals the whole path: "D:\"
                            // is a root, "D:\Photos" is a subfolder.
                            if (Path.GetPathRoot(processingRule.Description).Equals(processingRule.Description)) // is root folder;
                            {
                                planInformation.HasRootFolderRule = true;
                            }
                            else
                            {
                                planInformation.HasSubFolderRule = true; // is sub folder
                            }
                        }
                        else
                        {
                            planInformation.HasNetworkFolderRule = true; // network folder
                        }
                    }
                }

                try
                {
                    // A missing or unparsable value leaves the flag false.
                    planInformation.IsOneClickBackup = Convert.ToBoolean(instanceXmlSettings.GetSettingStr("ProviderSettings", "IsOneClickBackup", false.ToString()));
                }
                catch
                {
                    planInformation.IsOneClickBackup = false;
                }
            }
            catch (Exception)
            {
            }
            return planInformation;
        }

        protected String GetProductLevel()
        {
            String sProductLevel = String.Empty;
            // The switch matches the configured level id exactly and case-sensitively. Any other
            // value, including null, reports STANDARD.
            switch (ConfigManager.Instance.ProductLevel)
            {
                case ("830646B3-284E-416b-879A-A56CB8DD5470"):
                {
                    // premium
                    sProductLevel = "PREMIUM";
                    break;
                }
                case ("33E4843A-9FFD-4696-B776-17479D844DC4"):
                {
                    // pro
                    sProductLevel = "PRO";
                    break;
                }
                default:
                {
                    // standard
                    sProductLevel = "STANDARD";
                    break;
                }
            }
            return sProductLevel;
        }

        protected String GetProduct() 
        {
            string product = String.Empty;

            try
            {
                // A failure reading the product type gives an empty string.
                product = ConfigManager.Instance.ProductType;
            }
            catch { /* Ignore */ }

            return product;
        }

        protected String GetUserId()
        {
            // When the registry has no stored id, the fallback is a freshly generated Guid string.
            // Because the argument is evaluated before the call, a new Guid is created on every
            // call whether or not it is used.
            return (String)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
        }

        protected String GetBranding()
        {
            string branding = String.Empty;

            try
            {
                Branding brand = Branding.Instance;

                // Product type "Sync" selects the keeper-name variant of the branded name; every
                // other type gets the plan-name variant. A failure gives an empty string.
                if (ConfigManager.Instance.ProductType == "Sync")
                {
                    branding = brand.GetName(Branding.NameType.ApplicationAndKeeperName);
                }
                else
                {
                    branding = brand.GetName(Branding.NameType.ApplicationAndPlanName);
                }
            }
            catch { /* Ignore */ }

            return branding;
        }
   

        public virtual bool SendInformation(IMessageSinkController[] messageSinkControllers)
        {
            // Returns true only when the server reply, read as ASCII, begins with "Success
            // queries: ".
            bool informationSent = false;
            String planInformationString = String.Empty;
            StringBuilder sb = new StringBuilder();
            // Elements are appended with no enclosing root, the summary values first and then one
            // block per plan.
            sb.Append(String.Format("<UserID>{0}</UserID>", GetUserId()));
            sb.Append(String.Format("<OS>{0}</OS>", GetOS()));
            sb.Append(String.Format("<ProductVersion>{0}</ProductVersion>", GetBuildVersion()));
            sb.Append(String.Format("<Product>{0}</Product>", GetProduct()));
            sb.Append(String.Format("<ProductLevel>{0}</ProductLevel>", GetProductLevel()));
            sb.Append(String.Format("<OEM>{0}</OEM>", GetBuildType()));
            sb.Append(String.Format("<Branded>{0}</Branded>", GetBranding()));
            sb.Append(String.Format("<PurchasedDate>{0}</PurchasedDate>", GetRegistrationDate()));
            sb.Append(String.Format("<EsellerateId>{0}</EsellerateId>", GetESellerId()));
            sb.Append(String.Format("<PlanCount>{0}</PlanCount>", GetNumPlans()));

            Hashtable planInformationTable = GetPlanInformation(messageSinkControllers);
            foreach (PlanInformation planInformation in planInformationTable.Values)
            {
                sb.Append(planInformation.GetXMLString());
            }

            planInformationString = sb.ToString();

            // Clearing first keeps headers from earlier sends off this request.
            mWebClient.Headers.Clear();
		    String response = String.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            NameValueCollection postData = new NameValueCollection();
            // The whole element sequence travels as a single form field named planInformation.
            postData.Add("planInformation", planInformationString);
            Uri uri;
            try
            {
                // A malformed configured URL throws here and is handled the same way as a failed
                // upload.
                uri = new Uri(mURL);
                byte[] responseBytes = mWebClient.UploadValues(uri, "POST", postData);
                response = System.Text.Encoding.ASCII.GetString(responseBytes);
            }
            catch (Exception ex)
            {
                // After a logged failure the reply stays empty, so the check below returns false.
                DBG.ERROR(ex.ToString());
            }

		    if (response.StartsWith("Success queries: "))
            {
			    informationSent = true;
		    }
		    return informationSent;
        }   
    }
}
