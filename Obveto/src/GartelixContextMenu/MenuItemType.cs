using System;

namespace Obveto.GartelixContextMenu
{
	/// <summary>
	/// Kinds of items a context menu entry can be.
	/// </summary>
	public enum MenuItemType
	{
		/// <summary>
		/// Order sets the numeric values, Separator being 0.
		/// </summary>
		Separator,
		String,
		Image,		
	}
}
