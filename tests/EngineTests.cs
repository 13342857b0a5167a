using System;
using System.Collections;
using System.IO;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// A backup provider over a folder store, as the file-copy provider of the plug-in is: the
    /// engine loads it through RegisteredProvider (this assembly is signed with the product's key).
    /// </summary>
    public class FolderTestProvider : BackupProviderBase
    {
        protected override IFileStore2 CreateFileStore()
        {
            return new FSFileStore2((string)mConfig["dest"], (string)mConfig["usermachine"], mInstanceID);
        }
    }

    public class EngineTests
    {
        [Fact]
        public void FolderStoreKeepsVersionsAndRestoresThem()
        {
            string dir = Tools.NewTempDir();
            string source = Path.Combine(dir, "a.txt");
            string dest = Path.Combine(dir, "store");
            Directory.CreateDirectory(dest);
            File.WriteAllText(source, "one");

            using (FSFileStore2 store = new FSFileStore2(dest, "user.machine", string.Empty))
            {
                store.InitJob(string.Empty, null, BackupProviderBase.sDummyEncryptionPassword, false);
                Assert.True(store.Connect(string.Empty, null));
                PutFile(store, source);
                File.WriteAllText(source, "two, longer");
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddMinutes(1));
                PutFile(store, source);

                StoreFileInstance[] versions = store.EnumInstances(source);
                Assert.Equal(2, versions.Length);
                string restored = Path.Combine(dir, "restored.txt");
                foreach (StoreFileInstance v in versions)
                {
                    store.GetInstance(v, restored);
                    Assert.Equal(v.Length == 3 ? "one" : "two, longer", File.ReadAllText(restored));
                }
            }
        }

        private static void PutFile(FSFileStore2 store, string path)
        {
            FileInfo info = new FileInfo(path);
            StoreFileInstance inst = new StoreFileInstance(path, FileChecksum.Calculate(path), info.Attributes,
                info.CreationTimeUtc, info.LastWriteTimeUtc, info.Length, 0);
            store.PutInstance(inst, path, false, store.IsFileBackedUp(inst, path), false);
        }
    }
}
