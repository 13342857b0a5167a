/*
 * Reads and writes JPEG metadata through the native WriteKeyword and ReadTag exports of WicIO.dll,
 * addressing IPTC and XMP fields by metadata query paths. Each reader fills a StringBuilder with
 * 300 characters reserved and returns its text, or an empty string if the call throws. Each writer
 * has the native code write a tagged copy to a temp file from Path.GetTempFileName and treats the
 * write as failed when that file is still zero bytes. It copies the temp file over the original
 * only on success and deletes it either way. WriteRatingJPEG chains two writes through two temp
 * files, so the second tag is added to the output of the first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Galvilix.Utility
{
    public class TagEmbedder
    {

		/// <summary>
		/// Uses the Cdecl convention, with paths and filter marshalled as wide strings and info and
		/// fileType as ANSI strings, so the tag text passes through the system code page.
		/// </summary>
		[DllImport("WicIO.dll", EntryPoint = "WriteKeyword", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool WriteKeyword([MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
                                               [MarshalAs(UnmanagedType.LPWStr)] string outFilePath,
                                               [MarshalAs(UnmanagedType.LPWStr)] string filter,
                                               [MarshalAs(UnmanagedType.LPStr)] string info,
                                               [MarshalAs(UnmanagedType.LPStr)] string fileType,
                                               bool overWrite);

		/// <summary>
		/// The tag value is written into buf, which is passed by reference as an ANSI string, so
		/// the caller must size it first.
		/// </summary>
		[DllImport("WicIO.dll", EntryPoint = "ReadTag", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool ReadTag([MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
                                          [MarshalAs(UnmanagedType.LPWStr)] string filter,
                                          [MarshalAs(UnmanagedType.LPStr)] ref StringBuilder buf);


        public static string ReadKeywordsJPEG(string fileToRead)
        {
            string foundValue = string.Empty;
            StringBuilder sb = new StringBuilder();
            // Reserves room before the native call, and since the bool from ReadTag is not
            // checked, a tag that cannot be read yields whatever buf holds, normally empty.
            sb.EnsureCapacity(300);
            try
            {
                ReadTag(fileToRead, "/app13/irb/8bimiptc/iptc/keywords", ref sb);
                foundValue = sb.ToString();
            }
            catch
            {
            }

            return foundValue;
        }

        /// <summary>
        /// Writes the IPTC keywords field with overWrite false, while the other writers pass true.
        /// </summary>
        public static bool WriteKeywordJPEG(string fileToTag, string tag)
        {
            bool wroteKeyword = false;
            // Since we only want to write one tag at a time, we need to define a temp file. Also, 
            // WIC will only write to a stream if it hasn't been defined, so we need to redefine it for every tag we want to write!
            string tempFile = Path.GetTempFileName();
            try
            {
                wroteKeyword = WriteKeyword(fileToTag, tempFile, "/app13/irb/8bimiptc/iptc/keywords", tag, "jpg", false);
                // Path.GetTempFileName has already created the file with zero bytes, so a reported
                // success that leaves it empty counts as failure.
                if (wroteKeyword)
                {
                    FileInfo fi = new FileInfo(tempFile);
                    if (fi.Length <= 0) wroteKeyword = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a missing WicIO.dll, are logged with the file, the tag and
                // the exception text, and the method returns false.
                DBG.ERROR(string.Format("WriteKeywordJPEG - {0} {1} {2}",fileToTag,tag,e.ToString()));
            }

            // The original is overwritten only after a confirmed write, so a failed call leaves it
            // untouched, and the temp file is removed in both cases.
            if (File.Exists(tempFile))
            {
                if (wroteKeyword)
                    File.Copy(tempFile, fileToTag,true);

                File.Delete(tempFile);
            }

            return wroteKeyword;
        }

        /// <summary>
        /// Writes both the MicrosoftPhoto and xmp rating fields from a numeric string parsed with
        /// the current culture.
        /// </summary>
        public static bool WriteRatingJPEG(string fileToTag, string rating)
        {
            bool wroteRating = false;
            string tempFile1 = Path.GetTempFileName();
            string tempFile2 = Path.GetTempFileName();

            // Turn a 1-5 into LHS rating scale that MicrosoftPhoto:Rating calls for. we need to ensure that
            // our output file is the input file for the next WriteKeyword call, else you'll lose one tag
            // when you write two tags in a row to the same image (eg. MicrosoftPhoto:Rating and xmp:Rating).
            string msRating = "1";
            // Math.Round rounds to even by default, so "3.6" gives 4 and "2.5" gives 2. Text that
            // is not numeric throws FormatException here, outside the try block.
            int sRating = (int)Math.Round(Convert.ToDouble(rating));

            // Ratings below 1, such as "0" or "0.4", write nothing and report success.
            if (sRating < 1) return true;

            // Maps the 1 to 5 scale to MicrosoftPhoto:Rating values, where 5 becomes 99, 4 becomes
            // 75, 3 becomes 50, 2 becomes 25 and 1 stays 1. A value above 5, such as 7, matches no
            // case and keeps "1", while xmp:Rating still gets the rounded 7.
            switch (sRating)
            {
                case 5:
                    msRating = "99";
                    break;
                case 4:
                    msRating = "75";
                    break;
                case 3:
                    msRating = "50";
                    break;
                case 2:
                    msRating = "25";
                    break;
                case 1:
                    msRating = "1";
                    break;
            }
            try
            {
                // The first write goes from the original to tempFile1.
                wroteRating = WriteKeyword(fileToTag, tempFile1, "/xmp/MicrosoftPhoto:Rating", msRating, "jpg", true);
                if (wroteRating == true)
                {
                    wroteRating = WriteKeyword(tempFile1, tempFile2, "/xmp/xmp:Rating", sRating.ToString(), "jpg", true);
                    if (wroteRating)
                    {
                        FileInfo fi = new FileInfo(tempFile2);
                        // Only tempFile2 is length-checked, since it is the file copied back.
                        if (fi.Length <= 0 ) wroteRating = false;
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(string.Format("WriteRatingJPEG - {0} {1} {2}",fileToTag,rating,e.ToString()));
            }

            // Only tempFile2, which holds both tags, is copied back, and tempFile1 is an
            // intermediate that is only deleted.
            if (File.Exists(tempFile2))
            {
                if (wroteRating)
                {
                    File.Copy(tempFile2, fileToTag,true);
                }
                File.Delete(tempFile2);
            }

            if (File.Exists(tempFile1))
            {
                File.Delete(tempFile1);
            }

            return wroteRating;
        }

        /// <summary>
        /// Writes the XMP dc:description field, and unlike the keyword and rating writers,
        /// exceptions here are swallowed without logging and give false.
        /// </summary>
        public static bool WriteSubjectJPEG(string fileToTag, string subject)
        {
            bool wroteSubject = false;
            string tempFile = Path.GetTempFileName();

            try
            {
                wroteSubject = WriteKeyword(fileToTag, tempFile, "/xmp/dc:description", subject, "jpg", true);
                if (wroteSubject)
                {
                    FileInfo fi = new FileInfo(tempFile);
                    if (fi.Length <= 0) wroteSubject = false;
                }
            }
            catch
            {
            }

            if (File.Exists(tempFile))
            {
                if (wroteSubject)
                {
                    File.Copy(tempFile, fileToTag,true);
                }
                File.Delete(tempFile);
            }

            return wroteSubject;
        }

        /// <summary>
        /// Writes the XMP tiff:artist field with the same temp-file steps as WriteSubjectJPEG.
        /// </summary>
        public static bool WriteAuthorJPEG(string fileToTag, string author)
        {
            bool wroteAuthor = false;
            string tempFile =  Path.GetTempFileName();

            try
            {
                wroteAuthor = WriteKeyword(fileToTag, tempFile, "/xmp/tiff:artist", author, "jpg", true);
                if (wroteAuthor)
                {
                    FileInfo fi = new FileInfo(tempFile);
                    if (fi.Length <= 0) wroteAuthor = false;
                }
            }
            catch
            {
            }
            if (File.Exists(tempFile))
            {
                if (wroteAuthor)
                {
                    File.Copy(tempFile, fileToTag,true);
                }
                File.Delete(tempFile);
            }

            return wroteAuthor;
        }

        /// <summary>
        /// Capacity is reserved here, as in the keyword reader.
        /// </summary>
        public static string ReadTitleJPEG(string fileToRead)
        {
            string foundValue = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(300);
            try
            {
                // Reads the IPTC object name field, the one WriteTitleJPEG writes.
                ReadTag(fileToRead, "/app13/irb/8bimiptc/iptc/object name", ref sb);
                foundValue = sb.ToString();
            }
            catch
            {
            }

            return foundValue;
        }


        /// <summary>
        /// Reads the IPTC caption field that WriteCommentsJPEG writes.
        /// </summary>
        public static string ReadCommentJPEG(string fileToRead)
        {
            string foundValue = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(300);
            try
            {
                ReadTag(fileToRead, "/app13/irb/8bimiptc/iptc/caption", ref sb);
                foundValue = sb.ToString();
            }
            catch
            {
            }

            return foundValue;
        }

        /// <summary>
        /// Writes the IPTC object name field that ReadTitleJPEG reads back.
        /// </summary>
        public static bool WriteTitleJPEG(string fileToTag, string title)
        {
            bool wroteTitle = false;
            string tempFile = Path.GetTempFileName();

            try
            {
                wroteTitle = WriteKeyword(fileToTag, tempFile, "/app13/irb/8bimiptc/iptc/object name", title, "jpg", true);
                if (wroteTitle)
                {
                    FileInfo fi = new FileInfo(tempFile);
                    if (fi.Length <= 0) wroteTitle = false;
                }
            }
            catch
            {

            }
            
            if (File.Exists(tempFile))
            {
                if (wroteTitle)
                {
                    File.Copy(tempFile, fileToTag,true);
                }
                File.Delete(tempFile);
            }

            return wroteTitle;
        }

        /// <summary>
        /// Writes the IPTC caption field that ReadCommentJPEG reads back.
        /// </summary>
        public static bool WriteCommentsJPEG(string fileToTag, string comments)
        {
            bool wroteComments = false;
            string tempFile = Path.GetTempFileName();

            try
            {
                wroteComments = WriteKeyword(fileToTag, tempFile, "/app13/irb/8bimiptc/iptc/caption", comments, "jpg", true);
                if (wroteComments)
                {
                    FileInfo fi = new FileInfo(tempFile);
                    if (fi.Length <= 0) wroteComments = false;
                }
            }
            catch
            {
                
            }
            
            if (File.Exists(tempFile))
            {
                if (wroteComments)
                {
                    File.Copy(tempFile, fileToTag,true);
                }
                File.Delete(tempFile);
            }

            return wroteComments;
        }

    }
}
