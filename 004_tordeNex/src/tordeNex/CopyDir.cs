using System.IO;

namespace tordeNex
{
    public static class CopyDir
    {
        /// <summary>
        /// Copies a folder with its files and subfolders, creating the destination.
        /// </summary>
        public static void Copy(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(destinationDir, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(sourceDir))
                Copy(dir, Path.Combine(destinationDir, Path.GetFileName(dir)));
        }
    }
}
