/*
 * Registers new accounts and signs users in through one shared OnlineUserRegistration object, then
 * copies the accepted profile data into ConfigManager. Every outcome passes through
 * HandleResponse, which treats only code "0" as success and otherwise routes the error to a form
 * control through the caller's SetErrorDelegate or shows a message box. CreateNewAccount makes one
 * more attempt when the server answers 204 with a suggested login name. Login first runs
 * VerifyExistingAccount, which checks the credentials, may ask the user to pick one of several
 * accounts, and authorizes with the returned token. Only after that does Login fetch the user's
 * profile, retrying on timeouts, and store names and emails. All state is held in static fields,
 * so every caller and form shares the same registration object and connection field.
 */
using System;
using System.Management;
using System.Windows.Forms;
using Galvilix.Utility;
using System.Security.Permissions;
using Galvilix.EvriMex.UI;
using System.Resources;
using System.Reflection;
using System.Globalization;
namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// Lets the form mark the offending control with the server error code and a message.
    /// </summary>
    public delegate void SetErrorDelegate(Control userControl, String errorCode, String errorMessage, Object optionalData);

    /// <summary>
    /// Static helpers that register and sign in users through the online registration service and
    /// show server errors on the form.
    /// </summary>
    public class RegisterUser
    {
        /// <summary>
        /// Only Login assigns and uses this connection, replacing it with a new HttpConnect each
        /// time verification succeeds.
        /// </summary>
        private static HttpConnect mConn;
        /// <summary>
        /// Looks up the localized captions and message formats that HandleResponse shows, from the
        /// FormStrings resources embedded in the running assembly.
        /// </summary>
        private static ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Built from the branding language with user overrides turned off, so the culture's
        /// defaults apply rather than the Windows user's custom settings.
        /// </summary>
        private static CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
        /// <summary>
        /// A single registration client is shared by every static method here and created once,
        /// when the class is first used.
        /// </summary>
        private static OnlineUserRegistration mOnlineUserRegistration = new OnlineUserRegistration();

        /// <summary>
        /// On success, stores email, user name and names in the configuration; on failure,
        /// HandleResponse shows the error.
        /// </summary>
        static public bool CreateNewAccount(Control parentCtrl, Control emailCtrl, Control passwordCtrl, String username, String firstName, String lastName, bool bNewUser, SetErrorDelegate errorDelegate)
        {
            bool bRet = false;

            // Email and password are read once, so the first attempt and the 204 attempt send the
            // same values.
            String strEmail = emailCtrl.Text;
            String strPassword = passwordCtrl.Text;

            // Error 204 may carry a suggested free login name. The account is then tried once more
            // with that name, and the name actually used is what gets saved.
            OnlineUserRegistrationResponse response = mOnlineUserRegistration.CreateNewAccount(strEmail, username, firstName, lastName, strPassword, bNewUser, HttpConnect.MAX_RETRIES);

            // 204: login name already exists
            if (response.ErrorCode == "204" &&
                response.OptionalData is String)
            {
                // The suggested name replaces the caller's username, so a later success saves the
                // suggested name and not the one typed.
                username = response.OptionalData.ToString();

                // No third attempt is made; if the suggested name is also refused, HandleResponse
                // reports that second response.
                response = mOnlineUserRegistration.CreateNewAccount(strEmail, username, firstName, lastName, strPassword, bNewUser, HttpConnect.MAX_RETRIES);
            }

            // emailCtrl is passed for both the email and the username control, so in this overload
            // username errors such as 204 or 215 mark the email control.
            bRet = HandleResponse(errorDelegate, response, parentCtrl, emailCtrl, emailCtrl, passwordCtrl);

            if (bRet)
            {
                // These values are written only after HandleResponse has confirmed code "0".
                ConfigManager.Instance.ClientEmail = strEmail;
                ConfigManager.Instance.UserName = username;
                ConfigManager.Instance.FirstName = firstName;
                ConfigManager.Instance.LastName = lastName;
            }

            return (bRet);
        }

        /// <summary>
        /// parentCtrl is not used; only a valid server status counts as success.
        /// </summary>
        static public bool UpdateOptInInformation(Control parentCtrl, bool keepUpdated)
        {
            bool bRet = false;
            String strRet = mOnlineUserRegistration.UpdateOptInInformation(keepUpdated, HttpConnect.MAX_RETRIES);
            ResponseParser rp = new ResponseParser(strRet);
            if (rp.isValidStatus())
            {
                bRet = true;

            }

            return (bRet);
        }

        /// <summary>
        /// Same as the other overload, but reads every field from its control.
        /// </summary>
        static public bool CreateNewAccount(Control parentCtrl, Control emailCtrl, Control usernameCtrl, Control firstNameCtrl, Control lastNameCtrl, Control passwordCtrl, bool bNewUser, SetErrorDelegate errorDelegate)
        {
            bool bRet = false;

            String strEmail = emailCtrl.Text;
            // Unlike the other overload, the username comes from its own control, and a 204
            // suggestion replaces only this local copy.
            String strUsername = usernameCtrl.Text;
            String strFirstName = firstNameCtrl.Text;
            String strLastName = lastNameCtrl.Text;
            String strPassword = passwordCtrl.Text;

            OnlineUserRegistrationResponse response = mOnlineUserRegistration.CreateNewAccount(strEmail, strUsername, strFirstName, strLastName, strPassword, bNewUser, HttpConnect.MAX_RETRIES);

            // 204: login name already exists
            if (response.ErrorCode == "204" &&
                response.OptionalData is String)
            {
                strUsername = response.OptionalData.ToString();

                response = mOnlineUserRegistration.CreateNewAccount(strEmail, strUsername, strFirstName, strLastName, strPassword, bNewUser, HttpConnect.MAX_RETRIES);
            }

            // Here usernameCtrl is passed separately, so username errors mark the username control
            // while email errors still go to emailCtrl.
            bRet = HandleResponse(errorDelegate, response, parentCtrl, emailCtrl, usernameCtrl, passwordCtrl);

            if (bRet)
            {
                ConfigManager.Instance.ClientEmail = strEmail;
                ConfigManager.Instance.UserName = strUsername;
                ConfigManager.Instance.FirstName = strFirstName;
                ConfigManager.Instance.LastName = strLastName;
            }

            return (bRet);
        }

        /// <summary>
        /// Verifies the account, then loads the user's profile. retries bounds only the profile
        /// request's timeouts.
        /// </summary>
        static public bool Login(Control parentCtrl, Control usernameCtrl, Control passwordCtrl, int retries, SetErrorDelegate errorDelegate)
        {
            bool bRet = false;

            try
            {
                // If verification or authorization fails, the profile is never requested and bRet
                // stays false.
                if (VerifyExistingAccount(parentCtrl, usernameCtrl, passwordCtrl, errorDelegate))
                {
                    // The new connection replaces any earlier one in the static field.
                    mConn = new HttpConnect();

                    String strRet = String.Empty;
                    bool retryConnection = false;
                    // Keeps the caller's original budget so a successful request can restore it.
                    int reconnectRetries = retries;

                    do
                    {
                        try
                        {
                            strRet = mConn.GetUserInfoFromServer(ConfigManager.Instance.UserName);
                            retryConnection = false;
                            // A success resets the budget.
                            retries = reconnectRetries;
                        }
                        catch (Exception e)
                        {
                            // An exception that is neither a general error nor an unavailable
                            // server leaves retryConnection false, so the loop ends after that
                            // single attempt.
                            retryConnection = false;
                            if (HttpConnect.IsGeneralError(e.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
                                    DBG.INFO(String.Format("RegisterUser::Login() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.MAX_RETRIES));
                                    retries--;
                                    retryConnection = true;
                                }
                                else
                                {
                                    retryConnection = false;
                                    // Leaving here keeps strRet at its last value, which is still
                                    // empty when no request succeeded.
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(e.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                                retryConnection = false;
                                break;
                            }
                        }
                    }
                    while (retryConnection);

                    // If every attempt failed, strRet is empty, and the parser's status check on
                    // it decides which branch runs.
                    ResponseParser rp = new ResponseParser(strRet);
                    if (rp != null)
                    {
                        if (rp.isValidStatus())
                        {
                            try
                            {
                                ConfigManager.Instance.FirstName = rp.getUserFirstName();
                                ConfigManager.Instance.LastName = rp.getUserLastName();

                                String[] emails = rp.getEmails();
                                // Several addresses are stored as one comma-separated string, for
                                // example "a@x,b@y"; an empty list stores an empty string.
                                if (emails.Length == 1)
                                {
                                    // With exactly one address it is stored as is, with no comma
                                    // added.
                                    ConfigManager.Instance.ClientEmail = emails[0];
                                }
                                else
                                {
                                    String combinedEmails = String.Empty;
                                    for (int i = 0; i < emails.Length; i++)
                                    {
                                        combinedEmails += emails[i];
                                        if (i < emails.Length - 1)
                                            combinedEmails += ",";
                                    }
                                    ConfigManager.Instance.ClientEmail = combinedEmails;
                                }

                                try
                                {
                                    // initialize the last processed timestamps to current timestamps after a successful Login 
                                    // this keeps us from having to reprocess all account activities from the beginning of time when this plan/personal computer
                                    // is registered or a new plan is started
                                    LastProcessedAccountActivitiesXmlDB lastProcessedTimestamps = new LastProcessedAccountActivitiesXmlDB();
                                    // If the timestamp reset throws, the login is still reported
                                    // as failed, even though the profile was already stored.
                                    lastProcessedTimestamps.InitializeToCurrentTimeStamp();
                                    bRet = true;
                                }
                                catch
                                { }
                            }
                            catch (Exception e)
                            {
                                // Any first or last name already written to ConfigManager stays
                                // stored even though the login is reported as failed.
                                DBG.ERROR("### RegisterUser::Login() - " + e.ToString());
                                bRet = false;
                            }
                        }
                        else
                        {
                            // Server rejections are turned into a registration response so they
                            // show like other registration errors.
                            OnlineUserRegistrationResponse response = new OnlineUserRegistrationResponse(rp.getCode(), String.Empty, rp.getMessage());
                            // usernameCtrl is also passed as the email control, so messages
                            // formatted from emailCtrl.Text show the username text instead.
                            bRet = RegisterUser.HandleResponse(errorDelegate, response, parentCtrl, usernameCtrl, usernameCtrl, passwordCtrl);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches exceptions from verification and from creating the connection, so
                // callers get false and never an exception.
                DBG.ERROR("### SignIn::Login() - " + e.ToString());
                bRet = false;
            }
            return (bRet);
        }

        /// <summary>
        /// Checks credentials, then authorizes with the token from that check. Error 218 returns
        /// several accounts for the credentials; choosing one in the dialog lets authorization go
        /// on, even though the 218 is also reported through the delegate.
        /// </summary>
        static public bool VerifyExistingAccount(Control parentCtrl, Control usernameCtrl, Control passwordCtrl, SetErrorDelegate errorDelegate)
        {
            bool bRet = false;
            String strUsername = usernameCtrl.Text;
            String strPassword = passwordCtrl.Text;

            OnlineUserRegistrationResponse response;

            bool wasAccountSelected = false;

            // The verify response supplies the request token and secret that authorization needs
            // later.
            response = mOnlineUserRegistration.VerifyLogin(strUsername, strPassword, HttpConnect.MAX_RETRIES);

            if (response.ErrorCode == "218"
                && response.OptionalData is String[])
            {
                String[] userList = (String[])response.OptionalData;
                if (userList != null)
                {
                    UserAccountsDlg dlg = new UserAccountsDlg(userList);
                    // The dialog is modal and blocks the calling thread until the user closes it.
                    DialogResult result = dlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {

                        String strSelectedUser = dlg.mUser;
                        // If the user cancels or picks an empty entry, wasAccountSelected stays
                        // false; HandleResponse then returns false for 218 and authorization is
                        // skipped.
                        if (!String.IsNullOrEmpty(strSelectedUser))
                        {
                            // The chosen account is saved to the configuration at once, before
                            // authorization has succeeded.
                            ConfigManager.Instance.UserName = strSelectedUser;
                            wasAccountSelected = true;
                            strUsername = strSelectedUser;
                        }
                    }
                }
            }

            bRet = HandleResponse(errorDelegate, response, parentCtrl, usernameCtrl, usernameCtrl, passwordCtrl);

            if (bRet || wasAccountSelected)
            {
                // strUsername is the account chosen in the dialog when there was one; the token
                // pair comes from the verify response.
                response = mOnlineUserRegistration.AuthorizeAccount(strUsername, strPassword, response.RequestToken, response.RequestTokenSecret, HttpConnect.MAX_RETRIES);

                // This result replaces bRet, so once authorization runs it alone decides the value
                // returned.
                bRet = HandleResponse(errorDelegate, response, parentCtrl, usernameCtrl, usernameCtrl, passwordCtrl);
            }

            return (bRet);
        }

        /// <summary>
        /// Only code "0" is success. Every other code is routed to the username or email control,
        /// or shown in a message box, and false is returned. Codes 200 and 201 show something only
        /// when VerifyUser is set.
        /// </summary>
        static public bool HandleResponse(SetErrorDelegate errorDelegate, OnlineUserRegistrationResponse response, Control parentCtrl, Control emailCtrl, Control usernameCtrl, Control passwordCtrl)
        {
            // Codes are compared as strings, so only the exact text "0" counts as success.
            if (response.ErrorCode == "0")
            {
                return (true);
            }

            // Most cases fill the resource format's placeholder with emailCtrl.Text, so the text
            // shown depends on which control the caller passed as the email control.
            switch (response.ErrorCode)
            {
                // A code of -1 gets a generic network-problem box with a localized caption, and no
                // control is marked.
                case "-1":
                    MsgBox.ShowMsg(parentCtrl, resourcesFormStrings.GetString("MessageBoxErrorCaption.Text"), resourcesFormStrings.GetString("NetworkProblem.Text"), MsgBox.MsgIcons.Exclamation, MsgBox.MsgButtons.OK);
                    break;
                case "204":
                    errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserDupLoginName.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "202":
                    errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserNotFound.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "215":
                    errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserNameRequireMinLen.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "216":
                    errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserNameExceedMaxLen.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "217":
                    errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserNameInvalidChars.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                // For these codes the server's own message is passed on unchanged, with no
                // localized text.
                case "203":
                case "250":
                case "218":
                    errorDelegate(usernameCtrl, response.ErrorCode, response.ErrorMessage, response.OptionalData);
                    break;
                case "207":
                case "209":
                case "213":
                    errorDelegate(emailCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserEmailNotFound.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "208":
                    errorDelegate(emailCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserEmailPriNotFound.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "219":
                    errorDelegate(emailCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserEmailBanned.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                // As with 203, 250 and 218, the server's message is used, but here the error marks
                // the email control.
                case "210":
                case "211":
                case "214":
                    errorDelegate(emailCtrl, response.ErrorCode, response.ErrorMessage, response.OptionalData);
                    break;
                // Three different codes share one localized message about a confirmed share.
                case "206":
                case "205":
                case "212":
                    errorDelegate(emailCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserEmailShareConfirmed.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "201":
                    if (response.VerifyUser)
                        errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserIncorrectPassword.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                case "200":
                    if (response.VerifyUser)
                        errorDelegate(usernameCtrl, response.ErrorCode, String.Format(resourcesFormStrings.GetString("ServerUserLoginFailed.Text"), emailCtrl.Text), response.OptionalData);
                    break;
                // Any code not listed is shown in a message box using the server's own title and
                // message.
                default:
                    MsgBox.ShowMsg(parentCtrl, response.ErrorTitle, response.ErrorMessage, MsgBox.MsgIcons.Exclamation, MsgBox.MsgButtons.OK);
                    break;
            }
            // Every code other than "0" reaches this line, whether or not anything was shown.
            return (false);

        }

    }
}
