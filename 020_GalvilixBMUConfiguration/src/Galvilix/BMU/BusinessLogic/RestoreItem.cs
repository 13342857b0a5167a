using System;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// One backed up file to restore: the store that holds it, the instance to take and the path
	/// to write it to.
	/// </summary>
	public class RestoreItem
	{
		private IFileStore2 mStore;
		private string mPath;
		private FileInstance mInstance;

		public RestoreItem(IFileStore2 store, string path, FileInstance instance)
		{
			mStore = store;
			mPath = path;
			mInstance = instance;
		}

		public IFileStore2 Store
		{
			get { return mStore; }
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
