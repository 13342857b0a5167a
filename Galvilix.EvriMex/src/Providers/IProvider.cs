using System;
using System.Collections;
using System.IO;

using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// A provider plug-in as RegisteredProvider loads it and a ProviderInstance runs it: one per
	/// plan, configured from the plan's ProviderSettings. Whoever creates it disposes it.
	/// </summary>
	public interface IProvider : IDisposable
	{
		event ProviderEventHandler Notify;

		void				Init(ProviderInfo info);
		void				Config(Hashtable settings);
		Hashtable			GetConfig();
		ProviderInfo		GetInfo();

		bool				Connect();
		bool				ReadyToProcess(bool connectIfNecessary);
		void				Start();
		void				Stop(int waitTime);

		Stream				GetImageStream();
		Stream				GetGrayImageStream();

		bool				NeedsMaintenance();
		void				DoMaintenance();

		bool				StoreIdentifierFile(string jobId);
		void				StoreMetaData(string name, Stream value);
		Stream				GetMetaData(string name);

		void				ChangePassword(string oldPassword, string newPassword);
		bool				RestoreFileToManifest(Message msg);
	}
}
