/*
 * Sorts ListView items so that items with image index 0 come before the others; any other pair is
 * ordered by its text through the number-aware comparer.
 */
using System.Collections;
using System.Windows.Forms;

namespace Restore
{
  public class ImageTextComparer : IComparer
  {
    NumberCaseInsensitiveComparer ObjectCompare;

    public ImageTextComparer()
    {
      ObjectCompare = new NumberCaseInsensitiveComparer();
    }

    public int Compare(object x, object y)
    {
      int xi, yi;

      ListViewItem xLVI = (ListViewItem)x;
      xi = xLVI.ImageIndex;
      ListViewItem yLVI = (ListViewItem)y;
      yi = yLVI.ImageIndex;
      if (xi == yi)
      {
        return ObjectCompare.Compare(xLVI.Text, yLVI.Text);
      }
      // Only index 0 decides the order by itself: indexes 3 and 5 fall through to a text
      // comparison.
      if (xi == 0 || yi == 0)
      {
        return xi == 0 ? -1 : 1;
      }
      return ObjectCompare.Compare(xLVI.Text, yLVI.Text);
    }
  }
}
