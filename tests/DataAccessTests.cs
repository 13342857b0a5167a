using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Finisar.SQLite;
using Galvilix.EvriMex.DataAccess;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// A plan's manifest.db3 opened as the engine and the stores open it (SqlManifestFactory over
    /// SQLiteDelegate), the rule set, and the metadata files the stores write.
    /// </summary>
    public class DataAccessTests
    {
        static readonly DateTime T0 = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        static FileInstance Version(string name, string checksum, DateTime written, long length)
        {
            return new FileInstance(name, checksum, FileAttributes.Archive, T0, written, length, 0);
        }

        static IManifest NewManifest(out string db)
        {
            db = Path.Combine(Tools.NewTempDir(), "manifest.db3");
            return SqlManifestFactory.Instance.GetManifest(db, SqlManifestFactory.SQLITE_STORE_TYPE, true);
        }

        [Fact]
        public void ManifestRecordsListsFindsVersionsAndMarksDeleted()
        {
            string db;
            IManifest manifest = NewManifest(out db);
            manifest.AddFileInstance(@"C:\Data\Photos", Version("a.jpg", "c1", T0, 10));
            manifest.AddFileInstance(@"C:\Data\Photos", Version("a.jpg", "c2", T0.AddDays(1), 12));
            manifest.AddFileInstance(@"C:\Data", Version("b.txt", "c3", T0, 5));
            manifest.CloseDbConnection();

            manifest = SqlManifestFactory.Instance.GetManifest(db, "sqlite", false);
            Assert.Equal(new[] { "C:" }, manifest.EnumDirectoriesForDirectory(""));
            Assert.Equal(new[] { "Photos" }, manifest.EnumDirectoriesForDirectory(@"C:\Data"));
            Assert.Equal(new[] { "b.txt" }, manifest.EnumFilesForDirectory(@"C:\Data"));
            FileInstance[] versions = manifest.EnumInstancesForFile(@"C:\Data\Photos\a.jpg", true);
            Assert.Equal(new[] { "c2", "c1" }, Array.ConvertAll(versions, v => v.Checksum));
            Assert.Equal(T0.AddDays(1), versions[0].LastWriteTimeUtc);
            Assert.Equal("a.jpg", versions[0].Name);
            Assert.Equal(2, manifest.GetFileCount());

            manifest.RemoveFile(@"C:\Data\b.txt");
            Assert.Equal(1, manifest.GetFileCount());
            Assert.True(manifest.EnumInstancesForFile(@"C:\Data\b.txt", true)[0].Deleted);
            Assert.False(manifest.InstanceExists("b.txt"));
            manifest.CloseDbConnection();
        }

        [Fact]
        public void RulesLoadAddRemoveSaveAndLoadAgain()
        {
            ProcessingRules rules = new ProcessingRules();
            rules.ReadXml(Path.Combine(Tools.BinDir, @"config/DefaultRules.xml"));
            int defaults = rules.ProcessingRule.Count;
            Assert.True(defaults > 0);

            ProcessingRules.ProcessingRuleRow added = rules.ProcessingRule.AddProcessingRuleRow(
                "A1", true, false, "Backup", "Work", "Include", "P1", null);
            rules.Path.AddPathRow(true, @"C:\Work\", added);
            rules.Type.AddTypeRow(true, false, "*.doc", rules.FileTypes.AddFileTypesRow(rules.Filters.AddFiltersRow(added)));
            rules.Exception.AddExceptionRow(@"C:\Work\Temp\", added);
            rules.ProcessingRule.RemoveProcessingRuleRow(rules.ProcessingRule[0]);
            string file = Path.Combine(Tools.NewTempDir(), "BackupRules.xml");
            rules.WriteXml(file, XmlWriteMode.IgnoreSchema);

            ProcessingRules loaded = new ProcessingRules();
            loaded.ReadXml(file);
            Assert.Equal(defaults, loaded.ProcessingRule.Count);
            ProcessingRules.ProcessingRuleRow rule = (ProcessingRules.ProcessingRuleRow)loaded.ProcessingRule.Select("ID = 'A1'")[0];
            Assert.True(rule.IsApplicationIDNull());
            Assert.Equal(@"C:\Work\", rule.GetPathRows()[0].Path_text);
            Assert.True(rule.GetPathRows()[0].subfolders);
            Assert.Equal("*.doc", rule.GetFiltersRows()[0].GetFileTypesRows()[0].GetTypeRows()[0].Type_text);
            Assert.Equal(@"C:\Work\Temp\", rule.GetExceptionRows()[0].Exception_Column);
            Assert.Equal("A1", rule.GetPathRows()[0].ProcessingRuleRow.ID);
        }

        // Deleting a rule deletes its paths and filters with it; ReadXml finds nested rows by the
        // rules' namespace.
        [Fact]
        public void DeletingARuleDeletesItsChildren()
        {
            ProcessingRules rules = new ProcessingRules();
            rules.ReadXml(Path.Combine(Tools.BinDir, @"config/DefaultRules.xml"));
            int paths = rules.Path.Count;
            ProcessingRules.ProcessingRuleRow first = rules.ProcessingRule[0];
            int own = first.GetPathRows().Length;
            first.Delete();
            rules.AcceptChanges();
            Assert.Equal(paths - own, rules.Path.Count);
            Assert.Empty(Array.FindAll(rules.GetXml().Split('\n'), l => l.Contains("213D358D")));
        }

        // The metadata (.dcm) file a store writes: ToXml inside a FileInstance element, read
        // back by StoreFileInstance(Stream) with the store's own elements.
        [Fact]
        public void StoreMetadataFileRoundTrips()
        {
            StoreFileInstance sfi = new StoreFileInstance(@"C:\Data\a.txt", "abc", FileAttributes.ReadOnly, T0, T0.AddHours(1), 42, 7, @"store\a.txt");
            sfi.Encrypted = true;
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
            w.Formatting = Formatting.Indented;
            w.WriteStartDocument(true);
            w.WriteComment("This file is automatically generated.");
            w.WriteStartElement("FileInstance");
            sfi.ToXml(w);
            w.WriteElementString("unknown", "skipped");
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Flush();
            ms.Seek(0, SeekOrigin.Begin);

            StoreFileInstance read = new StoreFileInstance(ms);
            Assert.Equal(@"C:\Data\a.txt", read.Name);
            Assert.Equal("abc", read.Checksum);
            Assert.Equal(FileAttributes.ReadOnly, read.Attributes);
            Assert.Equal(T0.AddHours(1), read.LastWriteTimeUtc);
            Assert.Equal(42, read.Length);
            Assert.Equal(7, read.InstanceID);
            Assert.Equal(@"store\a.txt", read.StoreLocation);
            Assert.True(read.Encrypted);
        }

        [Fact]
        public void ManifestNamesIgnoreCaseAndABackedUpFileIsNoLongerDeleted()
        {
            string db;
            IManifest manifest = NewManifest(out db);
            manifest.AddFileInstance(@"C:\Data", Version("Report.DOC", "c1", T0, 1));
            manifest.RemoveFile(@"c:\data\report.doc");
            Assert.Equal(0, manifest.GetFileCount());
            manifest.AddFileInstance(@"c:\DATA", Version("report.doc", "c2", T0.AddDays(1), 2));

            Assert.Equal(new[] { "Report.DOC" }, manifest.EnumFilesForDirectory(@"C:\Data"));
            FileInstance[] versions = manifest.EnumInstancesForFile(@"C:\Data\REPORT.doc", true);
            Assert.Equal(2, versions.Length);
            Assert.False(versions[0].Deleted);
            Assert.Equal(versions[0].FileID, versions[1].FileID);
            Assert.True(manifest.InstanceExists("REPORT.DOC"));
            manifest.CloseDbConnection();
        }

        // What the RSS poll asks: a title's newest date (or -1), a title at a date, and the
        // metadata time stored per file (or 0).
        [Fact]
        public void ManifestAnswersTheFeedPollsQuestions()
        {
            string db;
            IManifest manifest = NewManifest(out db);
            Assert.Equal(-1, manifest.GetFileModifiedDate("p.jpg"));
            manifest.AddFileInstance(@"C:\Share\Ann", Version("p.jpg", null, T0, 1));
            manifest.AddFileInstance(@"C:\Share\Ann", Version("p.jpg", null, T0.AddDays(2), 1));

            Assert.Equal(T0.AddDays(2).ToFileTimeUtc(), manifest.GetFileModifiedDate("P.JPG"));
            Assert.True(manifest.InstanceExists("p.jpg", T0));
            Assert.False(manifest.InstanceExists("p.jpg", T0.AddDays(1)));

            Assert.Equal(0, manifest.GetLastMetadataUpdate(@"C:\Share\Ann\p.jpg"));
            manifest.UpdateFileMetadata(@"C:\Share\Ann\p.jpg", 5, "Ann");
            manifest.UpdateFileMetadata(@"C:\Share\Ann\p.jpg", 9, "Ann");
            Assert.Equal(9, manifest.GetLastMetadataUpdate(@"C:\Share\Ann\p.jpg"));
            Assert.Equal(1L, manifest.GetTotalFileTypesCount()[".jpg"]);
            manifest.CloseDbConnection();
        }

        [Fact]
        public void ManifestRejectsWhatItDoesNotHold()
        {
            string db;
            IManifest manifest = NewManifest(out db);
            manifest.AddFileInstance(@"C:\Data", Version("a.txt", "c", T0, 1));

            Assert.Throws<ArgumentException>(() => manifest.EnumFilesForDirectory(@"C:\Nowhere"));
            Assert.Throws<ArgumentException>(() => manifest.EnumInstancesForFile(@"C:\Data\b.txt", true));
            manifest.RemoveFile(@"C:\Nowhere\a.txt");
            Assert.Equal(1, manifest.GetFileCount());
            manifest.CloseDbConnection();
            Assert.Throws<NotImplementedException>(() => SqlManifestFactory.Instance.GetManifest(db, "SQLite", false));
        }

        // Creating a manifest over an old one starts it empty.
        [Fact]
        public void CreatingAManifestAgainStartsItEmpty()
        {
            string db;
            IManifest manifest = NewManifest(out db);
            manifest.AddFileInstance(@"C:\Data", Version("a.txt", "c", T0, 1));
            manifest.CloseDbConnection();

            manifest = SqlManifestFactory.Instance.GetManifest(db, "sqlite", true);
            Assert.Equal(0, manifest.GetFileCount());
            Assert.Empty(manifest.EnumDirectoriesForDirectory(null));
            manifest.CloseDbConnection();
        }

        // A manifest of the first database version (no deleted_date, no metadata table) is
        // brought up to date when opened.
        [Fact]
        public void OpeningAnOldManifestAddsTheNewColumnAndTable()
        {
            string db = Path.Combine(Tools.NewTempDir(), "manifest.db3");
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3;New=True"))
            {
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "CREATE TABLE [file_instances] ([id] integer primary key autoincrement not null unique, [file_id] integer NOT NULL, [created_date] integer(8) NULL, [modified_date] integer(8) NULL, [attributes] integer NULL, [checksum] text NULL, [length] integer(8) NULL, [purgeable] char(1) NULL);" +
                    "CREATE TABLE [files] ([id] integer primary key autoincrement not null unique, [name] text NOT NULL, [lower_name] text, [parent_id] integer NOT NULL, [deleted] char(1) NULL);" +
                    "CREATE TABLE [dirs] ([id] integer primary key autoincrement not null unique, [name] text NOT NULL, [lower_name] text, [parent_id] integer NOT NULL, [deleted] char(1) NULL)";
                cmd.ExecuteNonQuery();
            }

            IManifest manifest = SqlManifestFactory.Instance.GetManifest(db, "sqlite", false);
            manifest.AddFileInstance(@"C:\Data", Version("a.txt", "c", T0, 1));
            manifest.RemoveFile(@"C:\Data\a.txt");
            manifest.UpdateFileMetadata(@"C:\Data\a.txt", 3, "me");
            Assert.Equal(3, manifest.GetLastMetadataUpdate(@"C:\Data\a.txt"));
            Assert.True(manifest.EnumInstancesForFile(@"C:\Data\a.txt", true)[0].Deleted);
            manifest.CloseDbConnection();
        }
    }
}
