using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
    public static class WorkbookExtensions
    {
        /// <summary>
        /// The workbook's name, as Excel shows it in the window title.
        /// </summary>
        public static string smethod_4(Excel.Workbook workbook)
        {
            return workbook.Name;
        }
    }
}
