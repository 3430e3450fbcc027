using System;

namespace JalbeVex.Common.Services
{
    public interface ILoggerService
    {
        void LogError(Exception exception);

        /// <summary>
        /// Logs without showing anything to the user.
        /// </summary>
        void LogErrorSilent(Exception exception);
    }
}
