namespace Galvilix.EvriMex.Utility
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using Galvilix.Utility;  //uses the "DBG" debugging class

    /// <summary>
    /// Contains various utility functions that are used to provide support for  
    /// the Error log ListView. This includes the sorting function.
    /// </summary>
    public class ErrorLogColumnSorter : IComparer
    {
        private int ColumnToSort;
        private SortOrder OrderOfSort;
        /// <summary>
        /// Typed as NumberCaseInsensitiveComparer, not a base type, because its Compare hides the
        /// base method rather than overriding it; through a base reference the numeric path would
        /// be skipped.
        /// </summary>
        private NumberCaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various comparison values.
        /// </summary>
        public ErrorLogColumnSorter()
        {
            // By default the list sorts on column 1, parsed below as a date, in descending order.
            ColumnToSort = 1;
            OrderOfSort  = SortOrder.Descending;
            ObjectCompare= new NumberCaseInsensitiveComparer();
        }
        
        /*******************************************************************************/
        
        public int Compare(Object x, Object y)
        {
            int        iResult = 0;
        	ListViewItem l1, l2;
            // The CurrentUICulture app setting must name a valid culture. This line runs before
            // the try, so a bad name escapes Compare.
            IFormatProvider culture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"], true);

            // Cast the objects to be compared to ListViewItem objects
        	l1 = (ListViewItem)x;
        	l2 = (ListViewItem)y;

        	try
            {
        	    switch(ColumnToSort)
                {
                    // Checkbox column: unchecked (false) sorts before checked (true).
                    case 0: iResult = l1.Checked.CompareTo(l2.Checked);
                            break;

                    // A date that does not parse in the configured culture throws, and the pair
                    // then counts as equal.
                    case 1: DateTime dt1 = DateTime.Parse(l1.SubItems[ColumnToSort].Text, culture);
                            DateTime dt2 = DateTime.Parse(l2.SubItems[ColumnToSort].Text, culture);
                            iResult = DateTime.Compare(dt1, dt2);
                            break;

                    case 2: 
                    case 3:
                    case 4:
                            // For these columns, we don't want a numerical compare i.e. we want "2" to come AFTER "10", not before.
                            // So we do a straight string compare between these columns.
                            iResult = String.Compare(l1.SubItems[ColumnToSort].Text, l2.SubItems[ColumnToSort].Text);
                            break;
                
                    default:
                            // For the remaining columns we want a numerical sort when both values are whole numbers.
                            // Our NumberCaseInsensitiveComparer will do that.
                            iResult = ObjectCompare.Compare(l1.SubItems[ColumnToSort].Text, l2.SubItems[ColumnToSort].Text);
                            break;
                }
        	} 
            // If a value cannot be compared, the exception is logged and the
            // result is left at ZERO, which indicates that the two objects
            // are EQUAL.  Won't be perfect, but the errorlog is a non-critical function.
        	catch(Exception ex) 
            {
        	    // A missing subitem or any other error lands here, so the pair compares as 0.
        	    DBG.ERROR("ErrorLogColumnSorter.Compare() - " + ex.ToString());
                DBG.ERROR("ErrorLogColumnSorter.Compare() - CultureInfo = " + culture.ToString());
        	}

            // With SortOrder.None every pair is equal, whatever iResult is.
            if (OrderOfSort == SortOrder.Ascending) 
            { 
                // Ascending sort is selected, return normal result of compare operation
                return iResult; 
            }
            else if (OrderOfSort == SortOrder.Descending)
            { 
                // Descending sort is selected, return negative result of compare operation
                return (-iResult); 
            }

            // Return '0' to indicate they are equal.
            return 0;
       }
        
        /*******************************************************************************/
        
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

        /*******************************************************************************/

        public SortOrder Order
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
    /// This is used by the error log sorting code so we get
    /// numeric sorting instead of string (ie "2" comes before "10")
    /// </summary>
    public class NumberCaseInsensitiveComparer : CaseInsensitiveComparer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NumberCaseInsensitiveComparer()
        {
            // Do nothing
        }

        /// <summary>
        /// Compares strings for sorting purposes by assuming the 
        /// strings are numbers and converting them to numbers 
        /// before comparing them
        /// </summary>
        /// <param name="x">First item to compare</param>
        /// <param name="y">Second item to compare</param>
        /// <returns>Numeric value indicating first item is greater, less or the same as the second item</returns>
        public int Compare(Object x, Object y)
        {
            // Both values must be digit strings for a numeric compare. Otherwise, for example "10"
            // against "abc", the base case-insensitive compare is used.
            if ((x is string)
            &&  (IsWholeNumber((string)x))
            &&  (y is string)
            &&  (IsWholeNumber((string)y)))
            {
                // "2" against "10" gives 2 < 10, so the result is negative. Digit strings beyond
                // the Int32 range throw OverflowException here.
                return base.Compare(Convert.ToInt32(x), Convert.ToInt32(y));
            }
            else
            {
                return base.Compare(x, y);
            }
        }

        /// <summary>
        /// Uses regular expressions to test if a string is a number.
        /// </summary>
        /// <param name="strNumber">The string to check if it is a number</param>
        /// <returns>True if the string is a number, else false</returns>
        private bool IsWholeNumber(string strNumber)
        {
            // Any character other than 0-9 fails the test, so a sign, space or separator makes the
            // value non-numeric.
            Regex objNotWholePattern = new Regex("[^0-9]");

            return strNumber.Length > 0 && !objNotWholePattern.IsMatch(strNumber);
        }
    }
}
