using System.Resources;

namespace CyviZo.Properties
{
    /// <summary>Reads the strings of CyviZo.Properties.Resources.resx.</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan = new ResourceManager("CyviZo.Properties.Resources", typeof(Resources).Assembly);

        internal static string LogFileNameService
        {
            get { return resourceMan.GetString("LogFileNameService"); }
        }
    }
}
