/*
 * Decides whether a changed file passes the backup policy. Every path with a known extension
 * passes, except files that GetFileType classes as Outlook. Those are limited to once per interval
 * per path, using a table of last backup times. SetOutlookBackedUp records a time only for .pst
 * paths. OutlookBackupRequired removes an entry once it is due, so that path keeps passing until
 * SetOutlookBackedUp records it again.
 */
using System;
using System.IO;
using System.Collections;

using Galvilix.EvriMex;

namespace Galvilix.EvriMex.Policy
{
    public class FilePolicy : PolicyBase
    {
        private Hashtable mOutlookFilesHT = new Hashtable();
        /// <summary>
        /// The constructor arguments are days, hours, minutes, seconds and milliseconds, which
        /// makes one day.
        /// </summary>
        private TimeSpan mOutlookBackupInterval = new TimeSpan( 1, 0, 0, 0, 0 );

        public FilePolicy()
        {
        }

        public bool HasPolicy()
        {
            return true;
        }

        public bool CheckPolicy( string path )
        {
            bool retVal = false;

            if( path == null ) {
                return false;
            }

            // For example, "a.PST" gives ".PST"; the dot is stripped and the extension is
            // lowercased to "pst" before the lookup.
            string ext = Path.GetExtension( path );
            if( ext.StartsWith( "." ) ) {
                ext = ext.Substring( 1 );
            }

            if( ext != null ) {
                FileAppType app = GetFileType( ext.ToLower() );
                if( app == FileAppType.OUTLOOK ) {
                    retVal = OutlookBackupRequired( path );
                }
                else {
                    retVal = true;
                }
            }
            else {
                retVal = true;
            }

            return retVal;
        }

        public bool OutlookBackupRequired( string path )
        {
            bool retVal = false;
            DateTime lastBackupTime = DateTime.MinValue;

            // Keys are exact path strings, so paths that differ only in case are tracked
            // separately. Example: backed up at 09:00, asked at 10:00 the next day, 25 hours is
            // more than one day, so the result is true. Exactly 24 hours is not greater, so that
            // gives false.
            if( mOutlookFilesHT.Contains( path ) ) {
                lastBackupTime = (DateTime)mOutlookFilesHT[path];
                if( (DateTime.Now - lastBackupTime) > mOutlookBackupInterval ) {
                    mOutlookFilesHT.Remove( path );
                    retVal = true;
                }
                else {
                    retVal = false;
                }
            }
            else {
                retVal = true;
            }

            return retVal;
        }

        public void SetOutlookBackedUp( string path )
        {
            // Paths not ending in .pst never get an entry, so OutlookBackupRequired always returns
            // true for them.
            if( path.ToLower().EndsWith( ".pst" ) ) {
                mOutlookFilesHT[path] = DateTime.Now;
            }
        }

    }
}
