/*
 * Each test loads the add-in into a fresh in-memory Excel inside AddInDomain.Run, makes a cell
 * active, runs an explorer command by name and reads the explorer window back as text. In
 * LoadInto, an entry without a sheet goes on the sheet named last before it, and a double '='
 * enters a formula.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelStandIn;
using JalbeVex.Common.Services;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class ExplorerTests
    {
        /// <summary>
        /// The sheet is activated first, as Excel selects a range only on the active sheet.
        /// </summary>
        private static void Select(XlApplication excel, string address)
        {
            var cell = ((Excel.Application)excel).Range[address];
            cell.Worksheet.Select();
            cell.Select();
        }

        /// <summary>
        /// The explorer window as "title: address=value; ...".
        /// </summary>
        private static string Listed()
        {
            Form form = Application.OpenForms.Cast<Form>().Single();
            UcPrecedents explorer = form.Controls.OfType<UcPrecedents>().Single();
            return form.Text + ": " + string.Join("; ", explorer.entries.Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text));
        }

        [Fact]
        public void PrecedentsAreTheReferencesOfTheActiveCellAndAClickSelectsOneInExcel()
        {
            string seen = AddInDomain.Run(() =>
            {
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "C1==SUM(A1:A3)*Sheet2!B1", "Sheet2!B1=4");
                Select(excel, "Sheet1!C1");
                AddInHost.Run("ShowPrecedentsExplorer");
                string precedents = Listed();
                // Items[1] is Sheet2!B1, and the dependents command that follows lists Sheet2!B1's
                // dependents, so selecting the entry must make it Excel's active cell.
                Application.OpenForms[0].Controls.OfType<UcPrecedents>().Single().entries.Items[1].Selected = true;
                AddInHost.Run("ShowDependentsExplorer");
                // The second Listed needs exactly one open form, so the precedents window must no
                // longer be open.
                return precedents + " | " + Listed();
            });

            Assert.Equal("Precedents of Sheet1!C1: A1:A3=1, 2, 3; Sheet2!B1=4 | Dependents of Sheet2!B1: Sheet1!C1=24", seen);
        }

        [Fact]
        public void DependentsAreTheFormulaCellsThatReferToTheActiveCellOnAnySheet()
        {
            string seen = AddInDomain.Run(() =>
            {
                // B3 refers to A2, Sheet2!B2 to Sheet2's own A1, and C1 holds the text A1, so none
                // of them is listed; B4 names A1 twice but appears once, and B2 is 1+2 with A3
                // empty, giving 3.
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "B1==A1*2", "B2==SUM(A1:A3)", "B3==A2", "B4==$A$1+A1", "C1=A1",
                    "Sheet2!A1=5", "B1==Sheet1!A1", "B2==A1");
                Select(excel, "Sheet1!A1");
                AddInHost.Run("ShowDependentsExplorer");
                return Listed();
            });

            Assert.Equal("Dependents of Sheet1!A1: B1=2; B2=3; B4=2; Sheet2!B1=1", seen);
        }

        [Fact]
        public void WithNoActiveWorkbookTheCommandsDoNothingAndLogNothing()
        {
            string seen = AddInDomain.Run(() =>
            {
                XlApplication excel = AddInDomain.LoadInto("Sheet1!A1=1");
                var log = new FileInfo(Path.Combine(new SettingsDataAccess("FD_FORMULAS").Folder, "errors.log"));
                // Only growth of the log counts, so errors written by earlier runs do not matter.
                long logged = log.Exists ? log.Length : 0;
                excel.FindWorkbook("Book1").Close();
                AddInHost.Run("ShowPrecedentsExplorer");
                AddInHost.Run("ShowDependentsExplorer");
                // FileInfo caches Exists and Length, so it must be refreshed to see what the
                // commands wrote.
                log.Refresh();
                return Application.OpenForms.Count + " " + ((log.Exists ? log.Length : 0) - logged);
            });

            Assert.Equal("0 0", seen);
        }
    }
}
