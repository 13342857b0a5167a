/*
 * Compares two values case-insensitively, except when both are strings of 1 to 18 digits: those
 * are parsed to long and compared as numbers, so "9" sorts before "10".
 */
using System.Collections;
using System.Text.RegularExpressions;

namespace Restore
{
  public class NumberCaseInsensitiveComparer : CaseInsensitiveComparer
  {
    public NumberCaseInsensitiveComparer()
    {
    }

    public new int Compare(object x, object y)
    {
      if (x is string && IsWholeNumber((string)x) &&
          y is string && IsWholeNumber((string)y)
      )
      {
        return base.Compare(long.Parse((string)x), long.Parse((string)y));
      }
      else
      {
        return base.Compare(x, y);
      }
    }

    bool IsWholeNumber(string strNumber)
    {
      Regex NotWholePattern = new Regex("[^0-9]");
      // The 18-digit cap keeps long.Parse from overflowing, since 18 nines are below
      // long.MaxValue.
      return strNumber.Length > 0 && strNumber.Length < 19 && !NotWholePattern.IsMatch(strNumber);
    }
  }
}
