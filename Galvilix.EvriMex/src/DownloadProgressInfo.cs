using System;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Progress of a transfer: the file key ("task:path") and the percent done.
    /// </summary>
    public delegate void ProgressDelegate(string file, int progress);

    /// <summary>
    /// Progress of a shared file being downloaded, with the share it comes from.
    /// </summary>
    public delegate void ProgressDelegateEx(DownloadProgressInfo info);

    /// <summary>
    /// What a ProgressDelegateEx listener is told about a download of a shared file.
    /// </summary>
    [Serializable]
    public class DownloadProgressInfo
    {
        public string UniqueName;
        public string ShareName;
        public string ShareOwner;
        public string FileOwner;
        public string Destination;
        public string FileName;
        /// <summary>
        /// Percent of the file received so far.
        /// </summary>
        public int CurrneProgress;

        public DownloadProgressInfo(string uniqueName, string shareName, string shareOwner, string fileOwner,
                                    string destination, string fileName, int progress)
        {
            UniqueName = uniqueName;
            ShareName = shareName;
            ShareOwner = shareOwner;
            FileOwner = fileOwner;
            Destination = destination;
            FileName = fileName;
            CurrneProgress = progress;
        }
    }

    /// <summary>
    /// Travels with a provider event about a downloaded item; the events carry it as it was
    /// handed to them.
    /// </summary>
    [Serializable]
    public class DownloadNotifyParam
    {
    }
}
