/*
 * Defines a modal dialog contract that takes a filename and exposes, through result, one of four
 * overwrite choices.
 */
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	public interface IOverwriteFileDlg
	{
		OverwriteFileDlgResult result { get; }
		void SetDlgFilename(string filename);
		DialogResult ShowDialog();
		void Activate();
		void Close();
	}

	public enum OverwriteFileDlgResult
	{
		OverwriteFileDlgCancel,
		OverwriteFileDlgYesToAll,
		OverwriteFileDlgYes,
		OverwriteFileDlgNo,
	}
}
