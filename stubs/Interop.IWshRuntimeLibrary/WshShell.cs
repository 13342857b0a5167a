// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), written from its caller
// (030 Link.cs): a shortcut is saved as a desktop entry file (the Linux form of a launcher) at the path asked for.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName) { FullName = fullName; }

            public string FullName { get; private set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }

            public void Save()
            {
                string exec = "\"" + TargetPath + "\"";
                if (!string.IsNullOrEmpty(Arguments))
                    exec += " " + Arguments;
                StringBuilder entry = new StringBuilder();
                entry.Append("[Desktop Entry]\n");
                entry.Append("Type=Application\n");
                entry.Append("Name=").Append(Path.GetFileNameWithoutExtension(FullName)).Append('\n');
                entry.Append("Exec=").Append(exec).Append('\n');
                File.WriteAllText(FullName, entry.ToString());
            }
        }
    }
}
