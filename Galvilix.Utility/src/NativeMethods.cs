namespace Galvilix.Utility
{
	/// <summary>
	/// Windows message numbers the controls look at.
	/// </summary>
	internal class NativeMethods
	{
		public const int WM_KEYDOWN = 0x0100;
	}
}
