/*
 * Holds the root of a context menu tree and routes a clicked verb to its item. Verbs are offsets
 * from the first command identifier given at construction; RaiseClickAt turns a verb into an
 * absolute identifier and searches the tree depth-first for the item to fire.
 */
using System;

namespace Obveto.GartelixContextMenu
{
	/// <summary>
	/// This class is the gartelix context menu
	/// </summary>
	public class GartelixContextMenu
	{
		private IntPtr m_entryPointHMenu;
		private UInt32 m_menuIndex;
		private UInt32 m_firstCmdId;
		private UInt32 m_lastCmdId;


		private GartelixPopupMenuItem m_entryPointPopupMenu;
		public GartelixPopupMenuItem EntryPointPopupMenu
		{
			get { return this.m_entryPointPopupMenu; }
			set { this.m_entryPointPopupMenu = value; }
		}



		public GartelixContextMenu(IntPtr entryPointHMenu, UInt32 menuIndex, Int32 firstCommandId, Int32 lastCommandId)
		{
			m_entryPointHMenu = entryPointHMenu;
			m_menuIndex = menuIndex;
			m_firstCmdId = (UInt32)firstCommandId;
			m_lastCmdId = (UInt32)lastCommandId;

			Logger.DBG.INFO("Entrypoint HMENU: " + entryPointHMenu);
			Logger.DBG.INFO("MenuIndex: " + menuIndex);
			Logger.DBG.INFO("First Cmd ID: " + firstCommandId);
			Logger.DBG.INFO("Last Cmd ID: " + lastCommandId);

			m_entryPointPopupMenu = new GartelixPopupMenuItem(entryPointHMenu, menuIndex, firstCommandId);
		}

		/// <summary>
		/// Depth-first walk: break ends only the loop at the current level, and a matching entry
		/// must be a GartelixMenuItem for the cast to succeed.
		/// </summary>
		private void Search(UInt32 cmdID, GartelixPopupMenuItem item)
		{
			Logger.DBG.INFO("Search ID: " + cmdID + " in " + item.Text);
			foreach (AGartelixMenuItem menuItem in item.Items)
			{
				if (menuItem.ID == cmdID)
				{
					Logger.DBG.INFO("Found! ID: " + cmdID + " in " + item.Text);
					((GartelixMenuItem)menuItem).OnClickEvent();
					break;
				}
				else if (menuItem is GartelixPopupMenuItem)
				{
					Search(cmdID, (GartelixPopupMenuItem)menuItem);
				}
			}
		}

		public void RaiseClickAt(UInt32 verb)
		{
			Logger.DBG.INFO("Raise click for verb: " + verb);
			// Example: a first identifier of 100 and verb 3 search for identifier 103.
			this.Search(this.m_firstCmdId + verb, this.m_entryPointPopupMenu);
		}
	}
}
