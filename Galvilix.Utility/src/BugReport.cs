using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;

namespace Galvilix.Utility
{
	/// <summary>
	/// Sends a bug report to the bug tracker's Scout page (ErrorReportURL): a form post of
	/// ScoutUserName, ScoutProject, ScoutArea, Description, Extra, Email and ForceNewBug. The page
	/// answers &lt;Success&gt;message&lt;/Success&gt; or &lt;Error&gt;message&lt;/Error&gt;.
	/// </summary>
	public class BugReport
	{
		private string mUrl;
		private string mUserName;

		public string Project = string.Empty;
		public string Area = string.Empty;
		public bool ForceNewBug = false;
		public string Description = string.Empty;
		public string ExtraInformation = string.Empty;
		public string Email = string.Empty;

		public BugReport(string url, string userName)
		{
			mUrl = url;
			mUserName = userName;
		}

		/// <summary>
		/// Returns the tracker's message; throws BugReportSubmitException if it refused the report.
		/// </summary>
		public string Submit()
		{
			NameValueCollection form = new NameValueCollection();
			form.Add("ScoutUserName", mUserName);
			form.Add("ScoutProject", Project);
			form.Add("ScoutArea", Area);
			form.Add("Description", Description);
			form.Add("Extra", ExtraInformation);
			form.Add("Email", Email);
			form.Add("ForceNewBug", ForceNewBug ? "1" : "0");

			string answer;
			using (WebClient client = new WebClient())
			{
				answer = Encoding.UTF8.GetString(client.UploadValues(mUrl, "POST", form));
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(answer);
			if (doc.DocumentElement.Name != "Success")
				throw new BugReportSubmitException(doc.DocumentElement.InnerText);
			return doc.DocumentElement.InnerText;
		}
	}
}
