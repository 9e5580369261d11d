// Stand-in for Unity's SharpZipLib package helper (Unity.SharpZipLib.Utils.ZipUtility): the zip is made
// by .NET's System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace Unity.SharpZipLib.Utils
{
    public static class ZipUtility
    {
        /// <summary>Zips the folder's files (paths inside the archive relative to the folder), replacing
        /// any file at outputPathName. Password protection is not offered: the game passes null.</summary>
        public static void CompressFolderToZip(string outputPathName, string password, string folderName)
        {
            if (File.Exists(outputPathName)) File.Delete(outputPathName);
            ZipFile.CreateFromDirectory(folderName, outputPathName, CompressionLevel.Optimal, false);
        }
    }
}
