using System;
using System.IO;
using System.Reflection;

// The tests share one X display, the registry and the servers: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gartelix.Tests
{
    /// <summary>Paths and the reflection helper the tests share.</summary>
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

        /// <summary>A field of a form or control (public or not, also a base class's).</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
