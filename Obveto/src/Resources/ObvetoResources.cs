using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Obveto.Resources
{
    /// <summary>
    /// Strings and bitmaps of the extension, read from the Obveto.Resources.ObvetoResources resource.
    /// The COM class id is a constant here, because the ContextMenu attribute needs it at compile time.
    /// </summary>
    internal class ObvetoResources
    {
        public const string ContextMenuGuid = "36CBE274-18E0-48FB-B309-27B613CDA57B";

        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new ResourceManager("Obveto.Resources.ObvetoResources", typeof(ObvetoResources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture;

        private static string GetString(string name) { return ResourceManager.GetString(name, Culture); }

        private static Bitmap GetBitmap(string name) { return (Bitmap)ResourceManager.GetObject(name, Culture); }

        internal static string MainItem { get { return GetString("MainItem"); } }
        internal static string ProductName { get { return GetString("ProductName"); } }
        internal static string ExtensionProductVersion { get { return GetString("ExtensionProductVersion"); } }
        internal static string AdminRequiredDialogTitle { get { return GetString("AdminRequiredDialogTitle"); } }
        internal static string autoBackupRegistry { get { return GetString("autoBackupRegistry"); } }
        internal static string autoSyncRegistry { get { return GetString("autoSyncRegistry"); } }
        internal static string FoldersContextMenuKey { get { return GetString("FoldersContextMenuKey"); } }
        internal static string AllContextMenuKey { get { return GetString("AllContextMenuKey"); } }
        internal static string FoldersBackgroundContextMenuKey { get { return GetString("FoldersBackgroundContextMenuKey"); } }
        internal static string LogsFolder { get { return GetString("LogsFolder"); } }
        internal static string ConfigPath { get { return GetString("ConfigPath"); } }
        internal static string pathToPlans { get { return GetString("pathToPlans"); } }
        internal static string SQLPlanDbName { get { return GetString("SQLPlanDbName"); } }
        internal static string SQLTagDb { get { return GetString("SQLTagDb"); } }
        internal static string MaxTags { get { return GetString("MaxTags"); } }
        internal static string MaxFileTagsLength { get { return GetString("MaxFileTagsLength"); } }
        internal static string AutoSyncLanding { get { return GetString("AutoSyncLanding"); } }
        internal static string EmbededTagsAllowedFiles { get { return GetString("EmbededTagsAllowedFiles"); } }
        internal static string EmbededTagsAllowedImageFiles { get { return GetString("EmbededTagsAllowedImageFiles"); } }
        internal static string KeywordsJpegFilter { get { return GetString("KeywordsJpegFilter"); } }
        internal static string KeywordsTiffFilter { get { return GetString("KeywordsTiffFilter"); } }

        internal static Bitmap lifeagent16x16 { get { return GetBitmap("lifeagent16x16"); } }
        internal static Bitmap tags16x16 { get { return GetBitmap("tags16x16"); } }
        internal static Bitmap OneTag16x16 { get { return GetBitmap("OneTag16x16"); } }
        internal static Bitmap CreateTag16x16 { get { return GetBitmap("CreateTag16x16"); } }
        internal static Bitmap restore { get { return GetBitmap("restore"); } }
        internal static Bitmap Round_Add_16x16 { get { return GetBitmap("Round_Add_16x16"); } }
        internal static Bitmap share16x16 { get { return GetBitmap("share16x16"); } }
        internal static Bitmap AutoSync16 { get { return GetBitmap("AutoSync16"); } }
        internal static Bitmap Help { get { return GetBitmap("Help"); } }
    }
}
