using System.Threading;
using JalbeVex.Common.Services;

namespace CellReferences
{
    internal static class ColumnNames
    {
        private static long uniqueNumber;

        private static IAppServices appServices;

        public static void Init(IAppServices services)
        {
            appServices = services;
        }

        /// <summary>
        /// A process-wide counter: each call returns a number no other call returned.
        /// </summary>
        public static long GetUniqueNumber()
        {
            return Interlocked.Increment(ref uniqueNumber);
        }
    }
}
