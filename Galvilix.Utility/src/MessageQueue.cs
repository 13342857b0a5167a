using System;
using System.Collections;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// MessageQueue takes messages based on a label, and
	/// only stores the latest message for a given label.
	/// </summary>
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	public class MessageQueue
	{
		/// <summary>
		/// This is the same lock used inside the queue. Holding it lets a caller run IsEmpty then
		/// Dequeue with no other thread in between.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return mSyncRoot;
			}

		}
		private object mSyncRoot = new object();

		public MessageQueue(String path, Type msgType)
		{
			mPath = path;
			mMsgType = msgType;
			mQ = new Queue();
			mGuestList = new System.Collections.Hashtable();
		}

		/// <summary>
		/// In real MessageQueues, the Purge method removes
		/// all the messages.
		/// </summary>
		public void Purge()
		{
			lock(mSyncRoot)
			{
				mQ.Clear();
				mGuestList.Clear();
			}
		}
		
		/// <summary>
		/// Enqueue adds or replaces a message to the queue
		/// by label.
		/// </summary>
		/// <param name="obj">The message to store</param>
		/// <param name="label">The message's label</param>
		public void Enqueue (Object obj, String label)
		{
			lock (mSyncRoot) 
			{
				if (! mGuestList.ContainsKey(label))
				{
					// A label enters the queue only once, and a later message replaces the stored
					// one but keeps the label's place. Enqueue(a,"x"), (b,"y"), (c,"x") dequeue as
					// c, then b.
					mQ.Enqueue(label);
				}
				mGuestList[label] = obj;
			}

		}

		/// <summary>
		/// Dequeue removes a message with a given label from the queue.
		/// </summary>
		public object Dequeue ()
		{
			String label;
			lock (mSyncRoot) 
			{
				try
				{
					// An empty queue returns null, which looks the same as a stored null message.
					label = (String) mQ.Dequeue();
				}
				catch(System.InvalidOperationException)
				{
					return null;
				}
				Object result = mGuestList[label];
				mGuestList.Remove(label);
				return result;
			}

		}

		/// <summary>
		/// IsEmpty tells when the queue is empty.
		/// </summary>
		public bool IsEmpty ()
		{
			lock (mSyncRoot)
			{
				return (mQ.Count == 0);
			}
		}

		string mPath;
		Type mMsgType;
		Queue mQ;
		Hashtable mGuestList;
		
	}
}
