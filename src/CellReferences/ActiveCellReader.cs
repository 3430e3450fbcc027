using HostSupport;
using Excel = Microsoft.Office.Interop.Excel;

namespace CellReferences
{
    internal static class ActiveCellReader
    {
        /// <summary>
        /// The active cell's formula (or constant) and its row and column; throws when there is no
        /// active cell.
        /// </summary>
        public static bool ReadActiveCell(out string formula, out int row, out int column)
        {
            Excel.Range cell = ServiceRegistry.GetAppServices().App.ActiveCell;
            formula = (string)cell.Formula;
            row = cell.Row;
            column = cell.Column;
            return true;
        }
    }
}
