// Plays the host's part for the add-in: builds a workbook in the in-memory Excel stand-in from
// the command line, loads the add-in as Excel-DNA does, does what a user of Excel would do, and
// unloads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelStandIn;
using JalbeVex.FormulaSpy;
using JalbeVex.FormulaSpy.AuditTools.Detective;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using Excel = Microsoft.Office.Interop.Excel;

internal static class Program
{
    private const string Usage = @"usage: FormulaSpyExample CELL=ENTRY ... [--call FUNCTION ARGUMENT ...] ...
  CELL=ENTRY      types ENTRY into CELL: Sheet1!A1=5, B1==A1*2 (on the sheet named before)
  --call F A ...  calls the worksheet function F by its Excel name; an argument that is an
                  address (Sheet1!A1) is passed as a reference to that cell, a number as a number
  --show V CELL   shows the formula viewer V (slim or horizontal) for CELL in a window, as
                  Excel shows a task pane; prints Excel's selection when the window is closed
  --show inspector  shows the workbook inspector in a window; prints its sheet when closed
  --comment CELL TEXT, --name NAME REFERS_TO, --chart CELL SERIES_FORMULA,
  --validate CELL list|custom RULE, --connection NAME TYPE CONNECTION QUERY CELLS
                  put a comment, a name, a chart, a validation rule (list: Yes,No or =A1:A3),
                  a connection (TYPE: ODBC, OLEDB, ...) into the workbook";

    [STAThread]
    private static int Main(string[] args)
    {
        int firstAction = Array.FindIndex(args, a => a.StartsWith("--"));
        string[] entries = firstAction < 0 ? args : args.Take(firstAction).ToArray();
        if (entries.Length == 0)
        {
            Console.WriteLine(Usage);
            return 1;
        }
        var excel = new XlApplication();
        var cells = excel.AddWorkbook("Book1").Enter(entries);

        AddInHost.Load(typeof(DnaStartup).Assembly, excel);
        Console.WriteLine("Add-in loaded.");
        ExcelDnaHelper helper = ExcelDnaHelper.Instance;
        Console.WriteLine("Active workbook: " + helper.ActiveWorkbook.Name);
        Console.WriteLine("Sheets: " + string.Join(", ", helper.GetSheetNames()));
        foreach (Excel.Range cell in cells)
            Console.WriteLine("{0}!{1}: {2}  ->  {3}", cell.Worksheet.Name, cell.Address[false, false], cell.Formula, cell.Text);

        for (int i = Math.Max(firstAction, 0); firstAction >= 0 && i < args.Length; )
        {
            int next = Array.FindIndex(args, i + 1, a => a.StartsWith("--"));
            string[] action = args.Skip(i).Take((next < 0 ? args.Length : next) - i).ToArray();
            if (action[0] == "--call" && action.Length > 1)
                Call(action[1], action.Skip(2).ToArray());
            else if (action[0] == "--show" && action.Length == 3)
                Show(action[1], ((Excel.Application)excel).Range[action[2]]);
            else if (action[0] == "--show" && action.Length == 2 && action[1] == "inspector")
                ShowInspector(excel);
            else if (action[0] == "--comment" && action.Length == 3)
                ((XlRange)((Excel.Application)excel).Range[action[1]]).AddComment(action[2]);
            else if (action[0] == "--name" && action.Length == 3)
                ((XlWorkbook)excel.ActiveWorkbook).AddName(action[1], action[2]);
            else if (action[0] == "--chart" && action.Length == 3)
            {
                var cell = (XlRange)((Excel.Application)excel).Range[action[1]];
                cell.Sheet.AddChart(cell, action[2]);
            }
            else if (action[0] == "--validate" && action.Length == 4)
                ((XlRange)((Excel.Application)excel).Range[action[1]]).Validate(action[2] == "list" ? Excel.XlDVType.xlValidateList : Excel.XlDVType.xlValidateCustom, action[3]);
            else if (action[0] == "--connection" && action.Length == 6)
                ((XlWorkbook)excel.ActiveWorkbook).ConnectionList.Items.Add(new XlConnection(action[1],
                    (Excel.XlConnectionType)Enum.Parse(typeof(Excel.XlConnectionType), "xlConnectionType" + action[2].ToUpperInvariant()), action[3], action[4], (XlRange)((Excel.Application)excel).Range[action[5]]));
            else
                Console.WriteLine(Usage);
            i = next < 0 ? args.Length : next;
        }

        AddInHost.Unload();
        Console.WriteLine("Add-in unloaded; Excel shutting down seen: " + helper.ExcelIsShuttingDown + "; helper disposed: " + helper.IsDisposed);
        return 0;
    }

    private static void Show(string viewer, Excel.Range cell)
    {
        // The user has the cell selected, as when Excel shows a pane for it.
        cell.Worksheet.Select();
        cell.Select();
        var pane = new Form { Text = "Formula viewer: " + cell.Worksheet.Name + "!" + cell.Address[false, false], Width = 720, Height = 260 };
        if (viewer == "slim")
        {
            var slim = new UcFormulaSlim { Dock = DockStyle.Fill };
            pane.Controls.Add(slim);
            slim.SetFormula((string)cell.FormulaLocal, cell, false, new List<string>());
        }
        else
            pane.Controls.Add(new UcFormulaHorizontal { Dock = DockStyle.Fill, IncludeBreakdownView = viewer == "breakdown", Cell = cell });
        Application.Run(pane);
        var selection = (Excel.Range)cell.Application.Selection;
        Console.WriteLine("Selection: {0}!{1}", selection.Worksheet.Name, selection.Address[false, false]);
    }

    private static void ShowInspector(XlApplication excel)
    {
        var pane = new Form { Text = "Workbook Detective", Width = 800, Height = 560 };
        pane.Controls.Add(new CommentsViewer { Dock = DockStyle.Fill });
        Application.Run(pane);
        XlWorksheet saved = ((XlWorkbook)excel.ActiveWorkbook).Sheet("Workbook Detective");
        if (saved == null)
            return;
        Console.WriteLine("Sheet Workbook Detective:");
        var rows = (object[,])((Excel.Worksheet)saved).UsedRange.Value;
        for (int row = 1; row <= rows.GetLength(0); row++)
            Console.WriteLine(string.Join(" | ", Enumerable.Range(1, rows.GetLength(1)).Select(column => rows[row, column])));
    }

    private static void Call(string function, string[] arguments)
    {
        var values = new List<object>();
        foreach (string argument in arguments)
        {
            double number;
            if (AddInHost.Reference(argument) is ExcelReference reference)
                values.Add(reference);
            else if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                values.Add(number);
            else
                values.Add(argument);
        }
        Console.WriteLine("={0}({1}):", function, string.Join(", ", arguments));
        Console.WriteLine(AddInHost.Show(AddInHost.Call(function, values.ToArray())));
    }
}
