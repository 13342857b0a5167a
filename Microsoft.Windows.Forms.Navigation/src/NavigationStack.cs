/*
 * Reads PageText from the NavigationContext entries on a stack, newest first, up to a cap, and
 * returns them as a string array, or null when the stack is empty.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.Windows.Forms.Navigation
{
	internal class NavigationStack : Stack
	{
		/// <summary>
		/// Get page title array.
		/// </summary>
		public string[] GetPageTitles(int maximumPageTitleCount)
		{
			if (Count == 0)
			{
				return null;
			}
			else
			{
				int maxCount;
				// A cap of zero or less means no limit: with five entries, cap 3 yields three
				// titles and cap 0 yields all five.
				if (maximumPageTitleCount > 0 && Count > maximumPageTitleCount)
					maxCount = maximumPageTitleCount;
				else
					maxCount = Count;
				ArrayList pageTitleList= new System.Collections.ArrayList(maxCount);
				foreach(NavigationContext context in this)
				{
					pageTitleList.Add(context.PageText);
					if (pageTitleList.Count >= maxCount)
						break;
				}
				string[] titles = null;
				if (pageTitleList.Count > 0)
				{
					titles = new string[pageTitleList.Count];
					pageTitleList.CopyTo(titles);
				}
				return titles;
			}
		}
	}
}
