using System;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// A message a plan panel raises about its plan's activity, e.g. that its backup is done.
	/// </summary>
	public class ActivityEventArgs : EventArgs
	{
		private string mMessage;

		public ActivityEventArgs(string message)
		{
			mMessage = message;
		}

		public string Message
		{
			get { return mMessage; }
		}
	}
}
