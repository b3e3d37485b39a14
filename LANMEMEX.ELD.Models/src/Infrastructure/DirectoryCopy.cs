using System.IO;

namespace LANMEMEX.ELD.Infrastructure
{
    public static class DirectoryCopy
    {
        /// <summary>
        /// Copies a folder with all its files and sub-folders, creating the destination and
        /// overwriting files already there.
        /// </summary>
        public static void Copy(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                Copy(dir, Path.Combine(destDir, Path.GetFileName(dir)));
            }
        }
    }
}
