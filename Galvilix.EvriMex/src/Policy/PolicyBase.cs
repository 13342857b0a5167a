/*
 * Maps a file extension to a broad application category for the backup policy. The mapping lives
 * in one switch, and anything it does not list falls back to UNKNOWN.
 */
using System;
using TUtil = Galvilix.Utility;

namespace Galvilix.EvriMex.Policy
{ 
	public abstract class PolicyBase : IPolicyBase, IDisposable
	{
		public enum FileAppType
		{
			UNKNOWN,
			WORD_PROCESSING,
			FINANCIAL,
			PHOTO,
			MUSIC,
			VIDEO,
			OUTLOOK,
			OUTLOKK_EXPRESS,
			RSS
		}

		public PolicyBase()
		{
		}

		/// <summary>
		/// The method is not virtual and takes no input, so every policy built on this class
		/// reports that it has a policy.
		/// </summary>
		public bool HasPolicy()
		{
			return true;
		}

		public FileAppType GetFileType(string extension)
		{
			FileAppType type  = FileAppType.UNKNOWN;
			// The cases hold lowercase names without a leading dot, so "JPG" gives PHOTO but
			// ".jpg" gives UNKNOWN. A null extension throws before any case is checked.
			switch(extension.ToLower())
			{
					//Outlook file
				case ("pst"):
					type = FileAppType.OUTLOOK;
					break;

					//Word Processing file
				case ("doc"):
				case ("dot"):
				case ("xls"):
				case ("xlt"):
				case ("ppt"):
				case ("wps"):
				case ("xlr"):
				case ("wks"):
					type = FileAppType.WORD_PROCESSING;
					break;

					//Financial file
				case ("qdf"):
				case ("qel"):
				case ("qph"):
				case ("qsd"):
				case ("mny"):
				case ("tax"):
				case ("qbw"):
					type = FileAppType.FINANCIAL;
					break;

					//Picture file
				case ("jpg"):
				case ("jpeg"):
				case ("gif"):
				case ("png"):
				case ("raw"):
				case ("tif"):
				case ("tiff"):
					type = FileAppType.PHOTO;
					break;

					//Music file
				case ("mp3"):
				case ("mp4"):
				case ("m4a"):
				case ("m4p"):
				case ("wav"):
					type = FileAppType.MUSIC;
					break;

					//Video file
				case ("wmv"):
				case ("mov"):
				case ("mpg"):
				case ("mpeg"):
					type = FileAppType.VIDEO;
					break;
				// Any extension not listed above keeps the initial UNKNOWN.
				default:
					break;
			}
			return type;
		}
		
		#region IDisposable Members

		public void Dispose()
		{
		}
		protected virtual void Dispose(bool disposing) { }


		#endregion

		


	}
}
