using System;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// One backed up file to restore: the store (or the provider, as the restore wizard gives it)
	/// that holds it, the instance to take and the path to write it to.
	/// </summary>
	public class RestoreItem
	{
		private IFileStore2 mStore;
		private IBackupProvider mProvider;
		private string mPath;
		private FileInstance mInstance;

		public RestoreItem(IFileStore2 store, string path, FileInstance instance)
		{
			mStore = store;
			mPath = path;
			mInstance = instance;
		}

		public RestoreItem(IBackupProvider provider, string path, FileInstance instance)
		{
			mProvider = provider;
			mPath = path;
			mInstance = instance;
		}

		public IFileStore2 Store
		{
			get { return mStore; }
		}

		public IBackupProvider Provider
		{
			get { return mProvider; }
		}

		public string Path
		{
			get { return mPath; }
			set { mPath = value; }
		}

		public FileInstance Instance
		{
			get { return mInstance; }
		}
	}
}
