using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
    public static class RangeExtensions
    {
        /// <summary>
        /// The cells as copied text: a tab between cells, a line break between rows. Each cell
        /// gives its shown text, or its formula where it has one and formulas is set.
        /// </summary>
        public static string smethod_18(Excel.Range range, bool shownText, bool formulas)
        {
            object[,] values = range.Value as object[,];
            if (values == null)
                return CellText(range, shownText, formulas);
            StringBuilder text = new StringBuilder();
            for (int row = 1; row <= values.GetLength(0); row++)
            {
                if (row > 1) text.AppendLine();
                text.Append(string.Join("\t", Enumerable.Range(1, values.GetLength(1)).Select(column => CellText((Excel.Range)range[row, column], shownText, formulas))));
            }
            return text.ToString();
        }

        private static string CellText(Excel.Range cell, bool shownText, bool formulas)
        {
            string formula = (string)cell.Formula;
            if (formulas && formula.StartsWith("="))
                return formula;
            return shownText ? (string)cell.Text : System.Convert.ToString(cell.Value);
        }
    
        public static string GetWorksheetName(this Excel.Range range)
        {
            return range.Worksheet.Name;
        }

        /// <summary>
        /// True when a defined name of the range's workbook refers to exactly this range; name is
        /// that name.
        /// </summary>
        public static bool IsNamedRange(this Excel.Range range, out string name)
        {
            string address = range.Address[true, true, Excel.XlReferenceStyle.xlA1, true];
            foreach (Excel.Name definedName in range.Worksheet.GetParentWorkbook().Names)
            {
                try
                {
                    Excel.Range target = range.Application.Range[((string)definedName.RefersTo).TrimStart('=')];
                    if (string.Equals(target.Address[true, true, Excel.XlReferenceStyle.xlA1, true], address, StringComparison.OrdinalIgnoreCase))
                    {
                        name = definedName.Name;
                        return true;
                    }
                }
                catch (COMException)
                {
                }
            }
            name = null;
            return false;
        }

        /// <summary>
        /// True for cells that all hold one data table formula, =TABLE(...), so that the formula
        /// of the first cell stands for all of them.
        /// </summary>
        public static bool IsSingleCellTableFormula(this Excel.Range range)
        {
            object[,] formulas = range.FormulaLocal as object[,];
            if (formulas == null)
                return false;
            string first = formulas.Cast<object>().First() as string;
            return first != null && first.StartsWith("=TABLE(", StringComparison.OrdinalIgnoreCase) && formulas.Cast<object>().All(f => first.Equals(f));
        }

        public static string GetAddress(this Excel.Range range, bool rowAbsolute, bool columnAbsolute)
        {
            return range.Address[rowAbsolute, columnAbsolute];
        }
    }
}
