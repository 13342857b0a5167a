/*
 * Event argument types, each carrying an ArrayList of video ratings or sizes that starts empty for
 * every instance.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Galvilix.EvriMex;

namespace Galvilix.BMU.Configuration
{
	public class VideoRatingListEventArgs : EventArgs
	{
		public ArrayList rating = new ArrayList();
	}

	public class SizeListEventArgs : EventArgs
	{
		public ArrayList size = new ArrayList();
	}
}
