using System;
using System.Collections;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// Reads the sign-in cookies the product's web pages leave for the program in online.res (in
	/// the user data folder): one "e-mail addresses;product key" line per cookie.
	/// </summary>
	public class CookieUtil
	{
		public const string CookieFile = "online.res";

		private CookieUtil()
		{
		}

		/// <summary>
		/// The cookies found, none when the file is missing or unreadable.
		/// </summary>
		public static ArrayList GetCookieInfo()
		{
			ArrayList cookies = new ArrayList();
			string path = ConfigManager.Instance.PathToUserData(CookieFile);
			try
			{
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						string[] parts = line.Split(';');
						if (parts.Length == 2)
						{
							cookies.Add(new CookieInfo(parts[0].Trim(), parts[1].Trim()));
						}
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("### CookieUtil::GetCookieInfo() - " + e.ToString());
			}
			return cookies;
		}
	}
}
