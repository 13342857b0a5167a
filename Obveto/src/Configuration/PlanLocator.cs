using System;
using System.IO;
using System.Collections;
using System.Xml;
using Obveto.Util;
using Obveto.Resources;


namespace Obveto.Configuration
{

	/// <summary>
	/// Util class - Transform backup plans from XML files to "BackupPlan"
	/// </summary>


	internal class PlanLocator
	{
		private string pathToPlans = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + String.Format(ObvetoResources.pathToPlans, Obveto.Util.Config.Get("General.ProductName", ObvetoResources.ProductName));
		
		/// <summary>
		/// Return a list with all user' plans
		/// </summary>
		/// <returns></returns>
		public ArrayList ListPlans()
		{
		
			// Each subfolder is one plan, read from <name>\<name>.xml, and plans that fail to load
			// are left out. A missing plans folder gives an empty list; an error gives null.
			try
			{
				ArrayList list_plans = new ArrayList();
				
				if (Directory.Exists(pathToPlans) == false)
				{
					return list_plans;
				}
				
				DirectoryInfo planDir = new DirectoryInfo(pathToPlans);
				DirectoryInfo[] plansList = planDir.GetDirectories();
				for (int i= 0;i < plansList.Length;i++)
				{
					BackupPlan plan= new BackupPlan();
					plan=QueryPlans("\\" + plansList[i].Name + "\\" + plansList[i].Name + ".xml");
					if (plan != null && plan.BackupName!=null) 
					{
						// DBPath is set only here. SQLPlanQuery appends its database file name to
						// it.
						plan.DBPath = pathToPlans + plansList[i].Name;
						list_plans.Add(plan);
					}
				}
				
				
				return list_plans;
			}
			catch(Exception e)
			{
				Logger.DBG.ERROR(e.Message+e.StackTrace);
				return null;
			}
		}
	/// <summary>
		/// Query a BackupPlan XML and returns the plan
		/// </summary>
		/// <param name="xml">XML file name</param>
		/// <returns></returns>
		public BackupPlan QueryPlans(String xml)
		{
			try 
			{
				BackupPlan plan = new BackupPlan();
				
				XmlDocument PlanFile = new XmlDocument();
				// With no resolver, loading never fetches external resources the plan file refers
				// to.
				PlanFile.XmlResolver = null;
				PlanFile.Load(pathToPlans +xml);  
				
				XmlNode backupName = PlanFile.SelectSingleNode("ApplicationSettings/Section/Key[@Name='usermachine']/@Value");
				try
				{
					// Only these two Name values set IsLanbetra; others keep the default. A
					// missing Name key gives a null node. Its NullReferenceException skips the
					// inner catch and makes the plan null.
					XmlNode SType = PlanFile.SelectSingleNode("ApplicationSettings/Section/Key[@Name='Name']/@Value");
					if (SType.InnerText == "Galvilix.HardDisk") 
					{
						Logger.DBG.INFO("Query Plans found backup plan ");
						plan.IsLanbetra = false;
					}
					if (SType.InnerText == "Galvilix.Lanbetra") 
					{
						Logger.DBG.INFO("Query Plans found lanbetra plan ");
						plan.IsLanbetra = true;
					}
				}
				catch(System.Xml.XPath.XPathException e) 
				{
					Logger.DBG.ERROR("### XPathException in QueryPlans"+e.Message +e.StackTrace);

					plan.IsLanbetra = false;
				}
				plan.BackupName = backupName.Value;
				return plan;
			} 
			catch(System.IO.FileNotFoundException) 
			{
				return null;
			} 
			catch(Exception e) 
			{
				Logger.DBG.ERROR(e.Message+e.StackTrace);
				return null;
			}
		}
	
	}
}
