using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for TagListEventArgs.
	/// </summary>
	public class TagListEventArgs : System.EventArgs
	{
		/// <summary>
		/// Public field created per instance, so each event carries its own list that handlers can
		/// add to.
		/// </summary>
		public ArrayList tags = new ArrayList();
	}
}
