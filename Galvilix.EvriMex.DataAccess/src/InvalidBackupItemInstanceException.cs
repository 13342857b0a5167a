using System;

namespace Galvilix.EvriMex.DataAccess{
	/// <summary>
	/// Summary description for InvalidBackupItemInstanceException.
	/// </summary>
	public class InvalidBackupItemInstanceException : ApplicationException
	{
		/// <summary>
		/// Thrown by ItemInstance.Get when no row matches the requested id.
		/// </summary>
		public InvalidBackupItemInstanceException() {}
	}
}
