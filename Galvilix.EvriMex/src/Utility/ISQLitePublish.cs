using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Describes the public interface required of the SQLite wrapper.
	/// </summary>
	[CLSCompliant(false)]
	public interface ISQLitePublish
	{
		int				Add(RssItem obj);
		/// <summary>
		/// Removal is keyed by file name, as FindByFile is.
		/// </summary>
		int				Remove(string fileName);
		int				Update(RssItem obj);
	
		RssItem			FindByFile(string fileName);
		RssItem			FindByPublishDate(string fullPath);
	
		/// <summary>
		/// Returns long, so the count is not limited to int range.
		/// </summary>
		long			GetCount();
	
		void			Purge();
		void			Cleanup();
	}
}
