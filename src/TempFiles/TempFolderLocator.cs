using System.IO;

namespace TempFiles
{
    internal static class TempFolderLocator
    {
        /// <summary>
        /// The folder that holds the add-in's temporary files.
        /// </summary>
        public static string GetTempFolder()
        {
            return Path.GetTempPath();
        }
    }
}
