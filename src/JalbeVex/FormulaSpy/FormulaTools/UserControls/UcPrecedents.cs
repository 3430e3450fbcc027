using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Extensions;
using HostSupport;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    /// <summary>
    /// The precedents explorer: lists what a cell's formula refers to, or the cells of its
    /// workbook whose formulas refer to the cell, each with its value; a click selects the entry in
    /// Excel.
    /// </summary>
    public sealed class UcPrecedents : UserControl
    {
        internal readonly ListView entries = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public UcPrecedents()
        {
            entries.Columns.Add("Address", 160);
            entries.Columns.Add("Value", 300);
            entries.ItemSelectionChanged += SelectInExcel;
            Controls.Add(entries);
        }

        public enum PrecedentModes
        {
            Precedents,
            Dependents
        }

        public void ShowFor(Excel.Range cell, PrecedentModes mode)
        {
            entries.Items.Clear();
            if (mode == PrecedentModes.Precedents)
            {
                // A reference that does not resolve, such as one to a closed workbook, is listed
                // without a value.
                foreach (KeyValuePair<string, Excel.Range> reference in References(cell, cell.FormulaLocal as string))
                    entries.Items.Add(new ListViewItem(new[] { reference.Key, reference.Value == null ? "" : ValueText(reference.Value) }) { Tag = reference.Value });
            }
            else
            {
                foreach (Excel.Range dependent in Dependents(cell))
                    entries.Items.Add(new ListViewItem(new[] { (dependent.Worksheet.Name == cell.Worksheet.Name ? "" : dependent.Worksheet.Name + "!") + dependent.Address[false, false], ValueText(dependent) }) { Tag = dependent });
            }
        }

        /// <summary>
        /// The references of a formula in a cell, as written, with the ranges they resolve to
        /// (null where they do not); a constant refers to nothing.
        /// </summary>
        private static List<KeyValuePair<string, Excel.Range>> References(Excel.Range cell, string formula)
        {
            if (formula == null || !formula.StartsWith("="))
                return new List<KeyValuePair<string, Excel.Range>>();
            IAppServices services = ServiceRegistry.GetAppServices();
            int readUpTo = 0;
            var graph = new GraphProcessor(services, ref formula, ref readUpTo, services.GetSheetNames(), cell, services.NamesLocalLowerCase, services.WorkbookNamesLower, false, null);
            return graph.Refs.Select(r => new KeyValuePair<string, Excel.Range>(r.Address, r.Address.Contains("!") ? cell.Application.GetRangeByReference(r.Address) : cell.Worksheet.GetSheetRange(r.Address))).ToList();
        }

        /// <summary>
        /// The formula cells of the cell's workbook with a reference that takes in the cell.
        /// </summary>
        private static IEnumerable<Excel.Range> Dependents(Excel.Range cell)
        {
            Excel.Workbook book = cell.Worksheet.GetParentWorkbook();
            foreach (Excel.Worksheet sheet in book.Worksheets)
            {
                Excel.Range used = sheet.UsedRange;
                object formulas = used.FormulaLocal;
                // One cell gives its formula, a block a 1-based array of them.
                object[,] grid = formulas as object[,] ?? new object[,] { { formulas } };
                for (int row = 0; row < grid.GetLength(0); row++)
                    for (int column = 0; column < grid.GetLength(1); column++)
                    {
                        var formula = grid[row + grid.GetLowerBound(0), column + grid.GetLowerBound(1)] as string;
                        if (formula == null || !formula.StartsWith("="))
                            continue;
                        var formulaCell = (Excel.Range)used.Cells[row + 1, column + 1];
                        if (References(formulaCell, formula).Any(r => r.Value != null
                            && r.Value.Worksheet.Name == cell.Worksheet.Name && r.Value.Worksheet.GetParentWorkbook().Name == book.Name
                            && cell.Application.Intersect(r.Value, cell) != null))
                            yield return formulaCell;
                    }
            }
        }

        private static string ValueText(Excel.Range range) => range.Value is object[,] values ? string.Join(", ", values.Cast<object>()) : range.Text as string;

        private void SelectInExcel(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            var range = e.Item.Tag as Excel.Range;
            if (!e.IsSelected || range == null)
                return;
            range.Worksheet.Select();
            range.Select();
        }
    }
}
