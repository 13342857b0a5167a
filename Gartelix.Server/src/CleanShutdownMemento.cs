/*
 * Keeps a per-name registry flag for detecting an unclean shutdown: Create sets "ServiceRunning"
 * to 1, Remove deletes it, and Exists reports whether it equals 1. Each method rejects a null
 * name, throws when the registry base is missing, and then builds its key path the same way. At
 * startup the service checks Exists before Create, and it calls Remove only after a full stop, so
 * a flag left over means the last run never finished stopping.
 */
using System;
using System.IO;
using System.Configuration;
using Galvilix.Utility;
using ConfigurationException = Galvilix.Utility.ConfigurationException;

namespace Gartelix.Server
{
	/// <summary>
	/// Registry marker recording that the service is running, used to detect an unclean shutdown.
	/// </summary>
	public class CleanShutdownMemento
	{
		RegistryConfigInfo mRegistry;

		private CleanShutdownMemento()
		{
			mRegistry = RegistryConfigInfo.Instance;
		}

		/// <summary>
		/// Create a named CleanShutdownMemento 
		/// </summary>
		public static void Create(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Name can not be null");

			if (!RegistryConfigInfo.Instance.RegistryExists())
				throw new ConfigurationException("No entry for RegistryBase");
       
			// Path.Combine joins with a backslash, which matches the registry key separator.
			string path = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, name);
			RegistryConfigInfo.Instance.SetValue(path, "ServiceRunning", 1);
		}

		/// <summary>
		/// Remove the memento
		/// </summary>
		public static void Remove(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Name can not be null");

			if (!RegistryConfigInfo.Instance.RegistryExists())
				throw new ConfigurationException("No entry for RegistryBase");
       
			string path = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, name);
			RegistryConfigInfo.Instance.DeleteValue(path, "ServiceRunning");
		}

		/// <summary>
		/// Does memento exist?
		/// </summary>
		public static bool Exists(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Name can not be null");

			if (!RegistryConfigInfo.Instance.RegistryExists())
				throw new ConfigurationException("No entry for RegistryBase");
       
			string path = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, name);
			// A missing value falls back to 0, so an absent flag reads as false.
			int state = (int)RegistryConfigInfo.Instance.GetValue(path, "ServiceRunning", 0);
			return state == 1;
		}
	}
}
