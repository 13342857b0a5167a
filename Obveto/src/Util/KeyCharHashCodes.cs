namespace Obveto.Util
	{
	/// <summary>
	/// Hash codes of key characters, used to tell the different keys apart.
	/// </summary>
	public enum KeyCharHashCodes
		{
		/// <summary>
		/// These numbers are compared against key hash codes, so they must match the values the key
		/// handling produces.
		/// </summary>
		Esc_KEY =1769499,
		Enter_KEY = 851981,
		BackSpace_KEY = 524296,
		Space_KEY = 2097184,
		Tab_key = 589833 
		
		}
	}
