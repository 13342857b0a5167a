/*
 * Maps two radio button pairs to setting strings: "screen" and "small" select the reduced sizes,
 * and an empty string stands for the default full-size choice.
 */
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public partial class ResizeMultimedia : UserControl
    {
		public ResizeMultimedia()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Any other value leaves the buttons as they are rather than selecting full resolution.
		/// </summary>
		public void SetSelectedPhotoSize(string photoSize)
		{
			switch (photoSize)
			{
				case "screen":
					mScreenViewing.Checked = true;
					break;
			}
		}

		public void SetSelectedVideoSize(string videoSize)
		{
			switch (videoSize)
			{
				case "small":
					mSmallVideo.Checked = true;
					break;
			}
		}

		public string GetSelectedPhotoSize()
		{
			string photoSize = string.Empty;
			if (mScreenViewing.Checked) photoSize = "screen";
			return photoSize;
		}

		public string GetSelectedVideoSize()
		{
			string videoSize = string.Empty;
			if (mSmallVideo.Checked) videoSize = "small";
			return videoSize;
		}
	}
}
