using System;
using System.Drawing;

namespace Galvilix.Utility
{
	/// <summary>
	/// An entry of an ImageCombo: its text, the index of its image in the combo's image list
	/// (-1 for none), how it is drawn and the object it stands for.
	/// </summary>
	public class ImageComboItem
	{
		public string Text;
		public int ImageIndex = -1;
		public object Tag;
		public Color ForeColor = Color.FromKnownColor(KnownColor.Transparent);
		public bool Mark;
		public bool Underline;

		public ImageComboItem(string text, int imageIndex, object tag)
		{
			Text = text;
			ImageIndex = imageIndex;
			Tag = tag;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
