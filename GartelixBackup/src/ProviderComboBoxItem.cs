/*
 * Wraps a backup provider with an id and display name for use in a combo box, showing the name as
 * its text. The id also locates the provider's manifest database under the instance directory.
 * Items are equal when the id, the name and the provider reference all match.
 */
using Gartelix.Client;
using System.IO;
using Gartelix.Client.DataAccess;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Gartelix.Client.UI.TrayBar;

namespace Galvilix.BMU.Tools
{
    public class ProviderComboBoxItem
    {
        private string mId, mName;
        private IBackupProvider mProvider;

        public ProviderComboBoxItem(string id, string name, IBackupProvider provider)
        {
            mId = id;
            mName = name;
            mProvider = provider;
        }

        /// <summary>
        /// Builds InstanceDir/id/manifest.db3, so id "abc" gives InstanceDir/abc/manifest.db3.
        /// </summary>
        public string GetManifestPath()
        {
            string path = ConfigManager.Instance.InstanceDir;
            string manifest = Path.Combine(Path.Combine(path, mId), "manifest.db3");
            return manifest;
        }

        public string Name
        {
            get { return mName; }
        }

        public string Id
        {
            get { return mId; }
        }

        public IBackupProvider Provider
        {
            get { return mProvider; }
        }

        public override string ToString()
        {
            return mName;
        }

        public override bool Equals(object obj)
        {
            return (obj is ProviderComboBoxItem && this == ((ProviderComboBoxItem)obj));
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that == compares, so equal items give equal hashes.
            return mId.GetHashCode() ^ mName.GetHashCode() ^ mProvider.GetHashCode();
        }

        public static bool operator ==(ProviderComboBoxItem x, ProviderComboBoxItem y)
        {
            // Casts to object compare references without recursing into this operator, so the same
            // instance or two nulls are equal.
            if ((object)x == (object)y) return true;
            if ((object)x == null || (object)y == null) return false;
            // Matches the provider by reference, not by its own Equals.
            return (x.mId == y.mId && x.mName == y.mName && (object)x.mProvider == (object)y.mProvider);
        }

        public static bool operator !=(ProviderComboBoxItem x, ProviderComboBoxItem y)
        {
            return !(x == y);
        }
    }
}
