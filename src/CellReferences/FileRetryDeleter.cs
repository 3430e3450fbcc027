using System.IO;
using System.Threading;

namespace CellReferences
{
    internal static class FileRetryDeleter
    {
        /// <summary>
        /// Deletes the file, trying again after delayMilliseconds while it is locked; the last
        /// failure is thrown.
        /// </summary>
        public static void DeleteWithRetries(string path, int tries, int delayMilliseconds)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.Delete(path);
                    return;
                }
                catch (IOException) when (attempt < tries)
                {
                    Thread.Sleep(delayMilliseconds);
                }
            }
        }
    }
}
