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
	}
}
