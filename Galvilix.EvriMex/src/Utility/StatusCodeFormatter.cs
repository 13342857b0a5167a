/*
 * Turns a StatusCode value into display text. It splits the value into a base part and an extended
 * part with the BaseStatus and ExtendedStatus masks, then appends a localized string for each
 * recognized part. The strings are read once from the FormStrings resources when the class is
 * first used, so they follow the thread's UI culture at that moment and do not change if the
 * culture changes later.
 */
using System.Text;
using System.Resources;
using System.Reflection;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Only static members are used; the private constructor keeps callers from creating an
	/// instance.
	/// </summary>
	public class StatusCodeFormatter
	{
		private StatusCodeFormatter()
		{
			// Not instantiable.
		}

        public static ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
        public static string stoppedString = resourcesFormStrings.GetString("Stopped.Text");
        public static string idleString = resourcesFormStrings.GetString("Idle.Text");
        public static string initializingString = resourcesFormStrings.GetString("Initializing.Text");
        public static string rebuildingString = resourcesFormStrings.GetString("Rebuilding.Text");
        public static string pendingString = resourcesFormStrings.GetString("Pending.Text");
        public static string runningString = resourcesFormStrings.GetString("Running.Text");
        public static string suspendedString = resourcesFormStrings.GetString("Suspended.Text");
        public static string waitingAvailableString = resourcesFormStrings.GetString("WaitingAvailable.Text");
        public static string queueRetryString = resourcesFormStrings.GetString("QueueRetry.Text");
        public static string interventionRequiredString = resourcesFormStrings.GetString("InterventionRequired.Text");

		public static string ToFriendlyString(StatusCode code)
		{
			// The one-argument overload always includes the extended text.
			return ToFriendlyString(code, true);
		}
		
		public static string ToFriendlyString(StatusCode code, bool includeExtended)
		{
			StringBuilder statusBuilder = new StringBuilder();
			
			// Masking lets one value carry both parts, so each switch matches its own bits without
			// the other part getting in the way.
			StatusCode baseStatusCode = code & StatusCode.BaseStatus;
			StatusCode extendedStatusCode = code & StatusCode.ExtendedStatus;
			
			// A base value with no case here appends nothing, so the result can be an empty
			// string.
			switch(baseStatusCode)
			{
				case StatusCode.Stopped:
                    statusBuilder.Append(StatusCodeFormatter.stoppedString);
					break;
				case StatusCode.Idle:
                    statusBuilder.Append(StatusCodeFormatter.idleString);
					break;
				case StatusCode.Initializing:
                    statusBuilder.Append(StatusCodeFormatter.initializingString);
					break;
				case StatusCode.Rebuilding:
                    statusBuilder.Append(StatusCodeFormatter.rebuildingString);
					break;
				case StatusCode.Pending:
                    statusBuilder.Append(StatusCodeFormatter.pendingString);
					break;
				case StatusCode.Running:
                    statusBuilder.Append(StatusCodeFormatter.runningString);
					break;
				case StatusCode.Suspended:
                    statusBuilder.Append(StatusCodeFormatter.suspendedString);
					break;
			}
							
			// Extended text is appended straight after the base text with no separator, so any
			// spacing must come from the resource strings. With includeExtended false, only the
			// base text is returned.
			if(includeExtended)
			{
				switch(extendedStatusCode)
				{
					// Warning is shown with the QueueRetry string, not a string of its own name.
					case StatusCode.Waiting:
                        statusBuilder.Append(StatusCodeFormatter.waitingAvailableString);
						break;
					case StatusCode.Warning:
                        statusBuilder.Append(StatusCodeFormatter.queueRetryString);
						break;
					case StatusCode.UserInterventionRequired:
                        statusBuilder.Append(StatusCodeFormatter.interventionRequiredString);
						break;
				}
			}

			return statusBuilder.ToString();	
		}
	}
}
