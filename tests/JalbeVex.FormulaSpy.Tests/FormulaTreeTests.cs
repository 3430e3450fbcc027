/*
 * One test builds the tree rows of a formula through GraphProcessor and FormulaTreeProcessor and
 * dumps them as text. The other shows the UcFormulaTree screen in a form and reads back the
 * formula's highlighting and the ranges its clicks select in Excel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrightIdeasSoftware;
using HostSupport;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.FormulaSpy.Forms.UserControls;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class FormulaTreeTests
    {
        /// <summary>
        /// A row a line, indented by depth: element, info, value, location, span, and ! for an
        /// error or !! for a root error.
        /// </summary>
        private static IEnumerable<string> Dump(IEnumerable<FormulaTreeProcessor.FormulaLine> lines, string indent = "")
        {
            // StartPos counts from the formula's leading '=' at index 0;
            // IndexOfRangeOnCurrentSheet is -1 for any row that is not a range on the cell's
            // sheet.
            return lines.SelectMany(l => new[] { indent + string.Join(" | ", l.Element, l.Info, l.Value, l.LocationDisplay, l.StartPos + "+" + l.Length, l.IndexOfRangeOnCurrentSheet)
                + (l.IsRootError ? " !!" : l.IsError ? " !" : "") }.Concat(Dump(l.ChildLines, indent + "  ")));
        }

        [Fact]
        public void LoadGivesARowPerFunctionArgumentOperatorAndReferenceWithValuesAndTheRootError()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "B1=2", "Sheet2!A1=5");
                Excel.Range cell = ((Excel.Application)excel).Range["Sheet1!C1"];
                string formula = "=SUM(A1:A3,B1*2)/(B1-2)+Sheet2!A1^2";
                int readUpTo = 0;
                var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref readUpTo, new List<string>(), cell, null, null, false, null);
                using (Token root = graph.GetAllTokensGraph(false, true))
                    return string.Join("\n", Dump(new FormulaTreeProcessor().Load(root, formula, cell)));
            });

            // SUM(A1:A3,B1*2) starts at 1 and has 15 characters, and its value is 1+2+3+2*2 = 10.
            // An operator row spans both operands, so '/' covers 1+22, up to the closing
            // parenthesis at 22. B1-2 is 0, so '/' is the root error (!!) and '+' only carries
            // #DIV/0! on (!). Both B1 rows share range index 1, after the 0 of A1:A3.
            Assert.Equal(new[]
            {
                "SUM | Function | 10 |  | 1+15 | -1",
                "  A1:A3 | Range | {1;2;3} | Sheet1!A1:A3 | 5+5 | 0",
                "  B1*2 | Argument 2 | 4 |  | 11+4 | -1",
                "    B1 | Range | 2 | Sheet1!B1 | 11+2 | 1",
                "    * | Operator | 4 |  | 11+4 | -1",
                "    2 | Number | 2 |  | 14+1 | -1",
                "/ | Operator | #DIV/0! |  | 1+22 | -1 !!",
                "(B1-2) | Parentheses | 0 |  | 17+6 | -1",
                "  B1 | Range | 2 | Sheet1!B1 | 18+2 | 1",
                "  - | Operator | 0 |  | 18+4 | -1",
                "  2 | Number | 2 |  | 21+1 | -1",
                "+ | Operator | #DIV/0! |  | 1+34 | -1 !",
                "Sheet2!A1 | Range | 5 | Sheet2!A1 | 24+9 | -1",
                "^ | Operator | 25 |  | 24+11 | -1",
                "2 | Number | 2 |  | 34+1 | -1"
            }, seen.Split('\n'));
        }

        private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void SelectingARowHighlightsItsPartOfTheFormulaAndClickingItSelectsItsRangeInExcel()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "Sheet2!A1=2", "Sheet1!C1==SUM(A1:A3)/Sheet2!A1");
                var tree = new UcFormulaTree();
                var pane = new Form();
                pane.Controls.Add(tree);
                pane.Show();
                tree.Refresh("Sheet1!C1");
                // The list holds child rows only under expanded rows; without this, A1:A3, a child
                // of SUM, would be missing from rows.
                tree.Expand();
                var list = All(tree).OfType<TreeListView>().Single();
                var box = All(tree).OfType<RichTextBox>().Single(b => b.Name == "richTextBoxFormula");
                // Keyed by element text, which is unique in this formula; ToDictionary throws on a
                // repeat.
                var rows = list.Items.Cast<OLVListItem>().ToDictionary(i => ((FormulaTreeProcessor.FormulaLine)i.RowObject).Element);
                rows["SUM"].Selected = true;
                box.Select(0, 1);
                string plain = box.SelectionColor.Name;
                // SUM's row starts at 1 and spans 10 characters, SUM(A1:A3). That part must turn
                // blue and bold while the '=' stays black.
                box.Select(1, 10);
                string highlighted = box.SelectedText + " " + box.SelectionColor.Name + " " + box.SelectionFont.Bold;
                var selected = new List<string>();
                foreach (string element in new[] { "A1:A3", "Sheet2!A1" })
                {
                    try
                    {
                        // The click goes straight to the screen's private handler, found by name,
                        // with no hit test by the list.
                        typeof(UcFormulaTree).GetMethod("treeListView1_CellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(tree, new object[] { list, new CellClickEventArgs { Button = MouseButtons.Right, Item = rows[element], HitTest = new OlvListViewHitTestInfo() } });
                    }
                    catch (TargetInvocationException e) when (e.InnerException is EntryPointNotFoundException)
                    {
                        // After selecting, the screen brings Excel's window forward through user32,
                        // which Mono does not have.
                    }
                    // A1:A3 resolves on Sheet1, the sheet of the formula's cell.
                    var selection = (Excel.Range)excel.Selection;
                    selected.Add(selection.Worksheet.Name + "!" + selection.Address[false, false]);
                }
                pane.Close();
                return tree.Text + "|" + box.Text + "|" + plain + "|" + highlighted + "|" + string.Join(" ", selected);
            });

            Assert.Equal("C1       (Formula Tree)|=SUM(A1:A3)/Sheet2!A1|Black|SUM(A1:A3) Blue True|Sheet1!A1:A3 Sheet2!A1", seen);
        }
    }
}
