using System;
using System.IO;
using System.Xml;

namespace XMLSettings
{
	/// <summary>
	/// An XML settings file laid out like an INI file:
	/// &lt;ApplicationSettings&gt;&lt;Section Name="s"&gt;&lt;Key Name="k" Value="v"/&gt;&lt;/Section&gt;&lt;/ApplicationSettings&gt;.
	/// Every Save writes the file at once; a missing file is created on the first Save.
	/// </summary>
	public class Settings
	{
		private const string ROOT = "ApplicationSettings";
		private const string SECTION = "Section";
		private const string KEY = "Key";

		private string mRootName;
		private string mXMLFileName;
		private XmlDocument mDocument = new XmlDocument();

		/// <summary>
		/// rootName names the settings set; the file's root element is always ApplicationSettings.
		/// </summary>
		public Settings(string rootName, string xmlFileName)
		{
			mRootName = rootName;
			mXMLFileName = xmlFileName;
			if (File.Exists(mXMLFileName))
			{
				// Read sharing writes: a reader (the wizard's report, the engine) never makes another
				// process's or thread's save of the same file fail.
				using (FileStream stream = new FileStream(mXMLFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					mDocument.Load(stream);
				}
			}
			else
			{
				mDocument.AppendChild(mDocument.CreateXmlDeclaration("1.0", "utf-8", null));
				mDocument.AppendChild(mDocument.CreateElement(ROOT));
			}
		}

		public string XMLFileName
		{
			get { return mXMLFileName; }
		}

		private XmlElement FindSection(string section)
		{
			foreach (XmlNode node in mDocument.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == SECTION && element.GetAttribute("Name") == section)
					return element;
			}
			return null;
		}

		private XmlElement FindKey(XmlElement section, string key)
		{
			if (section == null)
				return null;
			foreach (XmlNode node in section.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == KEY && element.GetAttribute("Name") == key)
					return element;
			}
			return null;
		}

		public string GetSettingStr(string section, string key, string defaultValue)
		{
			XmlElement element = FindKey(FindSection(section), key);
			return element == null ? defaultValue : element.GetAttribute("Value");
		}

		public int GetSettingInt(string section, string key, int defaultValue)
		{
			int value;
			return int.TryParse(GetSettingStr(section, key, null), out value) ? value : defaultValue;
		}

		public void SaveSettingStr(string section, string key, string value)
		{
			XmlElement sectionElement = FindSection(section);
			if (sectionElement == null)
			{
				sectionElement = mDocument.CreateElement(SECTION);
				sectionElement.SetAttribute("Name", section);
				mDocument.DocumentElement.AppendChild(sectionElement);
			}
			XmlElement keyElement = FindKey(sectionElement, key);
			if (keyElement == null)
			{
				keyElement = mDocument.CreateElement(KEY);
				keyElement.SetAttribute("Name", key);
				sectionElement.AppendChild(keyElement);
			}
			keyElement.SetAttribute("Value", value);
			Save();
		}

		public void SaveSettingInt(string section, string key, int value)
		{
			SaveSettingStr(section, key, value.ToString());
		}

		public void DeleteKey(string section, string key)
		{
			XmlElement sectionElement = FindSection(section);
			XmlElement keyElement = FindKey(sectionElement, key);
			if (keyElement != null)
			{
				sectionElement.RemoveChild(keyElement);
				Save();
			}
		}

		/// <summary>
		/// All keys of a section as rows of {name, value}, in file order; null if the section is missing.
		/// </summary>
		public string[,] GetSettingAll(string section)
		{
			XmlElement sectionElement = FindSection(section);
			if (sectionElement == null)
				return null;
			XmlNodeList keys = sectionElement.SelectNodes(KEY);
			string[,] all = new string[keys.Count, 2];
			for (int i = 0; i < keys.Count; i++)
			{
				all[i, 0] = ((XmlElement)keys[i]).GetAttribute("Name");
				all[i, 1] = ((XmlElement)keys[i]).GetAttribute("Value");
			}
			return all;
		}

		public string[] GetSectionNames()
		{
			XmlNodeList sections = mDocument.DocumentElement.SelectNodes(SECTION);
			string[] names = new string[sections.Count];
			for (int i = 0; i < sections.Count; i++)
				names[i] = ((XmlElement)sections[i]).GetAttribute("Name");
			return names;
		}

		private void Save()
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(mXMLFileName));
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			mDocument.Save(mXMLFileName);
		}
	}
}
