using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Management;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
    /// <summary>
    /// The FullTrust LinkDemand and InheritanceDemand require full trust of every direct caller and
    /// every subclass.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"), 
	 PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class ErrorReport
    {
		#region Private data

        private string       mDescription        = "";
        private string       mPostUrl;
        private string       mScoutUser;
        private string       mScoutProject;
        private string       mScoutArea;
        private string       mUserEmail          = "";
        private string       mUserDescription    = "";
        private string       mProblemDescription = "";
        private bool         mForceNewBug        = false;

        /// <summary>
        /// Fields are kept in insertion order. ListDictionary.Add throws ArgumentException on a
        /// repeated key, so each field name can be added only once.
        /// </summary>
        private ListDictionary mConfigInfo = new ListDictionary();

		#endregion Private data

		#region Public interface

		#region Construction, initialization, destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorReport"/> class.
		/// </summary>
		public ErrorReport()
		{
			CollectInfo();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReport"/> class.
        /// </summary>
        public ErrorReport(string message)
        {
            mDescription = message ;
		    CollectInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReport"/> class.
        /// </summary>
        /// <param name="e">The e.</param>
        public ErrorReport(Exception e)
        {
            // glean useful data from the exception (Name, HRESULT, Module, Method, Line, etc)
            StringBuilder sb = new StringBuilder();
            // e must already have been thrown: an unthrown exception has a null StackTrace, which
            // Regex.Replace rejects. With Singleline, the leading greedy .* makes the match land
            // on the last frame that carries a file and line, giving method:file:line, e.g.
            // "Ns.Cls.Run(String s):Cls.cs:42". If no frame has line information, the trace is
            // kept unchanged.
            string where = Regex.Replace(e.StackTrace, @"^.*at (.*) in .*\\(.*):line (\d*).*$",
                                         "$1:$2:$3",
                                         RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // GetHRForException returns a signed int, and "x" prints its two's-complement hex, so
            // -2147467259 becomes "80004005".
            string hr = Marshal.GetHRForException(e).ToString("x");

            sb.AppendFormat("Error 0x{0} ({1}) v{2}", 
                            hr, where, Application.ProductVersion);

            mDescription = sb.ToString();

            // gather some summary information
            mConfigInfo.Add("Exception",    e.ToString());
            // If e.Source is null, ListDictionary still accepts it and GetString prints an empty
            // value.
            mConfigInfo.Add("App",          e.Source);
            CollectInfo();
        }

        #endregion Construction, initialization, destruction

        #region Properties

        /// <summary>
        /// Sets the user.
        /// </summary>
        public string User { set { mScoutUser = value; } }

        /// <summary>
        /// Sets the project.
        /// </summary>
        public string Project { set { mScoutProject = value; } }

        /// <summary>
        /// Sets the area.
        /// </summary>
        public string Area { set { mScoutArea = value; } }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get { return mDescription; } set { mDescription = value; } }

        /// <summary>
        /// Gets or sets the post URL.
        /// </summary>
        public string PostUrl { get { return mPostUrl; } set { mPostUrl = value; } }

        /// <summary>
        /// Gets or sets the user email.
        /// </summary>
        public string UserEmail { get { return mUserEmail; } set { mUserEmail = value; } }

        /// <summary>
        /// Gets or sets the user description.
        /// </summary>
        public string UserDescription { get { return mUserDescription; } set { mUserDescription = value; } }

        /// <summary>
        /// Gets or sets the problem description.
        /// </summary>
        public string ProblemDescription { get { return mProblemDescription; } set { mProblemDescription = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether [force new bug].
        /// </summary>
        /// <value><c>true</c> if [force new bug]; otherwise, <c>false</c>.</value>
        public bool ForceNewBug { get { return mForceNewBug; } set { mForceNewBug = value; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts to string.
        /// </summary>
        public override string ToString()
        {
            return GetString();
        }

        #endregion Methods

        #endregion Public interface

        #region Non-public code

        /// <summary>
        /// Holds only the email, the problem description and the collected fields; Submit sends the
        /// description separately.
        /// </summary>
        private string GetString()
        {
            // gather additional information
            StringBuilder sb = new StringBuilder();


            // gather user description (repeat?)
            sb.AppendFormat("email: {0}\r\n", string.IsNullOrEmpty(mUserEmail) ? "Not available" : mUserEmail );
            sb.AppendFormat("Problem Description: {0}\r\n\r\n", mProblemDescription);

            // repeat for the config data
            foreach (DictionaryEntry de in mConfigInfo)
            {
                sb.AppendFormat ("{0}: {1}\r\n", de.Key, de.Value);
                Console.WriteLine("{0}: {1}\r\n", de.Key, de.Value);

            }

            return sb.ToString();
        }

        /// <summary>
        /// Submits this instance.
        /// </summary>
        public void Submit()
        {
            // Any exception is logged and swallowed, so callers cannot tell whether the report was
            // posted.
            try
            {
                string id, project, area;

                // Only null falls back to the FogBugz_* app settings; an empty string set through
                // User, Project or Area is used as is.
                id = mScoutUser == null ?
                     ConfigurationManager.AppSettings["FogBugz_User"] :
                     mScoutUser;

                project = mScoutProject == null ?
                          ConfigurationManager.AppSettings["FogBugz_Project"] :
                          mScoutProject;

                area = mScoutArea == null ?
                       ConfigurationManager.AppSettings["FogBugz_Area"] :
                       mScoutArea;

                // Create the new bug report for FogBugz
                BugReport bugReport = new BugReport( mPostUrl, id );
                bugReport.Project = project;
                bugReport.Area = area;
                bugReport.ForceNewBug = mForceNewBug;

                if (String.IsNullOrEmpty(mUserDescription))
                {
                    bugReport.Description = Description;
                }
                else
                {
                    bugReport.Description = mUserDescription;
                }

                bugReport.ExtraInformation = GetString();

                // Add the user entered email 
                bugReport.Email = mUserEmail;

                // Submit the bug report
                bugReport.Submit();
            }
            catch(Exception e)
            {
                DBG.ERROR("Submit - " + e.ToString());
            }
        }

        #endregion Non-public code

        /// <summary>
        /// A failing step ends collection at that point: fields added before it stay, later ones
        /// are missing, and no error reaches the caller.
        /// </summary>
        private void CollectInfo()
        {
            try
            {
                mConfigInfo.Add("Product Name",    Application.ProductName);
                mConfigInfo.Add("Product Version", Application.ProductVersion);
                mConfigInfo.Add("CLRVersion",      Environment.Version.ToString());
                mConfigInfo.Add("OSVersion",       Environment.OSVersion.ToString());
                // Reads the machine-level value rather than the process environment, which a
                // 32-bit process on 64-bit Windows sees as x86.
                mConfigInfo.Add("OSPlatform",      Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine));
                mConfigInfo.Add("Build Version",   VersionInfo.GetBuildVersion() );
                mConfigInfo.Add("Shutdown?",       Environment.HasShutdownStarted.ToString());

                string uid  = ConfigManager.Instance.GetSettingStr( ConfigManager.ConfigFile.BackMeUpXML,
                                                                    "User",
                                                                    "AnonymousId",
                                                                    string.Empty );

                mConfigInfo.Add("Configuration ID", uid.ToUpper());
            }
            catch
            {
                // eat it
            }
        }

        /// <summary>
        /// Adds the info.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="info">The info.</param>
        public void AddInfo(string field, string info)
        {
            // Throws ArgumentException if the field already exists, including the fixed names
            // CollectInfo adds, such as "OSVersion".
            mConfigInfo.Add(field, info);
        }
    }
}
