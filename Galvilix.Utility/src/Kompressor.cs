/*
 * Compresses or decompresses a file into a new temporary file and returns that file's full path.
 * The source file is only read. The one-argument overloads use "BZIP2". Compression also accepts
 * "ZIP", which writes a single entry named by the given path, while decompression accepts only
 * "BZIP2". Type names are matched case-sensitively, so "zip" is rejected. An unknown type or any
 * codec failure is logged with its full exception text and rethrown to the caller.
 */
using System;
using System.IO;
using System.Security.Permissions;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;

namespace Galvilix.Utility
{
    /// <summary>
    /// Code-access-security demands: any caller linking to this class, and any class deriving from
    /// it, must hold full trust.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand,       Name="FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand,Name="FullTrust")]
    public class Kompressor
    {
        /// <summary>
        /// Protected so the class is never instantiated directly but can still be subclassed; every
        /// operation is static.
        /// </summary>
        protected Kompressor()
        {
        }

        public static string CompressFile(string path)
        {
            return CompressFile(path, "BZIP2");
        }

        public static string CompressFile(string path, string compressionType)
        {
            FileInfo fi  = new FileInfo(path);
            // The output goes to a path from FileUtilities.GetTempFile, and that path is what the
            // method returns.
            FileInfo fiT = new FileInfo(FileUtilities.GetTempFile()); 

            using(Stream ifs=fi.OpenRead()) 
            {
                using(Stream ofs=fiT.OpenWrite())
                {
                    try 
                    {
                        switch (compressionType)
                        {
                            case "ZIP":
                            {
                                // Level 9 is SharpZipLib's highest compression setting. The whole
                                // input is read into one buffer sized from the stream length, so
                                // memory use grows with the file size.
                                using(ZipOutputStream z=new ZipOutputStream(ofs))
                                {
                                    z.SetLevel(9);
                                    byte []buf=new byte[ifs.Length];
                                    ifs.Read(buf, 0, buf.Length);
                                    // The entry name is the path exactly as passed in, so it may
                                    // carry directory parts.
                                    ZipEntry e=new ZipEntry(path);
                                    z.PutNextEntry(e);
                                    z.Write(buf, 0, buf.Length);
                                    z.Finish();
                                    z.Close();
                                }
                            }
                            break;

                            case "BZIP2":
                            {
                                // Passing true makes the library owner of both streams, so it
                                // closes them when done; the later Close calls and using blocks
                                // then act on already closed streams.
                                BZip2.Compress(ifs, ofs, true, 2048);//setting block size the same as sys page size
                            }
                            break;

                            default:
                                // Thrown inside the try, so it passes through the catch below and
                                // is logged before it reaches the caller.
                                throw (new ApplicationException("unknown compression type"));
                        }
                    }
                    catch (Exception ex)

                    {
                        DBG.ERROR("Compression Failed: " + ex.ToString());
                        // A bare throw rethrows the exception with its original stack trace
                        // intact.
                        throw;
                    }
                    finally
                    {
                        // Closes the output even when the codec throws, so the temporary file's
                        // handle is released on every path.
                        ofs.Close();
                    } 
                }
                    
                ifs.Close();
            }
            
            return (fiT.FullName);
        }

        public static string DecompressFile(string path)
        {
            return DecompressFile(path, "BZIP2");
        }

        /// <summary>
        /// Only BZIP2 is handled here, so a file compressed with "ZIP" above cannot be restored
        /// through this method.
        /// </summary>
        public static string DecompressFile(string path, string compressionType)
        {
            FileInfo fi  = new FileInfo(path);
            FileInfo fiT = new FileInfo(FileUtilities.GetTempFile()); 

            using(Stream ifs=fi.OpenRead()) 
            {
                using(Stream ofs=fiT.OpenWrite())
                {
                    try 
                    {
                        switch (compressionType)
                        {
                            case "BZIP2":
                            {
                                BZip2.Decompress(ifs, ofs, true);
                            }
                            break;

                            default:
                                throw (new ApplicationException("unknown compression type"));
                        }
                    }
                    catch (Exception ex)

                    {
                        DBG.ERROR("Decompression Failed: " + ex.ToString());
                        throw;
                    }
                    finally
                    {
                        ofs.Close();
                    } 
                }
                    
                ifs.Close();
            }
            
            return (fiT.FullName);
        }

    }
}
