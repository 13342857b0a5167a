/*
 * Holds ISyncAction objects in an ArrayList, in the order they are added.
 */
using System.Collections;

namespace Gartelix.Server.Providers
{
	public class SyncActionList
	{
		private ArrayList actionList;
		public SyncActionList()
		{
			actionList = new ArrayList();
		}

		public void Add(ISyncAction action)
		{
			actionList.Add(action);
		}
	}
}
