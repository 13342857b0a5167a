using System;

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// This class is simply a helper object for returning data
    /// from the OnlineUserRegistration class.
    /// </summary>
    public class OnlineUserRegistrationResponse
    {
        /// <summary>
        /// Member variables
        /// </summary>
        public bool RegisterNewUser;
        /// <summary>
        /// Set when the response comes from one of the verification methods.
        /// </summary>
        public bool VerifyUser;
        /// <summary>
        /// "0" means success and "-1" a failure without a usable server reply; any other value is a
        /// server code.
        /// </summary>
        public String ErrorCode = String.Empty;
        public String ErrorMessage = String.Empty;
        public String ErrorTitle = String.Empty;
        /// <summary>
        /// Filled only by a successful VerifyLogin, for a later AuthorizeAccount.
        /// </summary>
        public String RequestToken = String.Empty;
        public String RequestTokenSecret = String.Empty;
        /// <summary>
        /// Holds a suggested user name for code 204, or the list of user names for code 218.
        /// </summary>
        public object OptionalData;

        /// <summary>
        /// Constructor that doesn't do much but give you a return
        /// value to process for an OnlineUserRegistration operation
        /// </summary>
        /// <param name="errorCode"></param>
        public OnlineUserRegistrationResponse(String errorCode)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor that sets the status and error information.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorTitle"></param>
        public OnlineUserRegistrationResponse(String errorCode, String errorMessage, String errorTitle)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorTitle = errorTitle;
        }

        /// <summary>
        /// Constructor that sets the status and error information.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorTitle"></param>
        /// <param name="optionalData">Some data</param>
        public OnlineUserRegistrationResponse(String errorCode, String errorMessage, String errorTitle, object optionalData)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorTitle = errorTitle;
            OptionalData = optionalData;
        }
    }
}
