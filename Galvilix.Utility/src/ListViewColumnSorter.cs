using System.Collections;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// This class is an implementation of the 'IComparer' interface.
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		/// <summary>
		/// Specifies the column to be sorted
		/// </summary>
		private int ColumnToSort;
		/// <summary>
		/// Specifies the order in which to sort (i.e. 'Ascending').
		/// </summary>
		private System.Windows.Forms.SortOrder OrderOfSort;
		/// <summary>
		/// Case insensitive comparer object
		/// </summary>
		private NumberCaseInsensitiveComparer ObjectCompare;
		/// <summary>
		/// Handles sorting of first column (image/text)
		/// </summary>
		private ImageTextComparer FirstObjectCompare;
		/// <summary>
		/// Class constructor, initializes various elements
		/// </summary>
		public ListViewColumnSorter()
		{
			// Initialize the column to '0'
			ColumnToSort = 0;

			// Initialize the sort order to 'ascending'
			OrderOfSort = System.Windows.Forms.SortOrder.Ascending;
			
			// Initialize the CaseInsensitiveComparer object
			ObjectCompare = new NumberCaseInsensitiveComparer();
			FirstObjectCompare = new ImageTextComparer();
		}

		/// <summary>
		/// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
		public int Compare( object x, object y )
		{
			int compareResult = 0;
			// Cast the objects to be compared to ListViewItem objects
			ListViewItem listviewX = (ListViewItem)x;
			ListViewItem listviewY = (ListViewItem)y;
			
			// Compare the two items
			switch( ColumnToSort )
			{
				case 0:
					compareResult = FirstObjectCompare.Compare( x, y );
					break;
				case 1:
				case 2:
					// Columns 1 and 2 use plain culture-aware string order, which is
					// case-sensitive, unlike the default column.
					compareResult = string.Compare(listviewX.SubItems[ColumnToSort].Text,listviewY.SubItems[ColumnToSort].Text);
					break;
				case 3:
				{
					// Column 3 holds formatted sizes, so they are changed back to bytes to sort by
					// size rather than text; ulong values fall to the plain case-insensitive
					// compare.
					ulong nSizeX = Formatter.Instance.KBMBGBToBytes(listviewX.SubItems[ColumnToSort].Text);
					ulong nSizeY = Formatter.Instance.KBMBGBToBytes(listviewY.SubItems[ColumnToSort].Text);
					compareResult = ObjectCompare.Compare( nSizeX, nSizeY );
					break;
				}
				case 4:
				{
					System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo( Branding.Instance.Language, true ); 
					// An empty date cell is briefly set to DateTime.MinValue so it parses and
					// sorts first, then put back to empty below. The cell text is changed during
					// the sort, and the culture made just above goes unused.
					if ( listviewX.SubItems[ColumnToSort].Text == string.Empty )
						listviewX.SubItems[ColumnToSort].Text = System.DateTime.MinValue.ToString();

					if ( listviewY.SubItems[ColumnToSort].Text == string.Empty )
						listviewY.SubItems[ColumnToSort].Text = System.DateTime.MinValue.ToString();

					System.DateTime d1 = System.DateTime.Parse( listviewX.SubItems[ColumnToSort].Text, System.Globalization.CultureInfo.InvariantCulture );
					System.DateTime d2 = System.DateTime.Parse( listviewY.SubItems[ColumnToSort].Text, System.Globalization.CultureInfo.InvariantCulture );
					
					compareResult = System.DateTime.Compare( d1, d2 );

					if ( listviewX.SubItems[ColumnToSort].Text == System.DateTime.MinValue.ToString())
						listviewX.SubItems[ColumnToSort].Text = string.Empty;
					if ( listviewY.SubItems[ColumnToSort].Text == System.DateTime.MinValue.ToString())
						listviewY.SubItems[ColumnToSort].Text = string.Empty;
					break;
				}
				default:
					compareResult = ObjectCompare.Compare( listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text );
					break;
			}
			
			// Calculate correct return value based on object comparison
			if ( OrderOfSort == SortOrder.Ascending )
			{
				// Ascending sort is selected, return normal result of compare operation
				return compareResult;
			}
			else if ( OrderOfSort == SortOrder.Descending )
			{
				// Descending sort is selected, return negative result of compare operation
				return (-compareResult);
			}
			else
			{
				// Return '0' to indicate they are equal
				return 0;
			}
		}
		/// <summary>
		/// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
		/// </summary>
		public int SortColumn
		{
			set
			{
				ColumnToSort = value;
			}
			get
			{
				return ColumnToSort;
			}
		}
		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		public System.Windows.Forms.SortOrder Order
		{
			set
			{
				OrderOfSort = value;
			}
			get
			{
				return OrderOfSort;
			}
		}
		
	}
	/// <summary>
	/// Compares the text of two objects and compares the imageID.
	/// </summary>
	public class ImageTextComparer : IComparer
	{
		/// <summary>
		/// Case insensitive comparer object
		/// </summary>
		private NumberCaseInsensitiveComparer ObjectCompare;
		/// <summary>
		/// Class constructor, initializes CaseInsensitiveComparer object
		/// </summary>
		public ImageTextComparer()
		{
			// Initialize the CaseInsensitiveComparer object
			ObjectCompare = new NumberCaseInsensitiveComparer();
		}

		public int Compare( object x, object y )
		{
			// Compare image index
			int imageX, imageY;
			ListViewItem listviewX = (ListViewItem)x;
			imageX = listviewX.ImageIndex;
			ListViewItem listviewY = (ListViewItem)y;
			imageY = listviewY.ImageIndex;
			if ( imageX == imageY )
			{
				return ObjectCompare.Compare( listviewX.Text, listviewY.Text );
			}
			else
			{
				// When image indexes differ and either one is 0, the item with index 0 sorts first.
				if ( imageX == 0 )
				{
					return -1;
				}
				else if ( imageY == 0 )
				{
					return 1;
				}
				else
				{
					return ObjectCompare.Compare( listviewX.Text, listviewY.Text );
				}
			}
		}
	}
	/// <summary>
	/// Compares the text of two objects in a numberic way if object is a numeric value, otherwise a CaseInsensitive compare is used.
	/// </summary>
	public class NumberCaseInsensitiveComparer : CaseInsensitiveComparer
	{
		public NumberCaseInsensitiveComparer()
		{

		}
		/// <summary>
		/// This hides the base Compare rather than overriding it, so it only runs when called
		/// through this type. Strings of digits alone compare as numbers, so "9" sorts before "10".
		/// The empty string does not count as a number; Convert.ToInt32 throws on values past int
		/// range.
		/// </summary>
		public int Compare( object x, object y )
		{
			if( (x is string) && IsWholeNumber( (string)x ) && (y is string) && IsWholeNumber( (string)y ) )
			{
				return base.Compare( System.Convert.ToInt32(x), System.Convert.ToInt32(y) );
			}
			else
			{
				return base.Compare( x, y );
			}
		}
		private bool IsWholeNumber( string strNumber )
		{
			System.Text.RegularExpressions.Regex nonDigitsPattern = new System.Text.RegularExpressions.Regex( "[^0-9]" );
			return strNumber.Length > 0 && !nonDigitsPattern.IsMatch( strNumber );
		}
	}
}
