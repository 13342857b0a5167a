/*
 * Handles account creation, login and OAuth token exchange with the application server through one
 * HttpConnect that is created lazily, and turns the server's reply codes into
 * OnlineUserRegistrationResponse objects with localized message and title text. Each network step
 * runs in a retry loop. A general error with budget left marks the server TIMEOUT and tries again,
 * an unavailable server marks it DOWN and stops, and any other exception ends the step with its
 * default result. A successful CreateNewAccount goes straight on to VerifyNewUserAccount with
 * three retries. VerifyLogin returns the request token and secret that AuthorizeAccount needs, and
 * AuthorizeAccount relies on the connection an earlier call created.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using Galvilix.Utility;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// This class should interpret the responses we get from the Server and 
    /// send proper result to the requester.
    /// </summary>
    public class OnlineUserRegistration
    {
        /// <summary>
        /// Max username Length
        /// </summary>
        public const int MAX_USERNAME_LENGTH = 255;

        /// <summary>
        /// Min username length
        /// </summary>
        public const int MIN_USERNAME_LENGTH = 4;

        /// <summary>
        /// Max password Length
        /// </summary>
        public const int MAX_PASSWORD_LENGTH = 6;

        private const int MAX_RETRY_DELAY = 3000;

        /// <summary>
        /// One connection serves every call on this instance; all methods except AuthorizeAccount
        /// create it on first use.
        /// </summary>
        private HttpConnect mConn;

        /// <summary>
        /// Looks up the localized message and title texts by key, such as
        /// "OnlineIncorrectPassword.Text", from the FormStrings resources in this assembly.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Culture for the branding language, built with user overrides turned off.
        /// </summary>
        private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);

        /// <summary>
        /// Create a new account with these specfic parameters and handle things such as username isn't available.
        /// </summary>
        public OnlineUserRegistrationResponse CreateNewAccount(string email, string userName, string firstName, string lastName, string password, bool bNewUser, int retries)
        {
            // Stays null until a server reply is parsed. On success the caller gets whatever
            // VerifyNewUserAccount returns, a server error gets a mapped response, and a null left
            // at the end becomes "-1".
            OnlineUserRegistrationResponse ret = null;
            // The connection is created on first use and reused by later calls.
            if (mConn == null)
            {
                mConn = new HttpConnect();
            }
            // Stays empty when every attempt fails, and that empty text still goes to the parser
            // below.
            String response = String.Empty;
            try
            {
                // bNewUser is sent as the integer 1 or 0.
                response = mConn.CreateUser(userName, firstName, lastName, email, password, (bNewUser?1:0));
            }
            catch (Exception e)
            {
                // Retries recurse rather than loop: with retries 3, up to four CreateUser calls
                // are made, each with one retry fewer, and the innermost result is returned
                // directly. An exhausted budget, or an exception of neither kind, falls through
                // with an empty response.
                if (HttpConnect.IsGeneralError(e.Message))
                {
                    if (retries > 0)
                    {
                        // Marks the server as timed out before each new attempt; the log shows the
                        // remaining count over a fixed 3.
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                        DBG.INFO(String.Format("OnlineUserRegistration::CreateNewAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                        return CreateNewAccount(email, userName, firstName, lastName, password, bNewUser, retries - 1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                {
                    // An unreachable server is recorded as DOWN and no retry is made.
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                }
            }
            ResponseParser responseParser = new ResponseParser(response);

            if (responseParser != null)
            {
                // A valid status means the account now exists, so it is signed in at once with a
                // fixed budget of three retries, and that verify response is returned as is.
                if (responseParser.isValidStatus())
                {
                    DBG.INFO("OnlineUserRegistration::CreateNewAccount() - " + userName);
                    ret = VerifyNewUserAccount(userName, password, 3);
                }
                else
                {
                    DBG.ERROR("### OnlineUserRegistration::CreateNewAccount() - " + response);
                    String message = String.Empty;
                    // The server code picks the message; a code not listed below is reported as
                    // "-1" with empty text.
                    String errorCode = responseParser.getCode();
                    String errorTitle = String.Empty;
                    object optionalData = null;
                    switch (errorCode)
                    {
                        // The server's own message is inserted into the localized
                        // invalid-characters text.
                        case "217":
                            message = String.Format(resourcesFormStrings.GetString("OnlineInvalidChars.Text"), 
                                responseParser.getMessage());
                            errorTitle = resourcesFormStrings.GetString("OnlineAccountIllegalCharactersError.Text");
                            break;
                        case "204":
                            message = String.Format(resourcesFormStrings.GetString("OnlineUserNameNotAvailable.Text"), userName);
                            errorTitle = resourcesFormStrings.GetString("OnlineAccountAlreadyExistsErrorTitle.Text");
                            // For a taken username the server's suggested name goes back as
                            // OptionalData, so the caller can offer it.
                            optionalData = responseParser.getSuggestedName();
                            break;
                        case "211":
                            message = String.Format(resourcesFormStrings.GetString("OnlineAccountEmailAlreadyExists.Text"), email);
                            errorTitle = resourcesFormStrings.GetString("OnlineAccountAlreadyExistsErrorTitle.Text");
                            break;
                        case "201":
                            // The server message comes first on its own line, followed by the
                            // localized incorrect-password text.
                            message = String.Format("{0}\n", responseParser.getMessage()) + resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                            errorTitle = resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text");
                            break;
                        case "28":
                            // Message and title both use the same authentication-failed text with
                            // the email filled in.
                            message = String.Format(resourcesFormStrings.GetString("OnlineAuthenticationFailed.Text"), email);
                            errorTitle = String.Format(resourcesFormStrings.GetString("OnlineAuthenticationFailed.Text"), email);
                            break;
                        // Codes 219 and 61 share one branch: the raw server message under the
                        // authentication-failed title.
                        case "219":
                        case "61":
                            message = responseParser.getMessage();
                            errorTitle = resourcesFormStrings.GetString("OnlineAuthenticationFailed.Text");
                            break;
                        default:
                            // Any other code is reported as "-1" with empty message and title.
                            errorCode = "-1";
                            break;
                    }
                    ret = new OnlineUserRegistrationResponse(errorCode, message, errorTitle, optionalData);
                    // Only this error path sets RegisterNewUser; the success path returns the
                    // verify response, which carries VerifyUser instead.
                    ret.RegisterNewUser = true;
                }
            }
            if (ret == null)
            {
                ret = new OnlineUserRegistrationResponse("-1");
            }
            return ret;
        }

        /// <summary>
        /// Once a user has been created successfully this method can be called to update additional settings.
        /// </summary>
        /// <param name="keepUpdated">When set to true, keep the values TRUE</param>
        /// <param name="retries">Number of retries</param>
        /// <returns></returns>
        public string UpdateOptInInformation(bool keepUpdated, int retries)
        {
            // Returns the raw server reply rather than a parsed response, and an empty string when
            // every attempt fails.
            if (mConn == null)
            {
                mConn = new HttpConnect();
            }

            string response = String.Empty;
            try
            {
                // keepUpdated is passed straight to SetEmailPreferences.
                response = mConn.SetEmailPreferences(keepUpdated);
            }
            catch (Exception e)
            {

                // Like CreateNewAccount this retries by recursion, but the inner call's text is
                // stored in response and returned through the same final line.
                if (HttpConnect.IsGeneralError(e.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                        DBG.INFO(String.Format("OnlineUserRegistration::CreateNewAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));

                        response = UpdateOptInInformation(keepUpdated, retries-1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                {
                    // DOWN is recorded and the empty response is returned.
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                }
            }
            return response;            
        }



        /// <summary>
        /// Signs a user in with name and password and sets up OAuth access by one of two paths.
        /// With no stored access token it gets a request token, verifies the user against it and
        /// trades it for an access token. With a stored token it verifies against that token and
        /// then loads the user's names and emails into ConfigManager. An empty userName, a failed
        /// request token or a failed verify on the stored-token path all give "-1", and every
        /// result has VerifyUser set.
        /// </summary>
        public OnlineUserRegistrationResponse VerifyNewUserAccount(string userName, String password, int retries)
        {
            string response = null;
            bool doRepeat = false;
            // Keeps the caller's budget, so each later step starts again with the full count.
            int retryCount = retries;
            OnlineUserRegistrationResponse resp = null;
            // An empty name skips all server calls and ends in "-1"; a null name throws here.
            if (userName.Length > 0)
            {
                if (mConn == null)
                {
                    mConn = new HttpConnect();
                }

                // Generate request token from OAuth
                if (String.IsNullOrEmpty(ConfigManager.Instance.AccessToken))
                {
                    // No stored access token means a full OAuth exchange is needed before the user
                    // counts as signed in.
                    String requestToken = String.Empty;
                    String requestTokenSecret = String.Empty;
                    bool c_ret = false;
                    // Added retry logic 
                    do
                    {
                        try
                        {
                            // Cleared before the call, so a success, or an exception of an
                            // unhandled kind, ends the loop.
                            doRepeat = false;
                            c_ret = mConn.GenerateRequestToken(out requestToken, out requestTokenSecret);
                            doRepeat = false;
                            // Restores the budget after a success, so the next step has its full
                            // number of retries.
                            retries = retryCount;
                        }
                        catch (Exception e)
                        {
                            if (HttpConnect.IsGeneralError(e.Message))
                            {
                                // With retries 3 the call is tried up to four times: three
                                // failures count down 3, 2, 1 to 0, and a fourth failure breaks
                                // out.
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                    DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                    retries--;
                                    doRepeat = true;
                                }
                                else
                                {
                                    doRepeat = false;
                                    // Out of retries: c_ret stays false, so no token is used and
                                    // the method ends in "-1".
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                            {
                                // An unreachable server is marked DOWN and not retried.
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                doRepeat = false;
                                break;
                            }
                        }
                    }
                    while (doRepeat);
                    // Verification goes on only if a request token was granted; otherwise resp
                    // stays null.
                    if (c_ret)
                    {
                        DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Request Token = {0}", requestToken));

                        doRepeat = false;
                        retries = retryCount;
                        do
                        {
                            try
                            {
                                doRepeat = false;
                                // The username and password are checked against the fresh request
                                // token.
                                response = mConn.VerifyUsername("POST", userName, password, requestToken);
                                doRepeat = false;
                                retries = retryCount;
                            }
                            catch (Exception e)
                            {
                                if (HttpConnect.IsGeneralError(e.Message))
                                {
                                    if (retries > 0)
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                        DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                        retries--;
                                        doRepeat = true;
                                    }
                                    else
                                    {
                                        doRepeat = false;
                                        break;
                                    }
                                }
                                else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                    doRepeat = false;
                                    break;
                                }
                            }
                        }
                        while (doRepeat);

                        // If every verify attempt failed, response is still null here and is
                        // parsed as is.
                        ResponseParser responseParser = new ResponseParser(response);
                        if (responseParser != null)
                        {
                            String message = String.Empty;
                            String title = String.Empty;

                            // The server code is kept as the result code unless the token step
                            // below replaces it.
                            String code = responseParser.getCode();
                            if (responseParser.isValidStatus())
                            {
                                DBG.INFO("User Verified");

                                doRepeat = false;
                                retries = retryCount;
                                bool b_ret = false;
                                do
                                {
                                    try
                                    {
                                        doRepeat = false;
                                        // For a verified user, the request token and secret are
                                        // exchanged for an access token; the log below then reads
                                        // the token from ConfigManager.
                                        b_ret = mConn.GenerateAccessToken(requestToken, requestTokenSecret);
                                        doRepeat = false;
                                        retries = retryCount;
                                    }
                                    catch (Exception e)
                                    {
                                        if (HttpConnect.IsGeneralError(e.Message))
                                        {
                                            if (retries > 0)
                                            {
                                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                                DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                                retries--;
                                                doRepeat = true;
                                            }
                                            else
                                            {
                                                doRepeat = false;
                                                break;
                                            }
                                        }
                                        else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                                        {
                                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                            doRepeat = false;
                                            break;
                                        }
                                    }
                                }
                                while (doRepeat);

                                if (b_ret)
                                {
                                    DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Access Token = {0}",
                                        ConfigManager.Instance.AccessToken));
                                    // "0" marks full success; a failed exchange gives "-1" with
                                    // empty message and title.
                                    code = "0";
                                }
                                else
                                {
                                    DBG.INFO("OnlineUserRegistration::VerifyNewUserAccount() - GenerateAccessToken - failed");
                                    code = "-1";
                                }
                                
                            }
                            else if (responseParser.getCode() == "201" || responseParser.getCode() == "200")
                            {
                                // Codes 201 and 200 put the server message above the localized
                                // incorrect-password text.
                                message = String.Format("{0}\n", responseParser.getMessage()) + resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                                title = resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text");
                            }
                            else
                            {
                                // Any other failure shows only the localized incorrect-password
                                // text, but the server's own code stays in the response.
                                message = resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                                title = resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text");
                            }


                            // Built for every parsed reply on this path, so success, token failure
                            // and server errors all return from here.
                            resp = new OnlineUserRegistrationResponse(code, message, title);
                        }
                    }
                }
                else
                {
                    doRepeat = false;
                    retries = retryCount;
                    do
                    {
                        try
                        {
                            doRepeat = false;
                            // With a stored access token the credentials are checked against it,
                            // and no new request token is fetched.
                            response = mConn.VerifyUsername("POST", userName, password, ConfigManager.Instance.AccessToken);
                            doRepeat = false;
                            retries = retryCount;
                        }
                        catch (Exception e)
                        {
                            if (HttpConnect.IsGeneralError(e.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                    DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                    retries--;
                                    doRepeat = true;
                                }
                                else
                                {
                                    doRepeat = false;
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                doRepeat = false;
                                break;
                            }
                        }
                    }
                    while (doRepeat);

                    ResponseParser responseParser = new ResponseParser(response);

                    // A failed verify leaves resp null, which becomes "-1" below.
                    if (responseParser != null && responseParser.isValidStatus())
                    {
                        DBG.INFO("OnlineUserRegistration::VerifyNewUserAccount() - User Verified");
                        // Get first name and last name
                        doRepeat = false;
                        retries = retryCount;
                        do
                        {
                            try
                            {
                                doRepeat = false;
                                // A verified user's profile is fetched next, so names and emails
                                // can be stored.
                                response = mConn.GetUserInfoFromServer(userName);
                                doRepeat = false;
                                retries = retryCount;
                            }
                            catch (Exception e)
                            {
                                if (HttpConnect.IsGeneralError(e.Message))
                                {
                                    if (retries > 0)
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                        DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                        retries--;
                                        doRepeat = true;
                                    }
                                    else
                                    {
                                        doRepeat = false;
                                        break;
                                    }
                                }
                                else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                    doRepeat = false;
                                    break;
                                }
                            }
                        }
                        while (doRepeat);

                        ResponseParser rp = new ResponseParser(response);
                        if (rp != null)
                        {
                            // rp's code stands unless storing the profile succeeds, in which case
                            // it becomes "0".
                            String code = rp.getCode();
                            String message = String.Empty;
                            String title = String.Empty;
                            if (rp.isValidStatus())
                            {
                                try
                                {
                                    // If reading or storing these values throws, the error is
                                    // logged and the server code is returned instead of "0".
                                    ConfigManager.Instance.FirstName = rp.getUserFirstName();
                                    ConfigManager.Instance.LastName = rp.getUserLastName();
                                    String[] emails = rp.getEmails();
                                    // A single address is stored as is. Otherwise all addresses
                                    // are joined with commas, so ["a@x", "b@x"] becomes "a@x,b@x",
                                    // and an empty array stores an empty string.
                                    if (emails.Length == 1)
                                    {
                                        ConfigManager.Instance.ClientEmail = emails[0];
                                    }
                                    else
                                    {
                                        String emailaddresses = String.Empty;
                                        for (int i = 0; i < emails.Length; i++)
                                        {
                                            emailaddresses += emails[i];
                                            if (i < emails.Length - 1)
                                            {
                                                emailaddresses += ",";
                                            }
                                        }
                                        ConfigManager.Instance.ClientEmail = emailaddresses;
                                    }

                                    code = "0";
                                }
                                catch (Exception e)
                                {
                                    DBG.ERROR(e.ToString());
                                }
                            }
                            else if (rp.getCode() == "202" || responseParser.getCode() == "201" || responseParser.getCode() == "200")
                            {
                                // Codes 202, 201 and 200 put a server message above the localized
                                // incorrect-password text; other failures show that text alone.
                                message = String.Format("{0}\n", responseParser.getMessage()) + resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                                title = resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text");
                            }
                            else
                            {
                                message = resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                                title = resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text");
                            }


                            // Built for every parsed profile reply, whatever its status.
                            resp = new OnlineUserRegistrationResponse(code, message, title);
                        }
                    }
                }
            }
            // Covers every path that produced no response object.
            if (resp == null)
            {
                resp = new OnlineUserRegistrationResponse("-1");
            }

            // Set on every response this method returns.
            resp.VerifyUser = true;
            return resp;
        }

        /// <summary>
        /// Verify the username/password with the server.
        /// </summary>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <param name="retries">number of times to re-try.</param>
        /// <returns></returns>
        public OnlineUserRegistrationResponse VerifyLogin(string userName, String password, int retries)
        {
            // Checks the credentials with a newly obtained request token. On success it returns
            // that token and its secret; it does not produce an access token itself.
            OnlineUserRegistrationResponse resp = null;
            bool doRepeat = false;
            int retryCount = retries;
            // An empty name skips the server and returns "-1".
            if (userName.Length > 0)
            {
                if (mConn == null)
                {
                    mConn = new HttpConnect();
                }

                // Generate request token from OAuth, also when an access token is stored: the
                // sign-in that follows replaces it
                {
                    String requestToken = String.Empty;
                    String requestTokenSecret = String.Empty;
                    bool c_ret = false;

                    // Added revised retry logic 
                    do
                    {
                        try
                        {
                            doRepeat = false;
                            // Same retry shape as the other methods: a budget of 3 allows four
                            // attempts, and an exception of any other kind ends the loop with
                            // c_ret false.
                            c_ret = mConn.GenerateRequestToken(out requestToken, out requestTokenSecret);
                            doRepeat = false;
                            retries = retryCount;
                        }
                        catch (Exception e)
                        {
                            if (HttpConnect.IsGeneralError(e.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                    DBG.INFO(String.Format("OnlineUserRegistration::VerifyLogin() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                    retries--;
                                    doRepeat = true;
                                }
                                else
                                {
                                    doRepeat = false;
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                doRepeat = false;
                                break;
                            }
                        }
                    }
                    while (doRepeat);
                    // Without a request token no login is attempted and the result is "-1".
                    if (c_ret)
                    {
                        DBG.INFO(String.Format("OnlineUserRegistration::VerifyLogin() - Request Token = {0}", requestToken));
                        String response = String.Empty;
                        doRepeat = false;
                        retries = retryCount;
                        do
                        {
                            try
                            {
                                doRepeat = false;
                                // This login call sends only the name and password; the request
                                // token is not passed to it.
                                response = mConn.VerifyLogin("POST", userName, password);
                                doRepeat = false;
                                retries = retryCount;
                            }
                            catch (Exception e)
                            {
                                if (HttpConnect.IsGeneralError(e.Message))
                                {
                                    if (retries > 0)
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                        DBG.INFO(String.Format("OnlineUserRegistration::VerifyLogin() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                        retries--;
                                        doRepeat = true;
                                    }
                                    else
                                    {
                                        doRepeat = false;
                                        break;
                                    }
                                }
                                else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                    doRepeat = false;
                                    break;
                                }
                            }
                        }
                        while (doRepeat);

                        // If every attempt failed, response is still empty here.
                        ResponseParser responseParser = new ResponseParser(response);
                        String username = String.Empty;
                        if (responseParser != null && responseParser.isValidStatus())
                        {
                            DBG.INFO("OnlineUserRegistration::VerifyLogin() - " + responseParser.getMessage());
                            // The user name from the server's reply, not the userName argument, is
                            // stored in ConfigManager.
                            username = responseParser.getUserName();
                            ConfigManager.Instance.UserName = username;
                            resp = new OnlineUserRegistrationResponse("0");
                            // The request token and secret go back to the caller so they can be
                            // handed to AuthorizeAccount, which needs both.
                            resp.RequestToken = requestToken;
                            resp.RequestTokenSecret = requestTokenSecret;
                        }
                        else if (responseParser.getCode() == "201" || responseParser.getCode() == "200" ||
                            responseParser.getCode() == "202" ||
                            responseParser.getCode() == "204" ||
                            responseParser.getCode() == "205" ||
                            responseParser.getCode() == "207" || responseParser.getCode() == "208" ||
                            responseParser.getCode() == "209" || responseParser.getCode() == "210" ||
                            responseParser.getCode() == "211" || responseParser.getCode() == "212" ||
                            responseParser.getCode() == "213" || responseParser.getCode() == "214" ||
                            responseParser.getCode() == "219")
                        {
                            // Each listed failure code gets the server message above the localized
                            // incorrect-password text, and the server code is kept.
                            String message = String.Format("{0}\n", responseParser.getMessage()) + resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                            resp = new OnlineUserRegistrationResponse(responseParser.getCode(), message, resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text"));
                        }
                        else if (responseParser.getCode() == "218")
                        {
                            // Multiple accounts so return the list of associated accounts so we can show it to the client to select from.
                            String[] accounts = responseParser.getUserNames();
                            // The name array travels in OptionalData, and message and title stay
                            // empty.
                            resp = new OnlineUserRegistrationResponse(responseParser.getCode(), String.Empty, String.Empty, accounts);
                        }
                    }
                }
            }
            // Any other code, an empty userName or a failed token step ends here as "-1".
            if (resp == null)
            {
                resp = new OnlineUserRegistrationResponse("-1");
            }
            resp.VerifyUser = true;
            return resp;
        }

        /// <summary>
        /// Verifies the username/password against the given request token and then
        /// generates the access token for the account.
        /// </summary>
        public OnlineUserRegistrationResponse AuthorizeAccount(string userName, String password, String requestToken, String requestTokenSecret, int retries)
        {
            // mConn is not created here, so it must come from an earlier call on this instance,
            // such as VerifyLogin. A null connection makes the first call throw inside the loop,
            // where it is caught like any other failure.
            String response = String.Empty;
            bool doRepeat = false;
            // Starts at the caller's budget.
            int retryCount = retries;
            do
            {
                try
                {
                    doRepeat = false;
                    response = mConn.VerifyUsername("POST", userName, password, requestToken);
                    doRepeat = false;
                    // Unlike the other methods, success stores the remaining budget in retryCount,
                    // so the access-token step gets only what is left. With retries 3 and one
                    // timeout before success, that step starts with 2.
                    retryCount = retries;
                }
                catch (Exception e)
                {
                    if (HttpConnect.IsGeneralError(e.Message))
                    {
                        // A budget of 3 gives up to four attempts before the loop gives up.
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                            DBG.INFO(String.Format("OnlineUserRegistration::AuthorizeAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                            retries--;
                            doRepeat = true;
                        }
                        else
                        {
                            doRepeat = false;
                            break;
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                        doRepeat = false;
                        break;
                    }
                }
            }
            while (doRepeat);

            // An exhausted or unexpected failure leaves response empty, and it is still parsed.
            ResponseParser responseParser = new ResponseParser(response);
            OnlineUserRegistrationResponse resp = null;
            if (responseParser != null)
            {
                if (responseParser.isValidStatus())
                {
                    DBG.INFO("OnlineUserRegistration::AuthorizeAccount() - User Verified");
                    doRepeat = false;
                    retries = retryCount;
                    bool b_ret = false;
                    do
                    {
                        try
                        {
                            doRepeat = false;
                            // The verified request token and secret are exchanged for an access
                            // token.
                            b_ret = mConn.GenerateAccessToken(requestToken, requestTokenSecret);
                            doRepeat = false;
                            retries = retryCount;
                        }
                        catch (Exception e)
                        {
                            if (HttpConnect.IsGeneralError(e.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TIMEOUT);
                                    DBG.INFO(String.Format("OnlineUserRegistration::VerifyNewUserAccount() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
                                    retries--;
                                    doRepeat = true;
                                }
                                else
                                {
                                    doRepeat = false;
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.DOWN);
                                doRepeat = false;
                                break;
                            }
                        }
                    }
                    while (doRepeat);

                    // Only a granted access token yields "0"; a failed exchange leaves resp null
                    // and returns "-1".
                    if (b_ret)
                    {
                        DBG.INFO(String.Format("OnlineUserRegistration::AuthorizeAccount() - Access Token = {0}",
                            ConfigManager.Instance.AccessToken));
                        resp = new OnlineUserRegistrationResponse("0");
                    }

                }
                else if (responseParser.getCode() == "201" || responseParser.getCode() == "200")
                {
                    // Codes 201 and 200 return the server message with the localized
                    // incorrect-password text and keep their code.
                    String message = String.Format("{0}\n", responseParser.getMessage()) + resourcesFormStrings.GetString("OnlineIncorrectPassword.Text");
                    resp = new OnlineUserRegistrationResponse(responseParser.getCode(), message, resourcesFormStrings.GetString("OnlineAccountLoginErrorTitle.Text"));
                }
                else
                {
                    // Other failure codes are only logged and end as "-1".
                    DBG.ERROR("OnlineUserRegistration::AuthorizeAccount() - " + responseParser.getMessage());
                }
            }
            if (resp == null)
            {
                resp = new OnlineUserRegistrationResponse("-1");
            }
            // Set on every response this method returns.
            resp.VerifyUser = true;
            return resp;
        }

        /// <summary>
        /// Allow the BackupAdapter to process its own messages.
        /// </summary>
        private void ProcessRequestDelay()
        {
            // Runs 31 passes, from 30 down to 0. Each pass pumps the Windows Forms message queue
            // and then sleeps 100 ms, so the UI keeps responding for about 3.1 seconds.
            for (int i = (int)(30); i >= 0; i--)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }
    }
}
