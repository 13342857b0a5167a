using System;
using System.IO;
using Galvilix.Interop;
using DriveInfo = Galvilix.Interop.DriveInfo;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// Galvilix.Interop's drive information and shell calls, through the native stand-in
    /// (stubs/native/galvilix.c) its dllmaps name.
    /// </summary>
    public class InteropTests
    {
        [Fact]
        public void DriveInfoReadsTheVolumeOfAFolder()
        {
            string dir = Tools.NewTempDir();
            DriveInfo drive = new DriveInfo(dir);
            Assert.Equal(DriveInfo.DeviceType.DRIVE_FIXED, drive.DriveType);
            Assert.True(drive.Capacity >= drive.FreeSpace && drive.FreeSpace > 0);
            Assert.NotEqual("Unknown", drive.FileSystemType);
            Assert.Contains("Free)", drive.ToString());

            Assert.Equal(DriveInfo.DeviceType.DRIVE_NO_ROOT, new DriveInfo(Path.Combine(dir, "missing")).DriveType);
        }

        [Fact]
        public void DeleteToRecycleBinMovesTheFileToTheTrash()
        {
            string trash = Tools.NewTempDir();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", trash);
            string file = Path.Combine(Tools.NewTempDir(), "old.txt");
            File.WriteAllText(file, "old");

            Assert.True(Shell32.DeleteToRecycleBin(file));
            Assert.False(File.Exists(file));
            Assert.Equal("old", File.ReadAllText(Path.Combine(trash, "Trash", "files", "old.txt")));
            Assert.Contains("Path=" + file, File.ReadAllText(Path.Combine(trash, "Trash", "info", "old.txt.trashinfo")));
        }
    }
}
