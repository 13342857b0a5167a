using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace Galvilix.Utility
{
	/// <summary>
	/// The tags a photo carries: the title, comments and keywords (";"-separated) of its IPTC block,
	/// as TagEmbedder writes them, else of its EXIF block as Windows writes them; the author,
	/// subject and star rating of its EXIF block.
	/// </summary>
	public class ImageTaggingInfo
	{
		private const int PropertyTagRating = 0x4746;
		private const int PropertyTagXPTitle = 0x9C9B;
		private const int PropertyTagXPComment = 0x9C9C;
		private const int PropertyTagXPAuthor = 0x9C9D;
		private const int PropertyTagXPKeywords = 0x9C9E;
		private const int PropertyTagXPSubject = 0x9C9F;

		public string Title;
		public string Comments;
		public string Author;
		public string Keywords;
		public string Subject;
		public int Rating;

		public ImageTaggingInfo(string path)
		{
			using (Image image = Image.FromFile(path))
			{
				foreach (PropertyItem item in image.PropertyItems)
				{
					switch (item.Id)
					{
						case PropertyTagXPTitle: Title = XPString(item); break;
						case PropertyTagXPComment: Comments = XPString(item); break;
						case PropertyTagXPAuthor: Author = XPString(item); break;
						case PropertyTagXPKeywords: Keywords = XPString(item); break;
						case PropertyTagXPSubject: Subject = XPString(item); break;
						case PropertyTagRating: Rating = BitConverter.ToUInt16(item.Value, 0); break;
					}
				}
			}
			Title = FirstOf(TagEmbedder.ReadTitleJPEG(path), Title);
			Comments = FirstOf(TagEmbedder.ReadCommentJPEG(path), Comments);
			Keywords = FirstOf(TagEmbedder.ReadKeywordsJPEG(path), Keywords);
		}

		private static string FirstOf(string iptc, string exif)
		{
			return String.IsNullOrEmpty(iptc) ? exif : iptc;
		}

		public bool HasTagInformation
		{
			get
			{
				return !String.IsNullOrEmpty(Title) || !String.IsNullOrEmpty(Comments) || !String.IsNullOrEmpty(Author)
					|| !String.IsNullOrEmpty(Keywords) || !String.IsNullOrEmpty(Subject) || Rating > 0;
			}
		}

		/// <summary>
		/// The XP tags hold UTF-16 text ending in a null character.
		/// </summary>
		private static string XPString(PropertyItem item)
		{
			return Encoding.Unicode.GetString(item.Value).TrimEnd('\0');
		}
	}
}
