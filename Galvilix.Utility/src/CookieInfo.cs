using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// What the product's web site left in a browser cookie after an online purchase: the
	/// emails of the buyer and the product key bought.
	/// </summary>
	public class CookieInfo
	{
		public string EmailList = string.Empty;
		public string ProductKey = string.Empty;

		public CookieInfo(string emailList, string productKey)
		{
			EmailList = emailList;
			ProductKey = productKey;
		}
	}
}
