/*
 * Splits ranges into one list per Worksheet, keeping the input order within each list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
    public static class RangeHelper
    {
        public static Dictionary<Worksheet, List<Microsoft.Office.Interop.Excel.Range>> GroupByWorksheet(IEnumerable<Microsoft.Office.Interop.Excel.Range> ranges)
        {
            var result = new Dictionary<Worksheet, List<Microsoft.Office.Interop.Excel.Range>>();
            foreach (var group in ranges.GroupBy(range => range.Worksheet))
            {
                var item = new List<Microsoft.Office.Interop.Excel.Range>();
                // GroupBy gives each worksheet key once, so Add never meets a duplicate key.
                result.Add(group.Key, item);
                foreach (var range in group)
                    item.Add(range);
            }
            return result;
        }
    }
}
