using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

namespace Galvilix.Utility
{
    /// <summary>
    /// Provides a mechanism to manage and handle easier lists.
    /// </summary>
    public class ExtendedPanel : Panel
    {
        #region Members
        private CustomSortedList<IExtendedPanelKey, IParentUserControl> mItems; // Holds the items for the ExtendedPanel
        private bool userControlSelection;                                      // Defines if the selection for the items is made trough the Select() method or UserControl set background color

        private bool userControlHovering;                                       // Defines if the hovering status for the items is made trough the Hover() method or UserControl set background color
        private Dictionary<IParentUserControl, bool> nodeStates = new Dictionary<IParentUserControl, bool>(); // Indicates that the items gets expanded or collapsed and keeps trakc of that action
        private bool isInitialized;                                             // Defines if the ExtendedPanel has been initialized or not
        private int indentSize = 30;                                            // The indentation size for the child items, in pixels

        private KeyValuePair<IExtendedPanelKey, ICustomUserControl> selectedItem;
        private Color parentSelectedColor;
        private Color childSelectedColor;

        private Color parentItemHoverColor;
        private Color childItemHoverColor;
        private Color mItemOldColor;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the user selects another item.
        /// </summary>
        public event SelectionChangeEventHandler SelectedItemChanged;
        /// <summary>
        /// Occurs when the user double clicks.
        /// </summary>
        public event DoubleClickEventHandler ItemDoubleClick;
        /// <summary>
        /// Occurs when the user single clicks.
        /// </summary>
        public event SingleClickEventHandler ItemClick;
        /// <summary>
        /// Represents the event handler that can be triged for getting a notification when an item has been collapsed from the ExtendedPanel.
        /// </summary>
        public event ItemStateChangeEventHandler ItemCollapsed;
        /// <summary>
        /// Represents the event handler that can be triged for getting a notification when an item has been expanded from the ExtendedPanel.
        /// </summary>
        public event ItemStateChangeEventHandler ItemExpanded;
        #endregion

        #region Properties
        private Dictionary<IParentUserControl, bool> NodeStates { get { return nodeStates; } }
        private CustomSortedList<IExtendedPanelKey, IParentUserControl> Items { get { return mItems; } }
        /// <summary>
        /// A property that returns the number of parent items the ExtendedPanel control contains.
        /// </summary>
        public int ParentItemsCount
        {
            get
            {
                // Before InitPanel the list is null, and the count reads 0 instead of throwing.
                if (mItems != null)
                    return mItems.Count;
                return 0;
            }
        }
        /// <summary>
        /// Gets or sets the indentation size in pixels for the child items.
        /// </summary>
        public int IndentSize { get { return indentSize; } set { indentSize = value; } }
        /// <summary>
        /// Gets or sets whether the item selection is made trough the Select() method or UserControl set background color.
        /// </summary>
        public bool UserControlSelection { get { return userControlSelection; } set { userControlSelection = value; } }
        /// <summary>
        /// Gets or sets whether the item hovering status is made trough the Hover() and Leave() methods or UserControl set background color.
        /// </summary>
        public bool UserControlHovering { get { return userControlHovering; } set { userControlHovering = value; } }
        /// <summary>
        /// Gets whether the control has been initialize or not.
        /// </summary>
        public bool IsInitialized { get { return isInitialized; } }
        /// <summary>
        /// Gets the currently selected item.
        /// </summary>
        public KeyValuePair<IExtendedPanelKey, ICustomUserControl> SelectedItem { get { return selectedItem; } }
        /// <summary>
        /// Gets or sets the color used for selecting the parent items.
        /// </summary>
        public Color ParentSelectedColor { get { return parentSelectedColor; } set { parentSelectedColor = value; } }
        /// <summary>
        /// Gets or sets the color used for selecting the child items.
        /// </summary>
        public Color ChildSelectedColor { get { return childSelectedColor; } set { childSelectedColor = value; } }
        /// <summary>
        /// Gets or sets the color used for hovering the parent items.
        /// </summary>
        public Color ParentItemHoverColor { get { return parentItemHoverColor; } set { parentItemHoverColor = value; } }
        /// <summary>
        /// Gets or sets the color used for hovering the child items.
        /// </summary>
        public Color ChildItemHoverColor { get { return childItemHoverColor; } set { childItemHoverColor = value; } }
        #endregion

        #region Panel Methods
        /// <summary>
        /// Create an instance of ExtendedPanel.
        /// </summary>
        public ExtendedPanel()
        {
            // Enable double buffering
            InitializeComponent();
            // Custom painting with double buffering reduces flicker while many child controls are
            // moved during expand, collapse and scroll.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Prepares the control for the first use.
        /// </summary>
        /// <param name="comparer">IComparer that specifies the comparer to use or null to use the default comparer.</param>
        public void InitPanel(IComparer comparer)
        {
            // Reinitialising drops all controls and replaces the list, so earlier items and their
            // event handlers are no longer tracked.
            this.Controls.Clear();

            mItems = new CustomSortedList<IExtendedPanelKey, IParentUserControl>(comparer);

            mItems.ItemAdded += new EventHandler<ItemOperationEventArgs>(this.ItemAdded);
            mItems.ItemRemoved += new EventHandler<ItemOperationEventArgs>(this.ItemRemoved);
            
            // Clear the node states stored
            nodeStates.Clear();
            // Clear is followed by a fresh dictionary, so any reference to the old one, such as
            // NodeStates, is left stale.
            nodeStates = new Dictionary<IParentUserControl, bool>();
            
            this.DoubleBuffered = true;
            this.Focus();
            this.Enabled = true;
            
            // Clear the selected control
            selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);

            // The flag is set last, so the Add and Remove methods reject calls until the list and
            // state exist.
            isInitialized = true;
            
            this.Refresh();
        }

        /// <summary>
        /// Gets the key of a provided ICustomUserControl.
        /// </summary>
        /// <param name="ctrl">The ICustomUserControl for which you want to retrieve its key.</param>
        /// <returns></returns>
        public IExtendedPanelKey GetKeyForValue(ICustomUserControl ctrl)
        {
            // A control implementing both interfaces is treated as a parent. A control in neither
            // group gives null.
            if (ctrl as IParentUserControl != null)
            {
                int index = mItems.IndexOfValue(ctrl as IParentUserControl);
                return mItems.GetKey(index);
            }
            else if (ctrl as IChildUserControl != null)
            {
                int index = ((ctrl as IChildUserControl).ParentUserControl).Items.IndexOfValue(ctrl as IChildUserControl);
                return ((ctrl as IChildUserControl).ParentUserControl).Items.GetKey(index);
            }
            return null;
        }

        /// <summary>
        /// Gets the desired item from the items hold by the ExtendedPanel.
        /// </summary>
        /// <param name="index">The 0-based index of the requested entry.</param>
        /// <returns></returns>
        public KeyValuePair<IExtendedPanelKey, IParentUserControl> GetItem(int index)
        {
            // Out-of-range indexes, including -1 from a failed key lookup, give a pair of nulls
            // instead of throwing. GetPreviousItem and GetNextItem rely on this at the ends of the
            // list.
            if (index >= 0 && index < mItems.Count)
                return new KeyValuePair<IExtendedPanelKey, IParentUserControl>(mItems.GetKey(index), mItems.GetByIndex(index)); ;
            return new KeyValuePair<IExtendedPanelKey, IParentUserControl>(null, null);
        }

        /// <summary>
        /// Gets the value with the specified key from the items held by the ExtendedPanel.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <returns></returns>
        public IParentUserControl GetValueForKey(IExtendedPanelKey key)
        {
            // An unknown key yields index -1. What GetByIndex does with -1 depends on
            // CustomSortedList.
            int index = mItems.IndexOfKey(key);
            return mItems.GetByIndex(index);
        }
        /// <summary>
        /// Gets the 0-based index of the entry in the items list with the specified key.
        /// </summary>
        /// <param name="key">The key of the entry to locate.</param>
        /// <returns></returns>
        public int IndexOfKey(IExtendedPanelKey key)
        {
            return mItems.IndexOfKey(key);
        }

        /// <summary>
        /// Gets a value with the key of the previous item to the currently selected item.
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<IExtendedPanelKey, IParentUserControl> GetPreviousItem()
        {
            // When the selection is a child or empty, its key is not a parent key. This then
            // depends on IndexOfKey giving -1, which yields the first parent from GetNextItem and
            // a null pair from GetPreviousItem.
            int index = IndexOfKey(selectedItem.Key);
            return GetItem(index - 1);
        }
        /// <summary>
        /// Gets a value with the key of the next item to the currently selected item.
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<IExtendedPanelKey, IParentUserControl> GetNextItem()
        {
            int index = IndexOfKey(selectedItem.Key);
            return GetItem(index + 1);
        }

        /// <summary>
        /// Collapses all the items from the specified parent.
        /// </summary>
        /// <param name="ctrl">The specified parent item.</param>
        public void Collapse(IParentUserControl ctrl)
        {
            try
            {
                // Indexing nodeStates throws KeyNotFoundException when the control was never added
                // through AddItem. The catch rethrows it unchanged, so callers see that exception.
                if (nodeStates[ctrl])
                {
                    int itemHeight = 0;
                    UserControl UserCtrl;
                    for (int i = 0; i < ctrl.Items.Count; i++)
                    {
                        UserCtrl = (ctrl.Items.GetByIndex(i) as UserControl);
                        UserCtrl.Visible = false;
                        // Heights are summed for every child, not just visible ones, so the total
                        // is the space the expanded block took. Collapsing a parent with children
                        // of 20 and 30 px moves everything below it up by 50.
                        itemHeight += UserCtrl.Height;
                    }
                    int index = Items.IndexOfValue(ctrl);
                    for (int i = index + 1; i < Items.Count; i++)
                    {
                        UserControl UserCtrl1 = (Items.GetByIndex(i) as UserControl);
                        // Children of later parents move too, even when hidden, so every child
                        // keeps its offset relative to its own parent.
                        UserCtrl1.Top -= itemHeight;
                        // A later entry must implement IParentUserControl and be a UserControl, or
                        // this dereference fails. AddItem rejects non-UserControls but does not
                        // check this cast.
                        IParentUserControl itemToExpand = UserCtrl1 as IParentUserControl;
                        for (int j = 0; j < itemToExpand.Items.Count; j++)
                        {
                            UserControl UserCtrl2 = (itemToExpand.Items.GetByIndex(j) as UserControl);
                            UserCtrl2.Top -= itemHeight;
                        }
                    }
                    // The state flips only after the layout shift. If a cast fails partway
                    // through, the state still reads expanded.
                    nodeStates[ctrl] = false;

                    if (ItemCollapsed != null)
                        ItemCollapsed(ctrl, new ItemStateChangedEventArgs(index));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Expands all the items from the specified parent.
        /// </summary>
        /// <param name="ctrl">The specified parent item.</param>
        public void Expand(IParentUserControl ctrl)
        {
            try
            {
                // Collapse and Expand both do nothing when the node is already in the target
                // state. Repeated calls therefore never shift the layout twice.
                if (!nodeStates[ctrl])
                {
                    int itemHeight = 0;
                    UserControl UserCtrl;
                    for (int i = 0; i < ctrl.Items.Count; i++)
                    {
                        UserCtrl = (ctrl.Items.GetByIndex(i) as UserControl);
                        itemHeight += UserCtrl.Height;
                        UserCtrl.Visible = true;
                    }

                    int index = Items.IndexOfValue(ctrl);
                    for (int i = index + 1; i < Items.Count; i++)
                    {
                        UserControl UserCtrl1 = (Items.GetByIndex(i) as UserControl);
                        UserCtrl1.Top += itemHeight;
                        IParentUserControl itemToExpand = UserCtrl1 as IParentUserControl;
                        for (int j = 0; j < itemToExpand.Items.Count; j++)
                        {
                            UserControl UserCtrl2 = (itemToExpand.Items.GetByIndex(j) as UserControl);
                            UserCtrl2.Top += itemHeight;
                        }
                    }

                    nodeStates[ctrl] = true;

                    if (ItemExpanded != null)
                        ItemExpanded(ctrl, new ItemStateChangedEventArgs(index));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Gets whether the specified parent item is expanded or collapsed.
        /// </summary>
        /// <param name="ctrl">The specified parent item.</param>
        /// <returns></returns>
        public bool? IsExpanded(IParentUserControl ctrl)
        {
            // Null means the control was never added as a parent. That is why callers compare with
            // == true rather than using .Value.
            if (nodeStates.ContainsKey(ctrl))
                return nodeStates[ctrl];
            return null;
        }

        /// <summary>
        /// Selects a parent item in the ExtendedPanel.
        /// </summary>
        /// <param name="itemToSelect">The parent item that needs to be selected.</param>
        public void SelectParentItem(KeyValuePair<IExtendedPanelKey, IParentUserControl> itemToSelect)
        {
            if (itemToSelect.Value != null && itemToSelect.Key != null)
            {
                KeyValuePair<IExtendedPanelKey, ICustomUserControl> ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);
                if (selectedItem.Value != null)
                {
                    // Remove the previously selection
                    if (UserControlSelection)
                        selectedItem.Value.RemoveSelection();
                    else
                        (selectedItem.Value as UserControl).BackColor = mItemOldColor;
                    ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                }

                // Set the selection for the new control
                mItemOldColor = (itemToSelect.Value as UserControl).BackColor;
                selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(itemToSelect.Key, (ICustomUserControl)itemToSelect.Value);
                if (UserControlSelection)
                    itemToSelect.Value.SetSelection();
                else
                    (itemToSelect.Value as UserControl).BackColor = parentSelectedColor;

                // Make sure the newly selected parent item is the top visible item
                int relTop = 0;
                // The code turns Top, which is relative to the client area, into an offset within
                // the scrolled content before resetting the scroll. A negative Top means the item
                // is above the view, so the scroll value is reduced by its size. Otherwise the two
                // are added.
                if ((itemToSelect.Value as Control).Top < 0)
                    relTop = Math.Abs( Math.Abs((itemToSelect.Value as Control).Top) - VerticalScroll.Value );
                else
                    relTop = Math.Abs( Math.Abs((itemToSelect.Value as Control).Top) + VerticalScroll.Value );

                // Autoscrolling uses offset in pixels, so we need to scroll intot the view
                this.AutoScrollPosition = new Point(0, 0); 
                (itemToSelect.Value as Control).AutoScrollOffset = new Point(0, -relTop);
                // ScrollControlIntoView uses the control's AutoScrollOffset set just above. That
                // is what brings the parent to the top rather than just making it visible.
                this.ScrollControlIntoView( (itemToSelect.Value as Control) );
                
                // Invoke the selection changed event handlers
                if (SelectedItemChanged != null)
                    SelectedItemChanged(itemToSelect.Value, new SelectedItemChangedEventArgs(ctrlToReturn.Key, ctrlToReturn.Value));
            }
        }
        #endregion

        #region Item List Manipulation Methods
        /// <summary>
        /// This handles removal for both levels: the sender is the removed control itself. A parent
        /// is treated as one block and a child as a row within its parent.
        /// </summary>
        private void ItemRemoved(object sender, ItemOperationEventArgs e)
        {
            try
            {
                UserControl ctrlToRemove = sender as UserControl;
                IParentUserControl parent = sender as IParentUserControl;

                // The control is taken off the panel before the repositioning, so the loops below
                // never touch it.
                this.Controls.Remove(ctrlToRemove);
                if (parent != null)
                {
                    // Only the parent's own height is subtracted. RemoveItem removes all children
                    // first, and each child removal already closed its own gap when the parent was
                    // expanded.
                    int ctrlHeight = ctrlToRemove.Height;

                    // If the removed item is the selected one set selection to nothing
                    if (ctrlToRemove.Equals(selectedItem.Value))
                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);

                    // Resize all the proceding parent items
                    for (int i = e.Position + 1; i < Items.Count; i++)
                    {
                        UserControl ctrlToProceed = Items.GetByIndex(i) as UserControl;
                        ctrlToProceed.Top -= ctrlHeight;
                        IParentUserControl itemToProceed = ctrlToProceed as IParentUserControl;
                        // Resize all of their respectable proceding child items
                        for (int j = 0; j < itemToProceed.Items.Count; j++)
                        {
                            UserControl childCtrl = itemToProceed.Items.GetByIndex(j) as UserControl;
                            childCtrl.Top -= ctrlHeight;
                        }
                    }

                    // Remove the changed control from the node status list
                    nodeStates.Remove(ctrlToRemove as IParentUserControl);
                }
                else if (ctrlToRemove != null)
                {
                    int childHeight = ctrlToRemove.Height;

                    // If the removed item is the selected one set selection to nothing
                    if (ctrlToRemove.Equals(selectedItem.Value))
                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);

                    // Resize all the proceding child items
                    for (int i = e.Position + 1; i < e.Parent.Items.Count; i++)
                    {
                        UserControl ctrlToProceed = e.Parent.Items.GetByIndex(i) as UserControl;
                        ctrlToProceed.Top -= childHeight;
                    }

                    // Resize all the proceding parent items if the parent of the deleted item is expanded
                    if (IsExpanded((sender as IChildUserControl).ParentUserControl) == true)
                    {
                        int posItem = Items.IndexOfValue(e.Parent);
                        for (int i = posItem + 1; i < Items.Count; i++)
                        {

                            UserControl ctrlToProceed = Items.GetByIndex(i) as UserControl;
                            ctrlToProceed.Top -= childHeight;
                            // Also reacalculate the top property of the children after it, recursivly
                            IParentUserControl itemToProceed = ctrlToProceed as IParentUserControl;
                            for (int j = 0; j < itemToProceed.Items.Count; j++)
                            {
                                UserControl childCtrl = itemToProceed.Items.GetByIndex(j) as UserControl;
                                childCtrl.Top -= childHeight;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Removes an item from the ExtendedPanel, items list.
        /// </summary>
        /// <param name="key">The defined item key.</param>
        public void RemoveItem(IExtendedPanelKey key)
        {
            if (IsInitialized)
            {
                try
                {
                    // If there are any childUserControls, remove them
                    if (Items[key] != null)
                    {
                        IParentUserControl itemToDelete = Items[key];
                        // Children are removed one at a time, always the first key, because each
                        // removal shrinks the list and fires ItemRemoved. The layout is corrected
                        // per child before the parent goes.
                        while (itemToDelete.Items.Count > 0)
                        {
                            IExtendedPanelKey subItem = itemToDelete.Items.GetKey(0);
                            RemoveSubItem(subItem, key);
                        }
                    }
                    mItems.Remove(key);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
                throw new InvalidOperationException("The component has not been initialized. Call the InitPanel() method before using the component.");
        }
        /// <summary>
        /// Removes a child item from the specified parent in the ExtendedPanel items list.
        /// </summary>
        /// <param name="key">The defined item key.</param>
        /// <param name="parentKey">The parent key from which to remove the specified item.</param>
        public void RemoveSubItem(IExtendedPanelKey key, IExtendedPanelKey parentKey)
        {
            if (IsInitialized)
            {
            try
                {

                    // A missing parent or child key is ignored silently, so removing an unknown
                    // child does nothing.
                    if (Items[parentKey] != null && Items[parentKey].Items[key] != null)
                        Items[parentKey].Items.Remove(key);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
                throw new InvalidOperationException("The component has not been initialized. Call the InitPanel() method before using the component.");
        }

        private void ItemAdded(object sender, ItemOperationEventArgs e)
        {
            try
            {
                //We can have parent panel or child panels being added
                IParentUserControl parent = sender as IParentUserControl;
                UserControl ctrlToAdd = sender as UserControl;

                // Determinate whether the control is a parent or child one
                if (parent != null)
                {
                    // Make sure the control get the panel width
                    ctrlToAdd.Width = this.ClientSize.Width;
                    ctrlToAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                    // Measure the height of the added control
                    int itemHeight = 0;
                    for (int i = 0; i < e.Position; i++)
                    {
                        UserControl ctrlInList = Items.GetByIndex(i) as UserControl;
                        itemHeight += ctrlInList.Height;

                        if (IsExpanded(Items.GetByIndex(i)) == true)
                        {
                            for (int j = 0; j < Items.GetByIndex(i).Items.Count; j++)
                            {
                                UserControl subCtrl = Items.GetByIndex(i).Items.GetByIndex(j) as UserControl;
                                itemHeight += subCtrl.Height;
                            }
                        }
                    }

                    // Position the control in the new location, reagarding the scrollbar offset
                    ctrlToAdd.Top = itemHeight - this.VerticalScroll.Value;

                    // Adjust the resting parent items and their respctive children
                    for (int i = e.Position + 1; i < Items.Count; i++)
                    {
                        (Items.GetByIndex(i) as UserControl).Top += ctrlToAdd.Height;

                        for (int j = 0; j < Items.GetByIndex(i).Items.Count; j++)
                        {
                            UserControl childCtrl = Items.GetByIndex(i).Items.GetByIndex(j) as UserControl;
                            childCtrl.Top += ctrlToAdd.Height;
                        }
                    }
                }
                else if (ctrlToAdd != null)
                {
                    // Make sure the control get the panel width
                    ctrlToAdd.Width = this.ClientSize.Width - indentSize;
                    ctrlToAdd.Left = indentSize;
                    ctrlToAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                    // Position the control at the position of the parent + what it contains
                    int parentTop = (e.Parent as UserControl).Top;

                    int ctrlTop = 0;
                    // The parent's Top already includes the scroll offset, so unlike the parent
                    // case no scroll correction is applied here.
                    ctrlTop += ( parentTop + (e.Parent as UserControl).Height);

                    // Detect where to place the new child control
                    for (int i = 0; i < e.Position; i++)
                    {
                        UserControl ctrlInList = e.Parent.Items.GetByIndex(i) as UserControl;
                        ctrlTop += ctrlInList.Height;
                    }

                    ctrlToAdd.Top = ctrlTop;

                    // Adjust the resting child items after the inserted position
                    for (int i = e.Position + 1; i < e.Parent.Items.Count; i++)
                    {
                        UserControl childCtrl = e.Parent.Items.GetByIndex(i) as UserControl;
                        childCtrl.Top += ctrlToAdd.Height;
                    }

                    // Adjust the rest of the parent items only if the panel is expanded
                    IChildUserControl child = sender as IChildUserControl;
                    // Later parents move only when the new child actually takes up space. Under a
                    // collapsed parent the child is hidden, and shifting the rest would leave a
                    // gap.
                    if (IsExpanded(child.ParentUserControl) == true)
                    {
                        int posItem = Items.IndexOfValue(e.Parent);
                        for (int i = posItem + 1; i < Items.Count; i++)
                        {
                            UserControl ctrlToProceed = Items.GetByIndex(i) as UserControl;
                            ctrlToProceed.Top += ctrlToAdd.Height;
                            IParentUserControl itemToProceed = ctrlToProceed as IParentUserControl;

                            // Adjust all of their children
                            for (int j = 0; j < itemToProceed.Items.Count; j++)
                            {
                                UserControl childCtrl = itemToProceed.Items.GetByIndex(j) as UserControl;
                                childCtrl.Top += ctrlToAdd.Height;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Adds a new item to the ExtendedPanel.
        /// Please note that you must handle InitPanel() method before using AddItem().
        /// </summary>
        /// <param name="key">The defined item key.</param>
        /// <param name="ctrlToAdd">The parent control to be added in the ExtendedPanel.</param>
        /// <returns></returns>
        public bool AddItem(IExtendedPanelKey key, IParentUserControl ctrlToAdd)
        {
            if (IsInitialized)
            {
                UserControl UserCtrlToAdd = ctrlToAdd as UserControl;
                if (UserCtrlToAdd != null)
                {
                    try
                    {
                        // Verify whether the list allready contains the specified key
                        if (mItems.IndexOfKey(key) != -1)
                            return false;

                        #region Item Registration - Static Items
                        // Register the the item in the item collection
                        mItems.Add(key, ctrlToAdd);

                        // Register the item events
                        UserCtrlToAdd.Click += new EventHandler(this.UserControlSelect);
                        UserCtrlToAdd.DoubleClick += new EventHandler(this.ControlDoubleClick);
                        SubscribeForEvents(UserCtrlToAdd);

                        // Keep track of the node state
                        nodeStates.Add(ctrlToAdd, true);

                        // Add the control to the Panel
                        this.Controls.Add(ctrlToAdd as UserControl);
                        
                        // Resize the control to fit the ExtendedPanel
                        if (VScroll == true)
                            (ctrlToAdd as UserControl).Width = ClientSize.Width;
                        #endregion

                        #region Item Registration - Dynamic Items
                        // The parent's own child list is hooked to the same handlers. Adding or
                        // removing children directly through parent.Items therefore also keeps the
                        // layout in step.
                        if (ctrlToAdd.Items != null)
                        {
                            ctrlToAdd.Items.ItemAdded += new EventHandler<ItemOperationEventArgs>(this.ItemAdded);
                            ctrlToAdd.Items.ItemRemoved += new EventHandler<ItemOperationEventArgs>(this.ItemRemoved);
                        }
                        #endregion

                        return true;
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ExtendedPanel - AddItem: " + e.Message);

                        return false;
                    }
                }
                else
                {
                    throw new ArgumentException("The parameter does not inherit System.Windows.Forms.UserControl.");
                }
            }
            else
                throw new InvalidOperationException("The component has not been initialized. Call the InitPanel() method before using the component.");
        }

        /// <summary>
        /// Adds a new child item to the specified parent in the ExtendedPanel.
        /// Please note that you must handle InitPanel() method before using AddSubItem().
        /// </summary>
        /// <param name="key">The defined item key.</param>
        /// <param name="ctrlToAdd">The child control to be added in the ExtendedPanel.</param>
        /// <param name="parent">The parent pass for the child control.</param>
        /// <returns></returns>
        public bool AddSubItem(IExtendedPanelKey key, IChildUserControl ctrlToAdd, IParentUserControl parent)
        {
            if (IsInitialized)
            {
                UserControl UserCtrlToAdd = ctrlToAdd as UserControl;
                if (UserCtrlToAdd != null)
                {
                    if (parent != null)
                    {
                            UserControl parentToAdd = parent as UserControl;
                            if (parentToAdd != null)
                            {
                                try
                                {
                                    // ParentUserControl must be set before Items.Add, because the
                                    // ItemAdded handler reads child.ParentUserControl during the
                                    // add.
                                    ctrlToAdd.ParentUserControl = parent;
                                    parent.Items.Add(key, ctrlToAdd);

                                    // Register the item events
                                    UserCtrlToAdd.Click += new EventHandler(this.UserControlSelect);
                                    SubscribeForEvents(UserCtrlToAdd);

                                    // Visibility follows the parent's current state, so a child
                                    // added under a collapsed parent stays hidden until Expand.
                                    if (IsExpanded(parent) == true)
                                        UserCtrlToAdd.Visible = true;
                                    else
                                        UserCtrlToAdd.Visible = false;
                                    this.Controls.Add(ctrlToAdd as UserControl);

                                    return true;
                                }
                                catch (Exception e)
                                {
                                    DBG.ERROR(e.Message);
                                    return false;
                                }
                            }
                            else
                            {
                                throw new ArgumentException("The parameter does not inherit System.Windows.Forms.UserControl.");
                            }
                    }
                    
                }
                else
                {
                    throw new ArgumentException("The parameter does not inherit System.Windows.Forms.UserControl.");
                }
            }
            else
                throw new InvalidOperationException("The component has not been initialized. Call the InitPanel() method before using the component.");

            // This is reached only when parent is null. Every other path returns or throws
            // earlier.
            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handlers are attached recursively to every nested control, because clicks and mouse
        /// moves on inner controls do not bubble up to the item in Windows Forms. Controls added to
        /// an item later are not subscribed.
        /// </summary>
        private void SubscribeForEvents(Control ctrl)
        {
            foreach (Control item in ctrl.Controls)
            {
                //We do the registration in case we want to register the base controls, not the custom pnaels
                item.Click += new EventHandler(this.UserControlSelect);
                item.DoubleClick += new EventHandler(this.ControlDoubleClick);

                item.MouseEnter += new EventHandler(this.MouseEnterOnControl);
                item.MouseLeave += new EventHandler(this.MouseLeaveOnControl);
                
                if (item.HasChildren == true)
                    SubscribeForEvents(item);
            }
        }

        /// <summary>
        /// Any inner control resolves to its item, so hover colours the whole row. A single shared
        /// beforeHoverColor assumes only one item is hovered at a time.
        /// </summary>
        private void MouseEnterOnControl(object sender, EventArgs e)
        {
            UserControl ctrl = GetTopUserControl(sender as Control) as UserControl;
            ICustomUserControl panelRef = ctrl as ICustomUserControl;
            if (userControlHovering == false)
            {
                IParentUserControl parent = ctrl as IParentUserControl;
                if (parent != null)
                {
                    // The current colour is saved before hovering. For a selected item that is the
                    // selection colour, which leave then restores.
                    beforeHoverColor = ctrl.BackColor;
                    ctrl.BackColor = parentItemHoverColor;
                }
                else
                {
                    beforeHoverColor = ctrl.BackColor;
                    ctrl.BackColor = childItemHoverColor;
                }
                panelRef.SetHover();
            }
            else
            {
                panelRef.SetHover();
            }
        }
        private Color beforeHoverColor;
        /// <summary>
        /// Leaving restores the same saved colour for parents and children. The branch split only
        /// mirrors MouseEnterOnControl.
        /// </summary>
        private void MouseLeaveOnControl(object sender, EventArgs e)
        {
            UserControl ctrl = GetTopUserControl(sender as Control) as UserControl;
            ICustomUserControl panelRef = ctrl as ICustomUserControl;
            if (ctrl != null) 
            {
                if (userControlHovering == false)
                {
                    IParentUserControl parent = ctrl as IParentUserControl;
                    if (parent != null)
                    {
                        ctrl.BackColor = beforeHoverColor;
                    }
                    else
                    {
                        ctrl.BackColor = beforeHoverColor;
                    }
                    panelRef.RemoveHover();
                }
                else
                {
                    panelRef.RemoveHover();
                }
            }
        }

        /// <summary>
        /// Selection runs first so SelectedItem refers to the clicked row. A double-click on a
        /// parent then toggles it.
        /// </summary>
        private void ControlDoubleClick(object sender, EventArgs e)
        {
            UserControlSelect(sender, e);
            IParentUserControl parent = SelectedItem.Value as IParentUserControl;
            IChildUserControl child = SelectedItem.Value as IChildUserControl;
            
            if (parent != null)
            {
                // IsExpanded returns null for an unknown control. .Value would then throw, so the
                // selected parent must be registered.
                if (!IsExpanded(parent).Value)
                    Expand(parent);
                else
                    Collapse(parent);

                if (ItemDoubleClick != null)
                    ItemDoubleClick();
            }
            else
            {
                if (ItemDoubleClick != null)
                    ItemDoubleClick();
            }
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Processes keystoke for updating the scrollbars.
        /// </summary>
        /// <param name="msg">Windows Message to preprocess.</param>
        /// <param name="keyData">Key data of the message.</param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = false;
            // Only key-down messages are handled here. Every other message leaves result false and
            // is not passed to the base class.
            if (msg.Msg == NativeMethods.WM_KEYDOWN)
            {
                // Define a container for any control removed from the panel
                KeyValuePair<IExtendedPanelKey, ICustomUserControl> ctrlToReturn;

                switch (keyData)
                {
                    #region Down key stroke
                    case Keys.Down:
                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);

                        // Moving down from an expanded parent with children enters its first
                        // child. Otherwise it goes to the next parent, and from the last child of
                        // a parent it goes to the next parent. At the bottom of the list the
                        // selection stays put.
                        if (selectedItem.Value != null)
                        {
                            // Select the next item if the selected item is not the last one
                            if (selectedItem.Value is IParentUserControl)
                            {
                                // A null state means the selected parent is not tracked. The Down
                                // key then changes nothing but still scrolls and raises the event.
                                if (IsExpanded(selectedItem.Value as IParentUserControl) != null)
                                {
                                    // If the selected item is parent and expanded, select the first int element from the child list
                                    if (IsExpanded(selectedItem.Value as IParentUserControl) == true && (selectedItem.Value as IParentUserControl).Items.Count > 0)
                                    {
                                        // Remove previous selection visually
                                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                        if (UserControlSelection)
                                            ctrlToReturn.Value.RemoveSelection();
                                        else
                                            (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                        // Apply new selection
                                        IChildUserControl nextItem = (selectedItem.Value as IParentUserControl).Items.GetByIndex(0);
                                        IExtendedPanelKey nextItemKey = (selectedItem.Value as IParentUserControl).Items.GetKey(0);

                                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                        mItemOldColor = (selectedItem.Value as UserControl).BackColor;
                                        if (UserControlSelection)
                                            selectedItem.Value.SetSelection();
                                        else
                                            (selectedItem.Value as UserControl).BackColor = childSelectedColor;
                                    }
                                    else
                                    {
                                        // Select the next parent item
                                        int index = Items.IndexOfValue(selectedItem.Value as IParentUserControl);
                                        if (index < Items.Count - 1)
                                        {
                                            // Remove previous selection visually
                                            ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                            if (UserControlSelection)
                                                ctrlToReturn.Value.RemoveSelection();
                                            else
                                                (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                            // Apply the new selection
                                            IParentUserControl nextItem = Items.GetByIndex(index + 1);
                                            IExtendedPanelKey nextItemKey = Items.GetKey(index + 1);

                                            selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                            mItemOldColor = (selectedItem.Value as UserControl).BackColor;

                                            if (UserControlSelection)
                                                selectedItem.Value.SetSelection();
                                            else
                                                (selectedItem.Value as UserControl).BackColor = parentSelectedColor;
                                        }
                                    }
                                }
                            }
                            else if (selectedItem.Value is IChildUserControl)
                            {
                                // Select the next child item if the selected is not the last one in the list
                                IParentUserControl parentOfSelected = (selectedItem.Value as IChildUserControl).ParentUserControl;
                                int indexParentOfSelected = Items.IndexOfValue(parentOfSelected);
                                int indexSelected = parentOfSelected.Items.IndexOfKey(selectedItem.Key);

                                // The next step depends on where the child sits in its list: not
                                // last goes to the next sibling, last goes to the next parent. The
                                // key lookup assumes selectedItem.Key is the child's key in its
                                // parent's list.
                                if (indexSelected < parentOfSelected.Items.Count - 1)
                                {
                                    // Remove previous selection visually
                                    ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                    if (UserControlSelection)
                                        ctrlToReturn.Value.RemoveSelection();
                                    else
                                        (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                    // Apply the new selection
                                    IChildUserControl nextItem = parentOfSelected.Items.GetByIndex(indexSelected + 1);
                                    IExtendedPanelKey nextItemKey = parentOfSelected.Items.GetKey(indexSelected + 1);
                                    
                                    selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                    mItemOldColor = (selectedItem.Value as UserControl).BackColor;

                                    if (UserControlSelection)
                                        selectedItem.Value.SetSelection();
                                    else
                                        (selectedItem.Value as UserControl).BackColor = childSelectedColor;
                                }
                                else if (indexSelected == parentOfSelected.Items.Count - 1 && indexParentOfSelected < Items.Count - 1)
                                {
                                    // Select the next ParentUserControl element from the list
                                    // Remove previous selection visually
                                    ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                    if (UserControlSelection)
                                        ctrlToReturn.Value.RemoveSelection();
                                    else
                                        (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                    // Apply the new selection
                                    IParentUserControl nextItem = Items.GetByIndex(indexParentOfSelected + 1);
                                    IExtendedPanelKey nextItemKey = Items.GetKey(indexParentOfSelected + 1);

                                    selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                    mItemOldColor = (selectedItem.Value as UserControl).BackColor;

                                    if (UserControlSelection)
                                        selectedItem.Value.SetSelection();
                                    else
                                        (selectedItem.Value as UserControl).BackColor = parentSelectedColor;
                                }
                            }

                            // Make sure the selection is made inside the view range
                            this.ScrollControlIntoView( (Control)selectedItem.Value );

                            // Fire the SelectedItemChanged event handlers
                            if (SelectedItemChanged != null)
                                SelectedItemChanged(null, new SelectedItemChangedEventArgs(ctrlToReturn.Key, ctrlToReturn.Value));
                        }
                        result = true;
                        break;
                    #endregion

                    #region Up key stroke
                    case Keys.Up:
                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);

                        if (selectedItem.Value != null)
                        {
                            // Do not select the next node up if the selected node is the first one
                            if (selectedItem.Value is IParentUserControl)
                            {
                                int index = Items.IndexOfValue(selectedItem.Value as IParentUserControl);
                                if (index > 0)
                                {
                                    // Check if the parent node before the selected one has any child items
                                    // In case it does, select the last child item from the parent
                                    // Otherwise continue selecting parent items
                                    IParentUserControl parentBeforeSelected = Items.GetByIndex(index - 1);

                                    // If the node is collapsed or does not have any child items, select that node
                                    if (IsExpanded(parentBeforeSelected) == false || parentBeforeSelected.Items.Count == 0)
                                    {
                                        // Remove previous selection visually
                                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                        if (UserControlSelection)
                                            ctrlToReturn.Value.RemoveSelection();
                                        else
                                            (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                        // Apply the new selection
                                        IExtendedPanelKey previousItemKey = Items.GetKey(index - 1);
                                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(previousItemKey, parentBeforeSelected);
                                        mItemOldColor = (selectedItem.Value as UserControl).BackColor;

                                        if (UserControlSelection)
                                            selectedItem.Value.SetSelection();
                                        else
                                            (selectedItem.Value as UserControl).BackColor = parentSelectedColor;
                                    }
                                    else
                                    {
                                        // Remove previous selection visually
                                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                        if (UserControlSelection)
                                            ctrlToReturn.Value.RemoveSelection();
                                        else
                                            (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                        // Apply the new selection
                                        IExtendedPanelKey nextItemKey = parentBeforeSelected.Items.GetKey(parentBeforeSelected.Items.Count - 1);
                                        IChildUserControl nextItem = parentBeforeSelected.Items.GetByIndex(parentBeforeSelected.Items.Count - 1);
                                        
                                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                        mItemOldColor = (selectedItem.Value as UserControl).BackColor;

                                        if (UserControlSelection)
                                            selectedItem.Value.SetSelection();
                                        else
                                            (selectedItem.Value as UserControl).BackColor = childSelectedColor;
                                    }
                                }
                            }
                            else if (selectedItem.Value is IChildUserControl)
                            {
                                // Select the previous child item
                                IParentUserControl parentOfSelected = (selectedItem.Value as IChildUserControl).ParentUserControl;
                                int indexParentOfSelected = Items.IndexOfValue(parentOfSelected);
                                int indexSelected = parentOfSelected.Items.IndexOfKey(selectedItem.Key);

                                // Moving up from the first child returns to its own parent. From
                                // any other child it goes to the previous sibling.
                                if (indexSelected > 0)
                                {
                                    // Remove previous selection visually
                                    ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                    if (UserControlSelection)
                                        ctrlToReturn.Value.RemoveSelection();
                                    else
                                        (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                    // Apply the new selection
                                    IChildUserControl nextItem = parentOfSelected.Items.GetByIndex(indexSelected - 1);
                                    IExtendedPanelKey nextItemKey = parentOfSelected.Items.GetKey(indexSelected - 1);
                                    
                                    selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, nextItem);
                                    mItemOldColor = (selectedItem.Value as UserControl).BackColor;
                                    
                                    if (UserControlSelection)
                                        selectedItem.Value.SetSelection();
                                    else
                                        (selectedItem.Value as UserControl).BackColor = childSelectedColor;
                                }
                                else if (indexSelected == 0)
                                {
                                    // Remove previous selection visually
                                    ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                                    if (UserControlSelection)
                                        ctrlToReturn.Value.RemoveSelection();
                                    else
                                        (ctrlToReturn.Value as UserControl).BackColor = mItemOldColor;

                                    // Apply the new selection
                                    IExtendedPanelKey nextItemKey = Items.GetKey(indexParentOfSelected);
                                    selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(nextItemKey, parentOfSelected);
                                    mItemOldColor = (selectedItem.Value as UserControl).BackColor;
                                    
                                    if (UserControlSelection)
                                        selectedItem.Value.SetSelection();
                                    else
                                        (selectedItem.Value as UserControl).BackColor = parentSelectedColor;
                                }
                            }

                            // Make sure the selection is made inside the view range
                            this.ScrollControlIntoView( (Control)selectedItem.Value );

                            // Invoke any SelectionChanged event handlers
                            if (SelectedItemChanged != null)
                                SelectedItemChanged(null, new SelectedItemChangedEventArgs(ctrlToReturn.Key, ctrlToReturn.Value));
                        }
                        result = true;
                        break;
                    #endregion

                    #region Right key stroke
                    // Expand the selected parent item in case it is collapsed
                    case Keys.Right:
                        // Right and Left only act on a selected parent. Expand and Collapse ignore
                        // a parent already in the requested state.
                        if (selectedItem.Value is IParentUserControl)
                            Expand(selectedItem.Value as IParentUserControl);
                        result = true;
                        break;
                    #endregion

                    #region Left keystroke
                    case Keys.Left:
                        if (selectedItem.Value is IParentUserControl)
                            Collapse(selectedItem.Value as IParentUserControl);
                        result = true;
                        break;
                    #endregion

                    #region Return keystroke
                    // Invoke the ItemDoubleClick event handlers
                    case Keys.Return:
                        if (ItemDoubleClick != null)
                            ItemDoubleClick();
                        break;
                    #endregion

                    default:
                        // Keys not listed go to the base class, so standard handling such as Tab
                        // still works.
                        result = base.ProcessCmdKey(ref msg, keyData);
                        break;
                }
            }
            return result;
        }

        private void UserControlSelect(object sender, EventArgs e)
        {
            try
            {
                UserControl ctrl = GetTopUserControl(sender as Control) as UserControl;
                if (ctrl == null)
                    return;

                // Send the focus to the clicked control in order to trigger the scroll autocenter
                ctrl.Focus();

                // Clicking the already selected item does not reselect it or raise
                // SelectedItemChanged, but ItemClick still fires.
                if (!ReferenceEquals(ctrl, selectedItem.Value as UserControl))
                {
                    // If there is any selected control, deselect it
                    KeyValuePair<IExtendedPanelKey, ICustomUserControl> ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(null, null);
                    if (selectedItem.Value != null)
                    {
                        // De-select the control
                        if (UserControlSelection)
                            selectedItem.Value.RemoveSelection();
                        else
                            (selectedItem.Value as UserControl).BackColor = mItemOldColor;

                        ctrlToReturn = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(selectedItem.Key, selectedItem.Value);
                    }

                    // Select the new control
                    bool hovered = !userControlHovering && !ReferenceEquals(sender, ctrl);
                    mItemOldColor = hovered ? beforeHoverColor : ctrl.BackColor;
                    IParentUserControl parent = ctrl as IParentUserControl;
                    ICustomUserControl panelRef = ctrl as ICustomUserControl;
                    if (parent != null)
                    {
                        IExtendedPanelKey itemKey = Items.GetKey(Items.IndexOfValue(parent));
                        selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(itemKey, panelRef);
                        if (UserControlSelection)
                            parent.SetSelection();
                        else
                            ctrl.BackColor = parentSelectedColor;
                    }
                    else
                    {
                        IChildUserControl child = ctrl as IChildUserControl;
                        if (child != null)
                        {
                            IParentUserControl parentContainer = child.ParentUserControl;
                            IExtendedPanelKey itemKey = parentContainer.Items.GetKey(parentContainer.Items.IndexOfValue(child));
                            selectedItem = new KeyValuePair<IExtendedPanelKey, ICustomUserControl>(itemKey, panelRef);
                            if (UserControlSelection)
                                child.SetSelection();
                            else
                                ctrl.BackColor = childSelectedColor;
                        }
                    }

                    if (hovered && !UserControlSelection)
                        beforeHoverColor = ctrl.BackColor;

                    // Invoke the SelectionChanged event handlers
                    if (SelectedItemChanged != null)
                        SelectedItemChanged(sender, new SelectedItemChangedEventArgs(ctrlToReturn.Key, ctrlToReturn.Value));
                }

                // Invoke the SingleClick event handlers
                if (ItemClick != null)
                    ItemClick();
            }
            catch (Exception ex)
            {
                DBG.ERROR( ex.Message + ex.StackTrace );
            }
        }

        /// <summary>
        /// This walks up the parent chain to the UserControl placed directly on this panel. It
        /// returns null when a UserControl with no parent is reached. Recursion stops there or at
        /// the panel's direct child.
        /// </summary>
        private UserControl GetTopUserControl(Control control)
        {
            UserControl result = control as UserControl;
            if (result != null)
            {
                if (result.Parent != null)
                {
                    if (ReferenceEquals(control.Parent, this))
                        return result;
                    else
                        return GetTopUserControl(control.Parent);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // This branch calls itself with control.Parent without checking for null. It
                // relies on being called only for controls inside an item.
                return GetTopUserControl(control.Parent);
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExtendedPanel
            // 
            this.ResumeLayout(false);
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Represents the method that is executed on DoubleClick event.
        /// </summary>
        public delegate void DoubleClickEventHandler();
        /// <summary>
        /// Represents the method that is executed on Click event.
        /// </summary>
        public delegate void SingleClickEventHandler();
        /// <summary>
        /// Represents the method that will handle an ItemStateChanged event type.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="e">A ItemStateChangedEventArgs object containing the event data.</param>
        public delegate void ItemStateChangeEventHandler(object sender, ItemStateChangedEventArgs e);
        /// <summary>
        /// Represents the method that will handle a SelectedItemChanged event.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="e">A SelectedItemChangedEventArgs object containing the event data.</param>
        public delegate void SelectionChangeEventHandler(object sender, SelectedItemChangedEventArgs e);
        #endregion
    }
}
