/*
 * Abstract base for context menu items: each derived item supplies its display data, a native
 * image handle, its place under a parent popup, and a Build step that fills in its items.
 */
using System;

namespace Obveto.GartelixContextMenu
{
	public abstract class AGartelixMenuItem
	{
		
		#region Properties

		#region Text
		public abstract string Text { get; set; }
		#endregion

		#region Opt Obj
		public abstract object MenuData { get; set; }
		#endregion

		#region Image
		public abstract IntPtr Image { get; set; }
		#endregion

		#region Parent Menu
		public abstract GartelixPopupMenuItem ParentMenu { get; set; }
		#endregion

		#region ID
		public abstract int ID { get; set; }
		#endregion

		#region Enabled
		public abstract bool Enabled { get; set; }
		#endregion

		#region Type
		public abstract MenuItemType Type { get; set; }
		#endregion

		#region Is Root Menu
		public abstract bool IsRootMenu { get; set; }
		#endregion

		#region Position
		public abstract uint Position { get; set; }
		#endregion
		#endregion

		#region Methods

		#region Build the menu items collection
		public abstract void Build();
		#endregion

		#endregion

		#region Statics
		/// <summary>
		/// A single counter for every derived class, because a static field on the base class is
		/// not copied per subclass; starts at zero.
		/// </summary>
		protected static int IDcounter = 0;
		#endregion
	}
}
