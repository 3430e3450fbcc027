using System.Linq;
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
    }
}
