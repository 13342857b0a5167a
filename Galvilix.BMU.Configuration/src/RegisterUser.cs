/*
 * A modal sign-in dialog that either creates a new account or signs into an existing one, storing
 * the outcome in ConfigManager.Instance. On load it registers the client with the server if the
 * consumer key or secret is missing, then picks the default button and may start an automatic
 * login from the static cookie values. The submit button runs SignUp on a new thread, and the
 * existing-account button runs Login through an asynchronous delegate; both call the Verify/Create
 * methods, which chain WebClientManager requests and read each reply with ResponseParser. Because
 * that work runs off the UI thread, message boxes, progress text and enabling of controls go
 * through Invoke. Controls are disabled before work starts and re-enabled on failure paths.
 * Success raises LoginOrSignUpOK, sets DialogResult.OK and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Threading;

using Galvilix.EvriMex;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    public partial class RegisterUser : Form
    {
        /// <summary>
        /// Raised on the UI thread after a sign-in or sign-up succeeds; the form then sets
        /// DialogResult.OK and closes.
        /// </summary>
        public event EventHandler LoginOrSignUpOK;

        /// <summary>
        /// Static backing fields for the Cookie properties, shared by every instance of the form.
        /// The constructor reads them, so they must be set before the form is created for auto
        /// login to take effect.
        /// </summary>
        public static string sCookieEmail = string.Empty;
        public static string sCookiePasswd = string.Empty;
        public static string sCookieUser = string.Empty;
        /// <summary>
        /// Set by RegisterUser_Load when the consumer key or secret is still empty after the
        /// registration attempt. While it is true, both buttons show an error and close the form
        /// instead of starting any request.
        /// </summary>
        bool registrationFailed;
        /// <summary>
        /// Set to true in VerifyExistingAccount when a request to resend the verification e-mail
        /// returns a valid status or code 207.
        /// </summary>
        bool mbEmailConfirmationFlag;
        /// <summary>
        /// Has the same signature as Login, so mExistingButton_Click can run Login asynchronously
        /// with BeginInvoke.
        /// </summary>
        private delegate bool LoginInvoker();
        /// <summary>
        /// Stays false until RegisterUser_Shown has set the initial focus. While it is false, the
        /// Enter handlers of the two e-mail boxes leave the AcceptButton chosen in Load unchanged.
        /// </summary>
        bool mHasShown;
        /// <summary>
        /// True when the constructor finds all three cookie values. It makes Load start a login
        /// immediately, makes VerifyExistingAccount skip DoVerifyLogin, and is passed to
        /// DoVerifyUsername. Login clears it after a successful verification, and clears it
        /// together with the boxes after a failed one.
        /// </summary>
        bool mAutoLogin;
        

        /// <summary>
        /// Builds the controls, then prefills the existing-account boxes when all three cookie
        /// values are non-empty. If any one of them is empty, nothing is prefilled and auto login
        /// stays off.
        /// </summary>
        public RegisterUser()
        {
            InitializeComponent();
            if (CookiePasswd != string.Empty && CookieEmail != string.Empty && CookieUser != string.Empty)
            {
                // The prefilled e-mail and password are what Login later reads and passes to
                // VerifyExistingAccount.
                mExEmailTextBox.Text = CookieEmail;
                mExPasswordTextBox.Text = CookiePasswd;
                mAutoLogin = true;
            }
        }

        #region FormStrings

        /// <summary>
        /// A ResourceManager bound to the base name "Galvilix.BMU.FormStrings" in the executing
        /// assembly. Resources are looked up only when a string is requested from it.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        #endregion FormStrings

        /// <summary>
        /// Read and write access to the static sCookieEmail. The constructor requires this,
        /// CookiePasswd and CookieUser all to be non-empty before it enables auto login.
        /// </summary>
        public static string CookieEmail
        {
            get
            {
                return sCookieEmail;
            }
            set 
            {
                sCookieEmail = value;
            }
        }

        /// <summary>
        /// Read and write access to the static sCookiePasswd. The constructor copies it into the
        /// existing-account password box.
        /// </summary>
        public static string CookiePasswd
        {
            get
            {
                return sCookiePasswd;
            }
            set
            {
                sCookiePasswd = value;
            }
        }

        /// <summary>
        /// Read and write access to the static sCookieUser. The constructor only tests it for
        /// emptiness.
        /// </summary>
        public static string CookieUser
        {
            get
            {
                return sCookieUser;
            }
            set
            {
                sCookieUser = value;
            }
        }

        /// <summary>
        /// Returns the current text of the sign-up e-mail box, mUserNameTextBox.
        /// </summary>
        public string EMail
        {
            get
            {
                return mUserNameTextBox.Text;
            }
        }

        /// <summary>
        /// Returns the same sign-up box text as EMail.
        /// </summary>
        public string UserName
        {
            get
            {
                return mUserNameTextBox.Text;
            }
        }

        /// <summary>
        /// Runs before the form is first shown. It registers the client if needed, then chooses the
        /// AcceptButton, or sets registrationFailed. Every branch ends by clearing the progress
        /// label.
        /// </summary>
        private void RegisterUser_Load(object sender, EventArgs e)
        {
            // Registration is attempted only when the consumer key or the secret is missing. A
            // stored pair skips straight to choosing the button.
            if (string.IsNullOrEmpty(ConfigManager.Instance.ConsumerKey) || string.IsNullOrEmpty(ConfigManager.Instance.ConsumerSecret))
            {
                try
                {
                    string response = string.Empty;
                    SetProgressMessage("Connecting to Server ...");
                    {
                        using (WebClientManager wc = new WebClientManager())
                        {
                            // Increasing the Timeout in case of Registration and Login 
                            wc.SetInitialTimeout(40000);
                            // The raw reply string is parsed below. If the call throws, the catch
                            // logs the error and the key stays empty.
                            response = wc.DoRegisterClient(3);
                        }
                    }
                    ResponseParser r = new ResponseParser(response);
                    // On a valid status, the consumer key and secret from the reply are written to
                    // ConfigManager, and the check below reads them back. On any other status,
                    // only an error is logged.
                    if (r != null && r.isValidStatus() == true)
                    {
                        ConfigManager.Instance.ConsumerKey = r.getConsumerKey();
                        ConfigManager.Instance.ConsumerSecret = r.getConsumerSecret();
                        DBG.INFO(string.Format("Consumer Key = {0}", r.getConsumerKey()));
                    }
                    else
                    {
                        DBG.ERROR("DoDisplayConfigUI - Unable to register client.");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed. The empty key then drives the check
                    // below into setting registrationFailed.
                    DBG.ERROR("RegisterUser_Load: " + ex.ToString());
                }
            }

            // Runs whether registration just happened or the credentials were already stored, so
            // it decides on the final state of the key and secret.
            if (!string.IsNullOrEmpty(ConfigManager.Instance.ConsumerKey) && !string.IsNullOrEmpty(ConfigManager.Instance.ConsumerSecret))
            {
                // Without an access token pair, there are three cases. With no saved client e-mail
                // and no auto login, the default is submit. With auto login, the login starts at
                // once. Otherwise the saved e-mail is prefilled into the existing-account box.
                if (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) || string.IsNullOrEmpty(ConfigManager.Instance.AccessTokenSecret))
                {
                    if (string.IsNullOrEmpty(ConfigManager.Instance.ClientEmail) && mAutoLogin == false)
                    {
                        this.AcceptButton = mSubmitButton;
                    }
                    else if (mAutoLogin)
                    {
                        chkKeepLoggedIn.Checked = true;
                        this.AcceptButton = mExistingButton;
                        // Calling the handler directly follows the same path as a click: it
                        // disables the controls and runs Login asynchronously while the form is
                        // still loading.
                        mExistingButton_Click(mExistingButton, EventArgs.Empty);
                    }
                    else
                    {

                        // Prefills only the e-mail. The password box stays as the constructor left
                        // it.
                        mExEmailTextBox.Text = ConfigManager.Instance.ClientEmail;
                        this.AcceptButton = mExistingButton;
                    }
                }
                else
                {
                    // With a token pair already stored, Enter goes to the existing-account button.
                    if (!string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) && !string.IsNullOrEmpty(ConfigManager.Instance.AccessTokenSecret))
                    {
                        this.AcceptButton = mExistingButton;
                    }
                    else
                        this.AcceptButton = mSubmitButton;
                }
            }
            else
            {
                // Both button handlers check this flag and close the form with an error instead of
                // contacting the server.
                registrationFailed = true;
            }
                // Clears the "Connecting to Server" text or the designer's default text, whichever
                // is showing.
                mSignInProgressLabel.Text = "";
        }

        /// <summary>
        /// Runs on the SignUp worker thread. DoSignupUser is called first. On a valid status, the
        /// server's user name is returned through the ref parameter and VerifyNewUserAccount
        /// decides the result. Failure codes show a message through Invoke, an unknown code shows
        /// the maintenance dialog, and any non-valid status re-enables the controls. It returns
        /// true only when verification succeeds.
        /// </summary>
        public bool CreateNewAccount(
            string email, 
            ref string userName, 
            string firstName, 
            string lastName, 
            string password
            )
        {
            bool retValue = false;
            string response = string.Empty;
            {
                SetProgressMessage("Creating New Account ...");
                using (WebClientManager wc = new WebClientManager())
                {
                    // The last argument, 3, is passed unchanged to every WebClientManager call in
                    // this file.
                    response = wc.DoSignupUser(firstName, lastName, email, password, 3);
                }
            }
            ResponseParser parser = new ResponseParser(response);
            if (parser != null)
            {
                if (parser.isValidStatus())
                {
                    // This is the only place where the ref parameter is assigned, so the caller's
                    // variable holds the server's user name only after a valid status.
                    userName = parser.getUserName();
                    DBG.INFO("VerifyNewUserAccount: " + userName);
                    retValue = VerifyNewUserAccount(userName, password);
                }
                else
                {
                    // For code 217, the server's own message is shown under an "Illegal
                    // Characters" title and the method returns false.
                    if (parser.getCode() == "217")
                    {
                        DBG.ERROR("CreateNewAccount: " + response);
                        this.Invoke((MethodInvoker)delegate()
                        {
                            MessageBox.Show(this, string.Format("\"{0}\". Please try again.", parser.getMessage()), "Illegal Characters", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                        retValue = false;
                    }
                    else if (parser.getCode() == "211" || parser.getCode() == "225")
                    {
                        // Codes 211 and 225 both produce the same "already taken" message, naming
                        // the e-mail the user entered.
                        this.Invoke((MethodInvoker)delegate()
                        {
                            MessageBox.Show(this, string.Format("E-mail: {0} is already taken by an exisiting user. Please try a different E-mail.", email), "Already Exist", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                        retValue = false;
                    }
                    else if (parser.getCode() == "201")
                    {
                        DBG.ERROR("CreateNewAccount: " + response);
                        // Code 201 goes on to verification with userName as the caller passed it,
                        // because it is not read from this reply.
                        retValue = VerifyNewUserAccount(userName, password);
                    }
                    else if (parser.getCode() == "28")
                    {
                        // Code 28 names the e-mail in an authentication-failed message.
                        this.Invoke((MethodInvoker)delegate()
                        {
                            MessageBox.Show(this, string.Format("Authentication failed for {0}",  email), "Creation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                        retValue = false;

                    }
                    else if (parser.getCode() == "219")
                    {
                        // Codes 219 and 61 each show the server's message text unchanged.
                        this.Invoke((MethodInvoker)delegate()
                        {
                            MessageBox.Show(this, string.Format("{0}", parser.getMessage()), "Creation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                        retValue = false;
                    }
                    else if (parser.getCode() == "61")
                    {
                        this.Invoke((MethodInvoker)delegate()
                        {
                            MessageBox.Show(this, string.Format("{0}", parser.getMessage()), "Creation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        });
                        retValue = false;
                    }
                    else
                    {
                        // Any code not listed above shows the maintenance dialog, and retValue
                        // stays false.
                        MaintenanceMessage mm = new MaintenanceMessage();
                        mm.ShowDialog();
                    }
                    // Runs after every non-valid status, once the message has been dismissed, so
                    // the user can edit the fields and retry.
                    EnableControls();
                }
            }
            return retValue;
        }

        /// <summary>
        /// The existing-account flow, in three steps: get a request token pair, check the login
        /// (skipped on auto login), then verify the user name against the request token and
        /// exchange the pair for access tokens. It returns true only when DoGenerateAccessTokens
        /// succeeds. Each failure shows its own dialog, and several of them re-enable the controls.
        /// </summary>
        public bool VerifyExistingAccount(string userName, string password)
        {
            bool retValue = false;
            string verifyResponse = string.Empty;
            bool signInOk = false;
            // With an empty user name, or an access token already stored, no request is made and
            // false is returned. Login then takes its failure branch, which re-enables the
            // controls and focuses the e-mail box.
            if (userName.Length > 0 && string.IsNullOrEmpty(ConfigManager.Instance.AccessToken))
            {
                string requestToken = string.Empty;
                string requestTokenSecret = string.Empty;
                bool isStatusRequestOK = false;
                SetProgressMessage("Requesting Token ...");
                using (WebClientManager wc = new WebClientManager())
                {
                    // Increasing Web client Initial Timeout
                    wc.IsTimoutIncreased = true;
                    // IsTimoutIncreased is set and then SetInitialTimeout(60000) is called before
                    // each request in this method that uses them.
                    wc.SetInitialTimeout(60000);
                    // Both out values are kept. The token goes to DoVerifyUsername, and the token
                    // and secret together go to DoGenerateAccessTokens.
                    isStatusRequestOK = wc.DoGenerateRequestTokens(out requestToken, out requestTokenSecret, 3);
                }
                if (isStatusRequestOK == true)
                {
                    // Manual sign-in checks the typed credentials with DoVerifyLogin first. Auto
                    // login goes straight to signInOk = true and relies on the authorization step
                    // alone.
                    if (mAutoLogin == false)
                    {
                        verifyResponse = string.Empty;
                        SetProgressMessage("Authenticating User ...");
                        {
                            using (WebClientManager wc = new WebClientManager())
                            {
                                // Increasing Web client Initial Timeout
                                wc.IsTimoutIncreased = true;
                                wc.SetInitialTimeout(60000);
                                verifyResponse = wc.DoVerifyLogin("POST", userName, password, 3);
                            }
                        }
                        ResponseParser parser1 = new ResponseParser(verifyResponse);
                        string userNameretrieved = string.Empty;
                        // The user name from the server, not the typed e-mail, is stored in
                        // ConfigManager.UserName. Login later uses it to fetch the user's details.
                        if (parser1 != null && parser1.isValidStatus())
                        {
                            DBG.INFO("VerifyExistingUserAccount" + parser1.getMessage());
                            userNameretrieved = parser1.getUserName();
                            ConfigManager.Instance.UserName = userNameretrieved;
                            signInOk = true;
                        }
                        else if (parser1.getCode() == "201" || parser1.getCode() == "200")
                        {
                            // For codes 201 and 200, the server's message appears above fixed
                            // advice. Only the {0} placeholder is filled.
                            string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser1.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                            // DR is assigned inside the delegate. Invoke blocks until the dialog
                            // closes, so DR holds the user's choice when it is tested.
                            DialogResult DR = DialogResult.Ignore;

                            this.Invoke((MethodInvoker)delegate()
                            {
                                LoginFailedForm LF = new LoginFailedForm(message);
                                DR = LF.ShowDialog();
                            });
                            if (DR == DialogResult.OK)
                            {
                                // OK on the failure dialog opens ForgetPasswordUrl with the
                                // system's default handler. signInOk stays false.
                                Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                            }

                            EnableControls();
                        }
                        else if (parser1.getCode() == "214")
                        {

                            // For code 214, the user is offered a new verification mail. Whatever
                            // happens, signInOk stays false, so the sign-in itself fails.
                            string message = parser1.getMessage() + " Would you like us to send you the verification link to this E-Mail ?";
                            DialogResult DR = DialogResult.Ignore;

                            this.Invoke((MethodInvoker)delegate()
                            {
                                LoginFailedForm LF = new LoginFailedForm(message);
                                DR = LF.ShowDialog();
                            });
                            if (DR == DialogResult.OK)
                            {
                                using (WebClientManager wc = new WebClientManager())
                                {
                                    wc.IsTimoutIncreased = true;
                                    wc.SetInitialTimeout(60000);
                                    {
                                        // A valid status or code 207 sets mbEmailConfirmationFlag
                                        // and shows a message. Any other reply is ignored
                                        // silently.
                                        string confirmationResult = wc.DoSendConfirmation(userName, 3);
                                        ResponseParser confirm = new ResponseParser(confirmationResult);
                                        if (confirm.isValidStatus())
                                        {
                                            mbEmailConfirmationFlag = true;
                                            this.Invoke((MethodInvoker)delegate()
                                            {
                                                MessageBox.Show(this, string.Format("A verification E-mail has been sent. Please verify it and then try to login again."), "Confirm email", MessageBoxButtons.OK);
                                            });
                                        }
                                        else if (confirm.getCode() == "207")
                                        {
                                            mbEmailConfirmationFlag = true;
                                            this.Invoke((MethodInvoker)delegate()
                                            {
                                                MessageBox.Show(this, confirm.getMessage(), "Email", MessageBoxButtons.OK);
                                            });
                                        }
                                    }
                                }
                            }

                            EnableControls();
                        }
                        else if (parser1.getCode() == "218")
                        {
                            // Code 218 returns several account names. The user picks one in
                            // UserAccountsDlg, and only a non-empty choice confirmed with OK lets
                            // the sign-in continue.
                            string[] emailAccounts = parser1.getUserNames();

                            if (emailAccounts != null)
                            {
                                UserAccountsDlg uaDlg = new UserAccountsDlg(emailAccounts);
                                DialogResult dr = uaDlg.ShowDialog();
                                if (dr == DialogResult.OK)
                                {
                                    // If mUser is empty or null, signInOk stays false, and the
                                    // method returns false after the controls are re-enabled.
                                    userNameretrieved = uaDlg.mUser;
                                    if (!string.IsNullOrEmpty(userNameretrieved))
                                    {
                                        ConfigManager.Instance.UserName = userNameretrieved;
                                        signInOk = true;
                                    }
                                }
                            }
                            EnableControls();
                        }
                        else if (parser1.getCode() == "207")
                        {
                            // Code 207 shows the server's message as a warning. Codes not handled
                            // above show nothing and leave signInOk false.
                            this.Invoke((MethodInvoker)delegate()
                            {
                                MessageBox.Show(this, parser1.getMessage(), "Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            });
                            EnableControls();
                        }
                    }
                    else
                        signInOk = true;

                    // The second step, reached after a successful DoVerifyLogin, a chosen account,
                    // or auto login.
                    if (signInOk)
                    {
                        verifyResponse = string.Empty;
                        if (mAutoLogin == false)
                        {
                            SetProgressMessage("Authorizing User ...");
                        }
                        else
                        {
                            SetProgressMessage("Auto Login User ...");
                        }
                        {
                            using (WebClientManager wc = new WebClientManager())
                            {
                                // The request token from the first step is sent with the
                                // credentials, and mAutoLogin tells the call which mode is in use.
                                verifyResponse = wc.DoVerifyUsername("POST", userName, password, requestToken, 3, mAutoLogin);
                            }
                        }
                        ResponseParser parser2 = new ResponseParser(verifyResponse);
                        if (parser2 != null)
                        {
                            if (parser2.isValidStatus())
                            {
                                DBG.INFO("User Verified - Email: " + ConfigManager.Instance.ClientEmail);
                                // If the temporary tokens are alright we can retrieve the Access Tokens
                                bool generateAccessTokenStatus = false;
                                    
                                // On auto login, DoVerifyLogin was skipped, so the client e-mail
                                // and user name are taken from this step instead.
                                if (mAutoLogin)
                                {
                                    ConfigManager.Instance.ClientEmail = userName;
                                    ConfigManager.Instance.UserName = parser2.getUserName();
                                }
                                using (WebClientManager wc = new WebClientManager())
                                {
                                    wc.IsTimoutIncreased = true;
                                    wc.SetInitialTimeout(60000);
                                    // The token pair from the first step is exchanged here.
                                    // retValue is set to true only when this call returns true.
                                    generateAccessTokenStatus= wc.DoGenerateAccessTokens(requestToken, requestTokenSecret, 3);
                                }
                                if (generateAccessTokenStatus)
                                {
                                    retValue = true;
                                }
                                else
                                {
                                    DBG.INFO("GenerateAccessToken - failed");
                                    // A failed exchange shows the maintenance dialog, re-enables
                                    // the controls, and returns false.
                                    MaintenanceMessage mm = new MaintenanceMessage();
                                    mm.ShowDialog();
                                    EnableControls();
                                }
                            }
                            else if (parser2.getCode() == "201" || parser2.getCode() == "200")
                            {
                                // The same 201/200 handling as the first step, applied to the
                                // authorization reply.
                                string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser2.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                DialogResult DR = DialogResult.Ignore;

                                this.Invoke((MethodInvoker)delegate()
                                {
                                    LoginFailedForm LF = new LoginFailedForm(message);
                                    DR = LF.ShowDialog();
                                });
                                if (DR == DialogResult.OK)
                                {
                                    Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                }
                                EnableControls();
                            }
                            else
                            {
                                // Other codes are only logged. Login's failure branch then
                                // re-enables the controls.
                                DBG.ERROR("VerifyLogin() " + parser2.getMessage());
                            }
                        }
                    }
                    else
                    {
                        // Reached when DoVerifyLogin returned a code that is not handled above, or
                        // when no account was picked.
                        DBG.ERROR("Registration failed before Authorization");
                    }
                    
                }
                else
                {
                    // Without a request token nothing else is tried: the maintenance dialog is
                    // shown and the controls are re-enabled.
                    MaintenanceMessage mm = new MaintenanceMessage();
                    mm.ShowDialog();
                    EnableControls();
                }
            }
            return retValue;
        }

        /// <summary>
        /// Called by CreateNewAccount after sign-up. With no stored access token, it gets a request
        /// token, verifies the user name, and exchanges for access tokens. With a stored token, it
        /// verifies against that token and then loads the user's names and e-mails into
        /// ConfigManager. EnableControls runs at the end on every path, including success. It
        /// returns true only when the token exchange or the user-info load succeeds.
        /// </summary>
        public bool VerifyNewUserAccount(string userName, string password)
        {
            bool retValue = false;
            string verifyResponse = null;
            // An empty userName skips every request and falls through to EnableControls with
            // false.
            if (userName.Length > 0)
            {
                // If Access token verification flow is called in the set of User creation flow
                if (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true)
                {
                    string token = string.Empty;
                    string secret = string.Empty;
                    bool isStatusRequestOK = false;
                    using (WebClientManager wc = new WebClientManager())
                    {
                        // Unlike VerifyExistingAccount, no timeout is changed before the requests
                        // in this branch.
                        isStatusRequestOK = wc.DoGenerateRequestTokens(out token, out secret, 3);
                    }
                    if (isStatusRequestOK == true)
                     {
                        DBG.INFO("Request Token received");
                        verifyResponse = string.Empty;
                        using (WebClientManager wc = new WebClientManager())
                        {
                            // Sign-up has no DoVerifyLogin step, so the request token goes
                            // straight to DoVerifyUsername.
                            verifyResponse = wc.DoVerifyUsername("POST", userName, password, token, 3, mAutoLogin);
                        }
                        ResponseParser parser = new ResponseParser(verifyResponse);
                        if (parser != null)
                        {
                            if (parser.isValidStatus())
                            {
                                DBG.INFO("User Verified");                            
                                bool generateAccessTokenStatus = false;
                                using (WebClientManager wc = new WebClientManager())
                                {
                                    generateAccessTokenStatus = wc.DoGenerateAccessTokens(token, secret, 3);
                                }
                                if (generateAccessTokenStatus)
                                {
                                    DBG.INFO("Access Token received");
                                    retValue = true;
                                }
                                else
                                {
                                    DBG.INFO("GenerateAccessToken - failed");
                                    // A failed exchange shows the maintenance dialog, and retValue
                                    // stays false.
                                    MaintenanceMessage mm = new MaintenanceMessage();
                                    mm.ShowDialog();
                                }
                            }
                            else if (parser.getCode() == "201" || parser.getCode() == "200")
                            {
                                string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                DialogResult DR = DialogResult.Ignore;

                                this.Invoke((MethodInvoker)delegate()
                                {
                                    LoginFailedForm LF = new LoginFailedForm(message);
                                    DR = LF.ShowDialog();
                                });
                                if (DR == DialogResult.OK)
                                {
                                    Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                }
                            }
                            else
                            {
                                // Any code other than 200 or 201 gets a generic message that names
                                // ForgetPasswordUrl. OK opens that address.
                                string message = string.Format("Please check the spelling and try again.\n\n If this problem persists, \n\nClicking \"OK\" will take you to {0} to reset your account information.", AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                DialogResult DR = DialogResult.Ignore;

                                this.Invoke((MethodInvoker)delegate()
                                {
                                    LoginFailedForm LF = new LoginFailedForm(message);
                                    DR = LF.ShowDialog();
                                });
                                if (DR == DialogResult.OK)
                                {
                                    Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a request token, only the maintenance dialog is shown.
                        MaintenanceMessage mm = new MaintenanceMessage();
                        mm.ShowDialog();
                    }
                }
                else
                {
                    verifyResponse = string.Empty;
                    using (WebClientManager wc = new WebClientManager())
                    {
                        // The stored access token is passed where the request token is passed in
                        // the branch above.
                        verifyResponse = wc.DoVerifyUsername("POST", userName, password, ConfigManager.Instance.AccessToken, 3, mAutoLogin);
                    }
                    ResponseParser parser = new ResponseParser(verifyResponse);
                    if (parser != null && parser.isValidStatus())
                    {
                        DBG.INFO("User Verified");
                        // Extract the User and Client Information 
                        verifyResponse = string.Empty;
                        using (WebClientManager wc = new WebClientManager())
                        {
                            // Fetches the user's names and e-mail list for the same userName that
                            // was just verified.
                            verifyResponse = wc.DoGetUserInformationFromServer(userName, 3);
                        }
                        ResponseParser responseParser = new ResponseParser(verifyResponse);

                        if (responseParser != null)
                        {
                            if (responseParser.isValidStatus())
                            {
                                try
                                {
                                    ConfigManager.Instance.FirstName = responseParser.getUserFirstName();
                                    ConfigManager.Instance.LastName = responseParser.getUserLastName();

                                    string[] emails = responseParser.getEmails();
                                    if (emails.Length == 1)
                                    {
                                        ConfigManager.Instance.ClientEmail = emails[0];
                                    }
                                    else
                                    {
                                        string email = string.Empty;
                                        for (int i = 0; i < emails.Length; i++)
                                        {
                                            email += emails[i];
                                            if (i < (emails.Length - 1))
                                                email += ",";
                                        }
                                        ConfigManager.Instance.ClientEmail = email;
                                    }
                                    retValue = true;
                                }
                                catch (Exception ex)
                                {
                                    DBG.ERROR(ex.ToString());
                                }
                                
                            }
                            else if (responseParser.getCode() == "202")
                            {
                                // For code 202, the text shown comes from the verification reply's
                                // message, and OK opens ForgetPasswordUrl.
                                string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                DialogResult DR = DialogResult.Ignore;

                                this.Invoke((MethodInvoker)delegate()
                                {
                                    LoginFailedForm LF = new LoginFailedForm(message);
                                    DR = LF.ShowDialog();
                                });
                                if (DR == DialogResult.OK)
                                {
                                    Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                }
                            }
                            else if (parser.getCode() == "201" || parser.getCode() == "200")
                            {
                                string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                DialogResult DR = DialogResult.Ignore;

                                this.Invoke((MethodInvoker)delegate()
                                {
                                    LoginFailedForm LF = new LoginFailedForm(message);
                                    DR = LF.ShowDialog();
                                });
                                if (DR == DialogResult.OK)
                                {
                                    Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                                }
                            }
                        }
                    }
                }
            }
            // Runs on every path, so the controls are enabled again even just before SignUp closes
            // the form.
            EnableControls();
            return retValue;
        }

        /// <summary>
        /// Runs on a thread-pool thread started by mExistingButton_Click. It checks that both boxes
        /// are filled and calls VerifyExistingAccount. On success it loads the user's details. It
        /// then either raises the success event and closes the form, or resets the controls for
        /// another try. It returns true only when the user details were stored.
        /// </summary>
        private bool Login()
        {
            bool retValue = false;

            // The finally block restores the cursor on every path, including the early returns.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Empty-field checks happen before any request, and each one re-enables the
                // controls that the click handler disabled.
                if (mExEmailTextBox.Text == string.Empty)
                {
                    MessageBox.Show("E-Mail is empty. Please try again.");
                    EnableControls();
                    return false;
                }
                if (mExPasswordTextBox.Text == string.Empty)
                {
                    MessageBox.Show("Password is empty. Please try again.");
                    EnableControls();
                    return false;
                }
                SetProgressMessage("Connecting to Server ...");
                // Verify User information
                if (VerifyExistingAccount(mExEmailTextBox.Text, mExPasswordTextBox.Text))
                {
                    // Cleared once the account is verified, so any later attempt goes through the
                    // full DoVerifyLogin path.
                    if (mAutoLogin)
                        mAutoLogin = false;
                    // Extract the User and Client Information 
                    string response = string.Empty;
                    SetProgressMessage("Getting User Information ...");
                    {
                        using (WebClientManager wc = new WebClientManager())
                        {
                            // Increasing Web client Initial Timeout
                            wc.IsTimoutIncreased = true;
                            wc.SetInitialTimeout(60000);
                            // Uses the user name that VerifyExistingAccount stored, which came
                            // from DoVerifyLogin, the account chooser, or DoVerifyUsername, rather
                            // than the typed e-mail.
                            response = wc.DoGetUserInformationFromServer(ConfigManager.Instance.UserName, 3);
                        }
                    }
                    ResponseParser parser = new ResponseParser(response);
                    if (parser != null)
                    {
                        if (parser.isValidStatus())
                        {
                            try
                            {
                                ConfigManager.Instance.FirstName = parser.getUserFirstName();
                                ConfigManager.Instance.LastName = parser.getUserLastName();

                            // The e-mails are joined with commas in the same way as in
                            // VerifyNewUserAccount: two entries become "a,b", and one entry is
                            // stored as it is.
                            string[] emails = parser.getEmails();
                            if (emails.Length == 1)
                            {
                                ConfigManager.Instance.ClientEmail = emails[0];
                            }
                            else
                            {
                                string email = string.Empty;
                                for (int i = 0; i < emails.Length; i++)
                                {
                                    email += emails[i];
                                    if (i < (emails.Length - 1))
                                        email += ",";
                                }
                                ConfigManager.Instance.ClientEmail = email;
                            }
                                retValue = true;
                            }
                            catch (Exception ex)
                            {
                                DBG.ERROR(ex.ToString());
                            }
                        }
                        else if (parser.getCode() == "202")
                        {
                            // For code 202, the server's message is shown with a reset option, and
                            // the controls are re-enabled. Other codes leave retValue false
                            // without a message.
                            string message = string.Format("{0}\n\n Please check the spelling and try again.\n\n If this problem persists, you can reset your password using the button below.", parser.getMessage(), AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                            DialogResult DR = DialogResult.Ignore;

                            this.Invoke((MethodInvoker)delegate()
                            {
                                LoginFailedForm LF = new LoginFailedForm(message);
                                DR = LF.ShowDialog();
                            });
                            if (DR == DialogResult.OK)
                            {
                                Process.Start(AutoShareSettingsManager.Instance.ForgetPasswordUrl);
                            }
                            EnableControls();
                        }
                    }
                    
                    
                    // True only when the user information was parsed and stored without an
                    // exception.
                    if (retValue)
                    {
                        // Saves the checkbox state only after a complete sign-in.
                        ConfigManager.Instance.KeepUserLoggedIn = chkKeepLoggedIn.Checked;
                        // The dialog closes with OK whether or not its opener listens.
                        {
                            EnableControls();
                            // Invoke runs the event, the DialogResult change and Close on the UI
                            // thread. The event is raised first, while the form is still open.
                            this.Invoke(
                                (MethodInvoker)delegate()
                                {
                                    if (LoginOrSignUpOK != null)
                                        LoginOrSignUpOK(this, EventArgs.Empty);
                                    this.DialogResult = DialogResult.OK;
                                    this.Close();
                                }
                            );
                        }
                    }
                }
                else
                {
                    // Only on auto login are the prefilled boxes cleared and the flag turned off,
                    // so the next attempt uses typed credentials and DoVerifyLogin.
                    this.Invoke(
                        (MethodInvoker)delegate()
                        {
                            if (mAutoLogin)
                            {
                                mExEmailTextBox.Text = "";
                                mExPasswordTextBox.Text = "";
                                mAutoLogin = false;
                            }
                            EnableControls();
                            mExEmailTextBox.Focus();
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the attempt with false after it is logged and the controls
                // are re-enabled.
                DBG.ERROR("RegisterUser::Login" + ex.ToString());
                EnableControls();
            }

            finally
            {
                Cursor.Current = Cursors.Default;
            }
            // mExistingButton_Click never reads this value. The form's state and ConfigManager
            // carry the outcome.
            return retValue;
        }

        /// <summary>
        /// Runs on the thread that mSubmitButton_Click starts. It checks the sign-up fields in a
        /// fixed order, calls CreateNewAccount, and on success stores the typed details and closes
        /// the form with OK. Each failed check shows a warning, re-enables the controls and
        /// returns.
        /// </summary>
        private void SignUp()
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (mUserNameTextBox.Text == string.Empty)
                {
                    MessageBox.Show(string.Format("{0}", "E-mail address is empty. Please try again."), "Missing Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }
                // The checks run in order. "a@b" (3 characters) fails here before the format
                // check. A 5-character password fails the next check. With a password of
                // "secret1", an empty confirmation hits the empty check, and "secret2" hits the
                // mismatch check.
                if (mUserNameTextBox.Text.Length < 4)
                {
                    MessageBox.Show(string.Format("{0}", "Username should have at least 4 characters. Please try again."), "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }

                if (mPasswordTextBox.Text.Length < 6)
                {
                    MessageBox.Show(string.Format("{0}", "Password should have at least 6 characters. Please try again." ), "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }
                if (mPasswordTextBox.Text == string.Empty || mVerifyPasswordTextBox.Text == string.Empty)
                {
                    MessageBox.Show(string.Format("{0}", "Your password is empty. Please try again."), "Missing Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }
                if (mPasswordTextBox.Text != mVerifyPasswordTextBox.Text)
                {
                    MessageBox.Show(string.Format("{0}", "Your password does not match. Please try again."), "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }
                // The format check runs last, so only input that passed the length and password
                // checks reaches ValidateEmail.isValid.
                if (!ValidateEmail.isValid(mUserNameTextBox.Text))
                {
                    MessageBox.Show(string.Format("{0}","Your E-mail format is incorrect. Please try again."), "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    EnableControls();
                    return;
                }
                SetProgressMessage("Connecting to Server ...");
                string retUserName = string.Empty;
                // retUserName is assigned inside CreateNewAccount only after a valid sign-up
                // status.
                bool createStatus = CreateNewAccount(mUserNameTextBox.Text, ref retUserName, mFirstNameTextBox.Text, mLastNameTextBox.Text, mPasswordTextBox.Text);
                if (createStatus)
                {
                    // The typed e-mail and names are written after CreateNewAccount, so they
                    // replace any values VerifyNewUserAccount stored from the server's user
                    // information.
                    ConfigManager.Instance.ClientEmail = mUserNameTextBox.Text;
                    ConfigManager.Instance.UserName = retUserName;
                    ConfigManager.Instance.FirstName = mFirstNameTextBox.Text;
                    ConfigManager.Instance.LastName = mLastNameTextBox.Text;
                    ConfigManager.Instance.KeepUserLoggedIn = chkKeepLoggedIn.Checked;
                    // The dialog closes with OK whether or not its opener listens.
                    {
                        // Re-enables the controls before the form closes.
                        EnableControls();
                        this.Invoke(
                            (MethodInvoker)delegate()
                            {
                                if (LoginOrSignUpOK != null)
                                    LoginOrSignUpOK(this, EventArgs.Empty);
                                this.DialogResult = DialogResult.OK;
                                this.Close();
                            }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the controls re-enabled. The form stays open for
                // another attempt.
                DBG.ERROR("RegisterUser::SignUp" + ex.ToString());
                EnableControls();
            }

            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Safe to call from either thread. When it is called from a worker, Invoke blocks until
        /// the label has been updated on the UI thread.
        /// </summary>
        private void SetProgressMessage(string msg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    (MethodInvoker)delegate()
                    {
                        mSignInProgressLabel.Text = msg;
                    }
                    );
            }
            else
            {
                mSignInProgressLabel.Text = msg;
            }
        }
        /// <summary>
        /// Starts SignUp on a new Thread, which is a foreground thread by default. The controls are
        /// disabled before the thread starts, so a second click cannot start another sign-up.
        /// </summary>
        private void mSubmitButton_Click(object sender, EventArgs e)
        {
            if (registrationFailed == false)
            {
                ThreadStart tester = new ThreadStart(SignUp);
                Thread thr = new Thread(tester);
                DisableControls();

                thr.Start();
            }
            else
            {
                // If client registration failed, the form shows the error and closes. A modal form
                // closed this way returns DialogResult.Cancel.
                MessageBox.Show("Unable to Register the application. Please check your internet connection and try again later.", ConfigManager.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void mExistingButton_Click(object sender, EventArgs e)
        {
            if (registrationFailed == false)
            {
                DisableControls();
                // The local delegate named Login is bound to this.Login. BeginInvoke runs it on
                // the thread pool, and its result is never collected.
                LoginInvoker Login = this.Login;
                Login.BeginInvoke(null, null);
            }
            else
            {
                MessageBox.Show("Unable to Register the application. Please check your internet connection and try again later.", ConfigManager.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Called from both threads. It marshals to the UI thread when needed, turns every input
        /// back on, and clears the progress text.
        /// </summary>
        private void EnableControls()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    (MethodInvoker)delegate()
                    {
                        mExEmailTextBox.Enabled = true;
                        mExPasswordTextBox.Enabled = true;
                        mExistingButton.Enabled = true;
                        mForgotPasswordlinkLabel.Enabled = true;
                        mFirstNameTextBox.Enabled = true;
                        mLastNameTextBox.Enabled = true;
                        mFirstNameTextBox.Enabled = true;
                        mSubmitButton.Enabled = true;
                        mUserNameTextBox.Enabled = true;
                        mVerifyPasswordTextBox.Enabled = true;
                        mPasswordTextBox.Enabled = true;
                        chkKeepLoggedIn.Enabled = true;
                        mSignInProgressLabel.Text = "";
                    }
                );
            }
            else
            {
                mExEmailTextBox.Enabled = true;
                mExPasswordTextBox.Enabled = true;
                mExistingButton.Enabled = true;
                mForgotPasswordlinkLabel.Enabled = true;
                mFirstNameTextBox.Enabled = true;
                mLastNameTextBox.Enabled = true;
                mFirstNameTextBox.Enabled = true;
                mSubmitButton.Enabled = true;
                mUserNameTextBox.Enabled = true;
                mVerifyPasswordTextBox.Enabled = true;
                mPasswordTextBox.Enabled = true;
            chkKeepLoggedIn.Enabled = true;
                mSignInProgressLabel.Text = "";
            }
        }

        /// <summary>
        /// Mirrors EnableControls, but leaves the progress label alone, so the worker's
        /// SetProgressMessage text stays visible.
        /// </summary>
        private void DisableControls()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    (MethodInvoker)delegate()
                    {
                        mExEmailTextBox.Enabled = false;
                        mExPasswordTextBox.Enabled = false;
                        mExistingButton.Enabled = false;
                        mForgotPasswordlinkLabel.Enabled = false;
                        mFirstNameTextBox.Enabled = false;
                        mLastNameTextBox.Enabled = false;
                        mFirstNameTextBox.Enabled = false;
                        mSubmitButton.Enabled = false;
                        mUserNameTextBox.Enabled = false;
                        mVerifyPasswordTextBox.Enabled = false;
                        mPasswordTextBox.Enabled = false;
                        chkKeepLoggedIn.Enabled = false;
                    }
                );
            }
            else
            {
                mExEmailTextBox.Enabled = false;
                mExPasswordTextBox.Enabled = false;
                mExistingButton.Enabled = false;
                mForgotPasswordlinkLabel.Enabled = false;
                mFirstNameTextBox.Enabled = false;
                mLastNameTextBox.Enabled = false;
                mFirstNameTextBox.Enabled = false;
                mSubmitButton.Enabled = false;
                mUserNameTextBox.Enabled = false;
                mVerifyPasswordTextBox.Enabled = false;
                mPasswordTextBox.Enabled = false;
                chkKeepLoggedIn.Enabled = false;
            }
        }

        /// <summary>
        /// Opens an address fixed in the code with the default handler. The failure dialogs use
        /// AutoShareSettingsManager's ForgetPasswordUrl instead.
        /// </summary>
        private void forgotPasswordlinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            Process.Start("http://share.example/forgot_password");
        }

        /// <summary>
        /// Focuses the box that matches the AcceptButton chosen in Load. Focus fires the box's
        /// Enter handler while mHasShown is still false, so the choice made in Load is kept. Only
        /// then is mHasShown set.
        /// </summary>
        private void RegisterUser_Shown(object sender, EventArgs e)
        {
            IButtonControl ac = this.AcceptButton;
            if (ac.Equals(mExistingButton))
            {
                mExEmailTextBox.Focus();
            }
            else
            {
                mUserNameTextBox.Focus();
            }
            mHasShown = true;
        }

        /// <summary>
        /// Entering the sign-up e-mail box makes Enter submit a new account, but only after the
        /// first showing.
        /// </summary>
        private void mUserNameTextBox_Enter(object sender, EventArgs e)
        {
            if (mHasShown)
                this.AcceptButton = mSubmitButton;
        }

        /// <summary>
        /// The password, confirmation and name boxes switch the default to submit with no mHasShown
        /// check. Shown never focuses them.
        /// </summary>
        private void mPasswordTextBox_Enter(object sender, EventArgs e)
        {
            this.AcceptButton = mSubmitButton;
        }

        private void mVerifyPasswordTextBox_Enter(object sender, EventArgs e)
        {
            this.AcceptButton = mSubmitButton;
        }

        private void mFirstNameTextBox_Enter(object sender, EventArgs e)
        {
            this.AcceptButton = mSubmitButton;
        }

        private void mLastNameTextBox_Enter(object sender, EventArgs e)
        {
            this.AcceptButton = mSubmitButton;
        }

        /// <summary>
        /// Entering the existing e-mail box makes Enter start a login, but only after the first
        /// showing.
        /// </summary>
        private void mExEmailTextBox_Enter(object sender, EventArgs e)
        {
            if (mHasShown)
                this.AcceptButton = mExistingButton;
        }

        /// <summary>
        /// Entering the existing password box always makes Enter start a login.
        /// </summary>
        private void mExPasswordTextBox_Enter(object sender, EventArgs e)
        {
            this.AcceptButton = mExistingButton;
        }
    }
}
