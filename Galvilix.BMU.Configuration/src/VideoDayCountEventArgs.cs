/*
 * Event arguments holding a public ArrayList that starts empty for every instance.
 */
using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	public class VideoDayCountEventArgs : EventArgs
	{
		public ArrayList count = new ArrayList();
		public VideoDayCountEventArgs(){}
	}
}
