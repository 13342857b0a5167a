using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// Steps of the configuration wizard that more than one page takes.
	/// </summary>
	public class ConfigLogic
	{
		private ConfigLogic()
		{
		}

		/// <summary>
		/// Gives the plan being set up a new id, kept in the wizard state as provider_instance_id,
		/// and returns it (upper case, as plan ids are written).
		/// </summary>
		public static string AssignNewInstanceID(Hashtable ruleConfig)
		{
			string instanceID = Guid.NewGuid().ToString().ToUpper();
			ruleConfig[RuleConfigInfo.ProviderInstanceID] = instanceID;
			return instanceID;
		}
	}
}
