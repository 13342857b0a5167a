/*
 * Hard-disk backup provider that reuses the file-copy provider, switches off its temp-file flag,
 * and serves its normal and gray icons from resources embedded in this assembly.
 */
using System.IO;
using System.Windows.Forms;

using Galvilix.BMU.Providers;

namespace Galvilix.BMU.Providers
{
    public class HardDiskBackupProvider2 : FileCopyBackupProvider2
    {
        public HardDiskBackupProvider2()
        {
            this.bMakeATempFile = false;
        }

        public override System.IO.Stream GetImageStream()
        {
            System.Reflection.Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // Returns null if no embedded resource has this exact name; the caller owns and must
            // dispose the stream.
            System.IO.Stream result = thisExe.GetManifestResourceStream("Galvilix.BMU.Providers.harddisk.bmp");
            return result;
        }

        public override System.IO.Stream GetGrayImageStream()
        {
            System.Reflection.Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // The gray icon is a PNG resource, unlike the BMP above.
            System.IO.Stream result = thisExe.GetManifestResourceStream("Galvilix.BMU.Providers.harddisk_gray.png");
            return result;
        }
    }

}
