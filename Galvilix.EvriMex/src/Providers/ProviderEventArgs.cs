/*
 * Carries the outcome of a provider operation to event handlers: a file, a result code and a
 * message. Depending on which constructor built it, it also holds either a download notify
 * parameter or a queue message, and the other stays null. All properties are read-only, so values
 * are fixed at construction.
 */
using System;
using System.Security.Permissions;
using Galvilix.Utility;
using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex.Providers
{
	[Serializable()]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class ProviderEventArgs : EventArgs
	{
		#region	Variables
		/// <summary>
		/// Protected so derived event args, such as the restore-completed one, can format these
		/// fields in their own ToString.
		/// </summary>
		protected ResultCode				mResult;
		protected string					mMessage;
		protected string					mFile;
		protected DownloadNotifyParam		mDnp;
		protected Message					mMsg;
		#endregion
		#region	Properties
		public DownloadNotifyParam Dnp
		{
			get	{ return mDnp; }
		}
		public string Message 
		{
			get {
					return mMessage;
				}
		}
		public string File
		{
			get	{ return mFile;	}
		}
		public ResultCode Result 
		{
			get	{ return mResult; }
		}
		public Message Msg
		{
			get { return mMsg;	}
		}
        #endregion
		#region	Class Constructors
		public ProviderEventArgs(string file, ResultCode result, string message)
		{
			mFile		= file;
			mResult	= result;
			mMessage	= message;
		}
		public ProviderEventArgs(string file, ResultCode result, string message, DownloadNotifyParam dnp)
		{
			mFile		= file;
			mResult		= result;
			mMessage	= message;
			mDnp		= dnp;
		}
		public ProviderEventArgs(string file, ResultCode result, string message, Message msg)
		{
			mFile		= file;
			mResult		= result;
			mMessage	= message;
			mMsg		= msg;
		}
		#endregion
		#region	Class Methods
		public override string ToString()
		{
			// Returns only the message, leaving out file and result, so an empty message gives an
			// empty string.
			return mMessage;
		}
		#endregion
	}
}
