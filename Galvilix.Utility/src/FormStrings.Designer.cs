namespace Galvilix.Utility
{
	/// <summary>
	/// Typed access to the Galvilix.Utility.FormStrings resources, as the resource designer makes it.
	/// </summary>
	internal class FormStrings
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Galvilix.Utility.FormStrings", typeof(FormStrings).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Drawing.Bitmap gartelix_send_plane48x32
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("gartelix_send_plane48x32"); }
		}

		internal static global::System.Drawing.Bitmap ServerOK_Image
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ServerOK_Image"); }
		}
	}
}
