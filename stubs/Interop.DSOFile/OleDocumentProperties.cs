// Stand-in for the DSOFile COM library (OLE document summary properties), written from its callers
// (015 DSOTagger.cs, 030 DSOFileManager.cs). Plain: it opens the file but reads and writes no OLE property
// sets, so every file reports IsOleFile false and the callers leave it as it is.
using System.IO;

namespace DSOFile
{
    public enum dsoFileOpenOptions
    {
        dsoOptionDefault = 0
    }

    public interface SummaryProperties
    {
        string Keywords { get; set; }
    }

    public interface OleDocumentProperties
    {
        bool IsOleFile { get; }
        SummaryProperties SummaryProperties { get; }
        void Open(string sfilename, bool readOnly, dsoFileOpenOptions options);
        void Save();
        void Close(bool saveBeforeClose);
    }

    public class OleDocumentPropertiesClass : OleDocumentProperties
    {
        private string mFile;

        public bool IsOleFile { get { return false; } }

        public SummaryProperties SummaryProperties { get { return null; } }

        public void Open(string sfilename, bool readOnly, dsoFileOpenOptions options)
        {
            if (!File.Exists(sfilename))
                throw new FileNotFoundException("The document does not exist.", sfilename);
            mFile = sfilename;
        }

        public void Save()
        {
            throw new IOException("No OLE properties can be saved to " + mFile);
        }

        public void Close(bool saveBeforeClose)
        {
            mFile = null;
        }
    }
}
