/*
 * Reads typed settings from an XML file under the user's application data folder. Each Get
 * overload asks SearchConfig for the value attribute of the element /Config/<search> and returns
 * the caller's default when that text is empty or fails to parse. On first use, SearchConfig
 * starts the logger if needed and loads the document, creating a skeleton file if none exists. The
 * navigator is then kept in static fields and reused. Errors are logged and yield the default
 * instead of propagating.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using Obveto.Resources;

namespace Obveto.Util
{
	public class Config
	{
		public static string Get(string search, string def)
		{
			string toRet = SearchConfig(search);
			// An empty result covers both a missing setting and a value attribute set to "", so
			// both return def.
			if (toRet != string.Empty)
				return toRet;
			return def;
		}
		public static bool Get(string search, bool def)
		{
			string toRet = SearchConfig(search);
			if (toRet != string.Empty)
			{
				try
				{
					// bool.Parse accepts only "true" or "false" in any case, so "1" or "yes"
					// throws, is logged, and returns def.
					return bool.Parse(toRet);
				}
				catch (Exception ex)
				{
					Logger.DBG.ERROR(
						"Exception encountered while bool parsing the string from config:" +
						ex.Message + " " + ex.StackTrace);
					return def;
				}
			}
			return def;
		}
		public static int Get(string search, int def)
		{
			string toRet = SearchConfig(search);
			if (toRet != string.Empty)
			{
				try
				{
					return int.Parse(toRet);
				}
				catch (Exception ex)
				{
					Logger.DBG.ERROR(
						"Exception encountered while int parsing the string from config:" +
						ex.Message + " " + ex.StackTrace);
					return def;
				}
			}
			return def;
		}
		public static TraceLevel Get(string search, TraceLevel def)
		{
			uint num = 0;
			string toRet = SearchConfig(search);
			if (toRet != string.Empty)
			{
				try
				{
					// uint.Parse rejects negatives, so "-1" returns def; "2" maps to
					// TraceLevel.Warning, and "7" is clamped to Verbose below.
					num = uint.Parse(toRet);
				}
				catch (Exception ex)
				{
					Logger.DBG.ERROR(
						"Exception encountered while int parsing the string from config:" +
						ex.Message + " " + ex.StackTrace);
					return def;
				}
				if (num > 4)
					return TraceLevel.Verbose;
				return (TraceLevel)num;
			}
			return def;
		}
		private static string SearchConfig(string search)
		{
			try
			{
				XPathNodeIterator nodes;
				// The logger must be running before any ERROR or INFO call below can record
				// anything.
				if (!Logger.DBG.LoggerIsInitialized)
					Logger.DBG.InitLogger(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ObvetoResources.LogsFolder);
				// If InitConfig fails, the navigator stays null, this lookup returns empty, and
				// the next call retries loading.
				if (ConfigNavigator == null)
					InitConfig();
				if (ConfigNavigator != null)
				{
					// The navigator is shared across calls, so its position is reset before each
					// query.
					ConfigNavigator.MoveToRoot();
					// search is placed in the XPath unchanged, so a nested path such as "A/B"
					// works; only the first match is read.
					nodes = ConfigNavigator.Select("/Config/" + search);
					if (nodes.MoveNext())
					{
						// Only the element's first attribute is checked, and its name must be
						// "value" (case-insensitive).
						if (nodes.Current.MoveToFirstAttribute())
						{
							if (string.Compare("value", nodes.Current.Name,true) == 0)
								return nodes.Current.Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.DBG.ERROR(
					"Exception encountered while searching the config:" +
					ex.Message + " " + ex.StackTrace);
				return string.Empty;
			}
			return string.Empty;
		}
		private static void InitConfig()
		{
			try
			{
				if (!File.Exists(ConfigPath))
				{
					// Writes an XML declaration and an empty Config root with explanatory
					// comments, so the Load below always has a file.
					XmlTextWriter xml = new XmlTextWriter(ConfigPath, Encoding.UTF8);
					xml.Formatting = Formatting.Indented;
					xml.WriteStartDocument(false);
					xml.WriteComment("Configuration file for Gartelix Life Agent Explorer Extension");
					xml.WriteStartElement("Config");
					xml.WriteComment("For configuration, please add Xml Elements having names according with the specifications, children of this node, with an attribute named 'value'");
					xml.WriteEndElement();
					xml.Flush();
					xml.Close();
					Logger.DBG.INFO("Config file not found, successfully created.");
				}
				ConfigDocument = new XmlDocument();
				// Clearing the resolver stops Load from fetching external DTDs or entities.
				ConfigDocument.XmlResolver = null;
				ConfigDocument.Load(ConfigPath);
				ConfigNavigator = ConfigDocument.CreateNavigator();
				Logger.DBG.INFO("Config successfully initialized, xml loaded and navigator created");
			}
			catch (Exception ex)
			{
				Logger.DBG.ERROR("Exception encountered while initializing the config DOM xml :" +
					ex.Message + " " + ex.StackTrace);
			}
		}

		/// <summary>
		/// The folder and resource string are joined by plain concatenation, so any path separator
		/// has to come from the resource value.
		/// </summary>
		private static string ConfigPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			ObvetoResources.ConfigPath);

		private static XmlDocument ConfigDocument = null;

		private static XPathNavigator ConfigNavigator = null;
	}
}
