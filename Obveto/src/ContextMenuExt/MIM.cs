/*
 * Flag for MENUINFO.fMask; STYLE marks dwStyle as valid.
 */
namespace Obveto.ContextMenuExt
{
	public enum MIM:uint
	{
		STYLE			= 0x00000010
	}
}
