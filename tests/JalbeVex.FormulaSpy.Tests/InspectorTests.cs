/*
 * Drives the workbook inspector (CommentsViewer) through its private controls, reached by
 * reflection, and checks the tree it builds for each search mode. Show adds a comment, a
 * validation list and a connection to the loaded workbook, then hosts the viewer in a shown Form.
 * Scan picks a mode, puts a marker message in the tree, starts the scan and pumps messages until a
 * result replaces the marker. Lines then flattens the tree with two spaces per level. Several
 * scans run one after another on the same viewer, so options set for one scan stay in force for
 * later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ExcelStandIn;
using JalbeVex.FormulaSpy.AuditTools.Detective;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class InspectorTests
    {
        private static T Get<T>(CommentsViewer viewer, string field)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here with a
            // NullReferenceException.
            return (T)typeof(CommentsViewer).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
        }

        /// <summary>
        /// Shows the inspector in a window over a workbook with a comment, an error, an external
        /// link, a connection and an invalid cell.
        /// </summary>
        private static CommentsViewer Show(XlApplication excel)
        {
            // Callbacks posted to a WindowsFormsSynchronizationContext run through the message
            // loop, which Scan pumps with Application.DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var book = (XlWorkbook)excel.ActiveWorkbook;
            var app = (Excel.Application)excel;
            ((XlRange)app.Range["Sheet1!A1"]).AddComment("Check");
            ((XlRange)app.Range["Sheet1!A4"]).Validate(Excel.XlDVType.xlValidateList, "Yes,No");
            // The connection's range, Data!A1:B2, shows under "Sales   [ODBC]" in the expected
            // tree.
            book.ConnectionList.Items.Add(new XlConnection("Sales", Excel.XlConnectionType.xlConnectionTypeODBC, "DRIVER={SQL Server}", "SELECT 1", (XlRange)app.Range["Data!A1:B2"]));
            var viewer = new CommentsViewer { Dock = DockStyle.Fill };
            var pane = new Form();
            pane.Controls.Add(viewer);
            // Control.Visible reads false while the parent form is hidden, and Scan waits for the
            // refresh button to be visible, so the form must be shown.
            pane.Show();
            return viewer;
        }

        /// <summary>
        /// Does what starts a scan (Find, a view option), waits until the inspector is done and
        /// gives its tree, a node a line, indented by depth.
        /// </summary>
        private static string Scan(CommentsViewer viewer, string mode, Action start = null)
        {
            Get<ComboBox>(viewer, "comboBoxFind").SelectedItem = mode;
            var tree = Get<TreeView>(viewer, "treeView1");
            // The marker lets the loop tell the old tree apart from the new result.
            viewer.ShowMessageInTree("waiting");
            (start ?? Get<Button>(viewer, "buttonRefresh").PerformClick)();
            // The loop ends when 20 seconds pass, or when the first node is neither the marker nor
            // "Busy..." and the refresh button is visible again. On a timeout it returns whatever
            // the tree holds.
            for (DateTime until = DateTime.Now.AddSeconds(20); DateTime.Now < until && (tree.Nodes.Count == 0
                || tree.Nodes[0].Text == "waiting" || tree.Nodes[0].Text == "Busy..." || !Get<Button>(viewer, "buttonRefresh").Visible); Thread.Sleep(10))
                Application.DoEvents();
            return string.Join("\n", Lines(tree.Nodes, ""));
        }

        private static IEnumerable<string> Lines(TreeNodeCollection nodes, string indent)
        {
            // Depth first: each node's line comes before its children's lines, and each level adds
            // two spaces of indent.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { indent + n.Text }.Concat(Lines(n.Nodes, indent + "  ")));
        }

        [Fact]
        public void EachModeListsWhatItLooksForByItsSheetOrFile()
        {
            string seen = AddInDomain.Run(() =>
            {
                // The expected Errors tree lists A2 as #DIV/0! and A3, whose formula refers to
                // Other.xlsx, as #REF!.
                var viewer = Show(AddInDomain.LoadInto("Sheet1!A1=10", "A2==1/0", "A3==[Other.xlsx]Sheet1!A1*2", "A4=Maybe", "Data!A1=5"));
                // The five modes run in this order on one viewer, and their trees are joined with
                // blank lines.
                string trees = string.Join("\n\n", new[] { "Comments", "Errors", "External Links", "Invalid Data", "Data Connections" }.Select(mode => Scan(viewer, mode)));
                // The tooltip is taken from the last, Data Connections, scan and gives the final
                // "Connection:" and "Query:" lines.
                return trees + "\n" + Get<TreeView>(viewer, "treeView1").Nodes[0].ToolTipText;
            });

            Assert.Equal(new[]
            {
                "Sheet1", "  A1 - Check", "",
                "Sheet1", "  Formula Errors", "    A2: #DIV/0!", "    A3: #REF!", "",
                "Other.xlsx", "  Sheet1", "    A1", "      Used by:", "        Sheet1", "          A3", "",
                "Sheet1", "  A4   Value: Maybe", "",
                "Sales   [ODBC]", "  A1:B2", "Connection: ", "Connection: ODBC;DRIVER={SQL Server}", "", "Query: SELECT 1"
            }, seen.Split('\n'));
        }

        [Fact]
        public void SaveWritesTheTreeAsATableOnItsOwnSheetAndASecondSaveReplacesIt()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=10", "A2==1/0", "A3=x", "A4=Maybe", "Data!A1=5");
                var viewer = Show(excel);
                Scan(viewer, "Comments");
                // The first save follows the Comments scan and the second follows the Errors scan.
                // The expected output holds only the Errors rows and a single result sheet, so the
                // second save replaced the first.
                Get<Button>(viewer, "buttonSaveToSheet").PerformClick();
                Scan(viewer, "Errors");
                Get<Button>(viewer, "buttonSaveToSheet").PerformClick();
                var sheet = (Excel.Worksheet)excel.ActiveSheet;
                // A multi-cell Value is an object[,], and Cast flattens it row by row. The header
                // row Column0..Column2 is followed by one row for the single Errors path.
                var cells = ((object[,])sheet.UsedRange.Value).Cast<object>();
                // The table spans A1:C2, and the result sheet comes first in the workbook's sheet
                // order.
                return sheet.Name + ": " + string.Join("|", cells) + "; " + string.Join(",", sheet.ListObjects.Cast<Excel.ListObject>().Select(t => t.Name + " " + t.Range.Address[false, false]))
                    + "; " + string.Join(",", ((XlWorkbook)excel.ActiveWorkbook).SheetList.Items.Select(s => s.Name));
            });

            Assert.Equal("Workbook Detective: Column0|Column1|Column2|Sheet1|Formula Errors|A2: #DIV/0!; WorkbookDetectiveResultTable A1:C2; Workbook Detective,Sheet1,Data", seen);
        }

        [Fact]
        public void ExternalReferencesAreGroupedUnderTheFileTheyReferTo()
        {
            string seen = AddInDomain.Run(() =>
            {
                // External links come from three places: a cell formula, a defined name (Rate) and
                // chart series on a worksheet and on a chart sheet. Each one is expected under the
                // file it names.
                var excel = AddInDomain.LoadInto("Sheet1!A1==[Other.xlsx]Sheet1!A1+[Book9.xlsx]Sheet1!B2", "A2==SUM(A1)", "Data!A1=5");
                ((XlWorkbook)excel.ActiveWorkbook).AddName("Rate", "=[Other.xlsx]Rates!$C$1");
                ((XlWorkbook)excel.ActiveWorkbook).Sheet("Data").AddChart((XlRange)((Excel.Application)excel).Range["Data!B2"], "=SERIES(,,'[Book9.xlsx]Sheet1'!$A$1:$A$2,1)");
                ((XlWorkbook)excel.ActiveWorkbook).AddChartSheet("Chart1", "=SERIES(,,[Other.xlsx]Sheet1!$A$1:$A$3,1)");
                var viewer = Show(excel);
                var local = Get<RadioButton>(viewer, "radioButtonExternalLinksView2");
                // The second scan is started by ticking the other view option instead of clicking
                // refresh. It regroups each file by the sheets and names that use it, with cell
                // counts.
                return Scan(viewer, "External Links") + "\n\n" + Scan(viewer, "External Links", () => local.Checked = true);
            });

            Assert.Equal(new[]
            {
                "Book9.xlsx", "  Sheet1", "    A1:A2", "      Used by:", "        Data", "          Chart 1", "    B2", "      Used by:", "        Sheet1", "          A1",
                "Other.xlsx", "  Sheet1", "    A1", "      Used by:", "        Sheet1", "          A1", "    A1:A3", "      Used by:", "        Chart1", "  Rates", "    C1", "      Used by:", "        Rate", "",
                "Book9.xlsx", "  Used by:", "    Data   (0 cells)", "      Chart 1", "    Sheet1   (1 cells)", "      A1", "        Formula Usages:", "          [Book9.xlsx]Sheet1!B2",
                "Other.xlsx", "  Used by:", "    Rate", "    Chart1", "    Sheet1   (1 cells)", "      A1", "        Formula Usages:", "          [Other.xlsx]Sheet1!A1"
            }, seen.Split('\n'));
        }

        [Fact]
        public void ErrorChecksRunForTheTickedKindsWhereLookInSays()
        {
            string seen = AddInDomain.Run(() =>
            {
                // B2 uses *3 where its neighbours use *2, which makes it inconsistent, and
                // Sheet2!A1 is text that looks like a number. Sheet2!A2 is a #DIV/0! error, but it
                // is not listed because formula errors are unticked.
                var viewer = Show(AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "B1==A1*2", "B2==A2*3", "B3==A3*2", "Sheet2!A1='12", "A2==1/0", "Data!A1=5"));
                Get<CheckBox>(viewer, "checkBoxErrorsFormulas").Checked = false;
                Get<CheckBox>(viewer, "checkBoxErrorsInconsistentFormulas").Checked = true;
                Get<CheckBox>(viewer, "checkBoxErrorsNumberAsText").Checked = true;
                string all = Scan(viewer, "Errors");
                // With Current Sheet, only Sheet1 remains in the expected output, so Sheet1 is the
                // active sheet.
                Get<ComboBox>(viewer, "comboBoxSearchLocation").SelectedItem = "Current Sheet";
                string current = Scan(viewer, "Errors");
                // Only Number As Text is still ticked, and Sheet1 has no such cell, so the scan
                // finds nothing.
                Get<CheckBox>(viewer, "checkBoxErrorsInconsistentFormulas").Checked = false;
                return all + "\n\n" + current + "\n\n" + Scan(viewer, "Errors");
            });

            Assert.Equal(new[]
            {
                "Sheet1", "  Inconsistent Formulas", "    B2: 6", "Sheet2", "  Number As Text", "    A1: 12", "",
                "Sheet1", "  Inconsistent Formulas", "    B2: 6", "",
                "No Cells Found"
            }, seen.Split('\n'));
        }
    }
}
