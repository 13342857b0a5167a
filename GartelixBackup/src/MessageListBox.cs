using System.Windows.Forms;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// The backup log of a plan (IMessageSinkController.GetLog), one entry a line.
	/// </summary>
	public class MessageListBox : ListBox
	{
		public MessageListBox()
		{
			HorizontalScrollbar = true;
		}
	}
}
