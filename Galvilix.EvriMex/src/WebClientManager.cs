/*
 * Turns each server operation into one blocking call on a single HttpConnect, and reduces the
 * outcome to a return value plus a server status kept in ConfigManager. Most public methods run
 * the same sequence: start the shared stopwatch, call the matching HttpConnect method, store the
 * text, let ResponseParser judge it, log the time, then sort mHttpConnect.LastException by its
 * message into a retry, NoResponse or NotAvailable. Retries go through ProcessRequestDelay, which
 * pumps window messages while it waits, so other UI work can run in the middle of a call.
 * Exceptions raised inside a method's try are logged by ProcessException and not passed on.
 * Dispose releases the HttpConnect, and most later calls then fail inside their own try blocks.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Wraps one HttpConnect and gives every server call the same handling. Each call keeps the raw
    /// reply in LastResponseText, logs its elapsed time and records the server status in
    /// ConfigManager. On a timeout it waits and calls itself again with one fewer retry. Results
    /// are raw reply text, empty when the call failed before a reply arrived. timePerRequest and
    /// LastResponseText are shared by all calls, so an instance holds the state of one call at a
    /// time.
    /// </summary>
    public class WebClientManager : IDisposable
    {
        /// <summary>
        /// The value callers pass as maxRetries on a first call. The retry counter in the logs is
        /// computed against it.
        /// </summary>
        public const int MAX_RETRY_ATTEMPT = 3;
        private const int MAX_RETRY_DELAY = 10000;

        /// <summary>
        /// Set by Dispose(bool) and never cleared again. The Do* methods do not read this flag.
        /// Once the connection has been released they reach the null mHttpConnect instead and fall
        /// into their catch blocks, so the flag guards only the dispose path itself.
        /// </summary>
        bool IsDisposed = false;
        /// <summary>
        /// Shared by every call and replaced at the start of each. Nested retries replace it too,
        /// which is why each attempt stops and logs it before it retries.
        /// </summary>
        Stopwatch timePerRequest;

        /// <summary>
        /// Set once in the constructor and cleared only by Dispose. Each Do* method reads its
        /// LastException right after its own request and before any retry sends another one, so the
        /// exception it classifies belongs to the attempt it has just made on this object.
        /// </summary>
        private HttpConnect mHttpConnect;
        /// <summary>
        /// Raw text of the most recent reply. After a retry it holds the reply of the last attempt.
        /// Downloads, the thumbnail call and the two token calls never set it, so after those it
        /// still holds an older reply.
        /// </summary>
        public string LastResponseText = string.Empty;

        /// <summary>
        /// Defaults to false. When true, every retry raises the HttpConnect timeout before the next
        /// attempt.
        /// </summary>
        public bool IsTimoutIncreased = false;

        /*******************************************
         * Constructor/Destructor                  *
         ******************************************/

        
        public WebClientManager()
        {
            // Logged at VERBOSE, like the disposing line further down, so the two lines mark where
            // an instance starts and ends in the log, including when the end comes from the
            // finalizer.
            DBG.VERBOSE("=========================================================================> Initializing WebClientManager Object");
            // The server URL is read once and handed to HttpConnect here. This class does not pass
            // on a later change to ServerUrl to an existing instance.
            mHttpConnect = new HttpConnect( AutoShareSettingsManager .Instance.ServerUrl );
        }

        /// <summary>
        /// Finalizer path. Dispose(false) leaves mHttpConnect alone, because another finalizable
        /// object must not be touched from a finalizer; only the disposed flag is set.
        /// </summary>
        ~WebClientManager()
        {
            // Runs only if Dispose() was never called, because Dispose() suppresses finalization.
            // In that case the disposing line is logged from the finalizer thread and the
            // HttpConnect is not released here.
            Dispose(false);
        }

        /// <summary>
        /// Repeated calls do nothing after the first, because IsDisposed is checked before anything
        /// is released.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            // IsDisposed is set only after the release has succeeded. If mHttpConnect.Dispose
            // throws, the flag stays false and the field stays set, so a later Dispose call tries
            // the release again instead of doing nothing.
            if (!IsDisposed)
            {
                // Logged before anything is released, so the line appears even when mHttpConnect
                // is already null or when its release then throws.
                DBG.VERBOSE("=========================================================================> Disposing WebClientManager Object");

                // Dispose() passes true and the finalizer passes false, so the managed release
                // runs only on an explicit Dispose, or when some caller of this public overload
                // passes true itself.
                if (disposing)
                {
                    if (mHttpConnect != null)
                    {
                        // This instance owns the HttpConnect: it is created in the constructor and
                        // released only here. Afterwards every Do* method fails inside its try on
                        // the null field and returns its default result, while SetInitialTimeout
                        // and the two overview methods throw to the caller.
                        mHttpConnect.Dispose();
                        // Clearing the field is what DoStopTransferes tests before forwarding. It
                        // also turns every later use of mHttpConnect inside a try into a caught
                        // exception, and makes a second disposing call skip the release.
                        mHttpConnect = null;
                    }
                }

                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            // The release runs first and the suppression after it. If the release throws,
            // GC.SuppressFinalize is never reached, finalization stays registered, and the
            // finalizer later runs Dispose(false) on this object.
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to release, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }


        /*******************************************
         * Private Procedures                      *
         ******************************************/

        void ProcessException(Exception ex)
        {
            // The branches test with is, in order, so a derived exception type takes the first
            // branch it matches. The three typed branches write the same single line, and the type
            // only decides whether the BEGIN and END markers are added around it.
            if (ex is SocketException)
            {
                // Server is closed - array of bytes lost
                DBG.ERROR("WebClientManager.ProcessException: " + ex.ToString());
            }
            else if (ex is System.FormatException)
            {
                // Bad Url
                DBG.ERROR("WebClientManager.ProcessException: " + ex.ToString());
            }
            else if (ex is System.Threading.ThreadAbortException)
            {
                // On .NET Framework a ThreadAbortException is raised again when the catch block
                // that caught it ends. The Do* method that called this therefore does not return
                // its default result; logging here is all that happens before the abort carries
                // on.
                DBG.ERROR("WebClientManager.ProcessException: " + ex.ToString());
            }
            else
            {
                // Exception types not listed above are logged between BEGIN and END markers so
                // they stand out in the log. The caller still gets the default result its method
                // assigned before the throw.
                DBG.ERROR("This following exception should be handled => BEGIN");
                // For example, the NullReferenceException that a Do* method meets after Dispose,
                // when mHttpConnect is null, is none of the listed types, so it is logged between
                // the BEGIN and END markers.
                DBG.ERROR("WebClientManager.ProcessException: " + ex.ToString());
                DBG.ERROR("This above exception should be handled =====> END");
            }
        }

        /// <summary>
        /// Waits before a retry. The loop runs 101 times (i from 100 down to 0 inclusive), sleeping
        /// 100 ms each time, so the wait is about 10.1 s. Application.DoEvents runs between sleeps
        /// so a UI thread keeps painting and handling input. Event handlers that run during the
        /// wait can call back into this object and replace timePerRequest and LastResponseText
        /// before the waiting call resumes.
        /// </summary>
        void ProcessRequestDelay()
        {
            // The bound is inclusive, so the loop runs 101 times, not 100. Every retry in this
            // class shares this wait. For example, 50 passes of 100 ms would cut each wait to
            // about 5 s, and a call started with maxRetries 3 would wait about 15 s instead of
            // about 30 s before NoResponse.
            for (int i = 100; i >= 0; i--)
            {
                Application.DoEvents();
                // Input is handled only between sleeps, so during the wait the window reacts in
                // steps of up to 100 ms. Thread.Sleep can run longer than asked under load, so
                // each wait is at least about 10.1 s rather than exactly that.
                Thread.Sleep(100);
            }

            // This runs after the wait and before the next attempt, so each retry raises the
            // HttpConnect timeout once: three retries raise it three times. Nothing in this class
            // lowers it again, so later calls on the same instance keep the raised value.
            if (IsTimoutIncreased)
            {
                // The new timeout comes back from HttpConnect and is only logged here; how much
                // each call raises it is decided inside HttpConnect. Because this runs inside the
                // caller's try, an exception from it ends that call without a retry.
                int timeout = mHttpConnect.IncreaseWebClientTimeout();
                DBG.INFO("Current Timeout : " + timeout.ToString());
            }
        }

        /// <summary>
        /// Passed straight to HttpConnect outside any try, so it throws if called after Dispose.
        /// </summary>
        public void SetInitialTimeout(int milliSeconds)
        {
            mHttpConnect.SetInitialTimeout(milliSeconds);
        }

        /// <summary>
        /// Decides which failures are retried. Matching is case-sensitive and on message text only,
        /// so it catches the framework's "The operation has timed out" and any message containing
        /// "Unknown error". A message worded differently, for example a localized one, is not
        /// retried.
        /// </summary>
        bool IsGeneralError(string message)
        {
            // For example, "The operation has timed out" contains "timed out" and returns true,
            // while "The request was aborted: The request was canceled." matches neither phrase
            // and returns false, so that failure is neither retried nor given a status by the
            // callers.
            if (message.Contains("timed out") || message.Contains("Unknown error"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two phrases are the .NET Framework WebException texts for a host name that cannot be
        /// resolved and for a connection that cannot be made. Callers test IsGeneralError first, so
        /// a message that matches both lists is treated as a timeout and retried, not marked
        /// NotAvailable.
        /// </summary>
        bool IsRemoteServerNotAvailable(string message)
        {
            // Other connection failures, such as a connection closed by the server or an HTTP
            // error status, match neither phrase. Callers then record no status for them, make no
            // retry, and return whatever reply text they already hold.
            if (message.Contains("The remote name could not be resolved") ||
                message.Contains("Unable to connect to the remote server"))
            {
                return true;
            }
            return false;
        }

        /*******************************************
         * Public members                          *
         ******************************************/

        public string DoRegisterClient(int maxRetries)
        {
            // This starting value is what the caller gets when HttpConnect throws. If the parser
            // throws instead, response already holds the reply, so the caller gets that text even
            // though no status was recorded for it.
            string response = string.Empty;

            try
            {
                // StartNew replaces whatever Stopwatch an earlier call left behind. The logged
                // time therefore covers only this attempt's request and parsing, and never the
                // retry waits, which come after the log line.
                timePerRequest = Stopwatch.StartNew();
                // Blocks until HttpConnect returns or times out. On a UI thread, the window
                // updates only during retry waits.
                response = mHttpConnect.RegisterClient();

                // Stored before parsing so callers can still read the raw text if ResponseParser
                // throws and the catch below swallows the exception.
                LastResponseText = response;

                // A reply that parses but carries an error code is only logged. The server
                // answered, so no failure status is recorded for it.
                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    // Only a valid parse records Ok. An invalid reply records nothing, so the
                    // stored status stays whatever an earlier call left, which can still be
                    // NoResponse or NotAvailable from a past failure even though the server has
                    // just answered.
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        // The code and message go only to the log. Nothing in the return value
                        // marks the reply as an error, so a caller that needs the code must parse
                        // the returned text again.
                        DBG.ERROR(string.Format(@"DoRegisterClient - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    // Seconds come from raw Stopwatch ticks divided by Stopwatch.Frequency and
                    // rounded to two places. For example, 3,500,000 ticks at a frequency of
                    // 10,000,000 logs 0.35. ElapsedTicks counts timer ticks, not TimeSpan ticks,
                    // so Frequency is the matching divisor.
                    DBG.INFO(string.Format(@"DoRegisterClient - API Elapsed Milliseconds - {0} - Seconds {1}", 
                                        timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                // Statuses are written in a fixed order: Ok from a valid parse first, then any
                // status from this check. A timeout or connect failure therefore has the last word
                // for this attempt, and a nested retry writes after that.
                if (mHttpConnect.LastException != null)
                {
                    // LastException is examined even when the reply parsed as valid and Ok was
                    // just recorded. A timeout message then still starts a retry, and the retry's
                    // result replaces this response.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        // maxRetries counts the retries left, not the attempts. A first call with
                        // 0 makes exactly one request, and a timeout on it records NoResponse at
                        // once, with no wait.
                        if (maxRetries > 0)
                        {
                            // The counter is right only when the first call passes
                            // MAX_RETRY_ATTEMPT. Starting at 3, the retries log (1/3), (2/3) and
                            // (3/3) as maxRetries goes 3, 2, 1. Starting at 1, the single retry
                            // logs (3/3).
                            DBG.INFO(string.Format(@"DoRegisterClient - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            // The wait runs inside this try, so an exception during it, for
                            // example from IncreaseWebClientTimeout, is caught below, and the
                            // method returns the timed-out attempt's response without making the
                            // retry.
                            ProcessRequestDelay();
                            // A retry is a recursive call. The nested call makes its own request,
                            // records its own status and does its own retry, and its result
                            // replaces this attempt's response. With maxRetries 3 there are at
                            // most four requests and three waits of about 10.1 s each, so roughly
                            // 30 s of waiting comes before NoResponse is recorded.
                            response = DoRegisterClient(maxRetries - 1);
                            // The nested call has already stored its own result. If it threw
                            // before doing so, it returns an empty string while LastResponseText
                            // still holds this attempt's text, and this line brings the two back
                            // into line.
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // Reached only when a timeout hits the final attempt. A negative
                            // maxRetries matches neither branch, so such a call neither retries
                            // nor records NoResponse after a timeout.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here, whether it comes from HttpConnect, from the parser, or
                // from a call after Dispose when mHttpConnect is null. The method then returns the
                // response assigned so far, which is often empty.
                ProcessException(ex);
            }

            // After retries this is the innermost attempt's result, handed up unchanged through
            // each level of the recursion.
            return response;
        }

        /// <summary>
        /// Gets a request token pair and returns true on success. No reply text is kept, and Ok is
        /// never recorded here; only the exception check can change the server status.
        /// </summary>
        public bool DoGenerateRequestTokens(out string request_token, out string request_token_secret, int maxRetries)
        {
            // Success is taken exactly as HttpConnect reports it. There is no ResponseParser step
            // in this method, so the reply text is never seen or logged here.
            bool Success = false;

            // Both outputs are set first so they hold empty strings on every path, including the
            // catch, as C# requires for out parameters before a normal return.
            request_token = request_token_secret = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // C# requires GenerateRequestToken to assign both out values on every normal
                // return, so the caller's variables are written even when it returns false.
                // Callers should test the result before using the tokens.
                Success = mHttpConnect.GenerateRequestToken(out request_token, out request_token_secret);

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGenerateRequestTokens - API Elapsed Milliseconds - {0} - Seconds {1}",
                                        timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                // Because Ok is never written here, a successful token request leaves an earlier
                // NoResponse or NotAvailable in place until some other call records Ok.
                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        // Starting at MAX_RETRY_ATTEMPT, the nested calls run with 2, 1 and 0, and
                        // only the one running with 0 can record NoResponse.
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGenerateRequestTokens - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry overwrites both outputs and the result with its own
                            // values.
                            Success = DoGenerateRequestTokens(out request_token, out request_token_secret, maxRetries - 1);
                        }
                        else if (maxRetries == 0)
                        {
                            // Success and both out values keep what this final attempt set, since
                            // nothing after this branch changes them.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                // Success is not reset here, so a throw after GenerateRequestToken returned true,
                // for example from a status update, still makes this method return true.
                ProcessException(ex);
            }

            return Success;
        }

        /// <summary>
        /// Exchanges a request token pair for access, returning true on success. Like the
        /// request-token call it keeps no reply text and records no Ok status.
        /// </summary>
        public bool DoGenerateAccessTokens(string request_token, string request_token_secret, int maxRetries)
        {
            // This false is the result whenever HttpConnect throws before returning, including
            // after Dispose, when mHttpConnect is null.
            bool Success = false;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The pair is forwarded as given. Nothing here checks that the strings are
                // non-empty, so empty tokens reach HttpConnect unchanged and the server's answer
                // decides the outcome.
                Success = mHttpConnect.GenerateAccessToken(request_token, request_token_secret);

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGenerateAccessTokens - API Elapsed Milliseconds - {0} - Seconds {1}",
                                        timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                // A retry replaces Success with the nested result. Since a retry follows only a
                // timeout, true means the last attempt made succeeded, out of at most maxRetries +
                // 1 attempts.
                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGenerateAccessTokens - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same token pair is sent again on each retry.
                            Success = DoGenerateAccessTokens(request_token, request_token_secret, maxRetries - 1);
                        }
                        else if (maxRetries == 0)
                        {
                            // The status moves to NoResponse here and nothing later in this method
                            // sets it back, even if an earlier attempt in the chain reached the
                            // server before timing out.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the request-token call, Success is not cleared in this catch, so a late
                // exception after a true result still returns true.
                ProcessException(ex);
            }

            // Returns the innermost attempt's result. There is no reply text to hand back, so
            // LastResponseText still holds the text of some earlier call.
            return Success;
        }

        /// <summary>
        /// Creates a user, or with bNewUser false sends the same fields for an existing one, and
        /// returns the raw reply.
        /// </summary>
        public string DoCreateNewUser(string userName, string firstName, string lastName, string email,
            string password, bool bNewUser, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // bNewUser is sent as the int 1 or 0.
                response = mHttpConnect.CreateUser(userName, firstName, lastName, email,
                password, bNewUser ? 1 : 0);

                LastResponseText = response;

                // Parsing runs before the stopwatch is stopped, so the logged time for this call
                // includes the ResponseParser work as well as the network request.
                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoCreateNewUser - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                // Seconds come from ticks, while milliseconds come from ElapsedMilliseconds, which
                // truncates. A run of 1,234.6 ms therefore logs as 1234 milliseconds and 1.23
                // seconds.
                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoCreateNewUser - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // Only the timeout test starts a retry. A creation that failed for another
                    // reason, even with a recorded exception, is returned once without any wait.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoCreateNewUser - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A timed-out request is sent again unchanged. If the first one
                            // reached the server before the timeout, the server receives it twice.
                            response = DoCreateNewUser(userName, firstName, lastName, email,
                            password, bNewUser, maxRetries - 1);

                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // With bNewUser true, the attempts before this one were all creation
                            // requests, and NoResponse does not say whether any of them was
                            // stored.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Signs a new user up with the e-mail address as the user name (RegisterUser) and returns
        /// the raw reply, which names the user.
        /// </summary>
        public string DoSignupUser(string firstName, string lastName, string email, string password, int maxRetries)
        {
            // email fills both the user name and the email arguments, and bNewUser is fixed at
            // true. This call therefore always takes the creation path of DoCreateNewUser, with
            // the caller's maxRetries and the same status handling.
            return DoCreateNewUser(email, firstName, lastName, email, password, true, maxRetries);
        }

        /// <summary>
        /// Fetches the server's data for userName and returns the raw reply.
        /// </summary>
        public string DoGetUserInformationFromServer(string userName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // userName is not checked here; an empty or null value goes to HttpConnect as
                // given.
                response = mHttpConnect.GetUserInfoFromServer(userName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    // For a read like this, Ok is the only sign of success that the stored status
                    // keeps. The user data itself exists only in the returned text and in
                    // LastResponseText.
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetUserInformationFromServer - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetUserInformationFromServer - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // If a retry's request fails in a way that is not a timeout, that nested call
                    // returns its own text and this level stores it. The NotAvailable branch below
                    // is never reached at this level once a retry has started.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetUserInformationFromServer - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same userName is sent on each retry.
                            response = DoGetUserInformationFromServer(userName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // NoResponse is written by the innermost call only, after the outer
                            // levels have already logged their timing. The outer levels then only
                            // pass its response upward.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

                }
            catch (Exception ex)
            {
                // Only this level's exceptions land here. An exception in a nested retry is caught
                // by that retry's own catch, so this level carries on with the empty string it
                // returns.
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Asks the server about userName and returns the raw reply. An error code in a valid reply
        /// is only logged, so callers must read the reply to learn the answer.
        /// </summary>
        public string DoCheckUserAvailability(string userName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The name is sent exactly as passed. Nothing here trims it or changes its case
                // before the request.
                response = mHttpConnect.CheckUserAvailability(userName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoCheckUserAvailability - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoCheckUserAvailability - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                // A timeout here can be retried up to maxRetries times, each time after about 10.1
                // s. With maxRetries 3 an availability check can therefore take over 30 s before
                // it returns.
                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoCheckUserAvailability - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same name again, one count lower.
                            response = DoCheckUserAvailability(userName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // When every attempt times out, callers get the text of the final
                            // attempt, which may be empty, rather than an answer about the name.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends emailList and clientEmail to the server and returns the raw reply.
        /// </summary>
        public string DoSendMarketingInfo(string emailList, string clientEmail, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Both strings go out unchanged. The list format is whatever the caller built,
                // with no splitting or validation in this method.
                response = mHttpConnect.SendMarketingInfo(emailList, clientEmail);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoSendMarketingInfo - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoSendMarketingInfo - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoSendMarketingInfo - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A timed-out send is repeated with the same lists. If the first one
                            // arrived, the server receives it twice.
                            response = DoSendMarketingInfo(emailList, clientEmail, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // After the final timeout, nothing in the result tells the caller
                            // whether any attempt was delivered; only the returned text and the
                            // NoResponse status remain.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends the login method, name and password and returns the raw reply. An error code in
        /// the reply, such as a refused login, is logged but does not change the server status.
        /// </summary>
        public string DoVerifyLogin(string method, string userName, string password, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The password is held only in parameters and passed on. This method logs the
                // reply's code and message but none of the request values.
                response = mHttpConnect.VerifyLogin(method, userName, password);

                // The raw login reply stays readable in LastResponseText until the next call that
                // sets it, including any data the server returns with a successful login.
                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoVerifyLogin - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoVerifyLogin - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                // Only exception text decides a retry, so a reply whose code refuses the login is
                // returned once, unless HttpConnect has also recorded a timeout for the same
                // request.
                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoVerifyLogin - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same credentials are sent again on each retry.
                            response = DoVerifyLogin(method, userName, password, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                // If HttpConnect throws, the caller gets an empty string, which looks the same as
                // a login attempt that got no reply at all.
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Like DoVerifyLogin, with a request token and an autologin flag. maxRetries comes before
        /// autologin here, unlike the other methods where it is last, so positional callers must
        /// keep that order.
        /// </summary>
        public string DoVerifyUsername(string method, string userName, string password, string request_token, int maxRetries, bool autologin)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // request_token is forwarded unchanged; nothing here checks that it is set before
                // the request goes out.
                response = mHttpConnect.VerifyUsername(method, userName, password, request_token, autologin);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoVerifyUsername - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoVerifyUsername - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        // The nested call sends the same request_token again on every retry, so a
                        // token the server refuses once is refused again on each attempt.
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoVerifyUsername - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry keeps the same argument order, with autologin after the
                            // lowered count.
                            response = DoVerifyUsername(method, userName, password, request_token, maxRetries - 1, autologin);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }


        /// <summary>
        /// Fetches the server's default share values and returns the raw reply.
        /// </summary>
        public string DoGetShareDefaultValues(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // There are no arguments besides the count, so every attempt sends an identical
                // request.
                response = mHttpConnect.GetShareDefaultValues();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetShareDefaultValues - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                // Timing is stopped only on the normal path. If parsing throws, the catch runs and
                // no time is logged for this call.
                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetShareDefaultValues - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetShareDefaultValues - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetShareDefaultValues(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }


        /// <summary>
        /// Lists shares selected by the three flags. The flags and verbose go to the server
        /// unchanged, and the raw reply is returned.
        /// </summary>
        public string DoListMyShares(bool created, bool joined, bool invited, int verbose, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // created, joined and invited are forwarded as three separate flags. With all
                // three false the request still goes out, and what comes back is left to the
                // server.
                response = mHttpConnect.ListMyShares(created, joined, invited, verbose);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoListMyShares - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoListMyShares - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // verbose is an int sent as given on each attempt; nothing here restricts it
                    // to particular values.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoListMyShares - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // All four selectors are resent unchanged on each retry.
                            response = DoListMyShares(created, joined, invited, verbose, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches details for shareName and returns the raw reply.
        /// </summary>
        public string DoGetShareDetails(string shareName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // shareName is sent alone, without an owner, exactly as given.
                response = mHttpConnect.GetShareDetails(shareName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetShareDetails - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetShareDetails - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetShareDetails - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetShareDetails(shareName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if(maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            // An empty result here can come from an exception, a failure before any reply, or an
            // empty reply from the server; the stored status and the log tell these apart.
            return response;
        }

        /// <summary>
        /// Creates a share, or with bNew false sends the same fields for an existing one, and
        /// returns the raw reply. All fourteen values go to HttpConnect in the order of this
        /// signature.
        /// </summary>
        public string DoCreateShare(string ownerEmail, string shareName, string shareDescription, 
            string emailList, string subject, string messages, string share_perm, string is_public, 
            int sendMeACopy, string plan_guid, string plan_rules, string plan_def, bool bNew, bool is_FaceBook, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // is_public and share_perm are passed as strings and sendMeACopy as an int,
                // unchanged.
                response = mHttpConnect.CreateShare(ownerEmail, shareName, shareDescription, 
                    emailList, subject, messages, share_perm, is_public, sendMeACopy, plan_guid, plan_rules, plan_def, bNew, is_FaceBook);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    // Ok is written only for a reply that isValidStatus accepts. A refused share
                    // shows up only as an ErrorCode line under the DoCreateShare tag, and the
                    // caller must read the reply to find out.
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoCreateShare - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoCreateShare - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoCreateShare - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // Every field is resent on a retry. A share request that reached the
                            // server before the timeout is received twice.
                            response = DoCreateShare(ownerEmail, shareName, shareDescription, emailList, subject, messages, share_perm, is_public, sendMeACopy, plan_guid, plan_rules, plan_def, bNew, is_FaceBook, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                // A throw from the parser still returns the reply text that was already assigned,
                // so the caller can see the server's answer even though no status was written.
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Asks the server for a Facebook authorization and returns the raw reply.
        /// </summary>
        public string DoAuthorizeFaceBook(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Takes no arguments. Which account is authorized is decided by HttpConnect and
                // the server, not by anything passed in here.
                response = mHttpConnect.AuthorizeFaceBook();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAuthorizeFaceBook - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAuthorizeFaceBook - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAuthorizeFaceBook - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoAuthorizeFaceBook(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // A first call with maxRetries 5 would log its retries as (-1/3),
                            // (0/3), (1/3), (2/3) and (3/3), because the counter is computed
                            // against MAX_RETRY_ATTEMPT and not against the count actually passed.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Asks the server to connect the Facebook account and returns the raw reply.
        /// </summary>
        public string DoConnectToFaceBook(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Like DoAuthorizeFaceBook this takes no input, so every attempt in a retry chain
                // sends the same request.
                response = mHttpConnect.ConnectToFaceBook();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoConnectToFaceBook - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoConnectToFaceBook - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoConnectToFaceBook - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // Each level waits before calling the next, so with maxRetries 2 the
                            // third request starts after two waits, about 20.2 s, plus the time
                            // the first two requests took.
                            response = DoConnectToFaceBook(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the Facebook friends list through the server and returns the raw reply.
        /// </summary>
        public string DoGetFaceBookFriendsList(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // No input besides the count. The friends list comes back only as raw text;
                // nothing here parses its entries.
                response = mHttpConnect.GetFaceBookFriendsList();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFaceBookFriendsList - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                // Another example of the seconds value: 12,345,678 ticks at a frequency of
                // 3,579,545 gives 3.4489..., which is logged as 3.45.
                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetFaceBookFriendsList - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFaceBookFriendsList - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetFaceBookFriendsList(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // Each nested level adds a stack frame and a try block; with
                            // maxRetries 3 the recursion is at most four calls deep.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the Facebook album data through the server and returns the raw reply.
        /// </summary>
        public string DoGetFaceBookAlbum(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // No input besides the count; the album data is returned as raw text for the
                // caller to parse.
                response = mHttpConnect.GetFaceBookAlbum();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFaceBookAlbum - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetFaceBookAlbum - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFaceBookAlbum - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // With IsTimoutIncreased true, the wait before this nested call has
                            // also raised the HttpConnect timeout, so each deeper attempt runs
                            // with a longer timeout than the one before.
                            response = DoGetFaceBookAlbum(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends new name and email values for userName and returns the raw reply.
        /// </summary>
        public string DoModifyUser(string userName, string firstName, string lastName, string email_address, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // All four values are sent on every call. Nothing here compares them with the
                // current data, so unchanged fields go out too.
                response = mHttpConnect.ModifyUser(userName, firstName, lastName, email_address);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoModifyUser - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoModifyUser - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoModifyUser - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same values are resent on a retry; a change that already reached
                            // the server is applied again with identical data.
                            response = DoModifyUser(userName, firstName, lastName, email_address, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // The stored NoResponse does not say whether an earlier timed-out
                            // attempt changed the user; the caller must fetch the user again to
                            // know.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Adds emailAddress, or with bNew false updates it, and returns the raw reply.
        /// </summary>
        public string DoAddorUpdateEmailAddress(string emailAddress, bool bNew, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // bNew is forwarded as a bool. The choice between add and update is made inside
                // HttpConnect, and a retry keeps the same choice.
                response = mHttpConnect.AddorUpdateEmailAddress( emailAddress, bNew);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddorUpdateEmailAddress - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddorUpdateEmailAddress - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddorUpdateEmailAddress - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same address with the same bNew, so a timed-out
                            // add is sent as an add again.
                            response = DoAddorUpdateEmailAddress(emailAddress, bNew, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends emailAddress for verification and returns the raw reply.
        /// </summary>
        public string DoVerifyEmail(string emailAddress, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // emailAddress is not checked for format here; whatever string the caller passes
                // is sent.
                response = mHttpConnect.VerifyEmail(emailAddress);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoVerifyEmail - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoVerifyEmail - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoVerifyEmail - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry resends the same address after the wait, one count lower.
                            response = DoVerifyEmail(emailAddress, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends an email account and password to the server to fetch contacts, and returns the raw
        /// reply.
        /// </summary>
        public string DoGetEmailContacts(string email, string password, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // email and password go to HttpConnect together. This method logs neither of them,
                // though the reply text is stored in LastResponseText.
                response = mHttpConnect.GetEmailContacts(email, password);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetEmailContacts - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetEmailContacts - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetEmailContacts - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The password is resent with each retry.
                            response = DoGetEmailContacts(email, password, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // After the final timeout the caller gets no contacts, only the last
                            // attempt's text and the NoResponse status.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the list of user names and returns the raw reply.
        /// </summary>
        public string DoListUserNames(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The whole list comes back as one raw string; this call has no paging arguments.
                response = mHttpConnect.ListUserNames();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoListUserNames - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoListUserNames - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoListUserNames - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoListUserNames(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // A first call with a very large maxRetries keeps retrying for a long
                            // time: 1000 would mean about 1000 × 10.1 s, roughly 2.8 hours of
                            // waiting, before NoResponse.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the client URL from the server and returns the raw reply.
        /// </summary>
        public string DoGetClientURL(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The URL comes back inside the raw reply. The caller has to extract it, since
                // this method reads nothing from the parser beyond isValidStatus, getCode and
                // getMessage.
                response = mHttpConnect.GetClientURL();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetClientURL - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetClientURL - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetClientURL - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetClientURL(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the springboard URL from the server and returns the raw reply.
        /// </summary>
        public string DoGetSpringboardURL(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // No input besides the count; the URL is inside the returned raw reply, as with
                // DoGetClientURL.
                response = mHttpConnect.GetSpringboardURL();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetSpringboardURL - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetSpringboardURL - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetSpringboardURL - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetSpringboardURL(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }


        /// <summary>
        /// Fetches the server configuration and returns the raw reply.
        /// </summary>
        public string DoGetServerConfiguration(int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The configuration is read here but not applied. The only thing this method
                // writes to ConfigManager is the server status.
                response = mHttpConnect.GetServerConfiguration();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetServerConfiguration - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetServerConfiguration - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetServerConfiguration - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A retry fetches the configuration again from scratch; nothing from
                            // the timed-out attempt is kept except what it stored in
                            // LastResponseText, which this line then overwrites.
                            response = DoGetServerConfiguration(maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Summarizes shares for emailList and returns the raw reply. getOwnersShares is passed
        /// unchanged.
        /// </summary>
        public string DoSummarizeShares(string emailList, bool getOwnersShares, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // emailList and getOwnersShares are forwarded as given; DoListShare takes the same
                // pair.
                response = mHttpConnect.SummarizeShares(emailList, getOwnersShares);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoSummarizeShares - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoSummarizeShares - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoSummarizeShares - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same list and flag again after the wait.
                            response = DoSummarizeShares(emailList, getOwnersShares, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Registers a package of file_count files totalling total_size bytes for recipients, and
        /// returns the raw reply.
        /// </summary>
        public string DoCreatePackage(string description, int file_count, uint total_size, string recipients, int maxRetries)
        {
            // description and file_count are not checked. A file_count of 0 or below is sent as
            // given.
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // total_size is a uint, so the largest total it can carry is 4,294,967,295 bytes,
                // just under 4 GiB.
                response = mHttpConnect.CreatePackage( description, file_count, total_size, recipients);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoCreatePackage - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoCreatePackage - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoCreatePackage - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A timed-out create is sent again; if the first request reached the
                            // server, it receives two package requests.
                            response = DoCreatePackage(description, file_count, total_size, recipients, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // NoResponse here does not say whether an earlier timed-out attempt
                            // created a package; the returned text may be empty.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes the package packageId and returns the raw reply.
        /// </summary>
        public string DoDeletePackage(string packageId, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // packageId is a string passed as given; an empty id still produces a request.
                response = mHttpConnect.DeletePackage( packageId);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeletePackage - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeletePackage - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDeletePackage - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoDeletePackage(packageId, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // With maxRetries 0 the delete is tried once; a timeout records
                            // NoResponse straight away and returns that attempt's text.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Pages through the inbox overview from start, at most limit entries. The delegate is
        /// created outside any try, so this throws if called after Dispose.
        /// </summary>
        public string DoInboxOverview(int start, int limit, int maxRetries)
        {
            // The method group binds to the current mHttpConnect when the delegate is built, so
            // every retry of this call runs InboxOverview on that same object.
            return doGetInOutBoxOverview(new getInOutOverview(mHttpConnect.InboxOverview), start, limit, maxRetries);
        }

        /// <summary>
        /// Same as DoInboxOverview, for the outbox.
        /// </summary>
        public string DoOutboxOverview(int start, int limit, int maxRetries)
        {
            // Only the bound method differs from DoInboxOverview; the paging, retry and status
            // handling all come from the shared worker.
            return doGetInOutBoxOverview(new getInOutOverview(mHttpConnect.OutboxOverview), start, limit, maxRetries);
        }

        /// <summary>
        /// Matches both HttpConnect overview methods, so one worker serves both boxes.
        /// </summary>
        private delegate string getInOutOverview(int start, int limit);
        
        /// <summary>
        /// Shared worker for both overviews. Log lines carry the doGetInOutBoxOverview tag
        /// whichever box is read.
        /// </summary>
        private string doGetInOutBoxOverview(getInOutOverview proc, int start, int limit, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // proc runs on mHttpConnect because both delegates are bound to it, which is why
                // reading mHttpConnect.LastException below checks the request proc has just made.
                response = proc(start, limit);
                
                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"doGetInOutBoxOverview - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"doGetInOutBoxOverview - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        // start and limit are not adjusted between retries, so a retry asks for
                        // the same page again rather than going on from a partial reply.
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"doGetInOutBoxOverview - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same delegate is passed on, so a retry asks the same box for the
                            // same page.
                            response = doGetInOutBoxOverview(proc, start, limit, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches outbox details for packageId, with a separate start and limit for each of three
        /// lists. Logs use the OutBoxDetails tag.
        /// </summary>
        public string DoOutboxDetails(string packageId, int pStart, int pLimit, int fStart, int fLimit, int rStart, int rLimit, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The three start and limit pairs are forwarded in signature order and none is
                // range-checked here. Swapping two int arguments at a call site compiles and is
                // sent as is.
                response = mHttpConnect.OutboxDetails(packageId, pStart, pLimit, fStart, fLimit, rStart, rLimit);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"OutBoxDetails - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"OutBoxDetails - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // The retry sends all three pairs again unchanged, so it asks for exactly the
                    // same lists.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"OutBoxDetails - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // All six paging values are resent unchanged.
                            response = DoOutboxDetails(packageId, pStart, pLimit, fStart, fLimit, rStart, rLimit, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches inbox details for packageId with two start and limit pairs. Logs use the
        /// InBoxDetails tag.
        /// </summary>
        public string DoInboxDetails(string packageId, int pStart, int pLimit, int fStart, int fLimit, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Two pairs instead of three, with the same rule: they are forwarded in signature
                // order, with no range checks.
                response = mHttpConnect.InboxDetails(packageId, pStart, pLimit, fStart, fLimit);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"InBoxDetails - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"InBoxDetails - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"InBoxDetails - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry asks for the same package and the same two pages.
                            response = DoInboxDetails(packageId, pStart, pLimit, fStart, fLimit, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the status of packageId for one recipient, paged by fStart and fLimit. Logs use
        /// the OutboxStatus tag.
        /// </summary>
        public string DoOutboxStatus(string packageId, string recipient, int fStart, int fLimit, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // recipient limits the status to one address; it is sent as given.
                response = mHttpConnect.OutboxStatus( packageId, recipient,  fStart,  fLimit);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"OutboxStatus - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"OutboxStatus - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"OutboxStatus - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry keeps the same recipient and page.
                            response = DoOutboxStatus(packageId, recipient, fStart, fLimit, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the inbox status of packageId, paged by fStart and fLimit. Logs use the
        /// InboxStatus tag.
        /// </summary>
        public string DoInboxStatus(string packageId, int fStart, int fLimit, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Unlike DoOutboxStatus there is no recipient argument; only the package id and
                // one start and limit pair are sent.
                response = mHttpConnect.InboxStatus(packageId, fStart, fLimit);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"InboxStatus - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"InboxStatus - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"InboxStatus - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry resends the same package id and page after the wait.
                            response = DoInboxStatus(packageId, fStart, fLimit, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Summarizes share feeds for category and returns the raw reply.
        /// </summary>
        public string DoSummarizeShareFeeds( string category, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // category is forwarded as given; nothing here limits it to known values.
                response = mHttpConnect.SummarizeShareFeeds( category);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoSummarizeShareFeeds - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoSummarizeShareFeeds - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoSummarizeShareFeeds - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry asks for the same category again.
                            response = DoSummarizeShareFeeds(category, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Removes the members in emailList from sharename. notify is passed unchanged, and the raw
        /// reply is returned.
        /// </summary>
        public string DoRemoveMember(string sharename, string emailList, int notify, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // notify is an int passed through unchanged, and emailList is sent as a single
                // string.
                response = mHttpConnect.RemoveMember(sharename, emailList, notify);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoRemoveMember - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoRemoveMember - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoRemoveMember - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A removal that reached the server before the timeout is sent a
                            // second time.
                            response = DoRemoveMember(sharename, emailList, notify, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // NoResponse does not say whether any of the timed-out removals
                            // reached the server; the caller must read the members again to know.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the members of sharename. Logs use the DoGetMember tag, without the final s.
        /// </summary>
        public string DoGetMembers(string sharename, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // sharename alone selects the share; no owner is passed.
                response = mHttpConnect.GetMembers(sharename);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetMember - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetMember - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetMember - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry calls DoGetMembers, while all its log lines use
                            // DoGetMember, so a log search for the method's own name finds none of
                            // them.
                            response = DoGetMembers(sharename, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches invitation data for the share shareName owned by shareOwner, and returns the raw
        /// reply.
        /// </summary>
        public string DoGetShareInvitationInfo(string shareOwner, string shareName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Owner and name are both sent, owner first. Both are strings, so swapping them at
                // a call site still compiles.
                response = mHttpConnect.GetShareInvitationInfo( shareOwner,  shareName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetShareInvitationInfo - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetShareInvitationInfo - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetShareInvitationInfo - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry keeps the owner and name in the same order.
                            response = DoGetShareInvitationInfo(shareOwner, shareName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches a file digest by pathcode. Timing is logged with DBG.VERBOSE here, not DBG.INFO,
        /// and the log tag is the same as the overload below.
        /// </summary>
        public string DoGetFileDigest(string pathcode, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The retry below calls this two-argument overload again, since overload
                // resolution picks it from the argument count.
                response = mHttpConnect.GetFileDigest(pathcode);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFileDigest - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.VERBOSE(string.Format(@"DoGetFileDigest - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFileDigest - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // Retry lines are logged at INFO while the timing above is at VERBOSE,
                            // so this overload's retries can appear in the log without its timing
                            // lines.
                            response = DoGetFileDigest(pathcode, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the digest of a share from startIndex on, and returns the raw reply.
        /// </summary>
        public string DoGetShareDigest(string ownername, string sharename, int startIndex, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // startIndex is forwarded as given; a negative index is not caught here.
                response = mHttpConnect.GetShareDigest( ownername, sharename, startIndex);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetShareDigest - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetShareDigest - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetShareDigest - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same startIndex is resent, so a retry asks for the same page.
                            response = DoGetShareDigest(ownername, sharename, startIndex, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            // After the final timeout the caller gets no digest page, only the
                            // last attempt's text and NoResponse.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches a file digest by owner, share and file name. It logs under the same
        /// DoGetFileDigest tag as the pathcode overload, with timing at DBG.VERBOSE.
        /// </summary>
        public string DoGetFileDigest(string ownername, string sharename, string filename, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The names are sent as three strings, in owner, share, file order; this overload
                // involves no pathcode.
                response = mHttpConnect.GetFileDigest( ownername, sharename, filename);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFileDigest - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.VERBOSE(string.Format(@"DoGetFileDigest - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFileDigest - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // Four arguments, so the retry stays on this name-based overload.
                            response = DoGetFileDigest(ownername, sharename, filename, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches file ratings by pathcode. It shares the DoGetFileRatings log tag with the
        /// overload below.
        /// </summary>
        public string DoGetFileRatings(string pathcode, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The pathcode is sent as given, with no check that it is set.
                response = mHttpConnect.GetFileRatings(pathcode);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFileRatings - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetFileRatings - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFileRatings - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The recursive call has two arguments, so it stays on the pathcode
                            // overload.
                            response = DoGetFileRatings(pathcode, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches file ratings by owner, share and file name, and returns the raw reply.
        /// </summary>
        public string DoGetFileRatings(string ownername, string sharename, string filename, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Three strings, in owner, share, file order, as in the name-based digest
                // overload.
                response = mHttpConnect.GetFileRatings( ownername, sharename, filename);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetFileRatings - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetFileRatings - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetFileRatings - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry resends the same three names after the wait.
                            response = DoGetFileRatings(ownername, sharename, filename, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches the summary of sharename for username, and returns the raw reply.
        /// </summary>
        public string DoGetShareSummary(string username, string sharename, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // username comes before sharename in both the signature and the HttpConnect call.
                response = mHttpConnect.GetShareSummary(username, sharename);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetShareSummary - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetShareSummary - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoGetShareSummary - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry keeps the same user and share.
                            response = DoGetShareSummary(username, sharename, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sends a subscription change as method, userName, emailList and a json payload, all
        /// passed unchanged. Returns the raw reply.
        /// </summary>
        public string DoUpdateSubscription(string method, string userName, string emailList, string json, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // json is forwarded as an opaque string; it is not parsed or validated here.
                response = mHttpConnect.UpdateSubscription( method,  userName,  emailList,  json);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        // An error reply to a subscription change is only logged, so the caller
                        // must read the returned text to learn whether the change was accepted.
                        DBG.ERROR(string.Format(@"DoUpdateSubscription - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoUpdateSubscription - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoUpdateSubscription - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same json is resent on each retry.
                            response = DoUpdateSubscription(method, userName, emailList, json, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Lists shares for emailList, with getOwnersShares passed unchanged, and returns the raw
        /// reply.
        /// </summary>
        public string DoListShare(string emailList, bool getOwnersShares, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Same arguments as DoSummarizeShares; only the HttpConnect method and the log tag
                // differ.
                response = mHttpConnect.ListShare(emailList, getOwnersShares);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoListShare - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoListShare - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoListShare - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same list and flag.
                            response = DoListShare(emailList, getOwnersShares, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes one file, named both by owner, share and file name and by pathcode, and returns
        /// the raw reply.
        /// </summary>
        public string DoDeleteFile(string shareOwner, string shareName, string fileName, string pathcode, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The file is named twice, once by owner, share and file name and once by
                // pathcode; nothing here checks that the two agree.
                response = mHttpConnect.DeleteFile( shareOwner,  shareName,  fileName, pathcode);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeleteFile - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeleteFile - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDeleteFile - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends both forms of the file's name again, unchanged.
                            response = DoDeleteFile(shareOwner, shareName, fileName, pathcode, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes the files of shareName owned by shareOwner, and returns the raw reply.
        /// </summary>
        public string DoDeleteShareFiles(string shareOwner, string shareName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Only the owner and share name are sent, with no file list, so which files are
                // affected is left to HttpConnect and the server.
                response = mHttpConnect.DeleteShareFiles(shareOwner, shareName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeleteShareFiles - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeleteShareFiles - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDeleteShareFiles - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same owner and share again after the wait.
                            response = DoDeleteShareFiles(shareOwner, shareName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Declines the invitation to a share for emailAddresses, and returns the raw reply.
        /// </summary>
        public string DoDeclineInvitation(string shareOwner, string shareName, string emailAddresses, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // emailAddresses is one string sent as given, like the other list arguments in
                // this class.
                response = mHttpConnect.DeclineInvitation(shareOwner, shareName, emailAddresses);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeclineInvitation - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeclineInvitation - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDeclineInvitation - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry declines again for the same addresses.
                            response = DoDeclineInvitation(shareOwner, shareName, emailAddresses, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes shareName and returns the raw reply.
        /// </summary>
        public string DoDeleteShare(string shareName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Only the share name is sent; unlike DoDeleteShareFiles, no owner is passed.
                response = mHttpConnect.DeleteShare( shareName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeleteShare - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeleteShare - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // With maxRetries 3, up to four delete requests can go out for the same share
                    // before NoResponse is recorded.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDeleteShare - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A delete that reached the server before the timeout is sent a second
                            // time.
                            response = DoDeleteShare(shareName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Creates a subscription plan for userName with license, and returns the raw reply.
        /// </summary>
        public string DoCreateSubscriptionPlan(string userName, string license, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // license is forwarded as a string, unchecked.
                response = mHttpConnect.CreateSubscriptionPlan( userName,  license);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoCreateSubscriptionPlan - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoCreateSubscriptionPlan - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoCreateSubscriptionPlan - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same user and license again.
                            response = DoCreateSubscriptionPlan(userName, license, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Adds comment to a file named by owner, share, file name and pathCode, and returns the
        /// raw reply.
        /// </summary>
        public string DoAddFileComment(string shareOwner, string shareName, string fileName, string pathCode, string comment, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // comment is sent as given, with no length or content check here.
                response = mHttpConnect.AddFileComment( shareOwner,  shareName,  fileName,  pathCode,  comment);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddFileComment - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddFileComment - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    // With maxRetries 3, up to four identical comment posts can go out before the
                    // call gives up.
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddFileComment - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A timed-out comment is posted again; if the first one arrived, the
                            // server receives it twice.
                            response = DoAddFileComment(shareOwner, shareName, fileName, pathCode, comment, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Asks the server to send a confirmation to email, and returns the raw reply.
        /// </summary>
        public string DoSendConfirmation(string email, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // email is the only argument; a retry after a timeout sends the same request
                // again.
                response = mHttpConnect.SendConfirmation( email);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoSendConfirmation - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoSendConfirmation - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoSendConfirmation - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The nested call asks again for the same address, one count lower.
                            response = DoSendConfirmation(email, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Adds tags to a file, with tags passed as one string unchanged, and returns the raw
        /// reply.
        /// </summary>
        public string DoAddFileTags(string shareOwner, string shareName, string fileName, string pathCode, string tags, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // All five values are forwarded in signature order; tags is not split or checked
                // here.
                response = mHttpConnect.AddFileTags(shareOwner, shareName, fileName, pathCode, tags);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddFileTags - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddFileTags - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddFileTags - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoAddFileTags(shareOwner, shareName, fileName, pathCode, tags, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Adds a rating to a file. The int rating is passed without a range check here.
        /// </summary>
        public string DoAddFileRating(string shareOwner, string shareName, string fileName, string pathCode, int rating, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                response = mHttpConnect.AddFileRating( shareOwner,  shareName,  fileName,  pathCode,  rating);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddFileRating - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddFileRating - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddFileRating - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // A retry posts the same rating value again for the same file.
                            response = DoAddFileRating(shareOwner, shareName, fileName, pathCode, rating, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }


        /// <summary>
        /// Replaces oldLicense with newLicense for userName. The retry log tag has two spaces
        /// before the dash.
        /// </summary>
        public string DoModifySubscriptionPlan(string userName, string oldLicense, string newLicense, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // oldLicense comes before newLicense in both the signature and the HttpConnect
                // call. Both are strings, so a swapped pair at a call site still compiles.
                response = mHttpConnect.ModifySubscriptionPlan(userName, oldLicense, newLicense);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoModifySubscriptionPlan - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoModifySubscriptionPlan - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            // The retry tag has two spaces before the dash, unlike this method's
                            // ErrorCode and timing tags, so a search for "DoModifySubscriptionPlan
                            // -" misses the retry lines.
                            DBG.INFO(string.Format(@"DoModifySubscriptionPlan  - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same old and new license pair again.
                            response = DoModifySubscriptionPlan( userName,  oldLicense,  newLicense, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes the subscription plan license for userName, and returns the raw reply.
        /// </summary>
        public string DoDeleteSubscriptionPlan(string userName, string license, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                response = mHttpConnect.DeleteSubscriptionPlan(userName, license);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoDeleteSubscriptionPlan - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoDeleteSubscriptionPlan - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            // The same two-space retry tag as DoModifySubscriptionPlan; the
                            // ErrorCode and timing lines above use one space.
                            DBG.INFO(string.Format(@"DoDeleteSubscriptionPlan  - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoDeleteSubscriptionPlan(userName, license, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }


        /// <summary>
        /// Fetches account information for userName, and returns the raw reply.
        /// </summary>
        public string DoGetAccountInfo(string userName, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // userName is sent as given; an empty name is not caught here.
                response = mHttpConnect.GetAccountInfo(userName);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoGetAccountInfo - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoGetAccountInfo - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }


                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            // This retry tag also has two spaces before the dash, so a search for
                            // "DoGetAccountInfo -" matches the ErrorCode and timing lines but not
                            // the retry lines.
                            DBG.INFO(string.Format(@"DoGetAccountInfo  - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            response = DoGetAccountInfo(userName, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Fetches an invitation thumbnail from url, with no retry and no timing. It returns null
        /// on any recorded exception or thrown exception.
        /// </summary>
        public System.Drawing.Bitmap DoDownloadThumbFileForInvitation( string url)
        {
            // Starts null, which is the result on every failure path, so callers have to check for
            // null before using the image.
            System.Drawing.Bitmap image = null;
            try
            {
                // No Stopwatch is started, so timePerRequest keeps the previous call's object and
                // no time is logged for the thumbnail.
                image = mHttpConnect.DownloadThumbFileForInvitation(url);

                // Ok is recorded before the exception check. An image that is then dropped still
                // leaves Ok unless the message names a resolution or connect failure.
                if (image != null)
                {
                    // Update server last connect status
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                }

                if (mHttpConnect.LastException != null)
                {
                    // The image is dropped whenever an exception was recorded, even a timeout, and
                    // there is no retry here.
                    image = null;
                    // A timeout leaves the server status as it was; only a resolution or connect
                    // failure marks it NotAvailable.
                    if (!IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                        {
                            // Server is no longer available
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
                image = null;
            }

            // Bitmap is IDisposable; a non-null result is handed over to the caller.
            return image;
        }

        /// <summary>
        /// Downloads source to destination, reporting progress through downloadDelegate, and
        /// returns true on success. ProductType chooses which HttpConnect download is used.
        /// </summary>
        public bool DoDownloadFile(string source, string destination, string fileName, long fileSize, ProgressDelegate downloadDelegate, int maxRetries)
        {
            // Starts false, which is the result when HttpConnect throws, including after Dispose.
            bool Success = false;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // String == compares ordinally and is case-sensitive, so only exactly "Send" picks
                // DownloadSendFile; "send" or "SEND" takes the other branch.
                if (ConfigManager.Instance.ProductType == @"Send")
                {
                    // Get notified whenever a file chunk is downloaded.
                    Success = mHttpConnect.DownloadSendFile(source, destination, fileName, fileSize, downloadDelegate);
                }
                else
                {
                    Success = mHttpConnect.DownloadFile(source, destination, fileName, fileSize, downloadDelegate);
                }

                // Ok depends on the download's boolean result, not on ResponseParser, because a
                // download gives no reply text to parse.
                if (Success)
                {
                    // Update server last connect status
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    // Timing here is logged at VERBOSE, while the other overload logs at INFO
                    // under the same tag.
                    DBG.VERBOSE(string.Format(@"DoDownloadFile - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }
                

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            // Both download overloads log retries as "DoDownloadFile  -", with two
                            // spaces, and share one tag, so the retry lines do not show which
                            // overload ran.
                            DBG.INFO(string.Format(@"DoDownloadFile  - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The whole download is started again with the same destination and
                            // delegate, so progress reports begin again for the new attempt.
                            Success = DoDownloadFile(source, destination, fileName, fileSize, downloadDelegate, maxRetries - 1);
                        }
                        else if (maxRetries == 0)
                        {
                            // Success keeps the final attempt's value, and no status other than
                            // NoResponse is written for the chain.
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                // Set again because the exception may come after Success was already true, for
                // example from the status update.
                Success = false;
            }

            return Success;
        }

        /// <summary>
        /// Download that also names the share and owners. It downloads only when ProductType is not
        /// "Send"; with "Send" no request is made and it returns false.
        /// </summary>
        public bool DoDownloadFile(string uniqueName, string shareName, string shareOwner, string fileOwner, string source, string destination, string fileName, long fileSize, ProgressDelegateEx downloadDelegate, int maxRetries)
        {
            bool Success = false;

            try
            {
                timePerRequest = Stopwatch.StartNew();

                // The test is != here, the reverse of the other overload, so this overload
                // downloads exactly when the other one would use DownloadFile rather than
                // DownloadSendFile.
                if (ConfigManager.Instance.ProductType != @"Send")
                {
                    // Get notified whenever a file chunk is downloaded.
                    Success = mHttpConnect.DownloadFile( uniqueName,  shareName,  shareOwner,  fileOwner, source, destination, fileName, fileSize, downloadDelegate);
                }

                if (Success)
                {
                    // Update server last connect status
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    // Logged at INFO, unlike the VERBOSE timing of the other overload, though both
                    // use the DoDownloadFile tag.
                    DBG.INFO(string.Format(@"DoDownloadFile - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }
                

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDownloadFile  - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry passes every identifier unchanged, with the same delegate.
                            Success = DoDownloadFile( uniqueName,  shareName,  shareOwner,  fileOwner, source, destination, fileName, fileSize, downloadDelegate, maxRetries - 1);
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                Success = false;
            }

            return Success;
        }

        /// <summary>
        /// Probes the server once, with no retry and no timing. It returns true only for a reply
        /// that parses as valid and comes with no recorded exception.
        /// </summary>
        public bool DoIsOnline()
        {
            string response = string.Empty;
            bool bOnline = false;
            try
            {
                // No Stopwatch is used here. The reply is stored and parsed like the other calls,
                // but the outcome is reduced to a bool.
                response = mHttpConnect.IsOnline();

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                        // bOnline becomes true only here; every later step can only set it back to
                        // false.
                        bOnline = true;
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoIsOnline - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 

                        // Unlike the other calls, an error reply here also marks the server
                        // NotAvailable, because this call exists only to test reachability.
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                        bOnline  = false;
                    }
                }

                // A recorded exception always forces false, even after a valid parse. A timeout
                // leaves the stored server status unchanged; only a resolution or connect failure
                // marks it NotAvailable.
                if (mHttpConnect.LastException != null)
                {
                    bOnline = false;
                    if (!IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                        {
                            // Server is no longer available
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                bOnline = false;
                ProcessException(ex);
            }

            // A timeout gives false at once, with no retry or wait, so one slow reply is enough
            // for this to report the server as offline.
            return bOnline;
        }

        /// <summary>
        /// Downloads an RSS feed from rssFeedUrl. The text is not parsed as a server reply, so Ok
        /// is never recorded here, but failures still update the app server status.
        /// </summary>
        public string DoDownloadRssFeed(string rssFeedUrl, int maxRetries)
        {
            string response = string.Empty;
            try
            {
                timePerRequest = Stopwatch.StartNew();
                // rssFeedUrl is used as given and need not point at the app server, yet failures
                // below are still written to the app server status.
                response = mHttpConnect.DownloadRssFeed(rssFeedUrl);

                // After this call LastResponseText holds feed text rather than a server reply.
                LastResponseText = response;

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoDownloadRssFeed - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same feed URL is fetched again after the wait.
                            response = DoDownloadRssFeed(rssFeedUrl, maxRetries - 1);
                            // The nested call has stored its own text already; repeating it here
                            // keeps LastResponseText equal to the value returned.
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            return response;
        }

        

        /// <summary>
        /// Uploads one file to a share with no retry, timing or status update. Failure shows only
        /// as an empty or error reply, and LastException is not checked here.
        /// </summary>
        public string DoUploadFile(string shareName, string shareOwner, FileInstance fileInstance, string filename, string facebook_album_id, ProgressDelegate uploadDelegate)
        {
            string response = string.Empty;
            try
            {
                // No Stopwatch and no LastException check: a timeout here is neither retried nor
                // written to the status, so a caller that wants a retry has to call again.
                response = mHttpConnect.UploadFile(shareName, shareOwner, fileInstance, filename, facebook_album_id, uploadDelegate);
                LastResponseText = response;
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            return response;            
        }

        /// <summary>
        /// Uploads an avatar file; like DoUploadFile, there is no retry or status update.
        /// </summary>
        public string DoUploadAvatarFile(string filename, ProgressDelegate uploadDelegate)
        {
            string response = string.Empty;
            try
            {
                // Same handling as DoUploadFile: uploadDelegate is passed on for progress, and
                // there is no timing, retry or status check.
                response = mHttpConnect.UploadAvatarFile(filename, uploadDelegate);
                LastResponseText = response;
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            return response;            
        }

        /// <summary>
        /// Uploads one slice, slicePos of sliceCount, of a file at packagePos within packageId.
        /// There is no retry, so the caller must resend a failed slice.
        /// </summary>
        public string DoUploadSendFile(FileInstance fileInstance, string filename, string packageId, int packagePos, string mimeType, string metadata, int sliceCount, int slicePos, ProgressDelegate uploadDelegate)
        {
            string response = string.Empty;
            try
            {
                // slicePos and sliceCount are forwarded as given; nothing here checks that
                // slicePos is below sliceCount or that slices are sent in order.
                response = mHttpConnect.UploadSendFile( fileInstance, filename, packageId, packagePos,  mimeType,  metadata,  sliceCount,  slicePos, uploadDelegate);
                LastResponseText = response;
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            return response;            
        }

        /// <summary>
        /// Adds, or with bNew false updates, the server record for fileInstance in a share, and
        /// returns the raw reply.
        /// </summary>
        public string DoAddOrUpdateFileMetaData(FileInstance fileInstance, string unique_file_id, string shareName, string shareOwner, bool bNew, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // bNew chooses add or update inside HttpConnect. Unlike the upload calls, this one
                // has the full retry and status handling.
                response = mHttpConnect.AddOrUpdateFileMetaData(fileInstance, unique_file_id, shareName, shareOwner, bNew);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddOrUpdateFileMetaData - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddOrUpdateFileMetaData - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddOrUpdateFileMetaData - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The retry sends the same fileInstance and identifiers again, with
                            // the same bNew.
                            response = DoAddOrUpdateFileMetaData(fileInstance, unique_file_id, shareName, shareOwner, bNew, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Send-product counterpart of DoAddOrUpdateFileMetaData, carrying package, slice and mime
        /// data. Its log lines use the DoAddOrUpdateFileMetaData tag, so they cannot be told apart
        /// from the method above by tag.
        /// </summary>
        public string DoAddOrUpdateSendFileMetaData(FileInstance fileInstance, string unique_file_id, string packageId, int packagePos, string mimeType, string metadata, int sliceCount, int slicePos, bool bNew, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // Takes the slice fields of DoUploadSendFile plus unique_file_id and bNew; all of
                // them are forwarded unchanged.
                response = mHttpConnect.AddOrUpdateSendFileMetaData(fileInstance, unique_file_id, packageId, packagePos,  mimeType,  metadata,  sliceCount,  slicePos, bNew);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoAddOrUpdateFileMetaData - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoAddOrUpdateFileMetaData - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoAddOrUpdateFileMetaData - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // All nine values are resent unchanged on a retry.
                            response = DoAddOrUpdateSendFileMetaData(fileInstance, unique_file_id, packageId, packagePos,  mimeType,  metadata,  sliceCount,  slicePos, bNew, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);    
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Sent to the server as its int value, which follows declaration order:
        /// RecipienNotSignedUp 0, Pending 1, NotUsed 2, Downloaded 3, Rejected 4. Inserting or
        /// reordering members changes the numbers sent for every later member.
        /// </summary>
        public enum SendFileStatusCodes
        {
            RecipienNotSignedUp,
            Pending,
            NotUsed,
            Downloaded,
            Rejected
        };

        /// <summary>
        /// Reports statusCode for fileId in packageId, and returns the raw reply.
        /// </summary>
        public string DoUpdateInboxStatus(string packageId, string fileId, SendFileStatusCodes statusCode, int maxRetries)
        {
            string response = string.Empty;

            try
            {
                timePerRequest = Stopwatch.StartNew();
                // The cast sends the ordinal from SendFileStatusCodes, so Downloaded goes out as
                // 3.
                response = mHttpConnect.UpdateInboxStatus(packageId, fileId, (int)statusCode);

                LastResponseText = response;

                ResponseParser parser = new ResponseParser(response);
                if (parser != null)
                {
                    if (parser.isValidStatus())
                    {
                        // Update server last connect status
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Ok);
                    }
                    else
                    {
                        DBG.ERROR(string.Format(@"DoUpdateInboxStatus - ErrorCode: {0} Message: {1}", parser.getCode(), parser.getMessage())); 
                    }
                }

                if (timePerRequest != null)
                {
                    timePerRequest.Stop();
                    DBG.INFO(string.Format(@"DoUpdateInboxStatus - API Elapsed Milliseconds - {0} - Seconds {1}",
                                         timePerRequest.ElapsedMilliseconds, Math.Round((double)timePerRequest.ElapsedTicks / Stopwatch.Frequency, 2)));
                }

                if (mHttpConnect.LastException != null)
                {
                    if (IsGeneralError(mHttpConnect.LastException.Message))
                    {
                        if (maxRetries > 0)
                        {
                            DBG.INFO(string.Format(@"DoUpdateInboxStatus - Timed out - Attempting to reconnect server ({0}/{1}).", MAX_RETRY_ATTEMPT - (maxRetries - 1), MAX_RETRY_ATTEMPT));
                            ProcessRequestDelay();
                            // The same status is sent again; reporting it twice repeats identical
                            // data.
                            response = DoUpdateInboxStatus(packageId, fileId, statusCode, maxRetries - 1);
                            LastResponseText = response;
                        }
                        else if (maxRetries == 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NoResponse);
                        }
                    }
                    else if (IsRemoteServerNotAvailable(mHttpConnect.LastException.Message))
                    {
                        // Server is no longer available
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return response;
        }

        /// <summary>
        /// Passes the stop request to HttpConnect. After Dispose, mHttpConnect is null and this
        /// does nothing.
        /// </summary>
        public void DoStopTransferes()
        {
            // The only member that checks mHttpConnect for null before use, so it can be called
            // safely after Dispose.
            if (mHttpConnect != null)
            {
                // It only forwards the request and returns. It does not wait, and it does not
                // touch LastResponseText or the server status.
                mHttpConnect.StopTransfers();
            }
            
        }

     
    }
}
