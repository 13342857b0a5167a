using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A small INI file: [Section] lines followed by key=value lines, read whole and written
	/// whole.
	/// </summary>
	public class IniFileLight
	{
		private Dictionary<string, Dictionary<string, string>> mSections =
			new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public IniFileLight()
		{
		}

		public IniFileLight(string path)
		{
			Dictionary<string, string> section = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith(";"))
					continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					mSections[line.Substring(1, line.Length - 2)] = section;
				}
				else if (section != null && line.IndexOf('=') > 0)
				{
					int eq = line.IndexOf('=');
					section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
		}

		public Dictionary<string, Dictionary<string, string>> Sections
		{
			get { return mSections; }
		}

		public void Save(string path)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, Dictionary<string, string>> section in mSections)
			{
				sb.AppendFormat("[{0}]\r\n", section.Key);
				foreach (KeyValuePair<string, string> kv in section.Value)
				{
					sb.AppendFormat("{0}={1}\r\n", kv.Key, kv.Value);
				}
			}
			File.WriteAllText(path, sb.ToString());
		}
	}
}
