using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// Icon lists of the rule lists.
	/// </summary>
	public class IconImageHelper
	{
		public static readonly IconImageHelper Instance = new IconImageHelper();

		private IconImageHelper()
		{
		}

		/// <summary>
		/// The icons of a quick pick list: 0 a pick made of rules, 1 a pick of a plain folder.
		/// </summary>
		public ImageList ImageIconRule()
		{
			ImageList list = new ImageList();
			list.Images.Add(DriveImageHelper.Instance.GetDevice16x16Image(MDriveType.Default));
			list.Images.Add(DriveImageHelper.Instance.GetDevice16x16Image(MDriveType.HardDisk));
			return list;
		}

		/// <summary>
		/// The icon of a default rule in ImageIconRule's list: the pick made of rules.
		/// </summary>
		public int GetRuleIndex(string ruleId)
		{
			return 0;
		}

		/// <summary>
		/// True for a path on a drive shown as a hard disk (not removable, iPod or network).
		/// </summary>
		public bool IsLocalDrive(string path)
		{
			return DriveImageHelper.Instance.GetDriveType(path) == MDriveType.HardDisk;
		}

		/// <summary>
		/// The icons of a job list: 0 the default device, 1 a drive.
		/// </summary>
		public ImageList ImageIconProvider()
		{
			return ImageIconRule();
		}

		/// <summary>
		/// The icon of a job in ImageIconProvider's list: a job's name does not tell its device, so a drive.
		/// </summary>
		public int GetProviderIndex(string jobName)
		{
			return 1;
		}
	}
}
