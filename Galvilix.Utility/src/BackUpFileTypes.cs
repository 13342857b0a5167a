using Utility;
using System.Runtime.Serialization.Formatters.Binary;
using System.Management;
using System.Windows.Forms;

/*
 * This class holds information about file types we backup.
 * Various enumerations exists for sifting through file system
 * info data.
 */
namespace Galvilix.Utility
{
    /// <summary>
    /// Holds the file type categories used when sifting file system info; the constructor sets no
    /// state.
    /// </summary>
    public class BackUpFileTypes
    {
		public enum FileType { Office, Photos, Songs, Videos, Others, Bookmarks, FinancialFiles, Emails,
			Document = Office, Image = Photos, Music = Songs, Movie = Videos, Video = Videos, Bookmark = Bookmarks, Financial = FinancialFiles, Email = Emails,
			Photo = Photos, MessageBox = Emails, Blueprint, MyMusic };

        public BackUpFileTypes() 
        {

        }
    }
}
