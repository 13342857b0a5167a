/*
 * Holds the settings for one synchronization between a left and a right directory: the store to
 * use, an instance ID, an app-data path, each side's drive type and directory, filters for system,
 * hidden and temporary files, content hashing, recycle-bin use and the action on conflict. Every
 * member is a plain get/set property over a private field with no checks, so any value, including
 * null, is stored as given. The constructor sets the defaults, and anything it leaves out starts
 * as null, false or the zero value of its type.
 */
using System.Security;
using Vista.Api;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Gartelix.Server.Providers
{
    #region == Class SyncRule ==

    public class SyncRule
    {
        #region == Public Types ==

        /// <summary>
        /// Each member carries an explicit integer, so a cast to or from int keeps the same mapping
        /// even if members are reordered; UseLeftCopy is 0, the value an unset field of this type
        /// holds.
        /// </summary>
        public enum ActionOnConflict
        {
            UseLeftCopy = 0,
            UseRightCopy = 1,
            UseLatestCopy = 2,
            Duplicate = 3,
        }

        #endregion

        #region == Public Properties ==

        /// <summary>
        /// FileStore, InstanceID, AppDataPath, LeftDir and RightDir are all null until a caller
        /// assigns them, because the constructor does not touch them.
        /// </summary>
        private IFileStoreSync mFileStore;
        public IFileStoreSync FileStore
        {
            get
            {
                return mFileStore;
            }
            set
            {
                mFileStore = value;
            }
        }

        private string instanceID;
        public string InstanceID
        {
            get
            {
                return instanceID;
            }
            set
            {
                instanceID = value;
            }
        }

        private string appDataPath;
        public string AppDataPath
        {
            get
            {
                return appDataPath;
            }
            set
            {
                appDataPath = value;
            }
        }

        private MDriveType leftDriveType;
        public MDriveType LeftDriveType
        {
            get
            {
                return leftDriveType;
            }
            set
            {
                leftDriveType = value;
            }
        }

        private MDriveType rightDriveType;
        public MDriveType RightDriveType
        {
            get
            {
                return rightDriveType;
            }
            set
            {
                rightDriveType = value;
            }
        }

        private string leftDir;
        public string LeftDir
        {
            get
            {
                return leftDir;
            }
            set
            {
                leftDir = value;
            }
        }

        private string rightDir;
        public string RightDir
        {
            get
            {
                return rightDir;
            }
            set
            {
                rightDir = value;
            }
        }

        private bool skipSystemFile;
        public bool SkipSystemFile
        {
            get
            {
                return skipSystemFile;
            }
            set
            {
                skipSystemFile = value;
            }
        }

        private bool skipHiddenFile;
        public bool SkipHiddenFile
        {
            get
            {
                return skipHiddenFile;
            }
            set
            {
                skipHiddenFile = value;
            }
        }

        private bool skipTemporaryFile;
        public bool SkipTemporaryFile
        {
            get
            {
                return skipTemporaryFile;
            }
            set
            {
                skipTemporaryFile = value;
            }
        }

        private bool hashFileContent;
        public bool HashFileContent
        {
            get
            {
                return hashFileContent;
            }
            set
            {
                hashFileContent = value;
            }
        }

        private bool useRecycleBin;
        public bool UseRecycleBin
        {
            get
            {
                return useRecycleBin;
            }
            set
            {
                useRecycleBin = value;
            }
        }

        /// <summary>
        /// Without the constructor this field would be 0, which is UseLeftCopy; the constructor
        /// replaces that with Duplicate.
        /// </summary>
        private ActionOnConflict defaultActionOnConflict;
        public ActionOnConflict DefaultActionOnConflict
        {
            get
            {
                return defaultActionOnConflict;
            }
            set
            {
                defaultActionOnConflict = value;
            }
        }
        #endregion

        #region == Public Methods ==

        /// <summary>
        /// A new rule skips system, hidden and temporary files, turns the recycle bin on and
        /// content hashing off, and resolves conflicts with Duplicate; both drive types keep
        /// MDriveType's default value.
        /// </summary>
        public SyncRule()
        {
            SkipSystemFile = true;
            SkipHiddenFile = true;
            SkipTemporaryFile = true;
            UseRecycleBin = true;
            HashFileContent = false;
            DefaultActionOnConflict = ActionOnConflict.Duplicate;
        }

        #endregion
    }

    #endregion
}
