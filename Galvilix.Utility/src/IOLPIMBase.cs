/*
 * Internal contract for types that query records, reporting the outcome as a bool.
 */
using Microsoft.Office.Interop.Outlook;
using Galvilix.PIM;

namespace Galvilix.Utility
{
		internal interface IOLPIMBase
		{
				bool QueryRecords();
		}
}
