using System;
using System.Collections;
using System.IO;
using System.Text;

using XMLSettings;

namespace Galvilix.Utility
{
	/// <summary>
	/// The configuration report the wizard sends when a plan asks for it (ProviderSettings/SendConfig):
	/// the plan being set up, and the plans already kept in the instance folder.
	/// </summary>
	public class ProviderConfigInfo
	{
		private string[] mInstanceFiles;

		public ProviderConfigInfo(string instanceDir)
		{
			mInstanceFiles = Directory.Exists(instanceDir)
				? Directory.GetFiles(instanceDir, "*.xml", SearchOption.AllDirectories)
				: new string[0];
		}

		/// <summary>
		/// The number of plans already set up.
		/// </summary>
		public int Count()
		{
			return mInstanceFiles.Length;
		}

		/// <summary>
		/// The wizard's values (passwords left out) and the settings of the plan being set up.
		/// </summary>
		public string GetCurrentConfigInfo(Hashtable ruleConfig)
		{
			StringBuilder text = new StringBuilder();
			foreach (DictionaryEntry entry in ruleConfig)
			{
				if (entry.Value is string || entry.Value is ValueType)
				{
					if (entry.Key.ToString().ToLower().IndexOf("password") < 0)
					{
						text.AppendFormat("{0} = {1}\r\n", entry.Key, entry.Value);
					}
				}
			}
			Settings settings = ruleConfig[RuleConfigInfo.ProviderInstanceSettings] as Settings;
			if (settings != null)
			{
				AppendSection(text, settings, "ProviderSettings");
			}
			return text.ToString();
		}

		/// <summary>
		/// The name and provider settings of each plan already set up.
		/// </summary>
		public string GetPreviousConfigInfo()
		{
			StringBuilder text = new StringBuilder();
			foreach (string file in mInstanceFiles)
			{
				Settings settings = new Settings(string.Empty, file);
				text.AppendFormat("[{0}] {1}\r\n", Path.GetFileNameWithoutExtension(file), settings.GetSettingStr("Instance", "User Name", string.Empty));
				AppendSection(text, settings, "ProviderSettings");
			}
			return text.ToString();
		}

		private static void AppendSection(StringBuilder text, Settings settings, string section)
		{
			string[,] values = settings.GetSettingAll(section);
			for (int i = 0; values != null && i < values.GetLength(0); i++)
			{
				if (values[i, 0].ToLower().IndexOf("password") < 0)
				{
					text.AppendFormat("  {0} = {1}\r\n", values[i, 0], values[i, 1]);
				}
			}
		}
	}
}
