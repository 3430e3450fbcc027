using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
    public static class WorkbookExtensions
    {
        /// <summary>
        /// The workbook's full name; throws when the workbook can no longer be reached.
        /// </summary>
        public static string smethod_0(Excel.Workbook workbook)
        {
            return workbook.FullName;
        }

        /// <summary>
        /// The workbook's name, as Excel shows it in the window title.
        /// </summary>
        public static string smethod_4(Excel.Workbook workbook)
        {
            return workbook.Name;
        }

        /// <summary>
        /// The handle of the workbook's first window; 0 while it has none yet.
        /// </summary>
        public static int smethod_9(Excel.Workbook workbook)
        {
            Excel.Window window = smethod_10(workbook).FirstOrDefault();
            return window == null ? 0 : window.Hwnd;
        }

        public static IEnumerable<Excel.Window> smethod_10(Excel.Workbook workbook)
        {
            return workbook.Windows.Cast<Excel.Window>();
        }
    }
}
