/*
 * Holds a submenu node in a tree of menu items and builds it into native Win32 popup menus. The
 * root constructor takes an existing HMENU, an insertion position and a first command ID. It
 * resets the shared ID counter and gives that HMENU the check-or-bitmap style. Build creates this
 * node's own popup HMENU and inserts an item that opens it into its parent. It then numbers and
 * builds each child in Items order, which recurses through nested popups. A node's handle exists
 * only after its Build, so parents must be built before children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obveto.ContextMenuExt;
using System.Drawing;

namespace Obveto.GartelixContextMenu
{
    public class GartelixPopupMenuItem : AGartelixMenuItem
    {
        private GartelixPopupMenuItem parent;
        private List<AGartelixMenuItem> items;
        private bool enabled = true;
        private MenuItemType type = MenuItemType.String;
        private string text;
        private object menuData;
        private IntPtr image;
        private int id;
        private bool isRootMenu;
        private uint position = 0;

        /// <summary>
        /// This is set only by the root constructor. Non-root popups insert into
        /// ParentMenu.ToHmenu() instead.
        /// </summary>
        private IntPtr parentHMenu;
        /// <summary>
        /// This stays zero until Build creates the popup, so ToHmenu returns zero before then.
        /// </summary>
        private IntPtr thisHMenu;
        private int cmdID;

        public GartelixPopupMenuItem(IntPtr parentMenu, uint pos, int firstCmdId)
        {
            this.items = new List<AGartelixMenuItem>();
            image = IntPtr.Zero;
            this.parentHMenu = parentMenu;
            this.cmdID = firstCmdId;
            // The root takes firstCmdId as its own ID, and IDcounter starts at the same value.
            // With firstCmdId 100, the root's ID is 100 and its first built child also receives
            // 100.
            this.id = cmdID;
            this.position = pos;
            this.isRootMenu = true;
            // IDcounter is static and shared by every item, so constructing another root restarts
            // numbering for all items.
            AGartelixMenuItem.IDcounter = cmdID;
            MenuInfoHandle(parentHMenu);
        }

        /// <summary>
        /// This is for nested popups. parentHMenu stays zero, so Build relies on ParentMenu being
        /// set first.
        /// </summary>
        public GartelixPopupMenuItem()
        {
            this.items = new List<AGartelixMenuItem>();
            this.isRootMenu = false;
        }

        #region Public Properties
        public override GartelixPopupMenuItem ParentMenu
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        public List<AGartelixMenuItem> Items
        {
            get { return this.items; }
            set { this.items = value; }
        }

        public override string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        public override object MenuData
        {
            get { return this.menuData; }
            set { this.menuData = value; }
        }

        public override IntPtr Image
        {
            get
            {
                return this.image;
            }
            set
            {
                this.image = value;
            }
        }

        public override int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public override bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public override MenuItemType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
        public override bool IsRootMenu
        {
            get { return this.isRootMenu; }
            set { this.isRootMenu = value; }
        }

        public override uint Position
        {
            get { return this.position; }
            set { this.position = value; }
        }
        #endregion

        public IntPtr ToHmenu()
        {
            return thisHMenu;
        }

        private void MenuInfoHandle(IntPtr hMenu) 
        {
            MENUINFO mi = new MENUINFO();
            mi.cbSize = (UInt32)Marshal.SizeOf(typeof(MENUINFO));
            mi.fMask = (uint)MIM.STYLE;
            // MNS_CHECKORBMP reserves one shared column for either a check mark or a bitmap, so
            // item bitmaps line up with check marks.
            mi.dwStyle = (uint)MNS.CHECKORBMP;
            User32.SetMenuInfo(hMenu, ref mi);

                Logger.DBG.INFO("Set menu info for hmenu: " + hMenu + " last win32 error: " + Marshal.GetLastWin32Error()); 
            
        }

        public override void Build() 
        {

            MENUITEMINFO mii = new MENUITEMINFO();
            
            // Each Build call creates a new popup handle, and this handle replaces the one before
            // it.
            thisHMenu = User32.CreatePopupMenu();

            mii.cbSize = MENUITEMINFO.sizeOf;
            // MIIM.ID is absent from this mask, so this popup's own ID is not given to the native
            // item.
            mii.fMask = (uint)(MIIM.FTYPE | MIIM.BITMAP | MIIM.DATA | MIIM.STRING | MIIM.SUBMENU | MIIM.STATE);
			// Setting hSubMenu makes the inserted item open this popup rather than send a command.
			mii.hSubMenu = thisHMenu;
            mii.fType = (uint)MenuItemType.String;
			mii.dwTypeData = this.Text;
            mii.fState = (uint)(Enabled ? MF.ENABLED : MF.GRAYED | MF.DISABLED);
			mii.hbmpItem = Image;


            MenuInfoHandle(thisHMenu);


            // The third argument 1 makes position an index. A root popup inserts into the handle
            // it was given, and any other popup inserts into its parent's popup.
            User32.InsertMenuItem( isRootMenu ? parentHMenu : ParentMenu.ToHmenu(), position, 1, ref mii);

            Logger.DBG.INFO("Built popup menu item: " + text + " hmenu: " + thisHMenu + " position: " + position + " ID: " + id + " last win32 error: " + Marshal.GetLastWin32Error()); 

            // Positions restart at 0 in each popup, while IDs keep counting across the whole tree.
            uint menuCount = 0;

            foreach (AGartelixMenuItem item in this.Items)
            {
                // IDs are handed out depth-first. With the counter at 100, a child popup gets 100
                // and its two children get 101 and 102 during its Build. The next sibling then
                // gets 103.
                item.ID = AGartelixMenuItem.IDcounter++;
                // This is assigned before item.Build(), because the child's Build calls
                // ParentMenu.ToHmenu() and needs this node's handle.
                item.ParentMenu = this;
                item.Position = menuCount++;
                item.Build();
            }
        }
    }
}
