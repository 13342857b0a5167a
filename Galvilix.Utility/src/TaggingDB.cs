/*
 * Keeps a SQLite tag store of three tables behind one shared instance: tag_types is filled with
 * the seven names of mTagTypes at ids 1 to 7, tags holds each value per type, and file_tags links
 * a lowercased file path to a tag together with a flag word. DbPath must be set and initializeDb
 * called before other use, because initializeDb builds the connection string that every other
 * method passes to Connect. Each public call opens and disposes its own connection. The insert,
 * delete and rename calls serialize on one lock, while the reads do not. Lookups by path use
 * prefix ranges, extension and substring LIKE filters, and several of them also record what they
 * find in TaggingFileCache.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

using Finisar.SQLite;

namespace Galvilix.Utility
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another application domain reach the single
    /// instance through a proxy rather than through a copy.
    /// </summary>
    public class TaggingDB : MarshalByRefObject
    {
        /// <summary>
        /// The only instance. The constructor is private, so all callers share this object, its
        /// lock and its connection string.
        /// </summary>
        public static readonly TaggingDB Instance = new TaggingDB();

        /// <summary>
        /// Fills mTagTypes in a fixed order, and each name's position plus one is the type_id used
        /// throughout: Title 1, Author 2, Subject 3, Keywords 4, Category 5, Rating 6, Comments 7.
        /// Reordering or inserting names here would remap every type_id already stored in a
        /// database.
        /// </summary>
        private TaggingDB()
        {
            mInit = false;
            mTagTypes = new ArrayList();
            mTagTypes.Add(TITLE);
            mTagTypes.Add(AUTHOR);
            mTagTypes.Add(SUBJECT);
            mTagTypes.Add(KEYWORDS);
            mTagTypes.Add(CATEGORY);
            mTagTypes.Add(RATING);
            mTagTypes.Add(COMMENTS);
        }

        /// <summary>
        /// Bit flags stored in file_tags.attributes. DoInsertTag writes ENGINE for new links and
        /// turns a set SHELLEXT bit into ENGINE on existing links. The DeleteFile overloads that
        /// take an attribute compare the whole stored value, not single bits.
        /// </summary>
        [Flags]
        public enum FileTagAttributes : uint
        {
            CLEAR = 0,
            ENGINE = 1 << 0,  // associated with an engine
            SHELLEXT = 1 << 1,  // associated with shell extension
        }

        #region System type enumerations

        /// <summary>
        /// Type names. Each constant's position in mTagTypes, plus one, is its type_id, and the
        /// string itself is what SetTagTypes writes into tag_types.type.
        /// </summary>
        public const string TITLE = "Title";
        public const string AUTHOR = "Author";
        public const string SUBJECT = "Subject";
        public const string KEYWORDS = "Keywords";
        public const string CATEGORY = "Category";
        public const string RATING = "Rating";
        public const string COMMENTS = "Comments";

        #endregion

        /// <summary>
        /// Path of the database file, set through DbPath. GetTaggedFiles(string, int) fills it from
        /// ConfigManager when it is still null or empty.
        /// </summary>
        private string mDbPath;
        /// <summary>
        /// Built from mDbPath by initializeDb, or lazily by GetTaggedFiles(string, int). Every
        /// other method hands it to Connect unchanged, so it must be set first.
        /// </summary>
        private string mConnectionString;
        /// <summary>
        /// Ordered list of type names. IndexOf(name) + 1 gives the type_id, so an unknown name
        /// yields 0, an id that SetTagTypes never assigns.
        /// </summary>
        private ArrayList mTagTypes;

        /// <summary>
        /// True after initializeDb when the file was new, the tags table was empty, or the tags
        /// table had to be created. Init exposes it so callers can tell that no tags were found at
        /// start.
        /// </summary>
        private bool mInit;
        public bool Init { get { return mInit; } }

        /// <summary>
        /// Write-only. Must be assigned before initializeDb, which reads it to build the connection
        /// string, to test whether the file exists and to set the file's rights and attributes.
        /// </summary>
        public string DbPath
        {
            set { mDbPath = value; }
        }

        /// <summary>
        /// Serializes InsertTags, DeleteFile and RenameFile within this instance. None of the read
        /// methods take it.
        /// </summary>
        private object mSyncRoot = new object();

        /// <summary>
        /// Opens a new connection that the caller owns and must dispose. Public methods call it
        /// once per call, and InsertTags calls it once per batch. When clean is set, New=True is
        /// appended; initializeDb does this only when the file does not exist yet.
        /// </summary>
        private SQLiteConnection Connect(string connString, bool clean)
        {
            SQLiteConnection conn = new SQLiteConnection();
            if (clean)
            {
                // Example: "Data Source=x;Version=3;Synchronous=Off" becomes "Data
                // Source=x;Version=3;Synchronous=Off;New=True".
                connString += ";New=True";
            }
            conn.ConnectionString = connString;

            try
            {
                conn.Open();
            }
            catch
            {
                // Closes the half-opened connection, then rethrows the original exception
                // unchanged.
                conn.Close();
                DBG.ERROR("### SQL:Connect failed 1");
                throw;
            }



            // Second check after Open. If the state is still not Open, a DataException naming the
            // connection string is raised instead of returning the connection.
            if (conn.State != ConnectionState.Open)
            {
                DBG.ERROR("### SQL:Connect failed 2");
                throw new DataException(String.Format("failed to connect to '{0}'", connString));
            }
            return conn;
        }



        /// <summary>
        /// Should be called before doing anything with the database (besides Connect())
        /// </summary>
        public void initializeDb()
        {
            // Version=3 and Synchronous=Off are passed to the driver together with the path.
            // GetTaggedFiles(string, int) rebuilds the same format, so the two strings must be
            // kept alike.
            mConnectionString = String.Format("Data Source={0};Version=3;Synchronous=Off", mDbPath);

            // A missing file means a fresh database. In that case mInit starts true and Connect is
            // asked to create the file with New=True.
            mInit = !File.Exists(mDbPath);
            DBG.VERBOSE("SQLiteTagging - Connecting to: " + Path.GetFileName(mDbPath));
            using (SQLiteConnection conn = Connect(mConnectionString, mInit))
            {
                if (mInit)
                {
                    try
                    {
                        // On a fresh file the schema and the type rows are created. A
                        // SQLiteException from either step is swallowed, and mInit stays true
                        // whatever happened.
                        CreateTables(conn);
                        SetTagTypes(conn);
                    }
                    catch (SQLiteException)
                    {
                    }
                }
                else
                {
                    // On an existing file the type rows are rewritten first, so ids 1 to 7 match
                    // mTagTypes. An exception here is not caught; it leaves initializeDb before
                    // the rights and attribute steps run.
                    SetTagTypes(conn);
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        try
                        {
                            // An existing but empty tags table also counts as fresh. COUNT(*)
                            // comes back as a long, and a value of 0 sets mInit.
                            cmd.CommandText = "SELECT COUNT(*) FROM tags";
                            Object result = cmd.ExecuteScalar();
                            if ((long)result <= 0)
                            {
                                mInit = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.VERBOSE(ex.ToString());
                            // A missing tags table is recognised only by the text of the
                            // exception. In that case CreateTables runs and mInit is set. Any
                            // other error here is logged and otherwise ignored.
                            if (ex.ToString().Contains("no such table: tags"))
                            {
                                CreateTables(conn);
                                mInit = true;
                            }
                        }
                    }
                }
            }

            // Only a fresh or empty store gets the extra access rule. Any failure while reading or
            // writing the file's access control is logged and ignored.
            if (mInit)
            {
                try
                {
                    DBG.VERBOSE("Giving Users Modify Privileges for tags.db3");
                    FileSecurity fs = File.GetAccessControl(mDbPath);
                    // The rule names the group by its plain name "Users" and allows Modify, which
                    // lets members of that group read, write and delete the file.
                    fs.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.Modify, AccessControlType.Allow));
                    File.SetAccessControl(mDbPath, fs);
                }
                catch (Exception e)
                {
                    DBG.VERBOSE("Could not give Users Modify Privileges for tags.db3 " + e.ToString());
                }
            }

            {
                // Runs on every call, whether the store is fresh or not. The System attribute is
                // added with |=, so the file's other attributes are kept.
                FileInfo fi = new FileInfo(mDbPath);
                fi.Attributes |= FileAttributes.System;
            }
        }


        /// <summary>
        /// Builds the schema on a new or table-less database. tag_id is an autoincrement key
        /// starting at 1, which lets DoInsertTag use 0 for "not found" and -1 for "not yet
        /// inserted".
        /// </summary>
        private void CreateTables(SQLiteConnection conn)
        {
            SQLiteConnection cn = conn;
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                // In exclusive locking mode this connection keeps the file lock it obtains until
                // it closes. The setting applies to this connection only.
                cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
                cmd.ExecuteNonQuery();

                // auto_vacuum must be set before the first table is created to take effect on a
                // new file. The value 1 means full, so freed pages are handed back to the file
                // system at each commit.
                cmd.CommandText = "PRAGMA auto_vacuum = 1";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE [tag_types] ( [type_id] integer primary key autoincrement not null unique, [type] text not null)";
                cmd.ExecuteNonQuery();

                // tags keeps one row per value and type. DoInsertTag writes last_update as text in
                // the form yyyy-MM-dd HH:mm:ss.fffffff.
                cmd.CommandText = "CREATE TABLE [tags] ( [tag_id] integer primary key autoincrement not null unique, [tag_value] text not null, [type_id] integer not null, [last_update] date, FOREIGN KEY (type_id) REFERENCES tag_types(type_id))";
                cmd.ExecuteNonQuery();

                // file_tags holds one row per path and tag, plus the attribute flags. The insert
                // code stores file_path in lower case.
                cmd.CommandText = "CREATE TABLE [file_tags] ( [file_tag_id] integer primary key autoincrement not null unique, [tag_id] integer not null, [file_path] text NOT NULL, [attributes] integer not null, FOREIGN KEY (tag_id) REFERENCES tags(tag_id))";
                cmd.ExecuteNonQuery();

                // These indexes serve the equality tests and the >= / < range lookups on tag_value
                // and file_path used by the query methods.
                cmd.CommandText = "CREATE INDEX ix_tag ON [tags] ([tag_value])";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX ix_file_path_tag ON [file_tags] ([file_path])";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Writes each name of mTagTypes at id position + 1. It updates the row if that id exists
        /// and inserts it otherwise, so running it on every start keeps the ids aligned with the
        /// list. Example: on a new file each UPDATE touches 0 rows, so all seven INSERTs run; on a
        /// later start all seven UPDATEs hit and no INSERT runs.
        /// </summary>
        private void SetTagTypes(SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                int type_id = 1;
                foreach (string type in (string[])mTagTypes.ToArray(typeof(string)))
                {
                    // One command object is reused, so the previous iteration's parameters are
                    // cleared before the new ones are bound.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE tag_types SET type = @tagType WHERE type_id = @tagTypeId;";
                    cmd.Parameters.Add("@tagType", type);
                    cmd.Parameters.Add("@tagTypeId", type_id);
                    int ra = cmd.ExecuteNonQuery();

                    if (ra == 0)
                    {
                        // The INSERT reuses the two parameters already bound for the UPDATE; only
                        // the command text changes.
                        cmd.CommandText = "INSERT INTO tag_types (type_id, type) VALUES (@tagTypeId, @tagType);";
                        cmd.ExecuteNonQuery();
                    }

                    type_id++;
                }
            }
        }


        /// <summary>
        /// Drops the three tables on the given connection in the order tags, tag_types, file_tags.
        /// Each DROP is a separate statement, so a failure leaves the earlier drops in effect.
        /// </summary>
        private void DropTables(SQLiteConnection conn)
        {
            SQLiteConnection cn = conn;
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "DROP TABLE [tags]";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE [tag_types]";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE [file_tags]";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Runs VACUUM on the given connection. VACUUM rebuilds the whole database file and can
        /// take time on a large store; the two log lines bracket it.
        /// </summary>
        private void DoCleanup(SQLiteConnection conn)
        {
            DBG.INFO("Starting db vacuum on: " + Path.GetFileName(mDbPath));
            SQLiteConnection cn = conn;
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "VACUUM";
                cmd.ExecuteNonQuery();
            }
            DBG.INFO("db vacuum finished on: " + Path.GetFileName(mDbPath));
        }


        /// <summary>
        /// Each element is a string array: index 0 holds raw tag text and index 1 holds the type
        /// name. The text goes through TaggingHelper.ParseTags, each piece is trimmed, blank pieces
        /// are dropped, and every remaining value is stored with DoInsertTag and recorded in
        /// TaggingFileCache with 0 as the last argument. All of this shares one connection under
        /// mSyncRoot.
        /// </summary>
        public void InsertTags(ArrayList tags, string path)
        {
            lock (mSyncRoot)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    foreach (string[] tag in tags)
                    {
                        // ParseTags decides how one raw string is divided into values. Each
                        // resulting piece is handled on its own.
                        string[] ts = TaggingHelper.ParseTags(tag[0]);
                        foreach (string t in ts)
                        {
                            string tagValue = t.Trim();
                            // Skipping empty values keeps empty tag_value rows out of tags.
                            // Example: if ParseTags yields " red ", "" and "blue", only "red" and
                            // "blue" are stored.
                            if (!tagValue.Equals(String.Empty))
                            {
                                DoInsertTag(conn, path, tagValue, tag[1]);
                                // The cache receives the trimmed value and the path exactly as
                                // passed in. DoInsertTag lowercases its own copies, not the
                                // caller's.
                                TaggingFileCache.Instance.AddTagInfo(path, tag[1], tagValue, 0);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Single-type form of the overload above. tagInfo[0] is the raw text and tagInfo[1] the
        /// type name, handled the same way on one connection.
        /// </summary>
        public void InsertTags(string[] tagInfo, string path)
        {
            lock (mSyncRoot)
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    string[] tags = TaggingHelper.ParseTags(tagInfo[0]);
                    foreach (string tag in tags)
                    {
                        string tagValue = tag.Trim();
                        if (!tagValue.Equals(String.Empty))
                        {
                            DoInsertTag(conn, path, tagValue, tagInfo[1]);
                            TaggingFileCache.Instance.AddTagInfo(path, tagInfo[1], tagValue, 0);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Links one tag value to one path and creates the tag row if needed. Two lookups run first
        /// on their own commands. What they find decides which UPDATE and INSERT texts are appended
        /// to cmd, and cmd then runs once inside a transaction. Both public callers hold mSyncRoot
        /// around this read-then-write sequence.
        /// </summary>
        private void DoInsertTag(SQLiteConnection conn, string path, string tag, string type)
        {
            // get if tag already exists
            int tag_id = 0;
            // Type name to id. For example, KEYWORDS is at index 3, so its id is 4.
            int tag_type_id = mTagTypes.IndexOf(type) + 1;
            int file_tag_id = 0;
            int attributes = 0;

            // Paths are stored in lower case, which the range and equality queries elsewhere rely
            // on. Keyword values are lowercased too; other types keep their case.
            path = path.ToLower();
            if (type == KEYWORDS) { tag = tag.ToLower(); }
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "";

                // if this an existing tag, get the tag id
                using (SQLiteCommand cmdCheck = conn.CreateCommand())
                {
                    // In SQLite, LIKE without wildcards compares case-insensitively for ASCII, so
                    // "Report" finds an existing "report" of the same type. Because of LIMIT 1,
                    // the loop runs at most once.
                    cmdCheck.CommandText = "SELECT tag_id FROM tags WHERE tag_value LIKE @tag_value and type_id = @type_id LIMIT 1;";
                    cmdCheck.Parameters.Add("@tag_value", tag.ToLower());
                    cmdCheck.Parameters.Add("@type_id", tag_type_id);
                    IDataReader rdr = cmdCheck.ExecuteReader();
                    int j = 0;
                    while (rdr.Read())
                    {
                        tag_id = rdr.GetInt32(0);
                        // For a found tag, last_update is refreshed. The j suffix keeps parameter
                        // names unique inside the batched text.
                        cmd.CommandText += "UPDATE tags SET last_update = @tag_id_date" + j + " WHERE tag_id = @tag_id" + j + " ;";
                        cmd.Parameters.Add("@tag_id_date" + j, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                        cmd.Parameters.Add("@tag_id" + j, tag_id);
                        j++;
                    }
                }

                // if tag doesn't exist, make it a new one
                if (tag_id == 0)
                {
                    // No match was found, so the INSERT for the tag row is queued. tag_id becomes
                    // -1, meaning the real id is known only once the batch runs.
                    cmd.CommandText += "INSERT INTO tags (tag_value, type_id, last_update) VALUES (@insert_tag_value, @insert_type_id, @insert_last_update);";
                    cmd.Parameters.Add("@insert_tag_value", tag);
                    cmd.Parameters.Add("@insert_type_id", tag_type_id);
                    cmd.Parameters.Add("@insert_last_update", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));

                    tag_id = -1;
                }


                // check if this particular path has been tagged
                if (tag_id > 0)
                {
                    // Only a tag that already existed can have a link. For a new tag this check is
                    // skipped and file_tag_id stays 0.
                    using (SQLiteCommand cmdFileCheck = conn.CreateCommand())
                    {
                        // The path is matched with LIKE against its lowercased value. The reader
                        // returns the link's id and its flags.
                        cmdFileCheck.CommandText = "SELECT file_tag_id, attributes FROM file_tags WHERE tag_id = @tag_id and file_path LIKE @file_path LIMIT 1;";
                        cmdFileCheck.Parameters.Add("@tag_id", tag_id);
                        cmdFileCheck.Parameters.Add("@file_path", path);
                        IDataReader rdr = cmdFileCheck.ExecuteReader();
                        while (rdr.Read())
                        {
                            file_tag_id = rdr.GetInt32(0);
                            attributes = rdr.GetInt32(1);
                        }
                    }
                }

                // was not tagged path, so tag it
                if (file_tag_id == 0)
                {
                    // The tag already exists, so its id is bound directly.
                    if (tag_id > 0)
                    {
                        cmd.CommandText += "INSERT INTO file_tags (tag_id, file_path, attributes) VALUES (@insertFtTagId, @insertFtFilePath, @insertFtAttributes);";
                        cmd.Parameters.Add("@insertFtTagId", tag_id);
                    }
                    else
                    {
                        // The tag is new and its id is not known yet. This INSERT therefore
                        // selects the id from tags by exact value and type, reading the row that
                        // the earlier INSERT in the same batch creates.
                        cmd.CommandText += "INSERT INTO file_tags (tag_id, file_path, attributes) SELECT tag_id, @insertFtFilePath, @insertFtAttributes FROM tags WHERE tag_value = @insertFtTag AND type_id = @insertFtType LIMIT 1;";
                        cmd.Parameters.Add("@insertFtTag", tag);
                        cmd.Parameters.Add("@insertFtType", tag_type_id);
                    }

                    cmd.Parameters.Add("@insertFtFilePath", path);
                    // New links always start with the ENGINE flag, value 1.
                    cmd.Parameters.Add("@insertFtAttributes", (int)FileTagAttributes.ENGINE);
                }
                else // already tagged, update attribute if necessary
                {
                    // The link already exists. The row is rewritten only when the SHELLEXT bit is
                    // set, and then SHELLEXT is cleared and ENGINE is set.
                    uint attr = (uint)attributes;
                    if ((attr | (uint)FileTagAttributes.SHELLEXT) == attr)
                    {
                        cmd.CommandText += "UPDATE file_tags SET attributes = @updateFtAttribute WHERE file_tag_id = @updateFtFileTagId;";
                        // Example: attributes 2 gives (2 & ~2) | 1 = 1, and 3 gives (3 & ~2) | 1 =
                        // 1. A value of 1 fails the test above and is left unchanged.
                        int newAttr = (((int)attr & ~((int)FileTagAttributes.SHELLEXT)) | ((int)FileTagAttributes.ENGINE));
                        cmd.Parameters.Add("@updateFtAttribute", newAttr);
                        cmd.Parameters.Add("@updateFtFileTagId", file_tag_id);
                    }
                }


                // if we have some updates to do, let's perform them now
                if (!cmd.CommandText.Equals(String.Empty))
                {
                    // One transaction around the queued statements makes the tag INSERT and the
                    // INSERT ... SELECT that depends on it commit together.
                    cmd.CommandText = "BEGIN TRANSACTION;" + cmd.CommandText + "COMMIT TRANSACTION;";
                    cmd.ExecuteNonQuery();
                }

            }// end using sqlite command

        }


        /// <summary>
        /// Removes every link row whose stored path equals the lowercased argument, whatever its
        /// flags; tags rows are kept. Errors, including a failed connect, are logged and not
        /// thrown.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            lock (mSyncRoot)
            {
                DBG.VERBOSE("Deleting tag file information for " + filePath);
                try
                {
                    using (SQLiteConnection conn = Connect(mConnectionString, false))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "BEGIN TRANSACTION;";
                            // This is an equality test, not LIKE or a prefix range, so a folder
                            // path does not remove the links of the files under it.
                            cmd.CommandText += "DELETE FROM file_tags WHERE file_path = @file_path;";
                            cmd.CommandText += "COMMIT TRANSACTION;";
                            cmd.Parameters.Add("@file_path", filePath.ToLower());
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("TaggingDB::DeleteFile - Couldn't delete file " + filePath + " from tagging db " + ex.ToString());
                }
            }
        }


        /// <summary>
        /// Deletes only links whose attributes equal the given attribute exactly. For example, 1
        /// removes rows holding 1 but not rows holding 3. Unlike the other two overloads, this one
        /// lets errors reach the caller.
        /// </summary>
        public void DeleteFile(string filePath, int attribute)
        {
            lock (mSyncRoot)
            {
                DBG.VERBOSE("Deleting tag file information for " + filePath);
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "BEGIN TRANSACTION;";
                        cmd.CommandText += "DELETE FROM file_tags WHERE file_path = @file_path AND attributes = @attribute;";
                        cmd.CommandText += "COMMIT TRANSACTION;";
                        cmd.Parameters.Add("@file_path", filePath.ToLower());
                        cmd.Parameters.Add("@attribute", attribute);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }


        /// <summary>
        /// Performs the same path-and-attribute deletion as the two-argument overload, but logs
        /// errors instead of throwing them.
        /// </summary>
        public void DeleteFile(string filePath, int attribute, string plan)
        {
            lock (mSyncRoot)
            {
                DBG.VERBOSE("Deleting tag file information for " + filePath);
                try
                {
                    using (SQLiteConnection conn = Connect(mConnectionString, false))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "BEGIN TRANSACTION;";
                            cmd.CommandText += "DELETE FROM file_tags WHERE file_path = @file_path AND attributes = @attribute;";
                            cmd.CommandText += "COMMIT TRANSACTION;";
                            cmd.Parameters.Add("@file_path", filePath.ToLower());
                            cmd.Parameters.Add("@plan", plan);
                            cmd.Parameters.Add("@attribute", attribute);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("TaggingDB::DeleteFile - Couldn't delete tagging information for: " + filePath + ": " + ex.ToString());
                }
            }
        }



        /// <summary>
        /// Moves all links of one exact path to a new path. Both paths are lowercased, so the new
        /// value matches the stored form. Paths below a renamed folder are not touched. Errors are
        /// logged, not thrown.
        /// </summary>
        public void RenameFile(string filePath, string newFilePath)
        {
            lock (mSyncRoot)
            {
                DBG.VERBOSE("Renaming tag file path information for " + filePath);
                try
                {
                    using (SQLiteConnection conn = Connect(mConnectionString, false))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "BEGIN TRANSACTION;";
                            cmd.CommandText += "UPDATE file_tags SET file_path = @new_file_path WHERE file_path = @file_path;";
                            cmd.CommandText += "COMMIT TRANSACTION;";
                            cmd.Parameters.Add("@file_path", filePath.ToLower());
                            cmd.Parameters.Add("@new_file_path", newFilePath.ToLower());
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("TaggingDB::RenameFile - Couldn't rename file " + filePath + " to " + newFilePath + " in tagging db: " + ex.ToString());
                }
            }
        }


        /// <summary>
        /// Returns all distinct tag values of every type. A failed connect reaches the caller; a
        /// failed query is logged inside DoGetTags.
        /// </summary>
        public string[] GetTags()
        {
            using (SQLiteConnection conn = Connect(mConnectionString, false))
            {
                return DoGetTags(conn);
            }
        }


        /// <summary>
        /// Returns the distinct values of one type_id. The connection is disposed once the array
        /// has been built.
        /// </summary>
        public string[] GetTags(int tag_type_id)
        {
            using (SQLiteConnection conn = Connect(mConnectionString, false))
            {
                return DoGetTags(conn, tag_type_id);
            }
        }


        /// <summary>
        /// Name form. An unknown name becomes id 0 and finds only rows stored under type_id 0.
        /// </summary>
        public string[] GetTags(string tag_type)
        {
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            return GetTags(tag_type_id);
        }



        private string[] DoGetTags(SQLiteConnection conn)
        {
            ArrayList tags = new ArrayList();
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // DISTINCT collapses a value stored under several types into one entry.
                    cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags";
                    IDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        tags.Add(rd.GetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DoGetTags(SQLiteConnection) - " + ex.ToString());
            }
            // ToArray with typeof(string) gives a string[] in read order. An error part-way
            // through returns the values read before it.
            return (string[])tags.ToArray(typeof(string));
        }


        private string[] DoGetTags(SQLiteConnection conn, int tag_type_id)
        {
            ArrayList tags = new ArrayList();
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags WHERE type_id = @tag_type_id";
                    cmd.Parameters.Add("@tag_type_id", tag_type_id);

                    IDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        tags.Add(rd.GetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DoGetTags(SQLiteConnection, int) - " + ex.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }


        /// <summary>
        /// Returns true when the path has a link to a tag of any type whose value matches it
        /// case-insensitively. The found value and its type name go to TaggingFileCache with 1 as
        /// the last argument; because of LIMIT 1, at most one entry is added. Errors are logged and
        /// give false.
        /// </summary>
        public bool FileTagExists(string path, string tag)
        {
            bool ret = false;

            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT tag_value, type_id FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id and file_path LIKE @path AND tags.tag_value LIKE @tag LIMIT 1";
                        cmd.Parameters.Add("@path", path.ToLower());
                        cmd.Parameters.Add("@tag", tag.ToLower());

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            ret = true;
                            // Converts type_id back to a name by the same position rule; id 4
                            // reads mTagTypes[3], Keywords.
                            TaggingFileCache.Instance.AddTagInfo(path, (string)mTagTypes[rd.GetInt32(1) - 1], rd.GetString(0), 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("FileTagExists(string, string) - " + ex.ToString());
            }

            return ret;
        }



        /// <summary>
        /// Returns distinct tag values linked to any stored path that starts with the lowercased
        /// folder string.
        /// </summary>
        public string[] GetTagsFromFolder(string folder)
        {
            ArrayList tags = new ArrayList();
            try
            {
                folder = folder.ToLower();
                char[] folderc = folder.ToCharArray();
                // Builds the upper bound of a prefix range by raising the last character by one.
                // file_path >= folder and < folder0 then keeps exactly the strings that start with
                // folder under SQLite's default binary text order. Example: "c:\docs\" ends in a
                // backslash (0x5C), which becomes ']' (0x5D), giving "c:\docs]". Without a
                // trailing separator, "c:\docs" also covers "c:\docs2\a.txt". An empty folder
                // makes the index -1 and throws, and the catch returns an empty result.
                folderc[folderc.Length - 1]++;
                string folder0 = new string(folderc);

                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The >= and < pair on file_path can use the ix_file_path_tag index.
                        cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags, file_tags WHERE tags.tag_id = file_tags.tag_id AND file_path >= @folder1 AND file_path < @folder2";
                        cmd.Parameters.Add("@folder1", folder);
                        cmd.Parameters.Add("@folder2", folder0);

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            tags.Add(rd.GetString(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTagsFromFolder(string) - " + e.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }


        /// <summary>
        /// Name form of the typed overload below; the type_id comes from the list position.
        /// </summary>
        public string[] GetTagsFromFolder(string folder, string tag_type)
        {
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            return GetTagsFromFolder(folder, tag_type_id);
        }


        /// <summary>
        /// Same prefix range as GetTagsFromFolder(string), limited to one type_id.
        /// </summary>
        public string[] GetTagsFromFolder(string folder, int tag_type_id)
        {
            ArrayList tags = new ArrayList();
            try
            {
                folder = folder.ToLower();
                char[] folderc = folder.ToCharArray();
                folderc[folderc.Length - 1]++;
                string folder0 = new string(folderc);

                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags, file_tags WHERE tags.tag_id = file_tags.tag_id AND file_path >= @folder1 AND file_path < @folder2 AND type_id = @tag_type_id";
                        cmd.Parameters.Add("@folder1", folder);
                        cmd.Parameters.Add("@folder2", folder0);
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            tags.Add(rd.GetString(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTagsFromFolder(string, int) - " + e.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }


        public string[] GetTagsFromFolder(string folder, string tag_type, string[] extensions)
        {
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            return GetTagsFromFolder(folder, tag_type_id, extensions);
        }


        /// <summary>
        /// Adds an extension filter: a path must also end in "." plus one of the extensions. An
        /// empty extensions array returns an empty result without touching the database.
        /// </summary>
        public string[] GetTagsFromFolder(string folder, int tag_type_id, string[] extensions)
        {
            ArrayList tags = new ArrayList();
            try
            {
                if (extensions.Length > 0)
                {
                    folder = folder.ToLower();
                    char[] folderc = folder.ToCharArray();
                    folderc[folderc.Length - 1]++;
                    string folder0 = new string(folderc);

                    using (SQLiteConnection conn = Connect(mConnectionString, false))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags, file_tags WHERE tags.tag_id = file_tags.tag_id AND file_path >= @folder1 AND file_path < @folder2 AND type_id = @tag_type_id AND (";
                            int pos = 0;
                            foreach (string ext in extensions)
                            {
                                if (pos > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }
                                // Adds one LIKE per extension, joined by OR inside the
                                // parentheses. For example, {"jpg", "png"} yields file_path LIKE
                                // @ext0 OR file_path LIKE @ext1 with the values "%.jpg" and
                                // "%.png". The match ignores ASCII case.
                                cmd.CommandText += " file_path LIKE @ext" + pos + " ";
                                cmd.Parameters.Add("@ext" + pos, "%." + ext);
                                pos++;
                            }
                            cmd.CommandText += ")";
                            cmd.Parameters.Add("@folder1", folder);
                            cmd.Parameters.Add("@folder2", folder0);
                            cmd.Parameters.Add("@tag_type_id", tag_type_id);
                            {
                                IDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    tags.Add(rd.GetString(0));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTagsFromFolder(string, int, string[]) - " + e.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns distinct values of every type linked to one exact lowercased path.
        /// </summary>
        public string[] GetTagsForFile(string file)
        {
            ArrayList tags = new ArrayList();
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags, file_tags WHERE tags.tag_id = file_tags.tag_id AND file_path = @file";
                        cmd.Parameters.Add("@file", file.ToLower());

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            tags.Add(rd.GetString(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTagsForFile(string)- " + e.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }

        public string[] GetTagsForFile(string file, string tag_type)
        {
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            return GetTagsForFile(file, tag_type_id);
        }


        /// <summary>
        /// Same exact-path lookup, limited to one type_id.
        /// </summary>
        public string[] GetTagsForFile(string file, int tag_type_id)
        {
            ArrayList tags = new ArrayList();
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(tag_value) FROM tags, file_tags WHERE tags.tag_id = file_tags.tag_id AND file_path = @file_path AND type_id = @tag_type_id";
                        cmd.Parameters.Add("@file_path", file.ToLower());
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            tags.Add(rd.GetString(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTagsForFile(string, int) - " + e.ToString());
            }
            return (string[])tags.ToArray(typeof(string));
        }


        /// <summary>
        /// Shortcut for the Keywords type, id 4.
        /// </summary>
        public string[] GetKeywordTagsForFile(string file)
        {
            int tag_type_id = mTagTypes.IndexOf(KEYWORDS) + 1;
            return GetTagsForFile(file, tag_type_id);
        }


        /// <summary>
        /// Returns distinct stored paths linked to any tag whose value contains tag as a substring,
        /// ignoring ASCII case; "art" finds files tagged "Artwork" or "smart". There is no try
        /// here, so connect and query errors reach the caller.
        /// </summary>
        public string[] GetTaggedFiles(string tag)
        {
            DBG.VERBOSE("Retrieving files for tag: " + tag);

            ArrayList filePaths = new ArrayList();
            using (SQLiteConnection conn = Connect(mConnectionString, false))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT DISTINCT(file_path) FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND tag_value LIKE @tag";
                    cmd.Parameters.Add("@tag", "%" + tag + "%");

                    IDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        filePaths.Add(rd.GetString(0));
                    }
                }
            }
            return (string[])filePaths.ToArray(typeof(string));
        }


        /// <summary>
        /// Substring match limited to one type_id. If DbPath or the connection string was never
        /// set, both are derived here from ConfigManager's application data path and the format
        /// initializeDb uses, so this overload can run before initializeDb; the fields stay set
        /// afterwards.
        /// </summary>
        public string[] GetTaggedFiles(string tag, int tag_type_id)
        {
            DBG.VERBOSE("Retrieving files for tag: " + tag);

            ArrayList filePaths = new ArrayList();
            if (mDbPath == null || mDbPath == String.Empty)
            {
                mDbPath = ConfigManager.Instance.AppDataPath("tags.db3");
            }
            if (mConnectionString == null || mConnectionString == String.Empty)
            {
                mConnectionString = String.Format("Data Source={0};Version=3;Synchronous=Off", mDbPath);
            }
            using (SQLiteConnection conn = Connect(mConnectionString, false))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT DISTINCT(file_path) FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND tag_value LIKE @tag AND type_id = @tag_type_id";
                    cmd.Parameters.Add("@tag", "%" + tag + "%");
                    cmd.Parameters.Add("@tag_type_id", tag_type_id);

                    IDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        filePaths.Add(rd.GetString(0));
                    }
                }
            }
            return (string[])filePaths.ToArray(typeof(string));
        }


        public string[] GetTaggedFiles(string tag, string tag_type)
        {
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            return GetTaggedFiles(tag, tag_type_id);
        }


        /// <summary>
        /// Returns paths under any of the given folder prefixes that are linked to a tag of the
        /// given type containing tag. Each prefix becomes a &gt;= / &lt; pair, as in
        /// GetTagsFromFolder, and the pairs are joined by OR. Every hit is recorded in
        /// TaggingFileCache with the searched text, not the stored value, and 1. An empty filePaths
        /// list returns at once.
        /// </summary>
        public string[] GetTaggedFiles(string tag, string tag_type, ArrayList filePaths)
        {
            if (filePaths.Count <= 0) return new string[0];

            DBG.VERBOSE("Retrieving files for tag: " + tag);

            ArrayList ret = new ArrayList();
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(file_path) FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND tag_value LIKE @tag_value AND type_id = @tag_type_id AND (";
                        cmd.Parameters.Add("@tag_value", "%" + tag + "%");
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);
                        int pos = 0;
                        foreach (string path0 in filePaths)
                        {
                            if (pos > 0)
                            {
                                cmd.CommandText += " OR ";
                            }

                            string path1 = path0.ToLower();
                            char[] path = path1.ToCharArray();
                            path[path.Length - 1]++;
                            string path2 = new string(path);
                            // Each path takes two parameter numbers: the first path binds
                            // @file_path0 and @file_path1, the second binds @file_path2 and
                            // @file_path3.
                            cmd.CommandText += " (file_path >= @file_path" + pos;
                            cmd.Parameters.Add("@file_path" + pos, path1);
                            pos++;
                            cmd.CommandText += " AND file_path < @file_path" + pos + ") ";
                            cmd.Parameters.Add("@file_path" + pos, path2);
                            pos++;
                        }
                        cmd.CommandText += ")";
                        {
                            IDataReader rd = cmd.ExecuteReader();
                            while (rd.Read())
                            {
                                ret.Add(rd.GetString(0));
                                TaggingFileCache.Instance.AddTagInfo(rd.GetString(0), tag_type, tag, 1);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Error retrieving tagged files: " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// Matches any of several tags of one type (substring tests joined by OR) within any of the
        /// folder prefixes. Returns an empty array without a query if either list is empty.
        /// </summary>
        public string[] GetTaggedFiles(ArrayList tags, string tag_type, ArrayList filePaths)
        {
            if (filePaths.Count <= 0 || tags.Count <= 0) return new string[0];

            DBG.VERBOSE("Retrieving files for tag: " + tags.ToString());

            ArrayList ret = new ArrayList();
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The parentheses do not limit DISTINCT to file_path; it applies to the
                        // whole pair. The closing GROUP BY file_path reduces the result to one row
                        // per path, and the tag_value returned with each path is one of that
                        // path's matching values, chosen by SQLite.
                        cmd.CommandText = "SELECT DISTINCT(file_path), tag_value FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND type_id = @tag_type_id AND (";
                        int pos = 0;
                        foreach (string tag in tags)
                        {
                            if (pos > 0)
                            {
                                cmd.CommandText += " OR ";
                            }
                            cmd.CommandText += " tag_value LIKE @tag_value" + pos + " ";
                            cmd.Parameters.Add("@tag_value" + pos, "%" + tag + "%");
                            pos++;
                        }
                        cmd.CommandText += ") AND (";
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);
                        {
                            int pos2 = 0;
                            foreach (string path0 in filePaths)
                            {
                                if (pos2 > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }

                                string path1 = path0.ToLower();
                                char[] path = path1.ToCharArray();
                                path[path.Length - 1]++;
                                string path2 = new string(path);
                                cmd.CommandText += " (file_path >= @file_path" + pos2;
                                cmd.Parameters.Add("@file_path" + pos2, path1);
                                pos2++;
                                cmd.CommandText += " AND file_path < @file_path" + pos2 + ") ";
                                cmd.Parameters.Add("@file_path" + pos2, path2);
                                pos2++;
                            }
                            cmd.CommandText += ") GROUP BY file_path";
                            {
                                IDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    ret.Add(rd.GetString(0));
                                    // The cache receives the stored value from that row, so only
                                    // one tag per file is recorded even when several matched.
                                    TaggingFileCache.Instance.AddTagInfo(rd.GetString(0), tag_type, rd.GetString(1), 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Error retrieving tagged files: " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// Matches a single tag of one type within folder prefixes, limited to the given
        /// extensions. Empty filePaths or an empty extensions array return at once.
        /// </summary>
        public string[] GetTaggedFiles(string tag, string tag_type, ArrayList filePaths, string[] extensions)
        {
            if (filePaths.Count <= 0 || extensions.Length <= 0) return new string[0];

            DBG.VERBOSE("Retrieving files for tag: " + tag);

            ArrayList ret = new ArrayList();
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(file_path) FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND tag_value LIKE @tag_value AND type_id = @tag_type_id AND (";
                        cmd.Parameters.Add("@tag_value", "%" + tag + "%");
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);
                        int pos = 0;
                        foreach (string path0 in filePaths)
                        {
                            if (pos > 0)
                            {
                                cmd.CommandText += " OR ";
                            }

                            string path1 = path0.ToLower();
                            char[] path = path1.ToCharArray();
                            path[path.Length - 1]++;
                            string path2 = new string(path);
                            cmd.CommandText += " (file_path >= @file_path" + pos;
                            cmd.Parameters.Add("@file_path" + pos, path1);
                            pos++;
                            cmd.CommandText += " AND file_path < @file_path" + pos + ") ";
                            cmd.Parameters.Add("@file_path" + pos, path2);
                            pos++;
                        }
                        // Path ranges and extension tests form separate groups joined by AND, so a
                        // file must lie under one prefix and also end in one extension.
                        cmd.CommandText += ") AND (";
                        {
                            int pos2 = 0;
                            foreach (string ext in extensions)
                            {
                                if (pos2 > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }
                                cmd.CommandText += " file_path LIKE @ext" + pos2 + " ";
                                cmd.Parameters.Add("@ext" + pos2, "%." + ext);
                                pos2++;
                            }
                            cmd.CommandText += ")";
                            {
                                IDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    ret.Add(rd.GetString(0));
                                    TaggingFileCache.Instance.AddTagInfo(rd.GetString(0), tag_type, tag, 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Error retrieving tagged files: " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// Combines the several-tag and extension forms. Tags, prefixes and extensions are each
        /// joined by OR, and the three groups are joined by AND. Empty input in any of the three
        /// lists returns at once. GROUP BY keeps one row per path, and that row's chosen tag_value
        /// goes to the cache.
        /// </summary>
        public string[] GetTaggedFiles(ArrayList tags, string tag_type, ArrayList filePaths, string[] extensions)
        {
            if (filePaths.Count <= 0 || tags.Count <= 0 || extensions.Length <= 0) return new string[0];

            DBG.VERBOSE("Retrieving files for tag: " + tags.ToString());

            ArrayList ret = new ArrayList();
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(file_path), tag_value FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND type_id = @tag_type_id AND (";
                        int pos = 0;
                        foreach (string tag in tags)
                        {
                            if (pos > 0)
                            {
                                cmd.CommandText += " OR ";
                            }
                            cmd.CommandText += " tag_value LIKE @tag_value" + pos + " ";
                            cmd.Parameters.Add("@tag_value" + pos, "%" + tag + "%");
                            pos++;
                        }
                        cmd.CommandText += ") AND (";
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);
                        {
                            int pos2 = 0;
                            foreach (string path0 in filePaths)
                            {
                                if (pos2 > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }

                                string path1 = path0.ToLower();
                                char[] path = path1.ToCharArray();
                                path[path.Length - 1]++;
                                string path2 = new string(path);
                                cmd.CommandText += " (file_path >= @file_path" + pos2;
                                cmd.Parameters.Add("@file_path" + pos2, path1);
                                pos2++;
                                cmd.CommandText += " AND file_path < @file_path" + pos2 + ") ";
                                cmd.Parameters.Add("@file_path" + pos2, path2);
                                pos2++;
                            }
                            cmd.CommandText += ") AND (";
                            {
                                int pos3 = 0;
                                foreach (string ext in extensions)
                                {
                                    if (pos3 > 0)
                                    {
                                        cmd.CommandText += " OR ";
                                    }
                                    cmd.CommandText += " file_path LIKE @ext" + pos3 + " ";
                                    cmd.Parameters.Add("@ext" + pos3, "%." + ext);
                                    pos3++;
                                }
                                cmd.CommandText += ") GROUP BY file_path";
                                {
                                    IDataReader rd = cmd.ExecuteReader();
                                    while (rd.Read())
                                    {
                                        ret.Add(rd.GetString(0));
                                        TaggingFileCache.Instance.AddTagInfo(rd.GetString(0), tag_type, rd.GetString(1), 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Couldn't retrieve tagged files : " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// tagInformation maps a type name to a string[] of values. A path qualifies only if, for
        /// every key, it is linked to a tag of that type matching one of the key's values; values
        /// within a key are joined by OR. The method adds one file_tags/tags alias pair per key,
        /// all tied to file_tags0's path, and then narrows file_tags0.file_path by prefixes and
        /// extensions.
        /// </summary>
        public string[] GetTaggedFiles(Hashtable tagInformation, ArrayList filePaths, string[] extensions)
        {
            if (filePaths.Count <= 0 || tagInformation.Count <= 0) return new string[0];

            ArrayList ret = new ArrayList();
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(file_tags0.file_path) ";
                        int count = tagInformation.Count;
                        string fromClause = "FROM ";
                        string whereClause = "WHERE ";
                        int i0;
                        // Example with two keys: FROM file_tags AS file_tags0, tags AS tags0
                        // ,file_tags AS file_tags1, tags AS tags1 WHERE file_tags0.tag_id =
                        // tags0.tag_id AND file_tags1.tag_id = tags1.tag_id AND
                        // file_tags0.file_path = file_tags1.file_path.
                        for (i0 = 0; i0 < count; i0++)
                        {
                            if (i0 == 0)
                            {
                                whereClause += String.Format("file_tags{0}.tag_id = tags{0}.tag_id ", i0);
                            }
                            else
                            {
                                fromClause += ",";
                                whereClause += String.Format("AND file_tags{0}.tag_id = tags{0}.tag_id AND file_tags0.file_path = file_tags{0}.file_path ", i0);
                            }
                            fromClause += String.Format("file_tags AS file_tags{0}, tags AS tags{0} ", i0);
                        }
                        cmd.CommandText += fromClause;
                        cmd.CommandText += whereClause;

                        int sqlParamPos = 0;
                        int tagParamPos = 0;
                        // Keys are read in the Hashtable's own order, which need not match
                        // insertion order. The k-th key read gets alias tagsk and parameter
                        // @tag_type_idk; the same counter names both, so they stay consistent.
                        foreach (Object key in tagInformation.Keys)
                        {
                            string type = (string)key;
                            int tag_type_id = mTagTypes.IndexOf(type) + 1;

                            // Opens the group for one key: tags{k}.type_id must equal the key's
                            // id, and the value tests follow inside the inner parentheses.
                            cmd.CommandText += String.Format("AND (tags{0}.type_id = @tag_type_id{0} AND (", sqlParamPos);
                            cmd.Parameters.Add("@tag_type_id" + sqlParamPos, tag_type_id);

                            bool isLike = true;
                            // Rating values use >= instead of a substring test. The stored text
                            // must sort at or above the given value, so "3" matches "3" and "4".
                            if (tag_type_id == (mTagTypes.IndexOf(RATING) + 1))
                            {
                                isLike = false;
                            }

                            int pos = 0;
                            foreach (string tag in (string[])tagInformation[key])
                            {
                                if (pos > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }
                                if (isLike)
                                {
                                    // tagParamPos runs across all keys, so value parameter names
                                    // never repeat. For example, Author {"smith"} followed by
                                    // Keywords {"a","b"} binds @tag_value0 for smith and
                                    // @tag_value1 and @tag_value2 for the keywords.
                                    cmd.CommandText += String.Format(" tags{0}.tag_value LIKE @tag_value{1} ", sqlParamPos, tagParamPos);
                                    cmd.Parameters.Add("@tag_value" + tagParamPos, "%" + tag + "%");
                                }
                                else
                                {
                                    cmd.CommandText += String.Format(" tags{0}.tag_value >= @tag_value{1} ", sqlParamPos, tagParamPos);
                                    // Bound without % signs, so the comparison uses the raw value.
                                    cmd.Parameters.Add("@tag_value" + tagParamPos, tag);
                                }
                                tagParamPos++;
                                pos++;
                            }
                            sqlParamPos++;
                            cmd.CommandText += ")) ";
                        }
                        cmd.CommandText += " AND (";
                        {
                            int posa = 0;
                            foreach (string path0 in filePaths)
                            {
                                if (posa > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }

                                string path1 = path0.ToLower();
                                char[] path = path1.ToCharArray();
                                path[path.Length - 1]++;
                                string path2 = new string(path);
                                // Prefix range on the shared path, numbered by posa with two
                                // numbers per path, as in the other overloads.
                                cmd.CommandText += " (file_tags0.file_path >= @file_path" + posa;
                                cmd.Parameters.Add("@file_path" + posa, path1);
                                posa++;
                                cmd.CommandText += " AND file_tags0.file_path < @file_path" + posa + ") ";
                                cmd.Parameters.Add("@file_path" + posa, path2);
                                posa++;
                            }
                            cmd.CommandText += ") AND (";
                            {
                                int pos2 = 0;
                                foreach (string ext in extensions)
                                {
                                    if (pos2 > 0)
                                    {
                                        cmd.CommandText += " OR ";
                                    }
                                    // The extension test looks only at file_tags0.file_path, which
                                    // every alias pair is tied to.
                                    cmd.CommandText += " file_tags0.file_path LIKE @ext" + pos2 + " ";
                                    cmd.Parameters.Add("@ext" + pos2, "%." + ext);
                                    pos2++;
                                }
                                cmd.CommandText += ") GROUP BY file_tags0.file_path";
                                {
                                    IDataReader rd = cmd.ExecuteReader();
                                    while (rd.Read())
                                    {
                                        ret.Add(rd.GetString(0));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Couldn't retrieve tagged files : " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// Same tag matching, without the extension filter. A key whose array is empty adds no type
        /// or value filter; its alias pair stays in the FROM list and needs only some link on the
        /// same path. Paths are also trimmed before the prefix bounds are built.
        /// </summary>
        public string[] GetTaggedFiles(Hashtable tagInformation, ArrayList filePaths)
        {
            if (filePaths.Count <= 0 || tagInformation.Count <= 0) return new string[0];

            ArrayList ret = new ArrayList();
            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT DISTINCT(file_tags0.file_path) ";
                        int count = tagInformation.Count;
                        string fromClause = "FROM ";
                        string whereClause = "WHERE ";
                        int i0;
                        for (i0 = 0; i0 < count; i0++)
                        {
                            if (i0 == 0)
                            {
                                whereClause += String.Format("file_tags{0}.tag_id = tags{0}.tag_id ", i0);
                            }
                            else
                            {
                                fromClause += ",";
                                whereClause += String.Format("AND file_tags{0}.tag_id = tags{0}.tag_id AND file_tags0.file_path = file_tags{0}.file_path ", i0);
                            }
                            fromClause += String.Format("file_tags AS file_tags{0}, tags AS tags{0} ", i0);
                        }
                        cmd.CommandText += fromClause;
                        cmd.CommandText += whereClause;

                        int sqlParamPos = 0;
                        int tagParamPos = 0;
                        foreach (Object key in tagInformation.Keys)
                        {
                            // sqlParamPos advances only for keys that add a filter. Filters
                            // therefore take aliases from 0 upward without gaps, and any leftover
                            // alias pairs carry only the join conditions.
                            if (((string[])tagInformation[key]).Length > 0)
                            {
                                string type = (string)key;
                                int tag_type_id = mTagTypes.IndexOf(type) + 1;

                                cmd.CommandText += String.Format("AND (tags{0}.type_id = @tag_type_id{0} AND (", sqlParamPos);
                                cmd.Parameters.Add("@tag_type_id" + sqlParamPos, tag_type_id);

                                bool isLike = true;
                                if (tag_type_id == (mTagTypes.IndexOf(RATING) + 1))
                                {
                                    isLike = false;
                                }

                                int pos = 0;
                                foreach (string tag in (string[])tagInformation[key])
                                {
                                    if (pos > 0)
                                    {
                                        cmd.CommandText += " OR ";
                                    }
                                    if (isLike)
                                    {
                                        cmd.CommandText += String.Format(" tags{0}.tag_value LIKE @tag_value{1} ", sqlParamPos, tagParamPos);
                                        cmd.Parameters.Add("@tag_value" + tagParamPos, "%" + tag + "%");
                                    }
                                    else
                                    {
                                        cmd.CommandText += String.Format(" tags{0}.tag_value >= @tag_value{1} ", sqlParamPos, tagParamPos);
                                        cmd.Parameters.Add("@tag_value" + tagParamPos, tag);
                                    }
                                    tagParamPos++;
                                    pos++;
                                }
                                sqlParamPos++;
                                cmd.CommandText += ")) ";
                            }
                        }
                        cmd.CommandText += " AND (";
                        {
                            int posa = 0;
                            foreach (string path0 in filePaths)
                            {
                                if (posa > 0)
                                {
                                    cmd.CommandText += " OR ";
                                }

                                // Because of the Trim, " c:\docs " produces the range bounds
                                // "c:\docs" and "c:\doct".
                                string path1 = path0.ToLower().Trim();
                                char[] path = path1.ToCharArray();
                                path[path.Length - 1]++;
                                string path2 = new string(path);
                                cmd.CommandText += " (file_tags0.file_path >= @file_path" + posa;
                                cmd.Parameters.Add("@file_path" + posa, path1);
                                posa++;
                                cmd.CommandText += " AND file_tags0.file_path < @file_path" + posa + ") ";
                                cmd.Parameters.Add("@file_path" + posa, path2);
                                posa++;
                            }
                            cmd.CommandText += ") GROUP BY file_tags0.file_path";
                            {
                                IDataReader rd = cmd.ExecuteReader();
                                while (rd.Read())
                                {
                                    ret.Add(rd.GetString(0));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::GetTaggedFiles - Couldn't retrieve tagged files : " + e.ToString());
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>
        /// Returns true if filePath has a link to a tag of the given type whose value contains tag.
        /// filePath is compared with LIKE as given, without lowercasing, which still matches the
        /// lowercase stored form for ASCII letters. Each matching row is written to the cache under
        /// the type's name with 1, so several entries may be added. Errors are logged and give
        /// false.
        /// </summary>
        public bool TaggedFileExists(string tag, int tag_type_id, string filePath)
        {
            bool ret = false;

            DBG.VERBOSE("Checking if file: " + filePath + " exists in DB with tag: " + tag);

            try
            {
                using (SQLiteConnection conn = Connect(mConnectionString, false))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT tag_value FROM file_tags, tags WHERE file_tags.tag_id = tags.tag_id AND tag_value LIKE @tag AND type_id = @tag_type_id AND file_path LIKE @file_path";
                        cmd.Parameters.Add("@tag_type_id", tag_type_id);
                        cmd.Parameters.Add("@tag", "%" + tag + "%");
                        cmd.Parameters.Add("@file_path", filePath);

                        IDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            ret = true;
                            TaggingFileCache.Instance.AddTagInfo(filePath, (string)mTagTypes[tag_type_id - 1], rd.GetString(0), 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("TaggingDB::TaggedFileExists - Couldn't check if tagged file exists for file: " + filePath + " and tag: " + tag + " and tag type: " + tag_type_id + " :" + e.ToString());
            }
            return ret;
        }


        /// <summary>
        /// Name form; the id comes from the list position.
        /// </summary>
        public bool TaggedFileExists(string tag, string tag_type, string filePath)
        {
            return TaggedFileExists(tag, mTagTypes.IndexOf(tag_type) + 1, filePath);
        }


        /// <summary>
        /// Returns true if any of the tags matches. The loop continues after a hit, so every tag is
        /// checked, each on its own connection, and all matches reach the cache.
        /// </summary>
        public bool TaggedFileExists(ArrayList tags, string tag_type, string filePath)
        {
            bool ret = false;
            int tag_type_id = mTagTypes.IndexOf(tag_type) + 1;
            foreach (string tag in tags)
            {
                if (TaggedFileExists(tag, tag_type_id, filePath))
                {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// The finalizer has no work to do. No field holds a connection, because each connection is
        /// disposed by its own using block.
        /// </summary>
        ~TaggingDB()
        {
        }
    }
}
