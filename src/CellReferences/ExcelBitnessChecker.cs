using System;
using JalbeVex.Common.Services.Enums;

namespace CellReferences
{
    internal sealed class ExcelBitnessChecker
    {
        public ExcelBitnessChecker(ExcelVersions excelVersion)
        {
        }

        /// <summary>
        /// The add-in runs inside Excel's process, so Excel has the process's bitness.
        /// </summary>
        public bool ExcelIs32bit => IntPtr.Size == 4;
    }
}
