/*
 * Stores user tags and file-to-tag links in a SQLite database under the application data folder,
 * and copies tags into supported files. Each database method opens its own connection and closes
 * it before returning; failures are logged and become null, false or no effect. Apart from
 * checkTag and SelectTagsForFiles, the queries work on type_id 4, whose last_update is set by
 * InsertTag and UpdateTag and orders SelectTags. InsertFileTag(string) resolves the tag id, skips
 * existing links, and then writes the tag into file metadata.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Obveto.Resources;
using Obveto.Util;
using Obveto.SQLProvider;
using Obveto.DirectTag;
using MsgBox = System.Windows.Forms.MessageBox;

namespace Obveto.Configuration
{
	public class Tag
		{
		/// <summary>
		/// Built once, when the type is first used, from application data plus two configuration
		/// values with resource defaults.
		/// </summary>
		private static string pathToDB = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Gartelix\\" + Config.Get("General.ProductName", ObvetoResources.ProductName) + Config.Get("SQL.TagDb", ObvetoResources.SQLTagDb);
		/// <summary>
		/// Taken only by MultipleInsertFileTag; the other methods do not wait on it.
		/// </summary>
		private static object locker = new object();

		/// <summary>
		/// Returns up to TagsLimit distinct values, most recently updated first; an empty list when
		/// none exist and null on any failure.
		/// </summary>
		public static ArrayList SelectTags(int TagsLimit)
		{

			Logger.DBG.INFO(" Path to tags db: "+pathToDB);
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			ArrayList Tags = new ArrayList();

			try
			{
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("SELECT DISTINCT tag_value FROM tags WHERE type_id = 4 ORDER BY last_update DESC LIMIT @TagsLimit");
				cmd.Parameters.Add(new SQLiteParameter("TagsLimit", TagsLimit));
				IDataReader reader=cmd.ExecuteReader();
				while (reader.Read())
				{
					Tags.Add(reader[0].ToString());
				}
				reader.Close();
				conn.CloseConnection();
				return Tags;
			}
			catch (Exception e)
			{
				conn.CloseConnection();
				Logger.DBG.ERROR(" ### in SelectTags " + e.Message + e.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Joins with ", " the tags that all given files share. Each file's tags go into their own
		/// list in tags_array, and the first list is filtered against the rest. An empty file_paths
		/// makes tags_array[0] throw, so null is returned.
		/// </summary>
		public static string SelectTagsForFiles(ArrayList file_paths,int TagsLimit)
		{
			Logger.DBG.INFO(" Path to tags db: " + pathToDB);
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			String TagsList = "";
			IDbCommand cmd=null;
			IDataReader reader=null;
			ArrayList a_tags=null;
            ArrayList tags_array=new ArrayList();
			try
			{
				conn.OpenConnection();
				foreach(string file_name in file_paths)
				{
					a_tags = new ArrayList();	
					cmd = conn.CreateCommand("SELECT DISTINCT file_tags.tag_id,tag_value FROM file_tags,tags WHERE file_tags.file_path=@filepath AND tags.tag_id=file_tags.tag_id");
					cmd.Parameters.Add(new SQLiteParameter("filepath", file_name));
					reader = cmd.ExecuteReader();
					while(reader.Read())
					{
						a_tags.Add(reader[1].ToString());
					}
                    tags_array.Add(a_tags);
					reader.Close();
					cmd.Parameters.Clear();
				}
				conn.CloseConnection();
                bool keep_searching= true;
                a_tags=(ArrayList)tags_array[0];//a_tags are first array's tags
                tags_array.RemoveAt(0);
                if (tags_array.Count != 0)
                {
                    // A candidate survives only if every other list holds it. keep_searching
                    // resets for each list and the loop breaks at the first list lacking it, so it
                    // ends false only when all lists matched. Lists [a,b], [b], [b,c] keep only b.
                    for (int i = 0; i < a_tags.Count; i++)
                    {
                        foreach (ArrayList next_array in tags_array)
                        {
                            keep_searching = true;
                            foreach (string tag in next_array)
                            {
                                if (((string)a_tags[i] == tag))
                                {
                                    keep_searching = false;
                                    break;
                                }
                            }
                            if (keep_searching)
                                break;
                        }

                        if (!keep_searching)
                        {
                            // The length is tested before appending, so the last tag can pass
                            // TagsLimit. With limit 10, a 9-character string still takes ", " and
                            // a 12-character tag, reaching 23, and "..." is added at the end.
                            if (TagsList.Length <= TagsLimit)
                            {
                                if (TagsList != "")
                                {
                                    TagsList += ", ";
                                }
                                else
                                {
                                    // The first kept tag follows the CurrentTags setting value
                                    // directly, with no separator.
                                    TagsList = Properties.Settings.Current.CurrentTags;
                                }
                                TagsList += (string)a_tags[i];
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < a_tags.Count; i++)
                    {
                        if (TagsList.Length <= TagsLimit)
                        {
                            if (TagsList != "")
                            {
                                TagsList += ", ";
                            }
                            else
                            {
                                TagsList = Properties.Settings.Current.CurrentTags;
                            }
                            TagsList += (string)a_tags[i];
                        }
                    }
                }
                
                if(TagsList.Length>TagsLimit)
					TagsList+="...";

                tags_array.Clear();
				return TagsList;
			}
			catch (Exception e)
			{
				conn.CloseConnection();
				Logger.DBG.ERROR(" ### in SelectTagsForFile " + e.Message + e.StackTrace);
				return null;
			}
		}




		/// <summary>
		/// Matches the value in any type_id; a failed query also gives false.
		/// </summary>
		public static bool checkTag(string tag)
			{
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			try {
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("SELECT tag_value FROM tags WHERE tag_value = @tag_value");
				cmd.Parameters.Add(new SQLiteParameter("tag_value", tag));
				if (cmd.ExecuteScalar() != null) {
					conn.CloseConnection();
					return true;
					}
				else {
					conn.CloseConnection();
					return false;
				}
			}
			catch (Exception e){
				conn.CloseConnection();
				Logger.DBG.ERROR(" ### in checkTag " + e.Message + e.StackTrace);
				return false;
				}
			}

		/// <summary>
		/// Stamps the new type-4 row with the current time, placing it first in SelectTags; it does
		/// not look for an existing row, which checkTag can test.
		/// </summary>
		public static void InsertTag(string tag)
			{
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			try {
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("INSERT INTO tags (tag_value, type_id, last_update) VALUES (@tagvalue , 4, @datetime)");
				cmd.Parameters.Add(new SQLiteParameter("tagvalue", tag));
				cmd.Parameters.Add(new SQLiteParameter("datetime", DateTime.Now));
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				conn.CloseConnection();
				}
			catch (Exception e){
				conn.CloseConnection();
				Logger.DBG.ERROR(" ### Insert tag" + e.Message+e.StackTrace);
				}
			}

		/// <summary>
		/// Links by id with attributes 2, without a duplicate check, a last_update change or a
		/// write into the file.
		/// </summary>
		public static void InsertFileTag(string file_path, int tag_id)
			{
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			try {
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("INSERT INTO file_tags (tag_id, file_path, attributes) VALUES (@tagid ,@filepath, @attributes)");
				cmd.Parameters.Add(new SQLiteParameter("tagid", tag_id));
				cmd.Parameters.Add(new SQLiteParameter("filepath", file_path));
				cmd.Parameters.Add(new SQLiteParameter("attributes",2));
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				conn.CloseConnection();
				}
			catch (Exception e){
				conn.CloseConnection();
                Logger.DBG.ERROR(" ### Insert tag" + e.Message + e.StackTrace);
				}
			}
		
		public static void InsertFileTag(string file_path, string tag)
			{
				SQLiteConnector conn = new SQLiteConnector(pathToDB);
				try {
					conn.OpenConnection();
					IDbCommand cmd = conn.CreateCommand("SELECT tag_id FROM tags WHERE tag_value = @tagvalue AND type_id = 4 LIMIT 1");
					cmd.Parameters.Add(new SQLiteParameter("tagvalue", tag));
					// If no tag matches, ExecuteScalar returns null and ToString throws into the
					// catch; the metadata writes after the catch still run.
					String id_value = cmd.ExecuteScalar().ToString();
					cmd.Parameters.Clear();
					if (id_value==string.Empty) {
						Logger.DBG.ERROR("InsertFileTag method: Couldn't find a record matching " + tag + " in \"tag\" field, \"tags\" table! Aborting INSERT into \"file_tags\" table!");
						conn.CloseConnection();
						return;
					}
					cmd = conn.CreateCommand("SELECT tag_id FROM file_tags WHERE file_path =@filepath");
					cmd.Parameters.Add(new SQLiteParameter("filepath", file_path));
					IDataReader reader=cmd.ExecuteReader();
					// If the file already has this tag id, only the tag's last_update is
					// refreshed, through UpdateTag on its own connection, and the metadata writes
					// are skipped.
					while (reader.Read()) {
						if (reader[0].ToString() == id_value) {
							Logger.DBG.INFO("File " + file_path + " is already tagged with " + tag + " tag. The request will be ignored!");
							cmd.Parameters.Clear();
							conn.CloseConnection();
							UpdateTag(tag);
							return;
						}
					} 
					cmd = conn.CreateCommand("INSERT INTO file_tags (tag_id, file_path, attributes) VALUES (@tagid ,@filepath, @attributes)");
					cmd.Parameters.Add(new SQLiteParameter("tagid", id_value));
					cmd.Parameters.Add(new SQLiteParameter("filepath", file_path));
					cmd.Parameters.Add(new SQLiteParameter("attributes",2));
					cmd.ExecuteNonQuery();
					cmd.Parameters.Clear();
					conn.CloseConnection();




					// Sets the file's write time to now after a new link; a missing file throws
					// FileNotFoundException here, which is logged with the link already stored.
					System.IO.FileInfo info = new System.IO.FileInfo(file_path);
					info.LastWriteTime = DateTime.Now;


				}
				catch (Exception e)
				{
					conn.CloseConnection();
					Logger.DBG.ERROR(" ### Insert tag" + e.Message + e.StackTrace);
				}
				

				// These writes sit outside the try, so database failures do not stop them; each
				// tagger's own file test decides whether it writes.
				if (DSOTagger.ValidOLEStructuredStorageFile(file_path))
                    DSOTagger.WriteTag(file_path, tag);
				if (ImageTagger.TaggableFile(file_path))
					ImageTagger.WriteTag(file_path, tag);
			}


		public static void MultipleInsertFileTag(ArrayList file_paths, string tag)
		{
			// The lock spans the whole batch, so concurrent batch calls run one after another.
			lock(locker)
			{
				foreach (string file_path in file_paths)
				{
					InsertFileTag(file_path, tag);
				}
			}
        }

		/// <summary>
		/// Refreshes last_update so the tag moves to the front of SelectTags; with no matching row
		/// nothing changes and no error occurs.
		/// </summary>
		public static void UpdateTag(string tag)
			{
			SQLiteConnector conn = new SQLiteConnector(pathToDB);
			try {
				conn.OpenConnection();
				IDbCommand cmd = conn.CreateCommand("UPDATE tags SET last_update = @last_update WHERE tag_value = @tag_value AND type_id = 4");
				cmd.Parameters.Add(new SQLiteParameter("last_update", DateTime.Now));
				cmd.Parameters.Add(new SQLiteParameter("tag_value", tag));
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				conn.CloseConnection();
				}
			catch (Exception e){
				conn.CloseConnection();
				Logger.DBG.ERROR(" ### UpdateTag" + e.Message+e.StackTrace);
				}
			}
		}
}
