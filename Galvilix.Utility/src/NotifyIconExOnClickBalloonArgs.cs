using System;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Galvilix.Utility
{
	//============================================================
	//				class NotifyIconExOnClickBalloonArgs
	//============================================================

	/// <summary>Container class used to pass information to a NotifyIconEx click event</summary>
	public class NotifyIconExOnClickBalloonArgs
	{
		private object mObjectParam;
		private Guid mReferenceId;

		/// <summary>Constructor.</summary>
		public NotifyIconExOnClickBalloonArgs(Guid id)
		{
			mReferenceId = id;
		}

		/// <summary>Constructor.</summary>
		public NotifyIconExOnClickBalloonArgs(Guid id, object obj)
		{
			mReferenceId = id;
			mObjectParam = obj;
		}

		/// <summary>Returns the Guid object id.</summary>
		public Guid EventId
		{
			get { return mReferenceId; }
		}

		/// <summary>Returns the Object param.</summary>
		public object ObjParam
		{
			get { return mObjectParam; }
		}
	}
}
