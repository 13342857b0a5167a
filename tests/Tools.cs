using System;
using System.IO;

// The tests share one X display, the registry and the servers: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gartelix.Tests
{
    /// <summary>Paths the tests share.</summary>
    static class Tools
    {
        public static string BinDir
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Tools).Assembly.Location), "../../bin")); }
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gtx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
