/*
 * Menu style bit for MENUINFO.dwStyle, passed with MIM.STYLE.
 */
namespace Obveto.ContextMenuExt
{
	public enum MNS:uint
	{
		CHECKORBMP      = 0x04000000
	}
}
