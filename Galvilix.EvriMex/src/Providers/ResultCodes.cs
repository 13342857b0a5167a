using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Providers
{
	public class ResultCodes
	{
		/// <summary>
		/// Members take implicit values counting up from Success = 0, so inserting one shifts every
		/// later value; append new codes at the end.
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
			OutOfTempSpaceError,	// Out of local space
			InvalidPasswordError,
			Info,					// Informational
			Deleted,				// Target file was deleted
			OutOfDestinationSpaceError,
			DestNotAvail,
			PathTooLong,			// [ticket #1277]
			SizeExceedsDriveFormat,

			// The names the monitor reads.
			SUCCESS = Success,
			NOTHING_TO_DO = NothingToDo,
		}

		/// <summary>
		/// Returns the culture specific string for the indicated result code.
		/// </summary>
		/// <param name="code">The result code to describe.</param>
		/// <returns>The localized text, or the code's name if there is none.</returns>
		public static string ResultCodeText(ResultCode code)
		{
			// Each call builds a new ResourceManager and resets the calling thread's UI culture to
			// the branding language, a change that outlasts the call.
			ResourceManager rm =
					new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());

			// make sure we get the correct UI language
			// GetString() is using the CurrentUICulture, not the CurrentCulture
			// Branding should only perturb the culture in specific situations, like for Japan, but
			// we're putting this in place in case something gets mangled.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);
			
			// Codes with no case below, such as SizeExceedsDriveFormat, return this enum name; a
			// matched case replaces it even when GetString returns null for a missing key.
			string text = code.ToString();					// if nothing else works, get this

			switch (code)
			{
				case ResultCode.Success:
					text = rm.GetString("Success.Text");
					break;

				case ResultCode.OutOfSpaceError:
					text = rm.GetString("OutOfSpace.Text");
					break;

				case ResultCode.AccountError:
					text = rm.GetString("AccountError.Text");
					break;

				case ResultCode.ConfigurationError:
					text = rm.GetString("ConfigurationError.Text");
					break;

				case ResultCode.GeneralError:
					text = rm.GetString("GeneralError.Text");
					break;

				// Resource keys don't all follow the enum names, for example IOError reads
				// ReadWriteError.Text; keep the pairs when renaming either side.
				case ResultCode.IOError:
					text = rm.GetString("ReadWriteError.Text");
					break;

				case ResultCode.RejectedError:
					text = rm.GetString("Rejected.Text");
					break;

				case ResultCode.NothingToDo:
					text = rm.GetString("NothingToDo.Text");
					break;

				case ResultCode.FileNotFoundError:
					text = rm.GetString("FileNotFound.Text");
					break;

				case ResultCode.Incomplete:
					text = rm.GetString("Incomplete.Text");
					break;

				case ResultCode.OutOfTempSpaceError:
					text = rm.GetString("OutOfLocalSpaceCaption.Text");
					break;

				case ResultCode.InvalidPasswordError:
					text = rm.GetString("InvalidPasswordCaption.Text");
					break;

				case ResultCode.Info:
					text = rm.GetString("Info.Text");
					break;

				case ResultCode.Deleted:
					text = rm.GetString("Deleted.Text");
					break;

				case ResultCode.OutOfDestinationSpaceError:
					text = rm.GetString("DestOutOfSpace.Text");
					break;

				case ResultCode.DestNotAvail:
					text = rm.GetString("DestNotAvail.Text");
					break;
				case ResultCode.PathTooLong:	// [ticket #1277]
					text = rm.GetString("PathTooLong.Text");
					break;
			}

			return text;
		}
	}
}
