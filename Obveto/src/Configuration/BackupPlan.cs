/*
 * Holds the settings for one backup plan: a database path, a backup name and a flag. Each is kept
 * in a private field behind a plain read/write property.
 */
namespace Obveto.Configuration
{
    internal class BackupPlan
    {
        private string PathToDB;
        private string Name;
        private bool Lanbetra;

        public string DBPath
        {
            get { return PathToDB; }
            set { PathToDB = value; }
        }

        public string BackupName
        {
            get { return Name; }
            set { Name = value; }
        }

        public bool IsLanbetra
        {
            get { return Lanbetra; }
            set { Lanbetra = value; }
        }
    }
}
