/*
 * Builds a usage report about this installation and its backup plans and posts it to a configured
 * web address, returning whether the server confirmed receipt. SendInformation calls the protected
 * getters in a fixed order to append one tag per machine-level fact, then adds one Plan element
 * for each controller whose details could be gathered. Most getters catch their own exceptions and
 * fall back to an empty string, "Unknown", "STANDARD" or zero, so one unreadable source still
 * leaves a tag in the report. Per-plan details come from the plan's settings file, its provider,
 * its SQLite manifest and its processing rules. The constructor must run first, because it sets
 * the target URL and the web client that SendInformation reuses.
 */
#region using statements

using System;
using System.Text;
using System.Net;
using System.Collections;
using System.Resources;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using XMLSettings;

#endregion

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// Can be created once and called repeatedly; the only state kept between calls is the URL and
    /// the web client, whose headers are reset on each send.
    /// </summary>
    public class LogPlanInformationManager
    {
        /// <summary>
        /// Reused for every SendInformation call, which clears and re-adds its headers each time so
        /// they do not pile up.
        /// </summary>
        private WebClientNoKeepAlive mWebClient;
        /// <summary>
        /// Read from the machine-wide LogPlanInformation/URL setting in the constructor, with a
        /// built-in default when the setting is absent.
        /// </summary>
        private string mURL = string.Empty;
        /// <summary>
        /// Localized strings used both to detect a scanning message and to produce the "Paused" and
        /// "Backup complete" status texts.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

        public LogPlanInformationManager()
        {
            // A bad value here is only caught at send time, where constructing the Uri throws
            // inside the guarded block and the send reports false.
            mURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.MachineWide, "LogPlanInformation", "URL", "http://plans.example/php/PlanInformation.php");
            mWebClient = new WebClientNoKeepAlive();
        }

        /// <summary>
        /// Returns the registration date as yyyy-MM-dd, or an empty string when the registry value
        /// is missing, unparsable or zero.
        /// </summary>
        protected string GetRegistrationDate()
        {
            long ticks = 0;
            try
            {
                // The registry value is a tick count stored as text; a non-numeric value throws,
                // is swallowed, and leaves ticks at 0.
                ticks = Convert.ToInt64((string)RegistryConfigInfo.Instance.GetValue("RegistrationDate", "0"));
            }
            catch
            {
            }

            if (ticks == 0)
            {
                return string.Empty;
            }

            // Ticks are 100-nanosecond units from 0001-01-01, so 864000000000 ticks (one day)
            // formats as 0001-01-02.
            DateTime datastamp = new DateTime(ticks);
            // The dashes are quoted, so they appear literally rather than as the culture's date
            // separator.
            return datastamp.ToString("yyyy'-'MM'-'dd");
        }

        protected string GetESellerId()
        {
            // The fallback is a single space, not an empty string, so a missing setting yields a
            // tag holding one space.
            string esellerId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.MachineWide, "eSellerate", "eSellerId", " ");
            return esellerId;
        }

        /// <summary>
        /// Any exception from VersionInfo is swallowed, giving an empty OEM tag rather than
        /// aborting the report.
        /// </summary>
        protected string GetBuildType()
        {
            string buildType = string.Empty;
            try
            {
                buildType = VersionInfo.GetBuildType();
            }
            catch
            {
            }
            return buildType;
        }

        protected string GetBuildVersion()
        {
            string buildVersion = string.Empty;
            try
            {
                buildVersion = VersionInfo.GetBuildVersion();
            }
            catch
            {
            }
            return buildVersion;
        }

        /// <summary>
        /// Maps the detected OS enum to a fixed short name; a detection failure leaves the value at
        /// Unknown, and any enum value not listed also becomes "Unknown".
        /// </summary>
        protected string GetOS()
        {
            string os = string.Empty;
            OSVersion.OSType ost = OSVersion.OSType.Unknown;
            try
            {
                ost = OSVersion.GetOSVersion();
            }
            catch
            {
            }

            switch (ost)
            {
                case OSVersion.OSType.WinXP:
                    os = "WinXP";
                    break;
                case OSVersion.OSType.WinVista:
                    os = "WinVista";
                    break;
                case OSVersion.OSType.WinME:
                    os = "WinME";
                    break;
                case OSVersion.OSType.Win98:
                    os = "Win98";
                    break;
                case OSVersion.OSType.Win95:
                    os = "Win95";
                    break;
                case OSVersion.OSType.Win2000:
                    os = "Win2000";
                    break;
                default:
                    os = "Unknown";
                    break;
            }
            return os;
        }

        /// <summary>
        /// Counts every .xml file under the instance directory, subfolders included, and reports
        /// that count as the plan count; a null or missing directory, or any I/O exception, gives
        /// 0.
        /// </summary>
        protected int GetNumPlans()
        {
            int numFiles = 0;
            try
            {
                string d = ConfigManager.Instance.InstanceDir;
                if (d != null && Directory.Exists(d))
                {
                    string[] files = Directory.GetFiles(d, "*.xml", SearchOption.AllDirectories);
                    numFiles = files.Length;
                }
                else
                {
                    DBG.VERBOSE("LogPlanInformationManager::GetNumPlans() - " + d);
                    numFiles = 0;
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("UpdateMetricManager::GetNumPlans - " + e.ToString());
                numFiles = 0;
            }
            return numFiles;
        }

        /// <summary>
        /// Edits the array in place and returns the same array, so callers may ignore the result;
        /// for example "*.jpg" with "*." replaced by "" becomes "jpg".
        /// </summary>
        protected string[] ReplaceSubstringInStringArray(string[] stringArray, string stringToReplace, string replacementString)
        {
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = stringArray[i].Replace(stringToReplace, replacementString);
            }

            return stringArray;
        }

        /// <summary>
        /// Treats a progress message as "still scanning" when it is longer than three characters
        /// and either begins with the localized scanning text or has ":\" at its second character,
        /// like a drive path; "C:\Users" passes because Substring(1) is ":\Users".
        /// </summary>
        private bool CheckMessageIfScanning(string message)
        {
            bool result = false;
            if (message != null && message.Length > 3)
            {
                if (message.StartsWith(resourcesFormStrings.GetString("Scanning.Text")) || message.Substring(1).StartsWith(@":\"))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a status code plus the controller's progress message into display text; a
        /// scanning-looking message overrides Stopped, Suspended, Pending and Idle and is reported
        /// as running.
        /// </summary>
        protected string GetFriendlyStatus(StatusCode status, string message)
        {
            string tmpstatus = string.Empty;

            // Masking with BaseStatus picks the branch from the base state alone, while the full
            // code, with any extra bits, is still passed to ToFriendlyString.
            switch (status & StatusCode.BaseStatus)
            {
                case StatusCode.Stopped:
                case StatusCode.Suspended:
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        tmpstatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        tmpstatus = resourcesFormStrings.GetString("Paused.Text");
                    }
                    break;
                case StatusCode.Initializing:
                    tmpstatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    break;
                case StatusCode.Rebuilding:
                    // Rebuilding shows the progress message itself; with no message the result
                    // stays an empty string.
                    if (message != null && message != String.Empty)
                    {
                        tmpstatus = message;
                    }
                    break;

                case StatusCode.Pending:
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        tmpstatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        tmpstatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    }
                    // An empty formatter result falls back to the pending text, so Pending never
                    // yields an empty status.
                    if (string.IsNullOrEmpty(tmpstatus))
                    {
                        tmpstatus = StatusCodeFormatter.pendingString;
                    }
                    break;
                case StatusCode.Idle:
                    // If we're in Idle mode but we're still scanning, then report it as Scanning.
                    // Otherwise, continue business as usual.
                    if (message != null && message.Length > 0 && CheckMessageIfScanning(message))
                    {
                        tmpstatus = StatusCodeFormatter.runningString;
                    }
                    else
                    {
                        tmpstatus = StatusCodeFormatter.ToFriendlyString(status, true);
                        // The formatter's generic idle text is replaced with the localized "Backup
                        // complete" text, while an empty result becomes the idle text.
                        if (tmpstatus.Equals(StatusCodeFormatter.idleString))
                        {
                            tmpstatus = resourcesFormStrings.GetString("BackupComplete.Text");
                        }
                        else if (tmpstatus == string.Empty)
                        {
                            tmpstatus = StatusCodeFormatter.idleString;
                        }
                    }
                    if (string.IsNullOrEmpty(tmpstatus))
                    {
                        tmpstatus = StatusCodeFormatter.idleString;
                    }
                    break;
                case StatusCode.Running:
                    tmpstatus = StatusCodeFormatter.runningString;
                    break;

                default:
                    tmpstatus = StatusCodeFormatter.ToFriendlyString(status, true);
                    if (string.IsNullOrEmpty(tmpstatus))
                    {
                        tmpstatus = StatusCodeFormatter.pendingString;
                    }
                    break;
            }
            return tmpstatus;

        }

        /// <summary>
        /// Collects one PlanInformation per controller, keyed by PlanId; controllers whose details
        /// could not be read return null and are skipped.
        /// </summary>
        protected Hashtable GetPlanInformation(IMessageSinkController[] messageSinkControllers)
        {
            Hashtable htPlans = new Hashtable();

            PlanInformation plan;
            foreach (IMessageSinkController ms in messageSinkControllers)
            {
                plan = GetPlanInformationFromMessageSinkController(ms);
                if (plan != null)
                {
                    // Hashtable.Add throws on a duplicate or null key, and nothing here or in
                    // SendInformation catches it, so two controllers reporting the same PlanId end
                    // the send with an exception.
                    htPlans.Add(plan.PlanId, plan);
                }
            }
            return htPlans;
        }

        /// <summary>
        /// Builds one plan's report from its settings, provider, manifest and rules; any exception
        /// is swallowed, so the result is null if the failure comes before the PlanInformation is
        /// created.
        /// </summary>
        protected PlanInformation GetPlanInformationFromMessageSinkController(IMessageSinkController messageSinkController)
        {
            PlanInformation plan = null;
            try
            {
                // Each category's file patterns are fetched by a fixed application GUID and have
                // the "*." wildcard prefix stripped.
                string[] photoType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("4510D4AF-2510-402C-80B5-BAE99A74DDEE"));
                photoType = ReplaceSubstringInStringArray(photoType, "*.", "");
                string[] musicType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("951B8A15-B83B-4AD3-B0D6-0F0D594F6B12"));
                musicType = ReplaceSubstringInStringArray(musicType, "*.", "");
                string[] videoType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("49475A5B-129F-4AC9-A528-8412B453B561"));
                videoType = ReplaceSubstringInStringArray(videoType, "*.", "");
                string[] emailType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("9C7D0D25-8943-45E9-A484-951A8F6A2315"));
                emailType = ReplaceSubstringInStringArray(emailType, "*.", "");
                string[] officeType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("D339F6A9-9BAF-4DD5-934E-8DF22F3096F9"));
                officeType = ReplaceSubstringInStringArray(officeType, "*.", "");
                string[] financialType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("051DD89F-C233-4E82-BC45-E106357157EA"));
                financialType = ReplaceSubstringInStringArray(financialType, "*.", "");
                string[] bookmarkType = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("720C5881-0387-4C1E-A572-C70E93680CD1"));
                bookmarkType = ReplaceSubstringInStringArray(bookmarkType, "*.", "");

                // Opens the plan's own settings file; a missing InstanceID makes planId null.
                Settings s = new Settings(String.Empty, messageSinkController.PathToSettings());

                string planId = s.GetSettingStr("ProviderSettings", "InstanceID", null);
                string planName = messageSinkController.GetName();
                IProvider p = messageSinkController.GetProvider();
                ulong freeSpace = 0;
                ulong backupUsedSpace = 0;
                // Backup-used and free space are only read from providers that implement
                // IBackupProvider; for any other provider both stay 0.
                if (p is IBackupProvider)
                {
                    IBackupProvider bp = (IBackupProvider)p;
                    backupUsedSpace = bp.GetUsedSpace();
                    freeSpace = bp.GetFreeSpace();
                }
                string destinationType = messageSinkController.GetProviderType();

                string friendlyDestinationName = s.GetSettingStr("Instance", "Name", null);
                // The provider's TypeId must parse as a GUID; otherwise the constructor throws and
                // the whole plan is dropped through the outer catch.
                string friendlyDestinationType = RegisteredProvider.GetRegisteredProvider(new Guid(p.GetInfo().TypeId)).FriendlyName;

                ulong totalSpace = messageSinkController.GetTotalSpace();
                // Uses the controller's totals, not the provider's, so with 500 total and 200 free
                // this gives 300.
                ulong totalUsedSpace = totalSpace - messageSinkController.GetFreeSpace();

                // Both times are read from the instance settings keyed by the message sink id; a
                // missing value gives an empty string and leaves the DateTime at its default.
                string pauseUntilTimeStr = InstanceManager.Instance.GetSettingStr(messageSinkController.GetMessageSinkId().ToString(), "Instance", "PauseUntilTime", string.Empty);
                string lastBackupTimeStr = InstanceManager.Instance.GetSettingStr(messageSinkController.GetMessageSinkId().ToString(), "Instance", "LastUpdateTime", string.Empty);

                DateTime lastBackupTime = new DateTime();

                // Parsing tries the invariant culture first and then the current culture; if both
                // fail, the exception reaches the outer catch and the plan is dropped.
                if (lastBackupTimeStr != string.Empty)
                {
                    try
                    {
                        lastBackupTime = Convert.ToDateTime(lastBackupTimeStr, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        lastBackupTime = Convert.ToDateTime(lastBackupTimeStr);
                    }
                }

                // The pause-until time is what is stored as the scheduled backup time.
                DateTime scheduledBackupTime = new DateTime();
                if (pauseUntilTimeStr != string.Empty)
                {
                    try
                    {
                        scheduledBackupTime = Convert.ToDateTime(pauseUntilTimeStr, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        scheduledBackupTime = Convert.ToDateTime(pauseUntilTimeStr);
                    }
                }

                // Convert.ToBoolean accepts only "True" or "False", ignoring case; any other text
                // throws and drops the plan.
                bool secure = Convert.ToBoolean(s.GetSettingStr("ProviderSettings", "secure", Boolean.FalseString));

                StatusCode status = messageSinkController.GetStatus();
                string currentProgress = messageSinkController.GetCurrentProgress();
                string friendlyStatus = GetFriendlyStatus(status, currentProgress);

                string manifestDb3 = Path.Combine(ConfigManager.Instance.PathToInstance(planId), "manifest.db3");
                // Opens the plan's manifest.db3 inside its instance folder, without the
                // third-argument option.
                IManifest manifest = SqlManifestFactory.Instance.GetManifest(manifestDb3, "sqlite", false);
                long photoCount = 0;
                long musicCount = 0;
                long videoCount = 0;
                long emailCount = 0;
                long officeCount = 0;
                long financialCount = 0;
                long bookmarkCount = 0;

                // A category missing from the table reads as null, which Convert.ToInt64 turns
                // into 0.
                Hashtable fileTypeSums = manifest.GetTotalFileTypesCount();
                if (fileTypeSums != null && fileTypeSums.Count > 0)
                {
                    photoCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Image]);
                    musicCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Music]);
                    videoCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Video]);
                    emailCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Email]);
                    officeCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Office]);
                    financialCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Financial]);
                    bookmarkCount = Convert.ToInt64(fileTypeSums[BackUpFileTypes.FileType.Bookmark]);
                }

                long allCount = manifest.GetFileCount();
                // Files outside the seven categories are derived by subtraction: 1000 files with
                // 300 photos, 200 music and nothing else counted gives 500 other.
                long otherCount = allCount - (photoCount + musicCount + videoCount + emailCount + officeCount + financialCount + bookmarkCount);

                manifest.CloseDbConnection();

                // The friendly destination name is passed in the destinationType position, so it
                // is what GetXMLString later reports as DestinationType.
                plan = new PlanInformation(planId, planName, friendlyDestinationName, friendlyDestinationType,
                                           photoCount, videoCount, musicCount, officeCount, financialCount, bookmarkCount, emailCount, otherCount,
                                           freeSpace, backupUsedSpace, totalUsedSpace, totalSpace, lastBackupTime, scheduledBackupTime, friendlyStatus, secure);
                
                // rules (for now, just take inclusion rules as counts)
                ProcessingRules allRules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules,planId, true);
                // Only this plan's rules are considered, and only enabled rules whose action is
                // exactly "Include" change any flag.
                foreach (ProcessingRules.ProcessingRuleRow rule in allRules.ProcessingRule)
                {
                    if (rule.Enabled && rule.Action == "Include")
                    {
                        // Rules that belong to the default rule set are matched by ID against a
                        // fixed list of GUIDs, each setting one SP flag; a default rule whose ID
                        // matches none of them sets nothing.
                        if (ProcessingRulesHelper.IsRuleItemExist(ProcessingRulesHelper.GetDefaultRule(null), rule.ID))
                        {
                            // check guids - that's easier
                            if (String.Compare(rule.ID, "213D358D-D0C0-40E9-86D9-914ADD631CDE", true) == 0)
                            {
                                plan.SPDocuments = true;
                            } else if (String.Compare(rule.ID, "3D39CBB5-8CC3-422e-BC5F-BC8346F52BDD", true) == 0)
                            {
                                plan.SPMyPictures = true;
                            } else if (String.Compare(rule.ID, "F5C85849-26D2-4942-8382-9A3532E8ED59", true) == 0)
                            {
                                plan.SPDesktop = true;
                            } else if (String.Compare(rule.ID, "7C1D9506-70B4-41c3-B1BC-7363EB1BD071", true) == 0)
                            {
                                plan.SPIEFavorites = true;
                            } else if (String.Compare(rule.ID, "53626F3D-382A-4fbf-9B4E-D5161555E963", true) == 0)
                            {
                                plan.SPOutlookFull = true;
                            } else if (String.Compare(rule.ID, "24E2DABF-597E-42b1-8F35-29852558CA72", true) == 0)
                            {
                                plan.SPOutlookExpress = true;
                            } else if (String.Compare(rule.ID, "8FA9D762-2301-4A4C-AB57-58CA500FB529", true) == 0)
                            {
                                plan.SPWindowsMail = true;
                            } else if (String.Compare(rule.ID, "9D497816-F451-4319-BC8A-A29F54D13A88", true) == 0)
                            {
                                plan.SPOfficeDocs = true;
                            } else if (String.Compare(rule.ID, "C9C76660-0E60-4549-B310-0D71C586C5F6", true) == 0)
                            {
                                plan.SPFinancialFiles = true;
                            } else if (String.Compare(rule.ID, "5DE283E7-7E31-4c19-800A-0EDF9CEE3664", true) == 0)
                            {
                                plan.SPPhotos = true;
                            } else if (String.Compare(rule.ID, "891FD160-92B3-4c13-BCDB-6688053906FF", true) == 0)
                            {
                                plan.SPSound = true;
                            } else if (String.Compare(rule.ID, "631E23D7-B381-44d5-8201-4204FE508CF3", true) == 0)
                            {
                                plan.SPVideo = true;
                            } else if (String.Compare(rule.ID, "FB056C24-BBCE-4790-8112-0080980430A0", true) == 0)
                            {
                                plan.SPFirefoxBookmarks = true;
                            } else if (String.Compare(rule.ID, "D3426A11-4DA5-43bd-946B-B66F6907C30A", true) == 0)
                            {
                                plan.SPMyComputer = true;
                            } else if (String.Compare(rule.ID, "82DFDF34-B909-46D9-A24F-2977D3F4D4A7", true) == 0)
                            {
                                plan.SPRSSNews = true;
                            } else if (String.Compare(rule.ID, "73C40A35-1431-4A67-9A6A-177EE099444F", true) == 0)
                            {
                                plan.SPOutlookContactIpod = true;
                            } else if (String.Compare(rule.ID, "79E5B59F-E2CB-4A70-919E-30BE4999A449", true) == 0)
                            {
                                plan.SPOutlookEmailIpod = true;
                            } else if (String.Compare(rule.ID, "07DE00DA-6918-44F5-9ECA-628A3B3A6F81", true) == 0)
                            {
                                plan.SPRecentPics = true;
                            }
                        } else if (ProcessingRulesHelper.HasTags(rule))
                        {
                            plan.HasTagRule = true;
                        } else if (!NetHelper.IsUNC(rule.Description))
                        {
                            string root = Path.GetPathRoot(rule.Description);
                            // A description equal to its own root is a whole-drive rule: "C:\" is
                            // a root, while "C:\Docs" has root "C:\" and counts as a subfolder.
                            if(root.Equals(rule.Description))
                            {
                                // root
                                plan.HasRootFolderRule = true;
                            } else {
                                // sub folder
                                plan.HasSubFolderRule = true;
                            }
                        } else 
                        {
                            plan.HasNetworkFolderRule = true;
                        }
                    }
                }

                try
                {
                    // This setting has its own try, so a bad value only sets false instead of
                    // discarding the plan.
                    plan.IsOneClickBackup = Convert.ToBoolean(s.GetSettingStr("ProviderSettings", "IsOneClickBackup", false.ToString()));
                } catch
                {
                    plan.IsOneClickBackup = false;
                }
            }
            catch (Exception)
            {
            }
            // If an exception occurs after the object is built, the plan is still returned with
            // whatever rule flags were set before the failure.
            return plan;
        }

        /// <summary>
        /// Maps the configured product level to a label; "0" and any unrecognized value both give
        /// STANDARD, and only the two listed GUID strings give PREMIUM or PRO.
        /// </summary>
        protected string GetProductLevel()
        {
            string level = string.Empty;

            switch (ConfigManager.Instance.ProductLevel)
            {
                case "0":
                    level = "STANDARD";
                    break;
                case "830646B3-284E-416b-879A-A56CB8DD5470":
                    level = "PREMIUM";
                    break;
                case "33E4843A-9FFD-4696-B776-17479D844DC4":
                    level = "PRO";
                    break;
                default:
                    level = "STANDARD";
                    break;
            }

            return level;
        }

        protected string GetProduct()
        {
            string product = string.Empty;
            try
            {
                product = ConfigManager.Instance.ProductType;
            }
            catch
            {
            }
            return product;
        }

        protected string GetUserId()
        {
            // Reads the anonymous ID from the registry, passing a freshly generated GUID string as
            // the fallback argument.
            return (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Picks the short sync product name when the product type is "Sync" and the regular short
        /// name otherwise; any exception leaves an empty string.
        /// </summary>
        protected string GetBranding()
        {
            string bmuproduct = string.Empty;
            try
            {
                Branding b = Branding.Instance;

                switch (ConfigManager.Instance.ProductType)
                {
                    case "Sync":
                        bmuproduct = b.GetName(Branding.NameType.SyncProductNameShort);
                        break;
                    default:
                        bmuproduct = b.GetName(Branding.NameType.ProductNameShort);
                        break;
                }
            }
            catch
            {
            }
            return bmuproduct;
        }

        /// <summary>
        /// Returns true only when the server's reply starts with "Success queries: "; network, URL
        /// or decoding failures are logged and give false.
        /// </summary>
        public virtual bool SendInformation(IMessageSinkController[] messageSinkControllers)
        {
            bool sentSuccesfully = false;
            string xmlString = string.Empty;
            string formResult = string.Empty;
            StringBuilder xml = new StringBuilder();

            // The tags are concatenated one after another in this order, with the plan elements
            // appended after them.
            xml.Append(String.Format("<UserID>{0}</UserID>", GetUserId()));
            xml.Append(String.Format("<OS>{0}</OS>", GetOS()));
            xml.Append(String.Format("<ProductVersion>{0}</ProductVersion>", GetBuildVersion()));
            xml.Append(String.Format("<Product>{0}</Product>", GetProduct()));
            xml.Append(String.Format("<ProductLevel>{0}</ProductLevel>", GetProductLevel()));
            xml.Append(String.Format("<OEM>{0}</OEM>", GetBuildType()));
            xml.Append(String.Format("<Branded>{0}</Branded>", GetBranding()));
            xml.Append(String.Format("<PurchasedDate>{0}</PurchasedDate>", GetRegistrationDate()));
            xml.Append(String.Format("<EsellerateId>{0}</EsellerateId>", GetESellerId()));
            xml.Append(String.Format("<PlanCount>{0}</PlanCount>", GetNumPlans()));

            // This call sits outside the try, so an exception it raises, such as a duplicate
            // PlanId, propagates to the caller instead of returning false.
            Hashtable plansInformationHash = GetPlanInformation(messageSinkControllers);
            // Hashtable enumeration order is not insertion order, so plans may appear in any
            // order.
            foreach (PlanInformation plan in plansInformationHash.Values)
            {
                xml.Append(plan.GetXMLString());
            }

            xmlString = xml.ToString();

            mWebClient.Headers.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            NameValueCollection parameters = new NameValueCollection();
            // The whole report travels as one form field named "planInformation"; UploadValues
            // encodes it as an url-encoded form POST.
            parameters.Add("planInformation", xmlString);

            try
            {
                System.Uri addressObj = new Uri(mURL);
                byte[] responseData = mWebClient.UploadValues(addressObj, "POST", parameters);
                // The reply is decoded as ASCII, and formResult stays empty if the request threw,
                // which makes the prefix check below fail.
                formResult = System.Text.Encoding.ASCII.GetString(responseData);
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }

            if (formResult.StartsWith("Success queries: "))
            {
                sentSuccesfully = true;
            }
            return sentSuccesfully;
        }

    }
}
