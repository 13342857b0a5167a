/*
 * Holds a logic type string, empty by default, and a flag for whether that logic is enabled.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoLogic.
	/// </summary>
	public class SelectedPhotoLogic
	{
		public string LogicType
		{
			get { return mLogicType; }
			set { mLogicType = value; }
		}

		public bool LogicEnabled
		{
			get { return mLogicEnabled; }
			set { mLogicEnabled = value; }
		}

		private string		mLogicType = string.Empty;
		private bool		mLogicEnabled;
	}
}
