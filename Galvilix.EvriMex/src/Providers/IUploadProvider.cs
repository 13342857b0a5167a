/*
 * Declares the contract for an upload provider: setup from a ProviderInfo and a Hashtable of
 * settings, connecting and readiness checks, Start and Stop, stored metadata streams, and counters
 * of total and processed files split into upload and download. It extends IDisposable, so callers
 * release an implementation through Dispose, and it raises Notify with UploadProviderEventHandler.
 */
using System;
using System.IO;
using System.Collections;
using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex.Providers 
{
	public interface IUploadProvider : IDisposable 
	{
		event UploadProviderEventHandler Notify;

		void				Init(ProviderInfo info);
		void				Config(Hashtable settings);
		bool				Connect();
		bool				ReadyToProcess(bool connectIfNecessary);

		void				Start();
		void				Stop(int waitTime);

		ProviderInfo		GetInfo();
		Hashtable			GetConfig();
		Stream				GetImageStream();
		Stream				GetGrayImageStream();

		bool				NeedsMaintenance();
		void				DoMaintenance();

		bool				GetCreatePlanOnServer();
		void				SetCreatePlanOnServer(bool create);
		bool				CreatePlanOnServer();

		ArrayList			GetRSSPollMessages(string rss_url);

		bool				StoreIdentifierFile(string jobId);
		bool				StoreMetaData(string name, Stream value);

		Stream				GetMetaData(string name);

		void				ChangePassword(string oldPassword, string newPassword);

		void				Flush();

		int					GetTotalFiles();
		int					GetProcessedFiles();
		int					GetTotalUploadFiles();
		int					GetProcessedUploadFiles();
		int					GetTotalDownloadFiles();
		int					GetProcessedDownloadFiles();

		void				AddToTotalFiles(Message message);
		/// <summary>
		/// One overload counts a single queue Message; the other counts an Array of entries, with a
		/// flag the implementation reads.
		/// </summary>
		void				AddToTotalFiles(Array info, bool checkInfo);
		void				ClearProcessedFileInfo(); 

		bool				HasNewFiles();

		ulong				GetAvailableSpace();

		bool				IsDownloadFile(string path);

		bool				RestoreFileToManifest(Message msg);

	}
}
