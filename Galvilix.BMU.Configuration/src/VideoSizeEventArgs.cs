/*
 * Event arguments with a public, initially empty ArrayList for handlers to fill or read.
 */
using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	public class VideoSizeEventArgs:EventArgs
	{
		public ArrayList count = new ArrayList();
		public VideoSizeEventArgs(){}
	}
}
