using System;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// An entry of a manifest directory listing.
	/// </summary>
	[Serializable]
	public class FSItem
	{
		private string mName;

		public FSItem(string name)
		{
			mName = name;
		}

		public string Name
		{
			get { return mName;}
		}
	}
}
