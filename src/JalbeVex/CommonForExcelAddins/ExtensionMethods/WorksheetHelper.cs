using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
    public static class WorksheetHelper
    {
        /// <summary>
        /// The range at the address on the sheet, or null when the address does not resolve.
        /// </summary>
        public static Excel.Range GetSheetRange(this Excel.Worksheet worksheet, string address)
        {
            try
            {
                return worksheet.Range[address];
            }
            catch (COMException)
            {
                return null;
            }
        }

        public static Excel.Workbook GetParentWorkbook(this Excel.Worksheet worksheet)
        {
            return (Excel.Workbook)worksheet.Parent;
        }
    }
}
