/*
 * Event arguments carrying an untyped ArrayList, created empty with each instance.
 */
using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	public class VideoCountEventArgs:EventArgs
	{
		public ArrayList count = new ArrayList();
		public VideoCountEventArgs(){}
	}
}
