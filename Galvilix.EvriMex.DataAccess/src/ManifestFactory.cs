namespace Galvilix.EvriMex.DataAccess
{
    /// <summary>
    /// Instantiates and creates an IManifest implementation.
    /// </summary>
    public abstract class ManifestFactory
    {
        /// <summary>
        /// Creates a manifest instance, using the given name and store type.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="storeType"></param>
        /// <param name="create">Use to signal the creation of the storage (database or otherwise).</param>
        /// <returns></returns>
        public abstract IManifest GetManifest(string name, string storeType, bool create);
    }
}
