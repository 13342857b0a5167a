using System;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// File copies that report their progress to a CopyFileCallback, as CopyFileEx does.
	/// </summary>
	public class FileRoutines
	{
		private const int BufferSize = 65536;

		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
		{
			CopyFile(source, destination, source, options, callback);
		}

		/// <summary>
		/// Copies source to destination; the callback is told about display (the file the user
		/// knows) after each block. Cancel removes the partial copy and Stop keeps it, both ending
		/// the copy with an OperationCanceledException; Quiet stops the reports.
		/// </summary>
		public static void CopyFile(FileInfo source, FileInfo destination, FileInfo display, CopyFileOptions options, CopyFileCallback callback)
		{
			FileMode mode = (options & CopyFileOptions.FailIfDestinationExists) != 0 ? FileMode.CreateNew : FileMode.Create;
			bool cancelled = false;
			using (FileStream input = new FileStream(source.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (FileStream output = new FileStream(destination.FullName, mode, FileAccess.Write))
			{
				byte[] buffer = new byte[BufferSize];
				long total = input.Length;
				long done = 0;
				int count;
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, count);
					done += count;
					if (callback == null)
						continue;
					CopyFileCallbackAction action = callback(display, destination, null, total, done);
					if (action == CopyFileCallbackAction.Quiet)
						callback = null;
					else if (action != CopyFileCallbackAction.Continue)
					{
						cancelled = action == CopyFileCallbackAction.Cancel;
						if (!cancelled)
							throw new OperationCanceledException("Copy stopped: " + source.FullName);
						break;
					}
				}
			}
			if (cancelled)
			{
				File.Delete(destination.FullName);
				throw new OperationCanceledException("Copy cancelled: " + source.FullName);
			}
			File.SetLastWriteTimeUtc(destination.FullName, File.GetLastWriteTimeUtc(source.FullName));
		}
	}
}
