using System;
using System.Collections;
using System.Threading;

namespace Galvilix.EvriMex.MessageQueue
{
	/// <summary>
	/// Raised by a queue after each Enqueue, Dequeue and Update.
	/// </summary>
	public delegate void EventArrivedHandler(MessageQueueEventArgs args);

	/// <summary>
	/// A queue of messages kept by label: enqueueing a label that is already queued replaces that
	/// message in its place. Enumerating gives the messages in queue order.
	/// </summary>
	public interface IMessageQueue : IEnumerable
	{
		event EventArrivedHandler Notify;

		void Enqueue(Message msg, string label);

		/// <summary>
		/// Takes the first message, or returns null when the queue is empty.
		/// </summary>
		Message Dequeue();

		int GetCount();

		/// <summary>
		/// The sum of the queued messages' sizes.
		/// </summary>
		ulong GetBytes();

		/// <summary>
		/// The place of the first queued message for the same path (letter case ignored), or -1.
		/// </summary>
		int Find(Message msg);

		/// <summary>
		/// The queued messages, in order.
		/// </summary>
		Array Copy();

		object GetSyncRoot();

		/// <summary>
		/// Signalled when a message is enqueued.
		/// </summary>
		WaitHandle GetWaitHandle();
	}
}
