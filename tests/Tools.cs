using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

// The tests share one X display, the registry and the servers: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gartelix.Tests
{
    /// <summary>Paths and the reflection and window helpers the tests share.</summary>
    static class Tools
    {
        static Tools()
        {
            // The programs' Main installs their handler (the monitor's: an error report, then exit); their
            // windows run here without it, and Mono's default at an error in a window's message loop (one
            // painting a window already destroyed) closes every window of this process. It is written out.
            Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception);
        }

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

        /// <summary>
        /// Runs drive on the next open form of type T once it is on screen (a dialog the code opens);
        /// the polling timer is returned so a test can stop it.
        /// </summary>
        public static Timer WhenOpen<T>(Action<T> drive) where T : Form
        {
            Timer poll = new Timer();
            poll.Interval = 100;
            poll.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && form.Visible)
                    {
                        poll.Stop();
                        // A dialog the program opens on another thread (the wizard's validation asks its
                        // password there) is answered on that thread, as the user's clicks reach it.
                        if (form.InvokeRequired)
                            form.Invoke(drive, form);
                        else
                            drive((T)form);
                        return;
                    }
                }
            };
            poll.Start();
            return poll;
        }
    }
}
