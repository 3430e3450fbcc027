/*
 * Gets a chart's workbook by casting its Parent, and builds a numeric chart key from the hash of
 * the chart's name alone. Each call records the text "[workbook]chart" under that key in a static
 * map.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;

namespace App.Extensions
{
    static class ChartExtensions
    {
        private static string currentName = "";

        private static Dictionary<string, long> keysByName = new Dictionary<string, long>();

        private static Dictionary<long, string> namesByKey = new Dictionary<long, string>();

        public static string GetChartWorkbookName(this Excel.Chart chart)
        {
            return chart.GetChartWorkbook().Name;
        }

        public static Excel.Workbook GetChartWorkbook(this Excel.Chart chart)
        {
            // The cast throws InvalidCastException when Parent is not a Workbook.
            return (Excel.Workbook)chart.Parent;
        }

        public static long GetChartKey(this Excel.Chart chart)
        {
            // The key depends only on the name, so "Chart1" in Book1 and in Book2 share one key,
            // and the map holds the label of whichever chart was keyed last.
            int hashCode = chart.Name.GetHashCode();
            string value = string.Format("[{0}]{1}", chart.GetChartWorkbookName(), chart.Name);
            // Existing entries are overwritten and new ones added, so the last call for a key
            // decides its stored label.
            if (namesByKey.ContainsKey(hashCode))
            {
                namesByKey[hashCode] = value;
            }
            else
            {
                namesByKey.Add(hashCode, value);
            }
            return hashCode;
        }
    }
}
