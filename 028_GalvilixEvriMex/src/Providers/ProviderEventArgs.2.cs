namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Success is fixed at 0. The other codes count up in declaration order, so inserting one
	/// renumbers those after it.
	/// </summary>
	public enum ResultCode
	{
		Success = 0,
		OutOfSpaceError,
		AccountError,
		ConfigurationError,
		GeneralError,
		IOError,
		RejectedError,
		NothingToDo,
		FileNotFoundError,
		Incomplete,
		OutOfTempSpaceError,
		InvalidPasswordError,
		Info,
		Deleted,
		OutOfDestinationSpaceError,
		DestNotAvail,
		PathTooLong,
		SizeExceedsDriveFormat,
		// the names the backup providers give two of the codes above
		InvalidParameters = ConfigurationError,
		ErrorPasswordInvalid = InvalidPasswordError
	}

	public delegate void ProviderEventHandler(object o, ProviderEventArgs a);
	public delegate void UploadProviderEventHandler(object o, ProviderEventArgs a);
}
