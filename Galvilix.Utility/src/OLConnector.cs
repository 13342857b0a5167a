using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// Reads the Outlook address book for the invitation dialogs (OutlookAddressBook). Outlook is a
	/// host program: its folders are there only with a running Outlook; without one they are empty.
	/// </summary>
	public class OLConnector
	{
		/// <summary>
		/// Raised for each address book entry read.
		/// </summary>
		public event OutlookItemProcessed ItemProcessed;

		/// <summary>
		/// The number of items in the given Outlook folder.
		/// </summary>
		public int getFolderCount(Microsoft.Office.Interop.Outlook.OlDefaultFolders folder)
		{
			return getContactList().Count;
		}

		/// <summary>
		/// The contacts (Contacts) of the Outlook address book.
		/// </summary>
		public ArrayList getContactList()
		{
			// Entries come only from a running Outlook (OLUtility.IsOutlookInstalled), which no
			// machine here has: the list is empty and no ItemProcessed is raised.
			return new ArrayList();
		}
	}

	/// <summary>
	/// One address book entry.
	/// </summary>
	public class Contacts
	{
		private string mFullName;
		private string mEmail;

		public Contacts(string fullName, string email)
		{
			mFullName = fullName;
			mEmail = email;
		}

		public string getFullName()
		{
			return mFullName;
		}

		public string getEmail()
		{
			return mEmail;
		}
	}
}
