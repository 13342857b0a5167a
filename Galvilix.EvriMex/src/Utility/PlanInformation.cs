/*
 * Holds one backup plan's reported details: identity, file counts by category, space figures,
 * backup times, status text and a set of flags describing its include rules. The constructor fills
 * everything except the flags, which the caller sets afterwards while walking the plan's rules.
 * GetXMLString serializes only part of this as a single self-closing Plan element: the destination
 * type, five category counts, the other count and every flag. PlanId, PlanName,
 * FriendlyDestinationType, the bookmark and email counts, the space figures, both times, Status
 * and Secure are kept on the object but are not written out.
 */
#region using statements

using System;
using System.Text;

#endregion

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// Fields are public and mutable, so callers set the rule flags directly after construction.
    /// </summary>
    public class PlanInformation
    {
        /// <summary>
        /// Used by the caller as the hashtable key, so it should be unique per plan and non-null.
        /// </summary>
        public string PlanId = string.Empty;
        public string PlanName = string.Empty;
        public string FriendlyDestinationType = string.Empty;
        public string DestinationType = string.Empty;
        public long PhotoCount = 0;
        public long VideoCount = 0;
        public long MusicCount = 0;
        public long OfficeCount = 0;
        public long FinancialCount = 0;
        public long BookmarkCount = 0;
        public long EmailCount = 0;
        public long OtherCount = 0;
        public string Status = string.Empty;
        /// <summary>
        /// Left at DateTime's default (0001-01-01) when no time was stored for the plan.
        /// </summary>
        public DateTime LastBackupTime = new DateTime();
        public DateTime ScheduledBackupTime = new DateTime();
        /// <summary>
        /// FreeSpace and BackupUsedSpace come from the backup provider, while TotalUsedSpace and
        /// TotalSpace come from the plan's controller.
        /// </summary>
        public ulong FreeSpace = 0;
        public ulong BackupUsedSpace = 0;
        public ulong TotalUsedSpace = 0;
        public ulong TotalSpace = 0;
        public bool Secure = false;

        // custom fields
        public bool SPDocuments = false;
        /// <summary>
        /// Each SP flag is set to true when the plan has an enabled include rule with the matching
        /// default-rule ID; it stays false otherwise.
        /// </summary>
        public bool SPMyPictures = false;
        public bool SPDesktop = false;
        public bool SPIEFavorites = false;
        public bool SPOutlookFull = false;
        public bool SPOutlookExpress = false;
        public bool SPWindowsMail = false;
        public bool SPOfficeDocs = false;
        public bool SPFinancialFiles = false;
        public bool SPPhotos =  false;
        public bool SPSound = false;
        public bool SPVideo = false;
        public bool SPFirefoxBookmarks = false;
        public bool SPMyComputer = false;
        public bool SPRSSNews = false;
        public bool SPOutlookContactIpod = false;
        public bool SPOutlookEmailIpod = false;
        public bool SPRecentPics = false;
        /// <summary>
        /// The four Has...Rule flags classify the non-default include rules: tagged, whole drive,
        /// subfolder, or network path.
        /// </summary>
        public bool HasTagRule = false;
        public bool HasRootFolderRule = false;
        public bool HasSubFolderRule = false;
        public bool HasNetworkFolderRule = false;
        public bool IsOneClickBackup = false;

        /// <summary>
        /// Sums all eight counts; because the builder derives OtherCount as the manifest total
        /// minus the seven categories, this equals the manifest's file count, e.g. 300 + 200 + 500
        /// = 1000.
        /// </summary>
        public long TotalCount
        { 
            get
            { return PhotoCount + VideoCount + MusicCount + OfficeCount + FinancialCount + BookmarkCount + EmailCount + OtherCount;  }
        }

        /// <summary>
        /// Parameters are copied field by field in the same order; every rule flag keeps its false
        /// default until the caller sets it.
        /// </summary>
        public PlanInformation(string planId, string planName, string destinationType, string friendlyDestinationType,
                               long photoCount, long videoCount, long musicCount, long officeCount, long financialCount, long bookmarkCount, long emailCount, long otherCount,
                               ulong freeSpace, ulong backupUsedSpace, ulong totalUsedSpace, ulong totalSpace,
                               DateTime lastBackupTime, DateTime scheduledBackupTime, string status, bool secure)
        {
            PlanId = planId;
            PlanName = planName;
            DestinationType = destinationType;
            FriendlyDestinationType = friendlyDestinationType;
            PhotoCount = photoCount;
            VideoCount = videoCount;
            MusicCount = musicCount;
            OfficeCount = officeCount;
            FinancialCount = financialCount;
            BookmarkCount = bookmarkCount;
            EmailCount = emailCount;
            OtherCount = otherCount;

            FreeSpace = freeSpace;
            BackupUsedSpace = backupUsedSpace;
            TotalUsedSpace = totalUsedSpace;
            TotalSpace = totalSpace;

            LastBackupTime = lastBackupTime;
            ScheduledBackupTime = scheduledBackupTime;

            Status = status;
            Secure = secure;
        }

        /// <summary>
        /// Produces one self-closing element whose boolean attributes are written as "True" or
        /// "False", and whose counts use the default numeric format.
        /// </summary>
        public string GetXMLString()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append(String.Format("<Plan DestinationType = \"{0}\" Photo=\"{1}\" Video=\"{2}\" Music=\"{3}\" Office=\"{4}\" Financial=\"{5}\" other=\"{6}\" SPDocuments = \"{7}\" SPMyPictures = \"{8}\" SPDesktop = \"{9}\" SPIEFavorites = \"{10}\" SPOutlookFull = \"{11}\" SPOutlookExpress = \"{12}\" SPWindowsMail = \"{13}\" SPOfficeDocs = \"{14}\" SPFinancialFiles = \"{15}\" SPPhotos = \"{16}\" SPSound = \"{17}\" SPVideo = \"{18}\" SPFirefoxBookmarks = \"{19}\" SPMyComputer = \"{20}\" SPRSSNews = \"{21}\" SPOutlookContactIpod = \"{22}\" SPOutlookEmailIpod = \"{23}\" SPRecentPics = \"{24}\" HasTagRule = \"{25}\" HasRootFolderRule = \"{26}\" HasSubFolderRule = \"{27}\" HasNetworkFolderRule = \"{28}\" IsOneClickBackup = \"{29}\"/>",
                                        DestinationType, PhotoCount, VideoCount, MusicCount, OfficeCount, FinancialCount, OtherCount, 
                                        SPDocuments,
                                        SPMyPictures,
                                        SPDesktop,
                                        SPIEFavorites,
                                        SPOutlookFull,
                                        SPOutlookExpress,
                                        SPWindowsMail,
                                        SPOfficeDocs,
                                        SPFinancialFiles,
                                        SPPhotos,
                                        SPSound,
                                        SPVideo,
                                        SPFirefoxBookmarks,
                                        SPMyComputer,
                                        SPRSSNews,
                                        SPOutlookContactIpod,
                                        SPOutlookEmailIpod,
                                        SPRecentPics,
                                        HasTagRule,
                                        HasRootFolderRule,
                                        HasSubFolderRule,
                                        HasNetworkFolderRule,
                                        IsOneClickBackup));
            return xml.ToString();
        }
    }
}
