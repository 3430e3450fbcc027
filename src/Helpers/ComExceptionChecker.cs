using System;
using System.Runtime.InteropServices;

namespace Helpers
{
    internal static class ComExceptionChecker
    {
        private const int RPC_E_CALL_REJECTED = unchecked((int)0x80010001);
        private const int RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);
        private const int VBA_E_IGNORE = unchecked((int)0x800AC472);

        /// <summary>
        /// True when Excel refused the call because it is busy, so the call can be dropped.
        /// </summary>
        public static bool IsExcelBusy(Exception ex)
        {
            COMException comException = ex as COMException;
            return comException != null && (comException.ErrorCode == RPC_E_CALL_REJECTED || comException.ErrorCode == RPC_E_SERVERCALL_RETRYLATER || comException.ErrorCode == VBA_E_IGNORE);
        }

        /// <summary>
        /// True when Excel could not resolve what it was asked for, such as a bad reference.
        /// </summary>
        public static bool IsUnresolvedReference(Exception ex)
        {
            return ex is COMException;
        }
    }
}
