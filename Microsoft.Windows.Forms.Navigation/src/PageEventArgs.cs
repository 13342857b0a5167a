namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Handler signature for page events carrying PageEventArgs.
	/// </summary>
	public delegate void PageEventHandler(object sender, PageEventArgs e);
}

namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Arguments of a page's PageEnter and PageLeave events.
	/// </summary>
	public class PageEventArgs : System.EventArgs
	{
	}
}
