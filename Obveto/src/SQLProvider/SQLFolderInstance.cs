/*
 * Resolves a backslash-separated folder path to a row id in a SQLite directory table and reads
 * deletion dates of files under a folder id. getFolderID stores the split path in the folders
 * field and looks up rows by the last segment's name. When several rows share that name, it calls
 * Verify to walk each candidate's parent chain upward against the earlier segments, so Verify
 * depends on folders being set first. Each method opens its own connection on DB + dbPath and,
 * after logging, returns -1, false or null on errors.
 */
using System;
using System.Diagnostics;
using Obveto.Resources;
using F = Obveto.Util.Config;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using SQLCommand = System.Data.SQLite.SQLiteCommand;

namespace Obveto.SQLProvider
{
    class SQLFolderInstance
    {
        /// <summary>
        /// Taken from config key SQL.PlanDbName with the resource value as default, then appended
        /// directly to each DB argument, so DB must already end where the file name begins.
        /// </summary>
        private static string dbPath = F.Get("SQL.PlanDbName", ObvetoResources.SQLPlanDbName);
        /// <summary>
        /// Written by getFolderID and read by Verify within the same call.
        /// </summary>
        private string[] folders;

        internal int getFolderID(string DB, string filePath)
        {
            SQLiteConnector conn = new SQLiteConnector(DB + dbPath);
            int ID = -1;
            try
            {
                conn.OpenConnection();

                folders = filePath.Split('\\');

                ArrayList Idp = new ArrayList();
                ArrayList Id = new ArrayList();
                // Example: for "C:\A\B", folders is {"C:","A","B"}; rows named "B" are fetched,
                // each giving its parent id and its own id.
                IDbCommand selectCommand = conn.CreateCommand("SELECT parent_id, id FROM dirs WHERE Name= @name");
                selectCommand.Parameters.Add(new SQLiteParameter("name", folders[folders.Length - 1]));

                IDataReader reader1 = selectCommand.ExecuteReader();
                while (reader1.Read())
                {
                    Idp.Add((int.Parse(reader1[0].ToString())));
                    Id.Add((int.Parse(reader1[1].ToString())));
                }
                reader1.Close();

                // With exactly one match its id is used without checking parents; with none, Id[0]
                // throws and the catch returns -1; with several and none verified, ID stays -1.
                if (Idp.Count > 1)
                {
                    for (int i = 0; i < Idp.Count; i++)
                    {

                        // Verification starts at the second-to-last segment ("A" in the example)
                        // with the candidate's parent id, and the first fully matching candidate
                        // wins; a one-segment path gives index -1, which Verify's catch turns into
                        // false.
                        if (Verify(DB + dbPath, (folders.Length - 2), (int)Idp[i]))
                        {
                            ID = (int)Id[i];
                            break;
                        }
                    }
                }
                else ID = (int)Id[0];

                conn.CloseConnection();
                return ID;
            }
            catch (Exception e)
            {
                Logger.DBG.ERROR(" ### in getDeletionDate " + e.Message + e.StackTrace);
                conn.CloseConnection();
                return ID;
            }

        }

        /// <summary>
        /// Checks that row IDP is named folders[index], then recurses on its parent with index - 1;
        /// a match at index 0 succeeds, and any mismatch or error gives false. Each level closes
        /// its connection before recursing, so only one is open at a time.
        /// </summary>
        private bool Verify(string DB, int index, int IDP)
        {
            string name = null;
            int id_p = 0;
            SQLiteConnector conn = new SQLiteConnector(DB);
            try
            {
                conn.OpenConnection();
                IDbCommand selectCommand = conn.CreateCommand("SELECT Name FROM dirs WHERE id= @IDP");
                selectCommand.Parameters.Add(new SQLiteParameter("IDP", IDP));
                name = (string)selectCommand.ExecuteScalar();
                selectCommand.Parameters.Clear();

                if ((index == 0) && (name == folders[index]))
                {
                    conn.CloseConnection();
                    return true;
                }
                else if (name == folders[index])
                {
                    selectCommand = conn.CreateCommand("SELECT parent_id FROM dirs WHERE id = @IDP");
                    selectCommand.Parameters.Add(new SQLiteParameter("IDP", IDP));
                    // The scalar goes through ToString and int.Parse rather than a direct cast of
                    // the boxed database value.
                    id_p = int.Parse(selectCommand.ExecuteScalar().ToString());
                    conn.CloseConnection();
                    return Verify(DB, index - 1, id_p);
                }
                else
                {
                    conn.CloseConnection();
                    return false;
                }
            }
            catch (Exception e)
            {
                conn.CloseConnection();
                Logger.DBG.ERROR("### ERROR in Verify " + e.Message + e.StackTrace);
                return false;
            }
        }

        internal string getDeletionDate(string DB, int id)
        {
            SQLiteConnector conn = new SQLiteConnector(DB + dbPath);
            String sOutput = null;
            try
            {
                conn.OpenConnection();
                // Only the first returned row is read, and with several deleted files under the
                // folder the query does not fix which row comes first.
                IDbCommand selectCommand = conn.CreateCommand("SELECT deleted_date FROM files WHERE parent_id = @id AND deleted = 'Y'");
                selectCommand.Parameters.Add(new SQLiteParameter("id", id));

                IDataReader reader2 = selectCommand.ExecuteReader();


                if (reader2.Read() && reader2.GetValue(0) != null)
                {
                    // deleted_date is a Windows FILETIME (100-nanosecond ticks since 1601 UTC); 0
                    // yields null, otherwise FromFileTime converts it to local time and ToString
                    // formats it with the current culture.
                    long date = ((long)reader2.GetValue(0));
                    if (date == 0)
                    {
                        conn.CloseConnection();
                        return null;
                    }
                    sOutput = DateTime.FromFileTime(date).ToString();
                }
                reader2.Close();
                conn.CloseConnection();
                return sOutput;
            }
            catch (Exception e)
            {
                conn.CloseConnection();
                Logger.DBG.ERROR("### getDeletionDate " + e.Message + e.StackTrace);
                return null;
            }
        }

    }
}
