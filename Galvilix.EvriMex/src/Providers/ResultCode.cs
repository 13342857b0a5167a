/*
 * Lists provider outcomes numbered from Success = 0 up to SizeExceedsDriveFormat = 17, then adds
 * aliases that share those values, and declares two event handler delegates of identical
 * signature.
 */
namespace Galvilix.EvriMex.Providers
{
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
		ErrorPasswordInvalid = InvalidPasswordError,
		// the names the sync providers give the codes above
		NONE = Success, SUCCESS = Success, Success_No_Sync_Status = NothingToDo, BACKUP_NOT_NECESSARY = NothingToDo,
		/// <summary>
		/// Aliases are the same value: UNABLE_TO_CONNECT and INVALID_DESTINATION both equal
		/// DestNotAvail (15), so a switch cannot list both as cases, and ToString may return any
		/// name of that value.
		/// </summary>
		UNABLE_TO_CONNECT = DestNotAvail, INVALID_DESTINATION = DestNotAvail, Login_Failed = AccountError,
		BAD_PASSWORD = InvalidPasswordError, FileStoreError = IOError, FAILURE_CORRUPTEDSTORE = IOError,
		FAILURE_OUTOFSPACE = OutOfDestinationSpaceError, FAILURE_SYNCRULEVIOLATION = FileNotFoundError,
		UNKNOWN_ERROR = GeneralError, UNDEFINED_ERROR = GeneralError, GeneralProviderError = GeneralError,
		FAILURE_UNEXPECTEDERROR = GeneralError
	}

	public delegate void ProviderEventHandler(object o, ProviderEventArgs a);
	public delegate void UploadProviderEventHandler(object o, ProviderEventArgs a);
}
