using System;
using System.Data;
using Microsoft.Win32;
using System.Data.SQLite;
using Obveto.Configuration;
using Obveto.Util;
using Obveto.Resources;



namespace Obveto.SQLProvider 
{
	/// <summary>
	/// Util class --performs queries for the files and folders
	/// backed up in the last session
	/// </summary>

	internal class SQLPlanQuery
		{
			
		private static string db=Config.Get("SQL.PlanDbName",ObvetoResources.SQLPlanDbName);
		
		
			
			/// <summary>
			/// Static, so all instances share it. checkPath calls Compare while holding it; Monitor
			/// locks are re-entrant, so the same thread does not block.
			/// </summary>
			private static Object sync = new Object();
		
		/// <summary>
		/// Verifies if a full path is in that plan's database
		/// </summary>
		/// <param name="fullPath"> Full path</param>
		/// <param name="plan">The plan</param>
		/// <param name="fileParentIDs">For a file's folder, the parent ids of the files of that name</param>
		/// <returns></returns>
		public bool checkPath(string fullPath,BackupPlan plan,int[] fileParentIDs = null)
			{
			// Walks the path from the last name toward the root. For each adjacent pair, some row
			// named folders[i-1] must have an id among the parent ids of rows named folders[i].
			// For "C:\A\B", B is checked against A, then A against "C:". Each step keeps only rows
			// whose id is a parent id of a row kept at the step before; the first step keeps only
			// rows among fileParentIDs when they are given.
			lock (sync)
				{
                SQLiteConnector conn = null;
				try 
					{
                        conn = new SQLiteConnector(plan.DBPath + db);
						string[] folders = fullPath.Split(new char[] {'\\'});
						// Starts with room for 100 matching rows and grows when more are read.
						int[] IDP= new int[100];
						int[] prevIDP = fileParentIDs;
                        for (int i= folders.Length-1;i>0; i--)
							{
							// Unused slots must read -1, since Compare skips them.
							for(int j=0;j<IDP.Length;j++)
								{
								IDP[j]=-1;
								}
                            conn.OpenConnection();
                            IDbCommand cmd = conn.CreateCommand("SELECT parent_id, id FROM dirs where Name = @path");
							cmd.Parameters.Add(new SQLiteParameter("path", folders[i]));

							IDataReader reader=cmd.ExecuteReader();
							try
								{
								int Count=0;
								while(reader.Read())
									{
									// Only rows that are parents of a row kept at the step before count.
									if (prevIDP != null && Array.IndexOf(prevIDP, int.Parse(reader[1].ToString())) < 0)
										continue;
									if (Count == IDP.Length)
										IDP = Grow(IDP);
									IDP[Count]=int.Parse(reader[0].ToString());
									Count++;
									}
								// No dir with this name means the path is not in the plan.
								if (IDP[0] == -1)
									{
									reader.Close();
                                    conn.CloseConnection();
									return false;
									}
								}
							finally 
								{
								if (reader != null)
									reader.Close();
								}
							cmd.Parameters.Clear();
							
                            conn.CloseConnection();

                            if (!Compare(IDP, folders[i - 1], plan))
								return false;
							prevIDP = (int[])IDP.Clone();
							}
						return true;
						}
					catch(Exception e) 
						{
						Logger.DBG.ERROR("###  ERROR in checkPath " + e.Message+e.StackTrace);
                        conn.CloseConnection();
						return false;
						}
				}

			
			}

		
		/// <summary>
		/// Compares its parameters to see if it finds the name
		/// from IDP array into DB
		/// </summary>
		/// <param name="parentIDs">Array of parents id of item with "name"</param>
		/// <param name="name">The directory name of children item</param>
		/// <returns></returns>
		public bool Compare(int[] parentIDs,string name,BackupPlan plan)
			{

            // True when any dirs row named name has an id found in parentIDs. Slots holding -1 are
            // ignored on both sides.
            lock (sync)
				{
                SQLiteConnector conn = null;
                try
                {
                    conn = new SQLiteConnector(plan.DBPath + db);
                    conn.OpenConnection();
                    int[] IDP1 = new int[100];
                    for (int i = 0; i < IDP1.Length; i++)
                    {
                        IDP1[i] = -1;
                    }


                    IDbCommand cmd = conn.CreateCommand("SELECT id FROM dirs where Name = @path");
                    cmd.Parameters.Add(new SQLiteParameter("path", name));
                    IDataReader reader = cmd.ExecuteReader();
                    int j = 0;
                    while (reader.Read())
                    {
                        if (j == IDP1.Length)
                            IDP1 = Grow(IDP1);
                        IDP1[j] = int.Parse(reader[0].ToString());
                        j++;
                    }
                    reader.Close();
                    cmd.Parameters.Clear();
                    conn.CloseConnection();

                    foreach (int id1 in parentIDs)
                        if (id1 > -1)
                            foreach (int id2 in IDP1)
                                if (id2 > -1)
                                    if (id1 == id2)
                                        return true;
                    return false;

                    }
                catch (Exception e)
                    {
                    Logger.DBG.ERROR(e.Message + e.StackTrace);
                    conn.CloseConnection();
                    return false;
                    }
                
				}

			}


		/// <summary>
		/// Verifies if a file's path is in that plan's database
		/// </summary>
		/// <param name="fullPath">Full path of file</param>
		/// <param name="plan">The plan</param>
		/// <returns></returns>
		
		public bool checkFile(string fullPath,BackupPlan plan)
			{
			SQLiteConnector conn = null;
			try {
				conn = new SQLiteConnector(plan.DBPath + db);
				int[] IDP = new int[100];
				for (int i=0;i<IDP.Length-1;i++)
					{
					IDP[i]=-1;
					}

				//split between the file name and the path
				string filePath=fullPath.Substring(fullPath.LastIndexOf("\\")+1);
				// A path with no backslash makes LastIndexOf return -1 and Substring throw, so the
				// result is false.
				string folderPath=fullPath.Substring(0,fullPath.LastIndexOf("\\"));
				
				conn.OpenConnection();
				
				//find the folders holding a file of that name
				IDbCommand cmd = conn.CreateCommand("SELECT parent_id FROM files where Name = @path");
				cmd.Parameters.Add(new SQLiteParameter("path", filePath));
				IDataReader reader=cmd.ExecuteReader();
				int Count=0;
				while(reader.Read())
					{
					if (Count == IDP.Length)
						IDP = Grow(IDP);
					IDP[Count]=int.Parse(reader[0].ToString());
					Count++;
					}
				reader.Close();
				cmd.Parameters.Clear();
				conn.CloseConnection();
				// The file name may match a row under any folder. The folder path is then checked
				// from one of those folders.
				if(IDP[0]==-1)
					return false;

				return checkPath(folderPath,plan,IDP);
				}
			catch(Exception e)
				{
				Logger.DBG.ERROR(e.Message+e.StackTrace);
                conn.CloseConnection();
				return false;
				}

			}

		private static int[] Grow(int[] ids)
			{
			int[] bigger = new int[ids.Length * 2];
			for (int k = ids.Length; k < bigger.Length; k++)
				bigger[k] = -1;
			Array.Copy(ids, bigger, ids.Length);
			return bigger;
			}
		}
}
