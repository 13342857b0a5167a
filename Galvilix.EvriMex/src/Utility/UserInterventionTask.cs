/*
 * The base for intervention tasks, where subclasses supply Run. Each instance gets a new Guid when
 * built and may hold an exception and context, which the parameterless constructor leaves null.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	[Serializable]
	public abstract class UserInterventionTask : IUserInterventionTask
	{
		protected Guid mId;
		public abstract bool Run(Form parentForm, object context);
		private object mContext;
		private Exception mOriginalException;

		public Exception OriginalException
		{
			get
			{
				return mOriginalException;
			}
		}

		public object Context
		{
			get
			{
				return mContext;
			}
		}

		public Guid TaskId
		{
			get
			{
				return mId;
			}
		}

		public UserInterventionTask()
		{
			mId = Guid.NewGuid();
		}

		public UserInterventionTask(Exception originalException, object context)
		{
			mOriginalException = originalException;
			mContext = context;
			mId = Guid.NewGuid();
		}

		/// <summary>
		/// Equality rests only on TaskId, so exception and context are ignored, and null or
		/// non-task arguments compare unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			UserInterventionTask t = obj as UserInterventionTask;

			if (t == null)
			{
				return false;
			}
			return (t.TaskId == this.TaskId);
		}

		/// <summary>
		/// Hashes the same Guid that Equals compares, so equal tasks hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return mId.GetHashCode();
		}
	}
}
