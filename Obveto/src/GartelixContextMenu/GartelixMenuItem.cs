/*
 * Holds one leaf entry of a native Win32 context menu: a text item, a separator or a bitmap item.
 * Callers set its text, image, type and enabled state. The owning GartelixPopupMenuItem then
 * assigns ID, ParentMenu and Position and calls Build, which inserts the entry into the parent's
 * HMENU. The parent must already be built, because ToHmenu returns its handle only after that.
 * OnClickEvent passes a click on to the Click subscribers.
 */
using System;
using Obveto.ContextMenuExt;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Obveto.GartelixContextMenu
{
    /// <summary>
    /// Leaf items carry no submenu. Build inserts exactly one native entry into the parent popup.
    /// </summary>
    public class GartelixMenuItem : AGartelixMenuItem
    {

        /// <summary>
        /// This is raised only through OnClickEvent.
        /// </summary>
        public event EventHandler Click = null;

        /// <summary>
        /// This InsertMenu flag makes the last argument a bitmap handle that is shown as the item's
        /// content.
        /// </summary>
        private const uint MF_BITMAP = 0x00000004;

        /// <summary>
        /// Items start enabled. Build maps false to a grayed, disabled state.
        /// </summary>
        private bool enabled = true;

        private string text;
        private object menuData;
        private IntPtr image;

        private GartelixPopupMenuItem parent;
        private MenuItemType type = MenuItemType.String;
        /// <summary>
        /// The parent popup sets this from AGartelixMenuItem.IDcounter before Build. It becomes the
        /// command identifier (wID) of the native item.
        /// </summary>
        private int id;
        /// <summary>
        /// The constructor sets this to false, and Build never reads it.
        /// </summary>
        private bool isRootMenu;
        /// <summary>
        /// This is a zero-based index within the parent popup, set by the parent in the order of
        /// its Items list.
        /// </summary>
        private uint position = 0;

        public GartelixMenuItem()
        {
            this.isRootMenu = false;
        }

        public override void Build()
        {

            // This becomes true only for an Image item with a non-zero bitmap. An Image item with
            // no bitmap falls through to InsertMenuItem with only cbSize set, so fMask is zero.
            bool makeBitmap = false;

            MENUITEMINFO itemInfo = new MENUITEMINFO();
            itemInfo.cbSize = MENUITEMINFO.sizeOf;

            if (this.type == MenuItemType.String)
            {
                // The mask tells InsertMenuItem which fields below to read. BITMAP shows hbmpItem
                // beside the text, and ID supplies wID.
                itemInfo.fMask = (uint)(MIIM.FTYPE | MIIM.ID | MIIM.BITMAP | MIIM.DATA | MIIM.STATE | MIIM.STRING);
                itemInfo.wID = (uint)this.ID;
                itemInfo.fType = (uint)MenuItemType.String;
                itemInfo.dwTypeData = this.Text;
                // The ternary binds after the bitwise OR, so a disabled item gets both GRAYED and
                // DISABLED.
                itemInfo.fState = (uint)(Enabled ? MF.ENABLED : MF.GRAYED | MF.DISABLED);
                itemInfo.hbmpItem = this.Image;
            }
            else if (this.Type == MenuItemType.Separator)
            {
                itemInfo.fMask = (uint)(MIIM.TYPE);
                itemInfo.fType = (uint)(MenuItemType.Separator);
            }
            else if (this.Type == MenuItemType.Image)
            {

                if (this.image != IntPtr.Zero)
                {
                    makeBitmap = true;
                }
            }

            if (makeBitmap)
            {
                // The item's ID is passed as its command identifier, and the image handle becomes
                // the item's whole content.
                User32.InsertMenu(ParentMenu.ToHmenu(), (int)position, MF_BITMAP | 0x00000400, (uint)ID, image);

                Logger.DBG.INFO("Built menu item (image thumb): " + text + " position: " + position + " ID: " + id + " last win32 error: " + Marshal.GetLastWin32Error()); 
            }
            else
            {
                // The third argument 1 means true for fByPosition, so position is read as an index
                // in the parent menu, not as a command ID.
                User32.InsertMenuItem(ParentMenu.ToHmenu(), position, 1, ref itemInfo);

                Logger.DBG.INFO("Built menu item: " + text + " position: " + position + " ID: " + id + " last win32 error: " + Marshal.GetLastWin32Error()); 
            }

        }


        /// <summary>
        /// Throws InvalidOperationException unless the immediate caller's declaring type is named
        /// exactly Obveto.GartelixContextMenu.GartelixContextMenu, compared case-sensitively.
        /// With no subscribers it does nothing.
        /// </summary>
        public void OnClickEvent()
        {
            // Frame 1 is the immediate caller, because frame 0 is this method. Only that caller's
            // declaring type decides whether Click is raised.
            StackFrame CallStack = new StackFrame(1, true);
            if (string.Compare(CallStack.GetMethod().DeclaringType.ToString(), "Obveto.GartelixContextMenu.GartelixContextMenu", false) == 0)
            {
                if (Click != null)
                    Click(this, EventArgs.Empty);
            }
            else
            {
                 Logger.DBG.ERROR("### GartelixMenuItem.OnClickEvent() : This method can only be called from the GartelixContextMenu class."); 
                throw (new InvalidOperationException("This method can only be called from the GartelixContextMenu class."));
            }
        }

        #region Public Properties
        public override string Text
        {
            get { return this.text; }
            set { text = value; }
        }

        public override object MenuData
        {
            get { return this.menuData; }
            set { this.menuData = value; }
        }

        /// <summary>
        /// This is an HBITMAP handle. String items use it as hbmpItem next to the text, and Image
        /// items use it as their only content.
        /// </summary>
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

        public override GartelixPopupMenuItem ParentMenu
        {
            get { return this.parent; }
            set { this.parent = value; }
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

        public override bool IsRootMenu
        {
            get { return this.isRootMenu; }
            set { this.isRootMenu = value; }
        }

        public override MenuItemType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Build uses this as the by-position insertion index in ParentMenu's HMENU.
        /// </summary>
        public override uint Position
        {
            get { return this.position; }
            set { this.position = value; }
        }
        #endregion

    }
}
