/*
 * Splits the span between two dates into calendar years, months and leftover days, and turns a
 * date's distance from now into a label such as "3 Weeks Ago". Each call to CalculateDate
 * overwrites the fields the properties read, so the shared Instance holds only the latest result.
 */
using System;

namespace Galvilix.Utility
{
	public sealed class DateUtility
	{
		public static readonly DateUtility Instance = new DateUtility();

		private DateTime		fromDate;
		private DateTime		toDate;

		private int year;
		private int month;
		private int day;
		private int week;

		// Days in month
		private int[] monthDay = new int[12]{31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};

		public DateUtility()
		{
		}

		public DateUtility(DateTime d1, DateTime d2)
		{
			CalculateDate(d1, d2);
		}

		private void CalculateDate(DateTime d1, DateTime d2)
		{
			if (d1 > d2)
			{
				fromDate = d2;
				toDate = d1;
			}
			else
			{
				fromDate = d1;
				toDate = d2;
			}

			int sub = 0;
			// When the end day comes before the start day in the month, one month is borrowed
			// using the start month's length, with February taken from the leap rule below. For
			// example, 2023-11-20 to 2024-02-10 gives day 10+30-20=20, month 2+12-12=2 and year 0.
			if (fromDate.Day > toDate.Day)
			{
				sub = monthDay[fromDate.Month - 1];
			}

			if (sub == -1)
			{
				if(DateTime.IsLeapYear(fromDate.Year))
				{
					sub = 29;
				}
				else
				{
					sub = 28;
				}
			}
			if (sub != 0)
			{
				day = toDate.Day + sub - fromDate.Day;
				sub = 1;
			}
			else
			{
				day = toDate.Day - fromDate.Day;
			}

			if(fromDate.Month + sub > toDate.Month)
			{
				month = toDate.Month + 12 - (fromDate.Month + sub) ;
				sub = 1;
			}
			else
			{
				month = toDate.Month - (fromDate.Month + sub);
				sub = 0;
			}

			year = toDate.Year - (fromDate.Year + sub);
			// Weeks come only from the leftover days, not the whole span, so 1 month 20 days gives
			// Weeks 2.
			week = day / 7;
		}

		public override string ToString()
		{
			return year + " Year(s), " + month + " month(s), " + day + " day(s)";
		}

		public int Years
		{
			get { return year; }
		}

		public int Months
		{
			get { return month; }
		}

		public int Days
		{
			get { return day; }
		}

		public int Weeks
		{
			get { return week; }
		}

		public string GetDaysFormat(DateTime dateTime)
		{
			string label = string.Empty;

			// The dates are swapped as needed, so a future date gets the same label as a past one;
			// the largest non-zero unit decides the label.
			CalculateDate(DateTime.Now,dateTime);

			if(Years > 0)
			{
				if(Years == 1)
				{
					label = string.Format("Last Year", Years);
				}
				else
				{
					label = string.Format("{0} Years Ago", Years);
				}
			}
			else if(Months > 0)
			{
				if(Months == 1)
				{
					label = string.Format("Last Month", Months);
				}
				else
				{
					label = string.Format("{0} Months Ago", Months);
				}

			}
			else if(Weeks > 0)
			{
				if(Weeks == 1)
				{
					label = string.Format("Last Week", Weeks);
				}
				else
				{
					label = string.Format("{0} Weeks Ago", Weeks);
				}
			}
			else if(Days > 0)
			{
				if(Days == 1)
				{
					label =  string.Format("Yesterday", Days);
				}
				else
				{
					label = string.Format("{0} Days Ago", Days);
				}
			}
			else
			{
				label = "Today";
			}
		
			return label;
		}
	
		public int GetNumberOfDays(DateTime dateTime)
		{
			CalculateDate(DateTime.Now, dateTime);
			// Returns only the leftover-day part, not the total count: Jan 31 to Mar 1 yields 1.
			return Days;
		}
	}
}
