namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Handler signature for navigation events carrying NavigateEventArgs.
	/// </summary>
	public delegate void NavigateEventHandler(object sender, NavigateEventArgs e);
}

namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Arguments of a frame's Navigate event, raised once a new page is current.
	/// </summary>
	public class NavigateEventArgs : System.EventArgs
	{
	}
}
