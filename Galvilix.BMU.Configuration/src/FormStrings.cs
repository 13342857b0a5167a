using System.Drawing;
using System.Resources;

namespace Galvilix.BMU
{
	/// <summary>
	/// The images of the Galvilix.BMU.FormStrings resources, by name, as the forms and pages of this
	/// assembly read them (as Galvilix.BMU.FormStrings or Galvilix.BMU.Configuration.FormStrings).
	/// </summary>
	public class FormStrings
	{
		private static ResourceManager resourceMan;

		protected FormStrings()
		{
		}

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("Galvilix.BMU.FormStrings", typeof(FormStrings).Assembly);
				}
				return resourceMan;
			}
		}

		private static Bitmap GetImage(string name)
		{
			return (Bitmap)ResourceManager.GetObject(name);
		}

		internal static Bitmap gartelix_share_logo { get { return GetImage("gartelix_share_logo"); } }
		internal static Bitmap gartelix_share { get { return GetImage("gartelix_share"); } }
		internal static Bitmap Subscribe1 { get { return GetImage("Subscribe1"); } }
		internal static Bitmap Publish1 { get { return GetImage("Publish1"); } }
		internal static Bitmap Publish2 { get { return GetImage("Publish2"); } }
		internal static Bitmap Publish3 { get { return GetImage("Publish3"); } }
		internal static Bitmap splash1 { get { return GetImage("splash1"); } }
		internal static Bitmap Entice_AutoShare_Image { get { return GetImage("Entice_AutoShare_Image"); } }
		internal static Bitmap webmail_icon { get { return GetImage("webmail_icon"); } }
		internal static Bitmap harddisk_Image { get { return GetImage("harddisk_Image"); } }
		internal static Bitmap arrowicon_right_Image { get { return GetImage("arrowicon_right_Image"); } }
		internal static Bitmap computersico_Image { get { return GetImage("computersico_Image"); } }
		internal static Bitmap anyone_anymember_DEFAULT { get { return GetImage("anyone_anymember_DEFAULT"); } }
	}
}

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// The same images under this namespace's name.
	/// </summary>
	internal class FormStrings : Galvilix.BMU.FormStrings
	{
	}
}
