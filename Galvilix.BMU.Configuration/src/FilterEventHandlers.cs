using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Handlers of the download filter controls: each control tells its dialog which tags, ratings,
	/// counts, sizes or types the user has picked.
	/// </summary>
	public delegate void UpdateSelectedTagsHandler(object sender, TagListEventArgs e);
	public delegate void UpdateTagsCheckboxHandler(object sender, TagListEventArgs e);
	public delegate void UpdateSelectedRatingHandler(object sender, RatingListEventArgs e);
	public delegate void UpdateRatingCheckboxHandler(object sender, RatingListEventArgs e);
	public delegate void UpdateSelectedRatingsHandler(object sender, RatingListEventArgs e);
	public delegate void UpdateRatingsCheckboxHandler(object sender, RatingListEventArgs e);
	public delegate void UpdateSelectedDayCountHandler(object sender, DayCountEventArgs e);
	public delegate void UpdateSelectedPhotoCountHandler(object sender, PhotoCountEventArgs e);
	public delegate void UpdateSelectedSizeHandler(object sender, SizeListEventArgs e);
	public delegate void UpdateSelectedFileType(object sender, EventArgs e);
	public delegate void UpdateSelectedVideoType(object sender, EventArgs e);
	public delegate void UpdateSelectedLogicHandler(object sender, EventArgs e);
	public delegate void UpdateSelectedVideoTagsHandler(object sender, VideoTagListEventArgs e);
	public delegate void UpdateVideoTagsCheckboxHandler(object sender, VideoTagListEventArgs e);
	public delegate void UpdateSelectedVideoRatingHandler(object sender, VideoRatingListEventArgs e);
	public delegate void UpdateVideoRatingCheckboxHandler(object sender, VideoRatingListEventArgs e);
	public delegate void UpdateSelectedVideoDayCountHandler(object sender, VideoDayCountEventArgs e);
	public delegate void UpdateSelectedVideoCountHandler(object sender, VideoCountEventArgs e);
	public delegate void UpdateSelectedVideoSizeHandler(object sender, VideoSizeEventArgs e);

	/// <summary>
	/// The star ratings picked in a rating filter control.
	/// </summary>
	public class RatingListEventArgs : EventArgs
	{
		public ArrayList rating = new ArrayList();
	}
}
