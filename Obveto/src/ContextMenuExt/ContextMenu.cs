/*
 * Adds a popup submenu to the Windows Explorer right-click menu for files, folders and folder
 * backgrounds, and turns menu choices into requests for a separate backup or sync program, or into
 * dialogs. The shell first calls Initialize, which records the selection either as a CF_HDROP
 * handle or as a folder path. QueryContextMenu then reads that selection, loads backup plans and
 * tags, builds the menu tree through the menu wrapper, and keeps plans, running-state flags and
 * file paths in instance fields. InvokeCommand later routes the chosen command to a Click handler
 * that reads those fields, so the three calls must come in that order on the same instance. Most
 * actions write an XML request or a path into a value under HKEY_CURRENT_USER, and static register
 * and unregister functions add and remove the class GUID under the handler keys in
 * HKEY_CLASSES_ROOT.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing;
using System.IO;
using Obveto.Util;
using Obveto.SQLProvider;
using Obveto.Configuration;
using Obveto.Resources;
using Obveto.Properties;
using Obveto.GartelixContextMenu;
using Obveto.Dialogs;
using System.Diagnostics;
using System.Xml;

namespace Obveto.ContextMenuExt
{
    /// <summary>
    /// The Guid attribute and the clsid field that RegisterServer writes both come from
    /// ContextMenuGuid, so the shell finds this class through the keys it registers; the two values
    /// must stay the same string.
    /// </summary>
    [ComVisible(true), Guid(ObvetoResources.ContextMenuGuid)]
    public class ContextMenu : IShellExtInit, IContextMenu
    {
        #region Private members

        /// <summary>
        /// Stays IntPtr.Zero when Initialize got no data object, as on a folder background click;
        /// QueryContextMenu walks the drop list only when it is non-zero.
        /// </summary>
        protected IntPtr m_hDrop;
        /// <summary>
        /// The single path that the menu layout and every restore, backup and sync action work on:
        /// the first dropped item, or the folder from pidlFolder when nothing was dropped. If
        /// File.Exists is true for it, the file menu is built; otherwise the folder menu is built.
        /// </summary>
        private string selectedItemPath;
        /// <summary>
        /// Holds only the selected entries that exist as files, because folders fail the
        /// File.Exists check. Tagging acts on this list. Entries are only ever added, in
        /// QueryContextMenu.
        /// </summary>
        private ArrayList FilePaths = new ArrayList();
        /// <summary>
        /// Static, so a value set during one QueryContextMenu call is still there in a later call
        /// in the same process, even on a new instance; that later call reads it to decide whether
        /// to add no items.
        /// </summary>
        private static bool FilterParent = false;
        /// <summary>
        /// Loaded by QueryContextMenu and reused by RestoreJob when the folder Restore item is
        /// clicked, so the list is as of menu opening.
        /// </summary>
        private ArrayList plans;
        /// <summary>
        /// Replaced for each plan that contains the selected file, so after the menu is built it
        /// holds the version list of the last such plan; RestoreFile reads its first entry when
        /// logging.
        /// </summary>
        private ArrayList timestamps;
        /// <summary>
        /// Recent tags read with MaxTags as the limit; each one becomes a clickable item in the tag
        /// popup.
        /// </summary>
        private ArrayList tags;
        /// <summary>
        /// Created anew in each QueryContextMenu call and used by InvokeCommand to dispatch the
        /// click, so it is null until QueryContextMenu has run on this instance.
        /// </summary>
        private Obveto.GartelixContextMenu.GartelixContextMenu gartelixContextMenu;

        /// <summary>
        /// Both start true and are overwritten in QueryContextMenu by checks for the monitor
        /// processes; click handlers use them to choose between doing the work and showing a
        /// not-running dialog.
        /// </summary>
        private bool bAutoBackupRunning = true;
        private bool bAutoSyncRunning = true;

        #endregion

        #region Resources

        /// <summary>
        /// Static initializers run once, when the type is first used, so later changes to Config or
        /// Settings in the same process do not reach the menu texts held in these fields.
        /// </summary>
        private static string MainItem = Config.Get( "ContextMenu.MainItem", ObvetoResources.MainItem );
        private static string HelpItem = Settings.Current.HelpItem;
        private static string AboutItem = Settings.Current.AboutItem;

        private static string FolderBackupItem = Settings.Current.FolderBackupItem;
        private static string FolderShareItem = Settings.Current.FolderShareItem;
        private static string FolderSyncItem = Settings.Current.FolderSyncItem;
        private static string FolderRestoreItem = Settings.Current.FolderRestoreItem;
        private static string FolderAddToItem = Settings.Current.FolderAddToItem;
        private static string FolderAddToNewSyncItem = Settings.Current.FolderAddToNewSyncItem;
        private static string FolderAlreadyInItem = Settings.Current.FolderAlreadyInItem;
        private static string FolderSyncedInItem = Settings.Current.FolderSyncedInItem;
        private static string FolderNoPlanItem = Settings.Current.FolderNoPlanItem;

        private static string FileRestoreFromItem = Settings.Current.FileRestoreFromItem;
        private static string FileTagsItem = Settings.Current.FileTagsItem;
        private static string FileTagsCreateNewItem = Settings.Current.FileTagsCreateNewItem;
        private static string FileTagsMoreItem = Settings.Current.FileTagsMoreItem;

        private static string AutoBackIsNotInstalled = Settings.Current.AutoBackupIsNotInstalled;
        private static string AutoBackupIsNotRunning = Settings.Current.AutoBackupIsNotRunning;

        private static string AutoSyncIsNotInstalled = Settings.Current.AutoSyncIsNotInstalled;
        private static string AutoSyncIsNotRunning = Settings.Current.AutoSyncIsNotRunning;

        private static string ApplicationIsNotAvailable = Settings.Current.ApplicationIsNotAvailable;

        /// <summary>
        /// HKEY_CURRENT_USER key path under which AddFolderToSync stores the selected folder as
        /// UserSelectedPath.
        /// </summary>
        private static string autoSyncRegistry = Config.Get( "ContextMenu.autoSyncRegistry", ObvetoResources.autoSyncRegistry );
        /// <summary>
        /// The configured product name is inserted into a format string from resources to give the
        /// key path; the add, restore-file and restore-folder requests all write their Request
        /// value under this key.
        /// </summary>
        private static string autoBackupRegistry = string.Format( ObvetoResources.autoBackupRegistry, Config.Get( "General.ProductName", ObvetoResources.ProductName ) );

        /// <summary>
        /// Each limit falls back to an integer parsed from a resource string; if that text is not a
        /// number, int.Parse throws during static initialization, and the type becomes unusable.
        /// </summary>
        private static int MaxTags = Config.Get( "ContextMenu.MaxTags", int.Parse( ObvetoResources.MaxTags ) );
        private static int MaxFileTagsLength = Config.Get( "ContextMenu.MaxFileTagsLength", int.Parse( ObvetoResources.MaxFileTagsLength ) );

        /// <summary>
        /// clsid is the subkey name RegisterServer creates under contextKey, contextKeyFile and the
        /// folder-background key, and UnregisterServer deletes.
        /// </summary>
        private static string clsid = ObvetoResources.ContextMenuGuid;
        private static string contextKey = ObvetoResources.FoldersContextMenuKey;
        private static string contextKeyFile = ObvetoResources.AllContextMenuKey;

        #endregion
        /// <summary>
        /// This method is called when the Explorer invokes a shell extension because the user has 
        /// right-clicked an object to view its shortcut menu.
        /// </summary>
        /// <param name="pidlFolder">Pointer to an ITEMIDLIST structure that identifies the folder that contains the 
        /// selected item for which the shortcut menu is displayed.</param>
        /// <param name="pdtobj">Pointer to an IDataObject interface for the selected item.</param> 
        /// <param name="hKeyProgID">The Shells registry key of the invoked Extension.</param>
        /// <returns>This method can return either S_OK or E_INVALIDARG.</returns>
        /// 
        uint IShellExtInit.Initialize( IntPtr pidlFolder, IntPtr pdtobj, uint hKeyProgID )
        {
            // Guarded so only the first Initialize in the process creates the logger, with its log
            // folder under the user's application data folder.
            if ( !Logger.DBG.LoggerIsInitialized )
                Logger.DBG.InitLogger( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData )
                        + ObvetoResources.LogsFolder );

            // FurtherSetup is cleared after use, so the version line is logged and the configured
            // trace level applied once per process, not on every menu open.
            if ( Logger.DBG.FurtherSetup )
            {
                Logger.DBG.INFO( "Logger initialized. Running version: "
                    + Config.Get( "Extension.ProductVersion", ObvetoResources.ExtensionProductVersion ) );
                Logger.DBG.Level = Config.Get( "Logger.DBG.Level", TraceLevel.Verbose );
                Logger.DBG.FurtherSetup = false;
            }
            Logger.DBG.INFO( "IShellExtInit.Initialize - pidlFolder: " + pidlFolder );
            Logger.DBG.INFO( "IShellExtInit.Initialize - pdtobj: " + pdtobj );
            Logger.DBG.INFO( "IShellExtInit.Initialize - hKeyProgID: " + hKeyProgID );
            // A data object means one or more items were selected; without one the shell passed
            // only the folder being viewed, as when the folder background is right-clicked.
            if ( pdtobj != IntPtr.Zero )
            {

                // Wraps the native pointer in a runtime callable wrapper so GetData can be called
                // through the managed ComTypes interface.
                System.Runtime.InteropServices.ComTypes.IDataObject dataObject =
                            (System.Runtime.InteropServices.ComTypes.IDataObject)
                           Marshal.GetObjectForIUnknown( pdtobj );

                // Asks for the file drop list for the whole content, with lindex -1 for all of it
                // and no target device, delivered as a global memory handle, which is the form
                // DragQueryFile reads.
                System.Runtime.InteropServices.ComTypes.FORMATETC formatetc = new
                                                     System.Runtime.InteropServices.ComTypes.FORMATETC();

                formatetc.cfFormat = 15;// CF_HDROP;
                formatetc.ptd = IntPtr.Zero;
                formatetc.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
                formatetc.lindex = -1;
                formatetc.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;

                System.Runtime.InteropServices.ComTypes.STGMEDIUM medium = new
                                            System.Runtime.InteropServices.ComTypes.STGMEDIUM();
                // The ComTypes GetData signature turns a failing HRESULT into a thrown
                // COMException, so Initialize does not reach its S_OK return in that case.
                dataObject.GetData( ref formatetc, out medium );
                // The HGLOBAL from the medium. Zero later means "no selection", so this value
                // drives every m_hDrop check.
                m_hDrop = medium.unionmember;
            }
            else
            {
                // Determine the selected file's path 
                StringBuilder sb = new StringBuilder( 260 );
                // Capacity 260 is MAX_PATH, the buffer size SHGetPathFromIDList writes into; an
                // item list that has no file-system path gives an empty string.
                Shell32.SHGetPathFromIDList( pidlFolder, sb );

                selectedItemPath = sb.ToString();

                // Failing Initialize with E_INVALIDARG tells the shell not to use this handler for
                // the menu being shown.
                if ( selectedItemPath == string.Empty )
                    return unchecked((uint) ( (int) 0x80070057L )); //E_INVALIDARG
            }
            // The drop list is not checked here; an empty or unreadable first entry is handled in
            // QueryContextMenu, which then adds no items.
            return ( (uint) ResultCodes.S_OK );
        }

        /// <summary>
        ///The QueryContextMenu method allows the shell to query the Shell extension about
        ///adding menu items to the File menu or shortcut menu. The Shell calls this method
        ///before calling any other of the context menu methods.
        /// </summary>
        /// <param name="hMenu">A handle to the shortcut menu.</param>
        /// <param name="iMenu">The zero-based position at which to insert the first new menu item.</param>
        /// <param name="idCmdFirst">The minimum value that the Shell can specify for an identifier</param>
        /// <param name="idCmdLast">The maximum value that the Shell can specify for an identifier</param>
        /// <param name="uFlags">Indicates the context in which the shortcut menu is to be displayed.</param>
        /// <returns>This method returns an HRESULT value, with the severity set to SEVERITY_SUCCESS</returns>
        /// 

        int IContextMenu.QueryContextMenu( IntPtr hMenu, uint iMenu, int idCmdFirst, int idCmdLast, uint uFlags )
        {
            // Returns 0 to add nothing. Otherwise it builds the whole tree and returns idCmd, the
            // number of items and separators created, counting the top popup. An HRESULT with zero
            // severity bits is a success code, and the shell reads its low word as the number of
            // command identifiers used.
            Logger.DBG.INFO( "QueryContextMenu: " + uFlags );
            //http://www.codeproject.com/KB/shell/ctxextsample2.aspx

            if ( uFlags == ( (uint) ContextMenuQueryFlags.CMF_EXPLORE ) && m_hDrop != IntPtr.Zero )
                FilterParent = false;

            // For the bugfix Build number 45, where the menu is shown, when 
            // right clicked the My Computer icon
            if ( ( uFlags == ( (uint) ContextMenuQueryFlags.CMF_NODEFAULT | 0x00010000 )
                    || uFlags == ( (uint) ContextMenuQueryFlags.CMF_EXPLORE | (uint) ContextMenuQueryFlags.CMF_CANRENAME ) )
                    && m_hDrop != IntPtr.Zero )
                FilterParent = true;

            // && binds tighter than ||, so CMF_NORMAL alone always returns 0, while the other two
            // combinations return 0 only when there is no drop list and an earlier call set
            // FilterParent. uFlags must equal a combination exactly, so any extra bit bypasses
            // these tests. Example: a call with a selection and CMF_EXPLORE|CMF_CANRENAME (0x14)
            // sets FilterParent; a later 0x14 call with m_hDrop zero then returns 0.
            if ( ( ( uFlags == ( (uint) ContextMenuQueryFlags.CMF_NODEFAULT | 0x00010000 ) )
                    || ( uFlags == ( (uint) ContextMenuQueryFlags.CMF_EXPLORE | (uint) ContextMenuQueryFlags.CMF_CANRENAME ) ) )
                    && m_hDrop == IntPtr.Zero && FilterParent
                    || ( uFlags == ( (uint) ContextMenuQueryFlags.CMF_NORMAL ) ) )
                return 0; // This menu is invoked from desktop and My Computer explorer

            // If a file was selected, get its path
            if ( m_hDrop != IntPtr.Zero )
            {
                // Stays 0 unless the drop list is read below, in which case it receives the item
                // count.
                uint nFiles = 0;
                // Build up a list of files selected
                StringBuilder sb = new StringBuilder( 260 );

                // Get the path of the selected file
                Shell32.DragQueryFile( m_hDrop, 0, sb, sb.Capacity );
                // Index 0 is the first selected item. It alone sets selectedItemPath, so with
                // several items selected, the menu layout and every path-based action follow that
                // first item.
                selectedItemPath = sb.ToString();
                // An empty first entry returns 0 before any menu object is created, so the shell
                // gets no items.
                if ( selectedItemPath == string.Empty )
                    return 0;

                // Get the # of files selected
                nFiles = Shell32.DragQueryFile( m_hDrop, uint.MaxValue, null, 0 );

                Logger.DBG.INFO( "Items selected: " + nFiles );

                // The DragQueryFile call above passes index 0xFFFFFFFF, which makes it return the
                // item count instead of copying a name. This loop reuses sb for every index, and
                // each call overwrites the previous name.
                for ( uint i = 0; i < nFiles; i++ )
                {
                    // Get the path of the file
                    Shell32.DragQueryFile( m_hDrop, i, sb, sb.Capacity );

                    // Folders in the selection fail File.Exists and are left out, so FilePaths,
                    // and with it tagging, only ever sees files.
                    if ( File.Exists( sb.ToString() ) )
                    {
                        FilePaths.Add( sb.ToString() );

                    }
                }
            }

            // Running state is sampled once, when the menu opens; click handlers later read these
            // cached flags rather than checking again.
            bAutoBackupRunning = ProductInfo.IsGartelixAppRunning( "BMUMonitorShell" );
            bAutoSyncRunning = ProductInfo.IsGartelixAppRunning( "AutoSyncMonitorShell" );

            // idCmd counts created entries. addCounter and syncCounter count the plan items put
            // under Backup and Share, so that an empty popup can get a disabled placeholder
            // instead.
            int idCmd = 0;
            int addCounter = 0;
            int syncCounter = 0;

            // Plans are queried on every menu open; the same list drives the file branch, the
            // folder branch and a later RestoreJob.
            plans = new PlanLocator().ListPlans();
            // Attempt to create GartelixContextMenu


            gartelixContextMenu = new Obveto.GartelixContextMenu.GartelixContextMenu( hMenu, iMenu, idCmdFirst, idCmdLast );
            // The menu wrapper was just made from the shell's menu handle, insert position and
            // command ID range. The top popup gets the main text and icon, and every item added
            // below hangs under it. Build turns the tree into the native menu only at the end.
            gartelixContextMenu.EntryPointPopupMenu.Image = ObvetoResources.lifeagent16x16.GetHbitmap();
            gartelixContextMenu.EntryPointPopupMenu.Text = MainItem;

            // Counts the top popup itself, so idCmd is already 1 before any child item is added.
            idCmd++;
            Logger.DBG.INFO( "CreatedMenu: " + gartelixContextMenu.EntryPointPopupMenu.Text + " count: " + idCmd );

            //Plan is bypassed on file
            if ( File.Exists( selectedItemPath ) == true )
            {
                /*////////////////////////////////////////////////////////
                 * Tag this file submenu
                 * ***********************************************/
                GartelixPopupMenuItem tagMenuItem = new GartelixPopupMenuItem();
                // File branch: entered only when selectedItemPath names an existing file. Folders,
                // background clicks and selections whose first item is a folder all take the
                // folder branch below.
                tagMenuItem.Text = FileTagsItem;
                tagMenuItem.Image = ObvetoResources.tags16x16.GetHbitmap();
                tagMenuItem.Type = MenuItemType.String;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( tagMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + tagMenuItem.Text + " count: " + idCmd );

                // Two reads: up to MaxTags recent tags for the clickable list, and one string of
                // the tags already on the selected files, capped by MaxFileTagsLength.
                tags = Tag.SelectTags( MaxTags );
                string fileTags = Tag.SelectTagsForFiles(FilePaths, MaxFileTagsLength);

                GartelixMenuItem mostRecentTagMenuItem = new GartelixMenuItem();
                // A disabled caption made of two Settings texts with MaxTags between them; it
                // heads the tag list and raises no click.
                mostRecentTagMenuItem.Text = Settings.Current.PreMenuItemTextTagWith + MaxTags + Settings.Current.PostMenuItemTextMostRecent;
                mostRecentTagMenuItem.Enabled = false;
                mostRecentTagMenuItem.Type = MenuItemType.String;
                tagMenuItem.Items.Add( mostRecentTagMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + mostRecentTagMenuItem.Text + " count: " + idCmd );
                foreach ( string item in tags )
                {
                    GartelixMenuItem currentTagMenuItem = new GartelixMenuItem();
                    // The tag text is also the command payload: currentTagMenuItem_Click reads the
                    // sender's Text back and tags every file in FilePaths with it.
                    currentTagMenuItem.Text = item;
                    currentTagMenuItem.Type = MenuItemType.String;
                    currentTagMenuItem.Image = ObvetoResources.OneTag16x16.GetHbitmap();
                    currentTagMenuItem.Click += new System.EventHandler(currentTagMenuItem_Click);
                    tagMenuItem.Items.Add( currentTagMenuItem );
                    idCmd++;
                    Logger.DBG.INFO( "CreatedMenu: " + currentTagMenuItem.Text + " count: " + idCmd );
                }

                GartelixMenuItem separatorItemTags = new GartelixMenuItem();
                separatorItemTags.Type = MenuItemType.Separator;
                tagMenuItem.Items.Add( separatorItemTags );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu Separator: ... count: " + idCmd );

                // The disabled line listing the files' current tags is added only when that string
                // is not empty, so it costs no slot otherwise.
                if (!String.IsNullOrEmpty(fileTags))
                {
                    GartelixMenuItem fileRelatedTagsMenuItem = new GartelixMenuItem();
                    fileRelatedTagsMenuItem.Text = fileTags;
                    fileRelatedTagsMenuItem.Enabled = false;
                    fileRelatedTagsMenuItem.Type = MenuItemType.String;
                    tagMenuItem.Items.Add(fileRelatedTagsMenuItem);
                    idCmd++;
                    Logger.DBG.INFO("CreatedMenu: " + fileRelatedTagsMenuItem.Text + " count: " + idCmd);
                }

                GartelixMenuItem moreTagsMenuItem = new GartelixMenuItem();
                moreTagsMenuItem.Text = FileTagsCreateNewItem;
                moreTagsMenuItem.Type = MenuItemType.String;
                moreTagsMenuItem.Image = ObvetoResources.CreateTag16x16.GetHbitmap();
                // Opens the TagRequest dialog, which receives FilePaths, so a new tag can be
                // entered for the selected files.
                moreTagsMenuItem.Click += new System.EventHandler( moreTagsMenuItem_Click );
                tagMenuItem.Items.Add( moreTagsMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + moreTagsMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * separator submenu
                * ***********************************************/
                GartelixMenuItem separatorItemMain = new GartelixMenuItem();
                separatorItemMain.Type = MenuItemType.Separator;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( separatorItemMain );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu Separator: ... count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * Restore mycomputer submenu
                * ***********************************************/


                bool restoreItemAdded = false;
                // Makes one Restore popup for each plan that contains the file and has IsLanbetra
                // false. restoreItemAdded records whether any was made, so the separator before
                // Help appears only then.
                for ( int i = 0; i < plans.Count; i++ )
                {
                    BackupPlan plan = (BackupPlan) plans[i];
                    if ( FileInPlan( plan ) && plan.IsLanbetra == false )
                    {
                        GartelixPopupMenuItem restoreMycompMenuItem_n = new GartelixPopupMenuItem();
                        restoreMycompMenuItem_n.Text = FileRestoreFromItem + plan.BackupName;
                        restoreMycompMenuItem_n.Image = ObvetoResources.restore.GetHbitmap();
                        restoreMycompMenuItem_n.Type = MenuItemType.String;
                        gartelixContextMenu.EntryPointPopupMenu.Items.Add( restoreMycompMenuItem_n );
                        idCmd++;
                        Logger.DBG.INFO( "CreatedMenu: " + restoreMycompMenuItem_n.Text + " count: " + idCmd );
                        // A fresh SQLFileInstance and list are created for each matching plan,
                        // which is why timestamps ends up holding the last matching plan's
                        // versions.
                        SQLFileInstance Fsql = new SQLFileInstance();
                        timestamps = new ArrayList();
                        bool exists = false;

                        if ( FileInPlan( plan ) )
                        {
                            // Thumbnail rows are tried first. Each TimeStamp gets its plan
                            // attached, so that a click can later name that plan's database in the
                            // restore request.
                            timestamps = Fsql.GetThumbInfo( plan.DBPath, selectedItemPath );
                            for ( int j = 0; j < timestamps.Count; j++ )
                            {

                                ( ( TimeStamp) timestamps[j] ).backupPlan = plan;
                                TimeStamp saveStamp = ( TimeStamp) timestamps[j];
                                string saveThumbPath = plan.DBPath + @"\thumbs\" + ( saveStamp ).parentNrId;
                                // closingPart keeps the leading backslash, because Substring
                                // starts at the last backslash itself rather than after it.
                                string closingPart = selectedItemPath.Substring( selectedItemPath.LastIndexOf( "\\" ) );

                                // Only the first two dot parts are used. "a.b.jpg" becomes "a" and
                                // "b", and a name with no dot has no thumbnail path and is skipped.
                                String[] Part = closingPart.Split( '.' );
                                if ( Part.Length < 2 )
                                    continue;
                                // Example: DBPath D:\B\P1, parentNrId 7, nrID 3 and file
                                // C:\Pics\a.jpg give closingPart \a.jpg, parts \a and jpg, and
                                // thumbnail path D:\B\P1\thumbs\7\a.3.jpg.
                                saveThumbPath = saveThumbPath + Part[0] + "." + ( saveStamp ).nrID + "." + Part[1];
                                // Only stamps whose thumbnail file is on disk get an image item;
                                // the others are skipped without a text fallback unless none at
                                // all were found.
                                if ( File.Exists( saveThumbPath ) )
                                {
                                    // image to be passed in
                                    exists = true;
                                    GartelixMenuItem thumbMenuItem = new GartelixMenuItem();
                                    thumbMenuItem.Type = MenuItemType.Image;
                                    Bitmap myBitmap;
                                    // Bitmap.FromFile keeps the file open while the Bitmap object
                                    // lives; GetHbitmap makes a separate GDI bitmap handle for the
                                    // menu item.
                                    myBitmap = (Bitmap) Bitmap.FromFile( saveThumbPath );
                                    thumbMenuItem.Image = myBitmap.GetHbitmap();
                                    // MenuData carries the TimeStamp, so thumbMenuItem_Click can
                                    // restore exactly this version.
                                    thumbMenuItem.MenuData = saveStamp;
                                    thumbMenuItem.Click += new System.EventHandler( thumbMenuItem_Click );
                                    restoreMycompMenuItem_n.Items.Add( thumbMenuItem );
                                    idCmd++;

                                    Logger.DBG.INFO( "CreatedMenu Thumb: ... count: " + idCmd );
                                }
                            }
                            // When no thumbnail existed for this plan, the versions are read again
                            // through FileInfo and shown as text items labelled with each stamp's
                            // Time in the current culture's format.
                            if ( exists == false )
                            {
                                timestamps = Fsql.FileInfo( plan.DBPath, selectedItemPath );
                                for ( int j = 0; j < timestamps.Count; j++ )
                                {
                                    ( ( TimeStamp) timestamps[j] ).backupPlan = plan;
                                    TimeStamp saveStamp = ( TimeStamp) timestamps[j];

                                    // backup history items
                                    GartelixMenuItem timeStampMenuItem_b = new GartelixMenuItem();
                                    // Each stamp is given its plan here too, because RestoreFile
                                    // takes the plan from the stamp and writes no request when it
                                    // is null.
                                    timeStampMenuItem_b.Text = ( (TimeStamp) timestamps[j] ).Time.ToString();
                                    timeStampMenuItem_b.Type = MenuItemType.String;
                                    timeStampMenuItem_b.MenuData = saveStamp;
                                    timeStampMenuItem_b.Click += new System.EventHandler( timeStampMenuItem_Click );
                                    restoreMycompMenuItem_n.Items.Add( timeStampMenuItem_b );
                                    idCmd++;
                                    Logger.DBG.INFO( "CreatedMenu: " + timeStampMenuItem_b.Text + " count: " + idCmd );
                                }
                            }
                        }
                        // Set even when neither thumbnails nor versions were found, so an empty
                        // Restore popup still triggers the separator below.
                        restoreItemAdded = true;
                    }
                }

                /*////////////////////////////////////////////////////////
                * add seperator between files and 'about' 'help' menus
                * ***********************************************/

                if ( restoreItemAdded == true )
                {
                    GartelixMenuItem separatorItemMainBeforeHelp = new GartelixMenuItem();
                    separatorItemMainBeforeHelp.Type = MenuItemType.Separator;
                    gartelixContextMenu.EntryPointPopupMenu.Items.Add( separatorItemMainBeforeHelp );
                    idCmd++;
                    Logger.DBG.INFO( "CreatedMenu Separator: ... count: " + idCmd );
                }

                /*////////////////////////////////////////////////////////
                * help submenu
                * ***********************************************/
                GartelixMenuItem helpMenuItem = new GartelixMenuItem();
                // Help and About are built the same way in both branches; only the file branch's
                // separator before them is conditional.
                helpMenuItem.Text = HelpItem;
                helpMenuItem.Image = ObvetoResources.Help.GetHbitmap();
                helpMenuItem.Type = MenuItemType.String;
                helpMenuItem.Click += new System.EventHandler( helpMenuItem_Click );
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( helpMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + helpMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * about submenu
                * ***********************************************/
                GartelixMenuItem aboutMenuItem = new GartelixMenuItem();
                aboutMenuItem.Text = AboutItem;
                aboutMenuItem.Image = ObvetoResources.lifeagent16x16.GetHbitmap();
                aboutMenuItem.Type = MenuItemType.String;
                aboutMenuItem.Click += new System.EventHandler( aboutMenuItem_Click );
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( aboutMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + aboutMenuItem.Text + " count: " + idCmd );
            }

            else
            {
                // Folder branch: Backup, Share and Sync popups, a separator, the Restore item,
                // another separator, then Help and About.
                GartelixPopupMenuItem backupMenuItem = new GartelixPopupMenuItem();
                backupMenuItem.Text = FolderBackupItem;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( backupMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + backupMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                 * add folder to backup plan submenu
                 * ***********************************************/

                for ( int i = 0; i < plans.Count; i++ )
                {
                    BackupPlan plan = (BackupPlan) plans[i];
                    // Plans with IsLanbetra false go under Backup and the share loop below takes
                    // those with true, so each plan appears in exactly one of the two popups.
                    if ( !plan.IsLanbetra )
                    {
                        GartelixMenuItem addToMenuItem_n = new GartelixMenuItem();
                        addToMenuItem_n.Image = ObvetoResources.Round_Add_16x16.GetHbitmap();
                        addToMenuItem_n.Text = FolderAddToItem + plan.BackupName;
                        // The plan object itself is the payload; addToMenuItem_Click casts
                        // MenuData back to BackupPlan and passes it to AddToANewBackupPlan.
                        addToMenuItem_n.MenuData = plan;
                        addToMenuItem_n.Click += new System.EventHandler( addToMenuItem_Click );
                        backupMenuItem.Items.Add( addToMenuItem_n );
                        idCmd++;
                        Logger.DBG.INFO( "CreatedMenu: " + addToMenuItem_n.Text + " count: " + idCmd );

                        addCounter++;
                    }
                }

                // With no matching plan the Backup popup would be empty, so a disabled
                // FolderNoPlanItem entry is added instead.
                if ( addCounter == 0 )
                {
                    GartelixMenuItem noPlanItem = new GartelixMenuItem();
                    noPlanItem.Text = FolderNoPlanItem;
                    noPlanItem.Enabled = false;
                    backupMenuItem.Items.Add( noPlanItem );
                    idCmd++;
                    Logger.DBG.INFO( "CreatedMenu: " + noPlanItem.Text + " count: " + idCmd );
                }

                /*////////////////////////////////////////////////////////
                * share folder submenu
                * ***********************************************/
                GartelixPopupMenuItem shareMenuItem = new GartelixPopupMenuItem();
                shareMenuItem.Text = FolderShareItem;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( shareMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + shareMenuItem.Text + " count: " + idCmd );

                for ( int i = 0; i < plans.Count; i++ )
                {
                    BackupPlan plan = (BackupPlan) plans[i];
                    if ( plan.IsLanbetra )
                    {
                        GartelixMenuItem addToMenuItem = new GartelixMenuItem();
                        addToMenuItem.Image = ObvetoResources.share16x16.GetHbitmap();
                        addToMenuItem.Text = FolderAddToItem + plan.BackupName;
                        addToMenuItem.MenuData = plan;
                        // Share items use the same handler as Backup items; AddToANewBackupPlan
                        // tells them apart by IsLanbetra and writes an addp request instead of
                        // addb.
                        addToMenuItem.Click += new System.EventHandler( addToMenuItem_Click );
                        shareMenuItem.Items.Add( addToMenuItem );
                        idCmd++;
                        Logger.DBG.INFO( "CreatedMenu: " + addToMenuItem.Text + " count: " + idCmd );
                        syncCounter++;
                    }
                }

                // Same placeholder rule as for Backup: a disabled FolderNoPlanItem entry when no
                // plan has IsLanbetra true.
                if ( syncCounter == 0 )
                {
                    GartelixMenuItem noPlanItem = new GartelixMenuItem();
                    noPlanItem.Text = FolderNoPlanItem;
                    noPlanItem.Enabled = false;
                    shareMenuItem.Items.Add( noPlanItem );
                    idCmd++;
                    Logger.DBG.INFO( "CreatedMenu: " + noPlanItem.Text + " count: " + idCmd );
                }

                /*////////////////////////////////////////////////////////
                 * sync with AutoSync submenu
                 * ***********************************************/
                GartelixPopupMenuItem syncMenuItem = new GartelixPopupMenuItem();
                syncMenuItem.Text = FolderSyncItem;
                syncMenuItem.Type = MenuItemType.String;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( syncMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + syncMenuItem.Text + " count: " + idCmd );

                // The sync popup's one item does not depend on plans; clicking it stores the
                // folder path for the sync program, or shows a dialog if that program was not
                // running.
                GartelixMenuItem newSyncMenuItem = new GartelixMenuItem();
                newSyncMenuItem.Text = FolderAddToNewSyncItem;
                newSyncMenuItem.Image = ObvetoResources.AutoSync16.GetHbitmap();

                newSyncMenuItem.Click += new System.EventHandler( newSyncMenuItem_Click );
                syncMenuItem.Items.Add( newSyncMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + newSyncMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                 * separator submenu
                 * ***********************************************/
                GartelixMenuItem separatorItem1 = new GartelixMenuItem();
                separatorItem1.Type = MenuItemType.Separator;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( separatorItem1 );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu Separator:  ... count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * Enable/Disable restore item for this folder
                * ***********************************************/
                GartelixMenuItem restoreMenuItem = new GartelixMenuItem();
                restoreMenuItem.Image = ObvetoResources.restore.GetHbitmap();
                restoreMenuItem.Text = FolderRestoreItem;

                // Stops at the first plan whose path check matches, since one match is enough to
                // enable Restore; each check is a separate SQL query.
                bool inPlan = false;
                for ( int i = 0; i < plans.Count; i++ )
                {
                    BackupPlan plan = (BackupPlan) plans[i];
                    if ( FolderInPlan( plan ) == true )
                    {
                        inPlan = true;
                        break;
                    }
                }
                //disable restore context menu item
                if ( inPlan == false )
                {
                    // The item stays wired to bitMenuItem_Click even when disabled; RestoreJob
                    // searches the plans again on click.
                    restoreMenuItem.Enabled = false;
                    // remove image observed in Windows XP
                    restoreMenuItem.Image = IntPtr.Zero;
                }

                restoreMenuItem.Click += new System.EventHandler( bitMenuItem_Click );
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( restoreMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + restoreMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * separator submenu
                * ***********************************************/
                GartelixMenuItem separatorItem2 = new GartelixMenuItem();
                separatorItem2.Type = MenuItemType.Separator;
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( separatorItem2 );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu Separator: ... count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * help submenu
                * ***********************************************/
                GartelixMenuItem helpMenuItem = new GartelixMenuItem();
                helpMenuItem.Text = HelpItem;
                helpMenuItem.Image = ObvetoResources.Help.GetHbitmap();
                helpMenuItem.Type = MenuItemType.String;
                helpMenuItem.Click += new System.EventHandler( helpMenuItem_Click );
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( helpMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + helpMenuItem.Text + " count: " + idCmd );

                /*////////////////////////////////////////////////////////
                * about submenu
                * ***********************************************/
                GartelixMenuItem aboutMenuItem = new GartelixMenuItem();
                aboutMenuItem.Text = AboutItem;
                aboutMenuItem.Image = ObvetoResources.lifeagent16x16.GetHbitmap();
                aboutMenuItem.Type = MenuItemType.String;
                aboutMenuItem.Click += new System.EventHandler( aboutMenuItem_Click );
                gartelixContextMenu.EntryPointPopupMenu.Items.Add( aboutMenuItem );
                idCmd++;
                Logger.DBG.INFO( "CreatedMenu: " + helpMenuItem.Text + " count: " + idCmd );

            }

            Logger.DBG.INFO( "Started building the menus..." );
            // Called once, after the whole tree for the chosen branch has been assembled, to turn
            // it into entries in the shell's menu.
            gartelixContextMenu.EntryPointPopupMenu.Build();

            Logger.DBG.INFO( "Done building the menus." );
            // Every created entry incremented idCmd, including disabled captions and separators,
            // so this is the full count of entries added.
            return idCmd;
        }

        #region Events

        /// <summary>
        /// Calls AddToANewBackupPlan only if the backup monitor was seen when the menu opened;
        /// otherwise it shows the not-running dialog and writes nothing.
        /// </summary>
        private void addToMenuItem_Click( object sender, EventArgs e )
        {
            if ( bAutoBackupRunning == true )
                AddToANewBackupPlan( ( (GartelixMenuItem) sender ).MenuData as Configuration.BackupPlan );
            else
                AutoBackupIsNotRunningDlg();
        }

        /// <summary>
        /// The running check for restore happens inside RestoreJob, not in this handler.
        /// </summary>
        private void bitMenuItem_Click( object sender, EventArgs e )
        {
            RestoreJob();
        }

        /// <summary>
        /// Writes the path for the sync program only if its monitor was seen at menu opening;
        /// otherwise it shows the sync not-running dialog.
        /// </summary>
        private void newSyncMenuItem_Click( object sender, EventArgs e )
        {
            if ( bAutoSyncRunning == true )
                SyncJob();
            else
                AutoSyncIsNotRunningDlg();
        }

        /// <summary>
        /// Thumbnail and timestamp items both carry a TimeStamp in MenuData and end in the same
        /// RestoreFile call.
        /// </summary>
        private void thumbMenuItem_Click( object sender, EventArgs e )
        {
            RestoreFile( ( (GartelixMenuItem) sender ).MenuData as Configuration.TimeStamp );
        }

        private void timeStampMenuItem_Click( object sender, EventArgs e )
        {
            //Begin the restore
            RestoreFile( ( (GartelixMenuItem) sender ).MenuData as Configuration.TimeStamp );
        }

        /// <summary>
        /// The clicked item's label is the tag name, so renaming how tags are displayed would
        /// change what is stored.
        /// </summary>
        private void currentTagMenuItem_Click( object sender, EventArgs e )
        {
            TagJob( ( (GartelixMenuItem) sender ).Text );

        }

        /// <summary>
        /// Opens the new-tag dialog; it does not check whether any file was selected.
        /// </summary>
        private void moreTagsMenuItem_Click( object sender, EventArgs e )
        {
            AddTagJob();
        }

        /// <summary>
        /// Help and About do not depend on the running flags.
        /// </summary>
        private void helpMenuItem_Click( object sender, EventArgs e )
        {
            HelpJob();
        }

        private void aboutMenuItem_Click( object sender, EventArgs e )
        {
            AboutJob();
        }
        #endregion

        #region Required COM - Do not change

        /// <summary>
        /// uFlags 0 and 1 each build a placeholder "..." string; any other value does nothing.
        /// </summary>
        void IContextMenu.GetCommandString( int idCmd, uint uFlags, int pwReserved, StringBuilder commandString, int cchMax )
        {
            switch ( uFlags )
            {
                case 0: // GCS_VERBA, the function retrieves a help text string
                    commandString = new StringBuilder( "..." );
                    break;

                case 1: // GCS_HELPTEXTA, the function retrieves the help text string portion.
                    commandString = new StringBuilder( "..." );
                    break;
            }
        }

        void IContextMenu.InvokeCommand( IntPtr pici )
        {
//http://www.codeproject.com/KB/shell/ctxextsample3.aspx
            Type type = Type.GetType( "Obveto.ContextMenuExt.CMINVOKECOMMANDINFO" );

            // The struct layout comes from CMINVOKECOMMANDINFO looked up by its full type name. If
            // that name changes, Type.GetType returns null and PtrToStructure throws.
            CMINVOKECOMMANDINFO InvCom = (CMINVOKECOMMANDINFO) Marshal.PtrToStructure( pici, type );

            InvCom.fMask = (uint) CmicFlags.CMIC_MASK_ICON;
 
            // The verb is handed to the menu wrapper built in QueryContextMenu, which picks the
            // item whose Click runs. Without a prior QueryContextMenu on this instance, the field
            // is still null.
            gartelixContextMenu.RaiseClickAt( InvCom.verb );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs a SQL path check of selectedItemPath against one plan, with a new SQLPlanQuery per
        /// call; used for the folder Restore item and by RestoreJob.
        /// </summary>
        private bool FolderInPlan( BackupPlan plan )
        {
            SQLPlanQuery sql = new SQLPlanQuery();
            return sql.checkPath( selectedItemPath, plan );
        }

        /// <summary>
        /// Same as FolderInPlan but with the file check; the file branch uses it to decide which
        /// plans get a Restore popup.
        /// </summary>
        private bool FileInPlan( BackupPlan plan )
        {
            SQLPlanQuery sql = new SQLPlanQuery();
            return sql.checkFile( selectedItemPath, plan );
        }

        /// <summary>
        /// Updates the tag record first, then hands FilePaths and the tag to MultipleInsertFileTag
        /// through the delegate's BeginInvoke, so the insert runs on a thread-pool thread and the
        /// click returns at once.
        /// </summary>
        private void TagJob( string theTag )
        {
            Logger.DBG.INFO( theTag + " menu item selected." );
            Configuration.Tag.UpdateTag( theTag );
            MultipleTagInserter tagProcess = (MultipleTagInserter) new MultipleTagInserter( Configuration.Tag.MultipleInsertFileTag );
            tagProcess.BeginInvoke( FilePaths, theTag, null, null );

        }

        /// <summary>
        /// The dialog is shown modelessly with FilePaths, the same list the one-click tag items
        /// use.
        /// </summary>
        private void AddTagJob()
        {
            Logger.DBG.INFO( "AddTagJob menu selected." );
            TagRequest tag = new TagRequest( FilePaths );
            tag.Show();
        }

        /// <summary>
        /// Goes straight to AddFolderToSync, whose S_OK result is not used here.
        /// </summary>
        private void SyncJob()
        {
            Logger.DBG.INFO( "SyncJob menu selected." );
            AddFolderToSync();
        }

        /// <summary>
        /// Uses the first plan in list order whose folder check matches and returns after one
        /// restore; if no plan matches, nothing happens and no message is shown.
        /// </summary>
        private void RestoreJob()
        {
            if ( bAutoBackupRunning == true )
            {
                Logger.DBG.INFO( "RestoreJob menu selected." );
                //Check which plan has the folder in it.
                for ( int i = 0; i < plans.Count; i++ )
                {
                    if ( FolderInPlan( (BackupPlan) plans[i] ) )
                    {
                        // Start the restore UI up
                        Logger.DBG.INFO( selectedItemPath + " found in plan " + ( (BackupPlan) plans[i] ).DBPath );
                        RestoreFolder( (BackupPlan) plans[i] );
                        return;
                    }
                }
            }
            else
            {
                AutoBackupIsNotRunningDlg();
                return;
            }
        }

        /// <summary>
        /// Reads InstallDir from a fixed key under HKEY_LOCAL_MACHINE, appends the user guide path
        /// below its docs folder, and opens it through LaunchBrowser.
        /// </summary>
        private void HelpJob()
        {
            Logger.DBG.INFO( "Help selected, launching help file" );
            ProcessStarter delegatedProcess = (ProcessStarter) LaunchBrowser;
            string helpPath = "SOFTWARE\\Gartelix\\AutoBackupPro\\CurrentVersion";
            string Path = string.Empty;
            string helpFilePath = string.Empty;

            // If the key is absent, helpFilePath stays empty and the length test below starts no
            // process.
            using ( RegistryKey helpKey = Registry.LocalMachine.OpenSubKey( helpPath ) )
            {
                if ( helpKey != null )
                {
                    try
                    {
                        Path = helpKey.GetValue( "InstallDir" ).ToString();
                    }
                    catch ( Exception ex )
                    {
                        Logger.DBG.INFO( "Error: " + ex.Message );
                    }
                    helpFilePath = Path + "\\docs\\GartelixAutoBackupUserGuide.htm";
                }
            }
            Logger.DBG.INFO( "Help file path: " + helpFilePath );

            if ( helpFilePath.Length > 0 )
            {
                // BeginInvoke runs LaunchBrowser on a thread-pool thread, so the menu click
                // returns before the help file opens.
                delegatedProcess.BeginInvoke( helpFilePath, null, null );
            }
        }

        /// <summary>
        /// Shown modelessly; the method returns right after Show.
        /// </summary>
        private void AboutJob()
        {
            Logger.DBG.INFO( "About selected." );
            AboutBox about = new AboutBox();
            about.Show();
        }

        /// <summary>
        /// Shown when a backup action is chosen but the backup monitor was not seen running at menu
        /// opening.
        /// </summary>
        private void AutoBackupIsNotRunningDlg()
        {
            Logger.DBG.INFO( "AutoBackupIsNotRunning dialog." );
            AutoBackupInfo autobkupInfo = new AutoBackupInfo();
            autobkupInfo.Show();
        }

        /// <summary>
        /// Same pattern for the sync action, driven by bAutoSyncRunning.
        /// </summary>
        private void AutoSyncIsNotRunningDlg()
        {
            Logger.DBG.INFO( "AutoSyncIsNotRunning dialog." );
            AutoSyncInfo autosyncInfo = new AutoSyncInfo();
            autosyncInfo.Show();
        }

        /// <summary>
        /// Process.Start with a file path opens it with the program the shell has registered for
        /// its type.
        /// </summary>
        private void LaunchBrowser( string url )
        {
            System.Diagnostics.Process.Start( url );
        }

        #endregion

        #region Background process

        /// <summary>
        /// Writes the selected path as UserSelectedPath under the sync key in HKEY_CURRENT_USER,
        /// creating the key if needed. It returns S_OK in every case; exceptions are only logged.
        /// </summary>
        private uint AddFolderToSync()
        {
            try
            {
                Logger.DBG.INFO( "### in AddFolderToPlan, sending Message to launch AutoSync " + selectedItemPath );

                RegistryKey RegKey = Registry.CurrentUser.CreateSubKey( autoSyncRegistry, RegistryKeyPermissionCheck.ReadWriteSubTree );
                if ( RegKey != null )
                {
                    RegKey.SetValue( "UserSelectedPath", selectedItemPath );
                    RegKey.Close();
                }
                else
                {
                    Logger.DBG.ERROR( "### Unable to write to HKLM/../UserSelectedPath" );
                }
                return ( (uint) ResultCodes.S_OK );
            }
            catch ( Exception ex )
            {
                Logger.DBG.ERROR( "### Exception in AddFolderToSync" + ex.Message + ex.StackTrace );
                return ( (uint) ResultCodes.S_OK );
            }
        }

        private void AddToANewBackupPlan( BackupPlan plan )
        {
            try
            {
                // CreateSubKey opens the key with write access, creating it first if it does not
                // exist.
                RegistryKey RegKey = Registry.CurrentUser.CreateSubKey( autoBackupRegistry,
                    RegistryKeyPermissionCheck.ReadWriteSubTree );
                if ( RegKey != null )
                {

                    // Example: DBPath C:\Data\Plan1 gives Plan1.xml; for a plan with IsLanbetra
                    // false and folder C:\Docs, Request becomes <?xml version="1.0"?><addb
                    // plan="Plan1.xml" path="C:\Docs" />.
                    string tempString = plan.DBPath.Substring( plan.DBPath.LastIndexOf( '\\' ) + 1 ) + ".xml";
                    string request;
                    if ( plan.IsLanbetra == true )
                        request = getSetupLanbetraXmlString( tempString, selectedItemPath );
                    else
                        request = getXmlString( tempString, selectedItemPath );
                    Logger.DBG.INFO( " Writing to registry Request: " + request );

                    // All backup requests share the one Request value, so each new request
                    // overwrites one that has not yet been read.
                    RegKey.SetValue( "Request", request );
                    RegKey.Close();
                }
            }
            catch ( Exception ex )
            {
                Logger.DBG.ERROR( "### Exception in AddToANewBackupPlan" + ex.Message + ex.StackTrace );
            }
        }

        /// <summary>
        /// Writes an rstf request naming the plan's XML file, the selected path, the stamp's nrID
        /// as fileid, and the plan's manifest database; if the backup monitor was not running, it
        /// only shows the dialog.
        /// </summary>
        private void RestoreFile( TimeStamp stamp )
        {
            if ( bAutoBackupRunning == false )
            {
                AutoBackupIsNotRunningDlg();
            }
            else
            {
                try
                {
                    RegistryKey RegKey = Registry.CurrentUser.CreateSubKey( autoBackupRegistry,
                        RegistryKeyPermissionCheck.ReadWriteSubTree );
                    if ( RegKey != null )
                    {
                        //Create the Plan XML
                        BackupPlan plan = new BackupPlan();
                        // The plan comes from the stamp, which QueryContextMenu filled in while
                        // building the restore items.
                        plan = stamp.backupPlan;

                        // A stamp without a plan only logs a message; no request is written.
                        if ( plan != null )
                        {
                            String planXMLPath = plan.DBPath.Substring( plan.DBPath.LastIndexOf( '\\' ) + 1 ) + ".xml";
                            Logger.DBG.INFO( "Using as plan: " + plan.DBPath );
                            string request = getFileXmlString( planXMLPath, selectedItemPath, stamp.nrID, plan.DBPath );
                            Logger.DBG.INFO( " Writing to registry Request: " + request );

                            RegKey.SetValue( "Request", request );
                            RegKey.Close();

                        }
                        else
                        {
                            Logger.DBG.INFO( " File " + selectedItemPath + " is not in a backup plan " );
                        }
                    }
                    Logger.DBG.INFO( ( (TimeStamp) timestamps[0] ).backupPlan.BackupName + "0" );
                }
                catch ( Exception err )
                {
                    Logger.DBG.ERROR( "### in RestoreFile " + err.Message + err.StackTrace );
                }
            }
        }

        /// <summary>
        /// Looks up the folder's ID and deletion date in the plan database, then writes an rstd
        /// request under the backup key; any exception on the way is logged.
        /// </summary>
        private void RestoreFolder( BackupPlan plan )
        {
            try
            {
                SQLFolderInstance sql = new SQLFolderInstance();

                int id = sql.getFolderID( plan.DBPath, selectedItemPath );
                string deletionDate = sql.getDeletionDate( plan.DBPath, id );

                RegistryKey RegKey = Registry.CurrentUser.CreateSubKey( autoBackupRegistry, RegistryKeyPermissionCheck.ReadWriteSubTree );

                // Same naming as for backups: the last segment of DBPath plus .xml, so
                // C:\Data\Plan1 gives Plan1.xml.
                string planXMLName = plan.DBPath.Substring( plan.DBPath.LastIndexOf( '\\' ) + 1 ) + ".xml";
                string request = getFolderXmlString( planXMLName, selectedItemPath, id, plan.DBPath, deletionDate );
                Logger.DBG.INFO( " Writing to registry folder Request: " + request );

                RegKey.SetValue( "Request", request );
                RegKey.Close();
            }
            catch ( Exception err )
            {
                Logger.DBG.ERROR( "### in RestoreFolder " + err.Message + err.StackTrace );
            }
        }

        /// <summary>
        /// Produces &lt;?xml version="1.0"?&gt; followed by one empty rstd element with plan, path,
        /// dirid, manifest and deletiondate attributes in that order; manifest is the plan folder
        /// plus \manifest.db3, and XmlDocument escapes quotes and ampersands in the values.
        /// </summary>
        private string getFolderXmlString( string planPath, string folderPath, int id, string manifest, string deletionDate )
        {
            XmlDocument objxml = new XmlDocument();
            XmlNode xmldecnew = objxml.CreateXmlDeclaration( "1.0", null, null );
            objxml.AppendChild( xmldecnew );

            XmlNode mainNode = objxml.CreateElement( "rstd" );

            XmlAttribute newatt1 = objxml.CreateAttribute( "plan" );
            newatt1.Value = planPath;
            mainNode.Attributes.Append( newatt1 );

            newatt1 = objxml.CreateAttribute( "path" );
            newatt1.Value = folderPath;
            mainNode.Attributes.Append( newatt1 );

            newatt1 = objxml.CreateAttribute( "dirid" );
            newatt1.Value = id.ToString();
            mainNode.Attributes.Append( newatt1 );

            newatt1 = objxml.CreateAttribute( "manifest" );
            newatt1.Value = manifest + "\\manifest.db3";
            mainNode.Attributes.Append( newatt1 );

            newatt1 = objxml.CreateAttribute( "deletiondate" );
            newatt1.Value = deletionDate;
            mainNode.Attributes.Append( newatt1 );

            objxml.AppendChild( mainNode );
            return objxml.InnerXml;
        }

        /// <summary>
        /// Same shape as the folder request but with root rstf, fileid instead of dirid, and no
        /// deletiondate; folderPath here carries the selected file's path.
        /// </summary>
        private string getFileXmlString( string planPath, string folderPath, int id, string manifest )
        {
            XmlDocument objxml = new XmlDocument();
            XmlNode xmldecnew = objxml.CreateXmlDeclaration( "1.0", null, null );
            objxml.AppendChild( xmldecnew );

            XmlNode mainNode = objxml.CreateElement( "rstf" );

            XmlAttribute newatt1 = objxml.CreateAttribute( "plan" );
            newatt1.Value = planPath;
            mainNode.Attributes.Append( newatt1 );

            newatt1 = objxml.CreateAttribute( "path" );
            newatt1.Value = folderPath;
            mainNode.Attributes.Append( newatt1 );

            XmlAttribute newatt2 = objxml.CreateAttribute( "fileid" );
            newatt2.Value = id.ToString();
            mainNode.Attributes.Append( newatt2 );

            newatt1 = objxml.CreateAttribute( "manifest" );
            newatt1.Value = manifest + "\\manifest.db3";
            mainNode.Attributes.Append( newatt1 );

            objxml.AppendChild( mainNode );
            return objxml.InnerXml;
        }

        /// <summary>
        /// Request for plans with IsLanbetra false: root addb with only the plan file name and the
        /// folder path.
        /// </summary>
        private string getXmlString( string planPath, string folderPath )
        {
            XmlDocument objxml = new XmlDocument();
            XmlNode xmldecnew = objxml.CreateXmlDeclaration( "1.0", null, null );
            objxml.AppendChild( xmldecnew );

            XmlNode mainNode = objxml.CreateElement( "addb" );

            XmlAttribute newatt1 = objxml.CreateAttribute( "plan" );
            newatt1.Value = planPath;
            mainNode.Attributes.Append( newatt1 );

            XmlAttribute newatt2 = objxml.CreateAttribute( "path" );
            newatt2.Value = folderPath;
            mainNode.Attributes.Append( newatt2 );

            objxml.AppendChild( mainNode );
            return objxml.InnerXml;
        }

        /// <summary>
        /// Request for plans with IsLanbetra true: the same two attributes under root addp.
        /// </summary>
        private string getSetupLanbetraXmlString( string planPath, string folderPath )
        {
            XmlDocument objxml = new XmlDocument();
            XmlNode xmldecnew = objxml.CreateXmlDeclaration( "1.0", null, null );
            objxml.AppendChild( xmldecnew );

            XmlNode mainNode = objxml.CreateElement( "addp" );

            XmlAttribute newatt1 = objxml.CreateAttribute( "plan" );
            newatt1.Value = planPath;
            mainNode.Attributes.Append( newatt1 );

            XmlAttribute newatt2 = objxml.CreateAttribute( "path" );
            newatt2.Value = folderPath;
            mainNode.Attributes.Append( newatt2 );

            objxml.AppendChild( mainNode );
            return objxml.InnerXml;
        }

        #endregion


        #region Register-UnregisterServer
        /// <summary>
        /// Called when this class is registered for use as a DLL for COM.
        /// </summary>
        /// Inserts the GUID of this shell extension below the folder, all-files and
        /// folder-background context menu handler keys in HKEY_CLASSES_ROOT.
        /// 
        [ComRegisterFunction]
        static void RegisterServer( Type t )
        {
            // Creates each handler key if it is missing and adds the clsid subkey under the
            // folder, all-files and folder-background keys; the first failure skips the remaining
            // steps and is only written to the console.
            try
            {
                RegistryKey NewSubKey = Registry.ClassesRoot.CreateSubKey( contextKey );
                RegistryKey CreateKey = NewSubKey.CreateSubKey( clsid );
                CreateKey.Close();
                NewSubKey.Close();

                RegistryKey NewSubKeyFile = Registry.ClassesRoot.CreateSubKey( contextKeyFile );
                RegistryKey CreateKeyFile = NewSubKeyFile.CreateSubKey( clsid );
                CreateKeyFile.Close();
                NewSubKeyFile.Close();

                RegistryKey NewSubKeyFolder = Registry.ClassesRoot.CreateSubKey( ObvetoResources.FoldersBackgroundContextMenuKey );
                RegistryKey CreateKeyFolder = NewSubKeyFolder.CreateSubKey( clsid );
                CreateKeyFolder.Close();
                NewSubKeyFolder.Close();

            }
            catch ( Exception e )
            {
                Console.WriteLine( "Exception in RegisterServer: " + e );
            }
        }

        /// <summary>
        /// Called when this class is unregistered as a DLL for COM.
        /// </summary>
        /// Removes the GUID of this shell extension from the context menu handler keys.
        /// 
        [ComUnregisterFunction]
        static void UnregisterServer( Type t )
        {
            try
            {
                // CreateSubKey opens the parent key, creating it if absent. DeleteSubKey throws
                // when the clsid subkey is missing, which skips the keys after it.
                RegistryKey NewSubKey = Registry.ClassesRoot.CreateSubKey( contextKey );
                NewSubKey.DeleteSubKey( clsid );
                NewSubKey.Close();

                RegistryKey NewSubKeyFile = Registry.ClassesRoot.CreateSubKey( contextKeyFile );
                NewSubKeyFile.DeleteSubKey( clsid );
                NewSubKeyFile.Close();

                RegistryKey DeleteKeyFolder =
                    Registry.ClassesRoot.CreateSubKey( ObvetoResources.FoldersBackgroundContextMenuKey );
                DeleteKeyFolder.DeleteSubKey( clsid );
                DeleteKeyFolder.Close();
            }
            catch ( Exception e )
            {
                Console.WriteLine( "Exception in UnregisterServer: " + e );
            }
        }

        #endregion
    }

    #region Context Menu Defines

    // flags passed to IContextMenu.QueryContextMenu in uFlags
    enum ContextMenuQueryFlags : uint
    {
        /// <summary>
        /// Values of the shell's CMF flags; QueryContextMenu compares uFlags against exact
        /// combinations of these, not single bits.
        /// </summary>
        CMF_NORMAL = 0x00000000,
        CMF_DEFAULTONLY = 0x00000001,
        CMF_VERBSONLY = 0x00000002,
        CMF_EXPLORE = 0x00000004,
        CMF_NOVERBS = 0x00000008,
        CMF_CANRENAME = 0x00000010,
        CMF_NODEFAULT = 0x00000020,
        CMF_INCLUDESTATIC = 0x00000040,
        // (IE4) Used on the browser's context menu. It adds an additional
        // flag item (separator and item) if no verbs were added.
        CMF_ITEMMENU = 0x00000080,
        CMF_EXTENDEDVERBS = 0x00000100,
        /// <summary>
        /// The upper 16 bits are reserved for the view.
        /// </summary>
        CMF_RESERVED = 0xffff0000		// View specific
    }

    // flags used in CMINVOKECOMMANDINFO.fMask
    enum CmicFlags:uint
    {
        /// <summary>
        /// Only CMIC_MASK_ICON is used, when InvokeCommand sets fMask on the marshaled structure.
        /// </summary>
        CMIC_MASK_ICON = 0x00000010,
        CMIC_MASK_HOTKEY = 0x00000020,
        CMIC_MASK_FLAG_NO_UI = 0x00000400,
        CMIC_MASK_UNICODE = 0x00004000,
        CMIC_MASK_PTINVOKE = 0x20000000
    }

    enum ResultCodes : uint
    {
        /// <summary>
        /// The success HRESULT, returned by Initialize and by AddFolderToSync.
        /// </summary>
        S_OK = 0,
    }

    #endregion
}
