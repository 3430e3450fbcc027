/*
 * Appends one line per logged exception to errors.log in a folder: the local time, the kind and
 * the exception's text. Any failure is swallowed, so logging cannot throw into the caller.
 */
using System;
using System.IO;

namespace JalbeVex.Common.Services
{
    /// <summary>
    /// Appends errors to errors.log in the given folder, beside the settings. Logging never throws.
    /// </summary>
    public sealed class FileLogger : ILoggerService
    {
        private readonly string logPath;

        public FileLogger(string folder)
        {
            logPath = Path.Combine(folder, "errors.log");
        }

        public void LogError(Exception exception)
        {
            Write("ERROR", exception);
        }

        public void LogErrorSilent(Exception exception)
        {
            Write("SILENT", exception);
        }

        private void Write(string kind, Exception exception)
        {
            try
            {
                // The folder is created on every write, so a folder deleted after start-up is made
                // again.
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                // Appends from several threads through the same instance happen one at a time.
                lock (this)
                    File.AppendAllText(logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, kind, exception, Environment.NewLine));
            }
            catch (Exception)
            {
            }
        }
    }
}
