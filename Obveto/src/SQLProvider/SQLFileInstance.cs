/*
 * Finds a backed-up file in a plan's SQLite database by path and lists its stored instances.
 * FileInfo and GetThumbInfo split the path into the folders field and read the files rows named
 * like its last segment; when several share that name, Verify walks the dirs table upward,
 * comparing names with the path. The chosen file id then selects rows of file_instances. Verify
 * reads folders, so one of those methods must set it first.
 */
using System;
using System.Collections;
using System.Data;
using Microsoft.Win32;
using System.Data.SQLite;
using System.IO;
using Obveto.Configuration;
using Obveto.Util;
using Obveto.Resources;



namespace Obveto.SQLProvider
{
	/// <summary>
	/// Util class --performs queries for the files
	/// </summary>
	internal class SQLFileInstance
	{
		private static string dbPath=Config.Get("SQL.PlanDbName",ObvetoResources.SQLPlanDbName);
		private string[] folders;
		/// <summary>
		/// Gets information about file from database
		/// </summary>
		/// <param name="DB">The path to the sql db</param>
		/// <param name="filePath">Full path to file with "\\"</param>
		/// <returns>Timestamps from db in reverse order </returns>
		public System.Collections.ArrayList FileInfo(string DB,string filePath)
		{
			// Each TimeStamp holds an instance's modified_date, a Windows file time shown in local
			// time, its instance id and the file's parent dir id. If no row has the name, IDF[0]
			// throws and the empty list is returned.
			SQLiteConnector conn = new SQLiteConnector(DB + dbPath);
			// For "C:\A\f.txt" folders is ["C:", "A", "f.txt"]: "f.txt" is looked up and Verify
			// starts at index 1, "A".
			folders= filePath.Split(new char[] {'\\'});
			ArrayList utcValue= new ArrayList();
			ArrayList IDP=new ArrayList();
            ArrayList IDF = new ArrayList();
			try
			{
				
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("SELECT parent_id, id FROM files WHERE Name= @name");
				cmd.Parameters.Add(new SQLiteParameter("name", folders[folders.Length-1]));
				IDataReader reader=cmd.ExecuteReader();
				while(reader.Read())
					{
					IDP.Add(int.Parse(reader[0].ToString()));
					IDF.Add(int.Parse(reader[1].ToString()));
					}
				reader.Close();
				conn.CloseConnection();
				
			
				int index = 0;
				int idfile = 0;
				if (IDP == null || IDF == null) return utcValue;
				// The first row whose parent chain matches wins; if none does, idfile and index
				// stay 0 and the instance query runs with file id 0.
				if (IDP.Count > 1)
					for (int i = 0; i < IDP.Count; i++)
					{
						if (Verify(DB + dbPath, folders.Length - 2, (int) IDP[i]))
						{
							idfile = (int) IDF[i];
							index = (int) IDP[i];
							break;
						}
					}
				else
				{
					idfile = (int) IDF[0];
					index = (int) IDP[0];
				}

				conn.OpenConnection();
				cmd.Parameters.Clear();
				cmd = conn.CreateCommand("SELECT i.modified_date,i.id FROM file_instances i, files f WHERE f.id = @path AND i.file_id = f.id;");
			
				cmd.Parameters.Add(new SQLiteParameter("path", idfile));
				reader=cmd.ExecuteReader();
				while(reader.Read())
					{

					// The cast needs a 64-bit integer column; any other type throws, and the catch
					// returns the stamps gathered so far.
					long tt=(long)reader.GetValue(0);
					TimeStamp stamp = new TimeStamp();
				
					stamp.Time=DateTime.FromFileTime(tt);
					stamp.nrID=int.Parse(reader.GetValue(1).ToString());
					stamp.parentNrId=index;
					utcValue.Add(stamp);
					}
				reader.Close();
				
				conn.CloseConnection();
				
				Logger.DBG.INFO("Found "+utcValue.Count+" timestamps for file "+folders[folders.Length-1]);
				
				return utcValue;				
				}
			catch(Exception e)
				{
                conn.CloseConnection();
				Logger.DBG.ERROR("### ERROR in FileInfo "+e.Message+ e.StackTrace);
				return utcValue;
				}
		}		

		
		/// <summary>
		/// Gets thumbs info from database
		/// </summary>
		/// <param name="DB">The path to the sql db</param>
		/// <param name="filePath">Full path to file with "\\"</param>
		/// <returns>Timestamps from db in reverse order </returns>
		public System.Collections.ArrayList GetThumbInfo(string DB,string filePath)
		{
			// Returns the chosen file first, holding its file id and parent dir id, then one stamp
			// per instance row with that parent id; no times are set.
			SQLiteConnector conn = new SQLiteConnector(DB + dbPath);
			folders= filePath.Split(new char[] {'\\'});
			TimeStamp t = new TimeStamp();
			ArrayList utcValue= new ArrayList();
			ArrayList IDP= new ArrayList();
			ArrayList IDF= new ArrayList();
			try
			{
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("SELECT parent_id, id FROM files WHERE Name= @name");
				cmd.Parameters.Add(new SQLiteParameter("name", folders[folders.Length-1]));
				IDataReader reader=cmd.ExecuteReader();
				while(reader.Read())
				{
					IDP.Add(int.Parse(reader[0].ToString()));
					IDF.Add(int.Parse(reader[1].ToString()));
				}
				reader.Close();
				conn.CloseConnection();
				if (IDP == null || IDF == null)
					return utcValue;
				if (IDP.Count > 1)
					for (int i = 0; i < IDP.Count; i++)
				{
					if (Verify(DB + dbPath, folders.Length - 2, (int) IDP[i]))
					{
						t.nrID = (int) IDF[i];
						t.parentNrId = (int) IDP[i];
						utcValue.Add(t);
						break;
					}
				}
				else
				{
					t.nrID = (int) IDF[0];
					t.parentNrId = (int) IDP[0];
					utcValue.Add(t);
				
				}
				conn.OpenConnection();
				cmd = conn.CreateCommand("SELECT * FROM file_instances WHERE file_id= @id");
				cmd.Parameters.Add(new SQLiteParameter("id", t.nrID));
				reader=cmd.ExecuteReader();
				while(reader.Read())
					{
					TimeStamp instance=new TimeStamp();
					instance.parentNrId=t.parentNrId;
					instance.nrID=int.Parse(reader[0].ToString());
					// The first column is taken as the instance id; an instance whose id equals
					// the file's id is left out.
					if (t.nrID != instance.nrID)
						utcValue.Add(instance);
					}
				reader.Close();
				
				conn.CloseConnection();
				return utcValue;				
				}
			catch(Exception e)
				{
				conn.CloseConnection();
				Logger.DBG.ERROR("### ERROR in GetThumbInfo "+e.Message+e.StackTrace);
				return utcValue;
				}
		}


		/// <summary>
		/// Compares parrent ID to see if it finds the file direct or indirect path
		/// </summary>
		/// <param name="DB">path to db</param>
		/// <param name="index">index in folders array</param>
		/// <param name="IDP">parrent directory id</param>
		/// <returns></returns>
		private bool Verify(string DB,int index,int IDP)
			{
			// Verify checks that dir IDP is named folders[index], then recurses on its parent_id
			// with index one lower, returning true at index 0. For "C:\A\f.txt", say dir 7 named
			// "A" matches folders[1], and its parent 3 named "C:" matches folders[0]. A missing
			// dir yields a null name and false; names compare case-sensitively.
			string path=null;
			int parent=0;
			SQLiteConnector conn = new SQLiteConnector(DB);

			try
				{
				conn.OpenConnection();
				IDbCommand cmdn=conn.CreateCommand("SELECT Name FROM dirs WHERE id= @IDP");
				cmdn.Parameters.Add(new SQLiteParameter("IDP", IDP));
				path=(string)cmdn.ExecuteScalar();
				cmdn.Parameters.Clear();

				if(index==0 && path==folders[index])
					{
					conn.CloseConnection();
					return true;
					}
						
					
				else
					if(path==folders[index])
						{
						IDbCommand cmd=conn.CreateCommand("SELECT parent_id FROM dirs WHERE id = @IDP");
						cmd.Parameters.Add(new SQLiteParameter("IDP", IDP));
						parent=int.Parse(cmd.ExecuteScalar().ToString());
						conn.CloseConnection();
						return Verify(DB,index-1,parent);
						}
					else
						{
						conn.CloseConnection();
						return false;
						}
				}
			catch(Exception e)
				{
				conn.CloseConnection();
				Logger.DBG.ERROR("### ERROR in Verify " +e.Message+e.StackTrace);
				return false;
				}
			}
		}
}
