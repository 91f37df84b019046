using System.IO;
using System.IO.Compression;

namespace QAUpdateEx
{
    internal static class UnZipper
    {
        /******************************************************************************
        Function Name:

            UnZipTo

        Description:

            Extract every entry of a zip file into a folder, replacing the files
            that are already there (a broken zip throws)

        Parameters:

            _szZipFile : zip file
            _szFolder  : destination folder

        ******************************************************************************/
        public static void UnZipTo(string _szZipFile, string _szFolder)
        {
            using (ZipArchive oZip = ZipFile.OpenRead(_szZipFile))
            {
                foreach (ZipArchiveEntry oEntry in oZip.Entries)
                {
                    string szPath = Path.Combine(_szFolder, oEntry.FullName);
                    if (oEntry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(szPath);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(szPath));
                    oEntry.ExtractToFile(szPath, true);
                }
            }
        }
    }
}
