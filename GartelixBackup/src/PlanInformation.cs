/*
 * Holds a snapshot of one backup plan: ids, destination, status, item counts per category, space
 * figures and a set of boolean flags. The constructor fills everything except the SP and Has flags
 * and IsOneClickBackup, which stay false until set through their public fields. TotalCount adds up
 * the eight category counts each time it is read. GetXMLString writes the destination type, six of
 * the counts and every flag into one self-closing Plan element.
 */
using System;
using System.Text;

namespace Galvilix.BMU.Tools
{
    public class PlanInformation
    {
        public string PlanId = String.Empty;
        public string PlanName = String.Empty;
        public string FriendlyDestinationType = String.Empty;
        public string DestinationType = String.Empty;
        public string Status = String.Empty;
        public DateTime LastBackupTime = DateTime.MinValue;
        public DateTime ScheduledBackupTime = DateTime.MinValue;
        public long PhotoCount = 0;
        public long VideoCount = 0;
        public long MusicCount = 0;
        public long OfficeCount = 0;
        public long FinancialCount = 0;
        public long BookmarkCount = 0;
        public long EmailCount = 0;
        public long OtherCount = 0;
        public bool Secure;
        public ulong FreeSpace = 0;
        public ulong BackupUsedSpace = 0;
        public ulong TotalUsedSpace = 0;
        public ulong TotalSpace = 0;
        /// <summary>
        /// These SP flags are not set by the constructor and are read only by GetXMLString, so
        /// callers must assign them before serialising.
        /// </summary>
        public bool SPDocuments;
        public bool SPMyPictures;
        public bool SPDesktop;
        public bool SPIEFavorites;
        public bool SPOutlookFull;
        public bool SPOutlookExpress;
        public bool SPWindowsMail;
        public bool SPOfficeDocs;
        public bool SPFinancialFiles;
        public bool SPPhotos;
        public bool SPSound;
        public bool SPVideo;
        public bool SPFirefoxBookmarks;
        public bool SPMyComputer;
        public bool SPRSSNews;
        public bool SPOutlookContactIpod;
        public bool SPOutlookEmailIpod;
        public bool SPRecentPics;
        /// <summary>
        /// Like the SP flags, these rule flags and IsOneClickBackup default to false and are output
        /// only in GetXMLString.
        /// </summary>
        public bool HasTagRule;
        public bool HasRootFolderRule;
        public bool HasSubFolderRule;
        public bool HasNetworkFolderRule;
        public bool IsOneClickBackup;

        /// <summary>
        /// The parameter order differs from the field order: destinationType comes before
        /// friendlyDestinationType. Two swapped string arguments would still compile but land in
        /// the wrong fields.
        /// </summary>
        public PlanInformation(string planId, string planName, string destinationType, string friendlyDestinationType, long photoCount, long videoCount, long musicCount, long officeCount, long financialCount, long bookmarkCount, long emailCount, long otherCount, ulong freeSpace, ulong backupUsedSpace, ulong totalUsedSpace, ulong totalSpace, DateTime lastBackupTime, DateTime scheduledBackupTime, string status, bool secure)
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

        public long TotalCount
        {
            get
            {
                // All eight counts are included, Bookmark and Email too, although GetXMLString
                // leaves those two out. For example, 120 photos, 5 videos and 0 of everything else
                // give 125.
                return PhotoCount + VideoCount + MusicCount + OfficeCount + FinancialCount + BookmarkCount + EmailCount + OtherCount;
            }
        }

        public string GetXMLString()
        {
            StringBuilder sb = new StringBuilder();

            // Each bool is formatted through ToString as "True" or "False", and strings are
            // inserted exactly as given. The attribute names do not match the field names: Photo
            // holds PhotoCount and other holds OtherCount. For example, DestinationType "Local"
            // with PhotoCount 3 starts the output as <Plan DestinationType = "Local" Photo="3".
            // Plan ids, names, dates, Secure and space figures are not written.
            sb.Append(String.Format("<Plan DestinationType = \"{0}\" Photo=\"{1}\" Video=\"{2}\" Music=\"{3}\" Office=\"{4}\" Financial=\"{5}\" other=\"{6}\" SPDocuments = \"{7}\" SPMyPictures = \"{8}\" SPDesktop = \"{9}\" SPIEFavorites = \"{10}\" SPOutlookFull = \"{11}\" SPOutlookExpress = \"{12}\" SPWindowsMail = \"{13}\" SPOfficeDocs = \"{14}\" SPFinancialFiles = \"{15}\" SPPhotos = \"{16}\" SPSound = \"{17}\" SPVideo = \"{18}\" SPFirefoxBookmarks = \"{19}\" SPMyComputer = \"{20}\" SPRSSNews = \"{21}\" SPOutlookContactIpod = \"{22}\" SPOutlookEmailIpod = \"{23}\" SPRecentPics = \"{24}\" HasTagRule = \"{25}\" HasRootFolderRule = \"{26}\" HasSubFolderRule = \"{27}\" HasNetworkFolderRule = \"{28}\" IsOneClickBackup = \"{29}\"/>", DestinationType, PhotoCount, VideoCount, MusicCount, OfficeCount, FinancialCount, OtherCount, SPDocuments, SPMyPictures, SPDesktop, SPIEFavorites, SPOutlookFull, SPOutlookExpress, SPWindowsMail, SPOfficeDocs, SPFinancialFiles, SPPhotos, SPSound, SPVideo, SPFirefoxBookmarks, SPMyComputer, SPRSSNews, SPOutlookContactIpod, SPOutlookEmailIpod, SPRecentPics, HasTagRule, HasRootFolderRule, HasSubFolderRule, HasNetworkFolderRule, IsOneClickBackup));

            return sb.ToString();
        }
    }
}
