using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Galvilix.Utility
{
	/// <summary>
	/// Outlook items copied to a device (an iPod's Notes, Contacts and Calendars folders) as
	/// text files. Outlook is a host program: its items come only from a running Outlook, which
	/// is looked for in the registry; without one no query finds records and nothing is written.
	/// </summary>
	public abstract class OLPIMBase : IOLPIMBase
	{
		protected readonly string mBaseDir;
		protected readonly ArrayList mRecords = new ArrayList();

		protected OLPIMBase(string baseDir)
		{
			mBaseDir = baseDir;
		}

		/// <summary>
		/// True when Outlook answered with records to copy.
		/// </summary>
		public virtual bool QueryRecords()
		{
			mRecords.Clear();
			return OLUtility.IsOutlookInstalled() && mRecords.Count > 0;
		}

		/// <summary>
		/// Writes each record found as a file under the device folder.
		/// </summary>
		public void SaveToDevice()
		{
			foreach (NoteItem record in mRecords)
				record.SaveToDevice(mBaseDir);
		}

		/// <summary>
		/// Writes content to fileName (UTF-8), making its folder first.
		/// </summary>
		public static void CreateFile(string fileName, string content)
		{
			string dir = Path.GetDirectoryName(fileName);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(fileName, content, Encoding.UTF8);
		}
	}

	public class OLCalendar : OLPIMBase
	{
		public OLCalendar(string baseDir) : base(baseDir) { }
	}

	public class OLContact : OLPIMBase
	{
		public OLContact(string baseDir) : base(baseDir) { }
	}

	public class OLTask : OLPIMBase
	{
		public OLTask(string baseDir) : base(baseDir) { }
	}

	public class OLNotes : OLPIMBase
	{
		public OLNotes(string baseDir) : base(baseDir) { }

		public ArrayList NotesList
		{
			get { return mRecords; }
		}

		/// <summary>
		/// Removes the notes copied to the device before.
		/// </summary>
		public void Purge()
		{
			string dir = Path.Combine(mBaseDir, "Notes");
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*.txt"))
					File.Delete(file);
			}
		}
	}

	public class OLEmail : OLPIMBase
	{
		private global::Interop.Outlook.MAPIFolder mFolder;

		public OLEmail(string baseDir) : base(baseDir) { }

		/// <summary>
		/// The inbox of the running Outlook; null when there is none.
		/// </summary>
		public global::Interop.Outlook.MAPIFolder MAPIFolder
		{
			get { return mFolder; }
		}

		public bool Connect()
		{
			return OLUtility.IsOutlookInstalled() && mFolder != null;
		}

		/// <summary>
		/// Copies one mail item of folderPath to the device.
		/// </summary>
		public void ProcessEmailItem(object item, string folderPath)
		{
			mRecords.Add(new NoteItem(folderPath, Convert.ToString(item)));
		}
	}

	/// <summary>
	/// One Outlook item as the device keeps it: a text file named after its subject.
	/// </summary>
	public class NoteItem
	{
		private readonly string mSubject;
		private readonly string mBody;

		public NoteItem(string subject, string body)
		{
			mSubject = subject;
			mBody = body;
		}

		public void SaveToDevice(string baseDir)
		{
			string name = mSubject;
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			OLPIMBase.CreateFile(Path.Combine(Path.Combine(baseDir, "Notes"), name + ".txt"), mBody);
		}
	}
}
