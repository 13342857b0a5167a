using System;

namespace Galvilix.EvriMex.MessageQueue
{
	[Serializable]
	public class MessageQueueEventArgs : EventArgs
	{
		public enum OperationCode
		{
			Enqueue,
			Dequeue,
			Update
		}

		private OperationCode mOperation;
		private Message mMessage;

		public MessageQueueEventArgs(OperationCode operation, Message message)
		{
			mOperation = operation;
			mMessage = message;
		}

		public OperationCode Operation
		{
			get { return mOperation; }
		}

		public Message Message
		{
			get { return mMessage; }
		}

		public override string ToString()
		{
			return String.Format("{0} {1}", mOperation, mMessage);
		}
	}
}
