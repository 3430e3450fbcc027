// Plays the host's part for the add-in: builds a workbook in the in-memory Excel stand-in from
// the command line, loads the add-in as Excel-DNA does, does what a user of Excel would do, and
// unloads it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelStandIn;
using JalbeVex.CommonForExcelAddins.Forms.Controls;
using JalbeVex.FormulaSpy;
using JalbeVex.FormulaSpy.AuditTools.Detective;
using JalbeVex.FormulaSpy.Forms;
using JalbeVex.FormulaSpy.Forms.UserControls;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using WorksheetMapping;
using Excel = Microsoft.Office.Interop.Excel;

internal static class Program
{
    /// <summary>
    /// Printed when no cell entries are given and for any action whose name or argument count
    /// matches no branch in Main.
    /// </summary>
    private const string Usage = @"usage: FormulaSpyExample CELL=ENTRY ... [--call FUNCTION ARGUMENT ...] ...
  CELL=ENTRY      types ENTRY into CELL: Sheet1!A1=5, B1==A1*2 (on the sheet named before)
  --call F A ...  calls the worksheet function F by its Excel name; an argument that is an
                  address (Sheet1!A1) is passed as a reference to that cell, a number as a number
  --show V CELL   shows the formula viewer V (slim, horizontal or tree) for CELL in a window, as
                  Excel shows a task pane; prints Excel's selection when the window is closed
  --show map      shows the worksheet map of the active sheet's cells, marking the columns and
                  rows that hold formulas; prints the cells clicked
  --open NAME     opens a workbook NAME, as File > Open does
  --watch SECONDS lets Excel run for SECONDS and prints what the add-in's watching reports
  --services      prints what the add-in's Excel helper answers
  --select CELL   selects CELL (Sheet1!C1), as the user does
  --run COMMAND   runs one of the add-in's commands (macros) by name, as Application.Run does
  --key KEY       presses KEY, written as Application.OnKey takes it (""^+{F2}"" is Ctrl+Shift+F2):
                  runs the macro bound to it
                  After --run and --key, Excel goes on until the windows the command opened are
                  closed, then the example prints Excel's selection
  --show lambda CELL  opens the Create-LAMBDA dialog on CELL; prints the workbook's names
                  when it is closed

  --show inspector  shows the workbook inspector in a window; prints its sheet when closed
  --comment CELL TEXT, --name NAME REFERS_TO, --chart CELL SERIES_FORMULA,
  --chartsheet NAME SERIES_FORMULA,
  --validate CELL list|custom RULE, --connection NAME TYPE CONNECTION QUERY CELLS
                  put a comment, a name, a chart, a chart sheet, a validation rule (list:
                  Yes,No or =A1:A3), a connection (TYPE: ODBC, OLEDB, ...) into the workbook";

    /// <summary>
    /// Windows Forms, which runs every window here, needs a single-threaded apartment for OLE
    /// features such as the clipboard.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        // Arguments before the first one starting with "--" are cell entries, the rest actions:
        // with "A1=5 B1==A1*2 --select B1", firstAction is 2 and entries holds the first two.
        int firstAction = Array.FindIndex(args, a => a.StartsWith("--"));
        string[] entries = firstAction < 0 ? args : args.Take(firstAction).ToArray();
        // Zero entries, also when the first argument is already an action, leave no workbook to
        // build: usage and exit code 1.
        if (entries.Length == 0)
        {
            Console.WriteLine(Usage);
            return 1;
        }
        var excel = new XlApplication();
        // The cells typed are kept, to be printed with their formulas and shown text once the
        // add-in is loaded.
        var cells = excel.AddWorkbook("Book1").Enter(entries);
        // The same application seen through the interop interface, whose Range takes addresses
        // such as Sheet1!C1.
        Excel.Application app = excel;

        // The workbook and its entries exist before the add-in loads, so the add-in sees them from
        // the moment it starts.
        AddInHost.Load(typeof(DnaStartup).Assembly, excel);
        Console.WriteLine("Add-in loaded.");
        ExcelDnaHelper helper = ExcelDnaHelper.Instance;
        Console.WriteLine("Active workbook: " + helper.ActiveWorkbook.Name);
        Console.WriteLine("Sheets: " + string.Join(", ", helper.GetSheetNames()));
        Console.WriteLine("Keys: " + string.Join(", ", excel.KeyBindings.Select(b => b.Key + " runs " + b.Value)));
        foreach (Excel.Range cell in cells)
            Console.WriteLine("{0}!{1}: {2}  ->  {3}", cell.Worksheet.Name, cell.Address[false, false], cell.Formula, cell.Text);

        // Each pass takes one action, from i (its "--" argument) up to next: for "A1=5 --call SUM
        // A1 --select B1", i=1 and next=4 give [--call, SUM, A1], then i=4 and next=-1 give
        // [--select, B1], then i=6 ends. With no actions, firstAction >= 0 is false and the loop
        // never runs.
        for (int i = Math.Max(firstAction, 0); firstAction >= 0 && i < args.Length; )
        {
            // Because any argument starting with "--" begins a new action, no action's argument
            // can itself start with "--".
            int next = Array.FindIndex(args, i + 1, a => a.StartsWith("--"));
            string[] action = args.Skip(i).Take((next < 0 ? args.Length : next) - i).ToArray();
            // Branches are tried in order and match on the name and argument count, so "--show
            // map" (two items) never reaches the three-item viewer branch; an action matching
            // nothing prints usage and the loop goes on.
            if (action[0] == "--call" && action.Length > 1)
                Call(action[1], action.Skip(2).ToArray());
            else if (action[0] == "--show" && action.Length == 3)
                Show(action[1], app.Range[action[2]]);
            else if (action[0] == "--show" && action.Length == 2 && action[1] == "map")
                ShowMap(app);
            else if (action[0] == "--open" && action.Length == 2)
                Console.WriteLine("Opened " + excel.OpenWorkbook(action[1], "Sheet1").Name);
            else if (action[0] == "--watch" && action.Length == 2)
                Watch(helper, double.Parse(action[1], CultureInfo.InvariantCulture));
            else if (action[0] == "--services")
                Services(helper);
            else if (action[0] == "--select" && action.Length == 2)
                Select(app.Range[action[1]]);
            else if (action[0] == "--run" && action.Length == 2)
            {
                Console.WriteLine("Running " + action[1]);
                AddInHost.Run(action[1]);
                WaitForWindows(excel);
            }
            else if (action[0] == "--key" && action.Length == 2)
            {
                // PressKey gives the bound macro's name as a string when one is bound; any other
                // result prints that nothing is bound.
                Console.WriteLine("Pressed {0}: {1}", action[1], excel.PressKey(action[1]) is string macro ? "ran " + macro : "no macro is bound to it");
                WaitForWindows(excel);
            }
            else if (action[0] == "--show" && action.Length == 2 && action[1] == "inspector")
                ShowInspector(excel);
            else if (action[0] == "--comment" && action.Length == 3)
                ((XlRange)app.Range[action[1]]).AddComment(action[2]);
            else if (action[0] == "--name" && action.Length == 3)
                ((XlWorkbook)excel.ActiveWorkbook).AddName(action[1], action[2]);
            else if (action[0] == "--chart" && action.Length == 3)
            {
                // The chart goes onto the sheet that holds the cell.
                var cell = (XlRange)app.Range[action[1]];
                cell.Sheet.AddChart(cell, action[2]);
            }
            else if (action[0] == "--chartsheet" && action.Length == 3)
                ((XlWorkbook)excel.ActiveWorkbook).AddChartSheet(action[1], action[2]);
            else if (action[0] == "--validate" && action.Length == 4)
                ((XlRange)app.Range[action[1]]).Validate(action[2] == "list" ? Excel.XlDVType.xlValidateList : Excel.XlDVType.xlValidateCustom, action[3]);
            else if (action[0] == "--connection" && action.Length == 6)
                ((XlWorkbook)excel.ActiveWorkbook).ConnectionList.Items.Add(new XlConnection(action[1],
                    (Excel.XlConnectionType)Enum.Parse(typeof(Excel.XlConnectionType), "xlConnectionType" + action[2].ToUpperInvariant()), action[3], action[4], (XlRange)app.Range[action[5]]));
            else
                Console.WriteLine(Usage);
            // next of -1 means this was the last action, so i jumps past the end.
            i = next < 0 ? args.Length : next;
        }

        // Unloading comes after every action; the next line reports what the helper recorded about
        // the shutdown.
        AddInHost.Unload();
        Console.WriteLine("Add-in unloaded; Excel shutting down seen: " + helper.ExcelIsShuttingDown + "; helper disposed: " + helper.IsDisposed);
        return 0;
    }

    /// <summary>
    /// Selects the cell, then runs the chosen viewer in its own message loop until its window
    /// closes: "lambda" opens the dialog and prints the workbook's names, "slim" and "tree" get
    /// their own controls, and any other name the horizontal viewer, with its breakdown view only
    /// for "breakdown".
    /// </summary>
    private static void Show(string viewer, Excel.Range cell)
    {
        // The user has the cell selected, as when Excel shows a pane for it.
        Select(cell);
        if (viewer == "lambda")
        {
            Application.Run(new FormLambdaCreate());
            foreach (Excel.Name name in cell.Application.ActiveWorkbook.Names)
                Console.WriteLine("Name {0}: {1}", name.Name, name.RefersTo);
            return;
        }
        var pane = new Form { Text = "Formula viewer: " + cell.Worksheet.Name + "!" + cell.Address[false, false], Width = 720, Height = 260 };
        if (viewer == "slim")
        {
            var slim = new UcFormulaSlim { Dock = DockStyle.Fill };
            pane.Controls.Add(slim);
            // The formula goes in as FormulaLocal text, the formula as written in the user's
            // language.
            slim.SetFormula((string)cell.FormulaLocal, cell, false, new List<string>());
        }
        else if (viewer == "tree")
        {
            var tree = new UcFormulaTree { Dock = DockStyle.Fill };
            pane.Controls.Add(tree);
            pane.Height = 400;
            // The tree takes a sheet-qualified address string, such as "Sheet1!B1", not the range.
            tree.Refresh(cell.Worksheet.Name + "!" + cell.Address[false, false]);
            tree.Expand();
        }
        else
            pane.Controls.Add(new UcFormulaHorizontal { Dock = DockStyle.Fill, IncludeBreakdownView = viewer == "breakdown", Cell = cell });
        // Application.Run returns only when the pane is closed, so the selection printed next is
        // whatever the user's work in the viewer left.
        Application.Run(pane);
        PrintSelection(cell.Application);
    }

    private static void PrintSelection(Excel.Application excel)
    {
        // The selection is taken to be a range; its address prints without dollar signs, as
        // Sheet1!C1.
        var selection = (Excel.Range)excel.Selection;
        Console.WriteLine("Selection: {0}!{1}", selection.Worksheet.Name, selection.Address[false, false]);
    }

    private static void ShowMap(Excel.Application excel)
    {
        // As a host calls Init: the used range of the active sheet, with markers at the columns
        // and rows of its formulas.
        var sheet = (XlWorksheet)excel.ActiveSheet;
        // CellMap keys are (row, column) pairs counted from 1; every entered cell counts toward
        // the map's extent.
        var used = sheet.CellMap.Keys.ToList();
        var formulas = sheet.CellMap.Where(c => c.Value.Formula != null).Select(c => c.Key).ToList();
        var pane = new Form { Text = "Worksheet map: " + sheet.Name, Width = 720, Height = 420 };
        var map = new UcWorksheetMapContainer { Dock = DockStyle.Fill };
        pane.Controls.Add(map);
        // Markers are zero-based, hence the minus one, and Distinct leaves one marker per column
        // or row: formulas at (1,2) and (3,2) give column marker 1 and row markers 0 and 2. The
        // extent passed last is the largest column and row, one-based.
        map.Init(formulas.Select(c => c.Item2 - 1).Distinct().Select(c => new UcWorksheetMap.MapItem(c)).ToList(),
            formulas.Select(c => c.Item1 - 1).Distinct().Select(r => new UcWorksheetMap.MapItem(r)).ToList(),
            used.Max(c => c.Item2), used.Max(c => c.Item1));
        // The map reports zero-based positions; adding one prints them as Excel numbers them.
        map.OnCellClick += cell => Console.WriteLine("Clicked: column {0}, row {1}", cell.Column() + 1, cell.Row() + 1);
        Application.Run(pane);
    }

    /// <summary>
    /// Set by the first Watch, so a later --watch adds no second set of handlers and each event
    /// prints once.
    /// </summary>
    private static bool watching;

    /// <summary>
    /// Subscribes to the helper's events once, pumps messages for the given seconds, then lists the
    /// windows still open with their controls' texts.
    /// </summary>
    private static void Watch(ExcelDnaHelper helper, double seconds)
    {
        if (!watching)
        {
            watching = true;
            helper.OnNewWindowActivated += () => Console.WriteLine("Seen: window activated: " + helper.App.ActiveWindow.Caption);
            helper.ViewWindowsChanged += () => Console.WriteLine("Seen: windows of the active workbook: " + helper.ViewWindowsCount);
            helper.ZoomChanged += () => Console.WriteLine("Seen: visible range: " + helper.App.ActiveWindow.VisibleRange.Address[false, false]);
            helper.CopyCells += text => Console.WriteLine("Seen: cells copied: " + text);
            helper.RibbonHeightChanged += changed => Console.WriteLine("Seen: ribbon height changed");
            helper.EditModeChanged += editing => Console.WriteLine("Seen: edit mode: " + editing);
        }
        // Excel's message loop: the add-in's timer, queued macros and forms run in it.
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            // DoEvents handles whatever messages are pending; the sleep keeps the wait from
            // busy-spinning, so events are seen within about 20 ms.
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // Forms opened during the wait stay open here; they are listed, not run.
        foreach (Form form in Application.OpenForms)
            Console.WriteLine("Open window: " + form.Text + ": " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
    }

    private static void Services(ExcelDnaHelper helper)
    {
        Console.WriteLine("LAMBDA, LET, UNIQUE available: {0}, {1}, {2}", helper.IsFunctionAvailable_Lambda, helper.IsFunctionAvailable_Let, helper.IsFunctionAvailable_Unique);
        Console.WriteLine("Local name of SUM: " + helper.GetLocalFunctionNameLower("SUM") + "; active cell holds a formula: " + helper.ActiveCellIsFormula);
        Excel.Workbook temp = helper.SharedTempWorkbook;
        // Visibility is read from the temp workbook's first window, so that workbook must have at
        // least one.
        Console.WriteLine("Shared temp workbook: {0} (visible: {1}, saved: {2}); active workbook: {3}", temp.FullName, temp.Windows.Cast<Excel.Window>().First().Visible, temp.Saved, helper.ActiveWorkbookName);
        Console.WriteLine("Workbooks: " + string.Join(", ", helper.WorkbookNames));
    }

    private static void Select(Excel.Range cell)
    {
        // Excel selects a range only on the active sheet, so the sheet is selected, and with it
        // activated, first.
        cell.Worksheet.Select();
        cell.Select();
    }

    /// <summary>
    /// Runs each window open at this moment in turn, each until it closes, and prints the selection
    /// afterwards only if there was one to wait for.
    /// </summary>
    private static void WaitForWindows(XlApplication excel)
    {
        // The list is copied first: a closed window leaves OpenForms, which would break an
        // enumeration running over it.
        var windows = Application.OpenForms.Cast<Form>().ToList();
        foreach (Form window in windows)
            Application.Run(window);
        if (windows.Count > 0)
            PrintSelection(excel);
    }

    /// <summary>
    /// Shows the comments viewer; once it is closed, prints the sheet named Workbook Detective, if
    /// the workbook now has one, row by row with cells joined by " | ".
    /// </summary>
    private static void ShowInspector(XlApplication excel)
    {
        var pane = new Form { Text = "Workbook Detective", Width = 800, Height = 560 };
        pane.Controls.Add(new CommentsViewer { Dock = DockStyle.Fill });
        Application.Run(pane);
        XlWorksheet saved = ((XlWorkbook)excel.ActiveWorkbook).Sheet("Workbook Detective");
        if (saved == null)
            return;
        Console.WriteLine("Sheet Workbook Detective:");
        // A multi-cell range's Value is a two-dimensional array with indexes from 1, so rows and
        // columns run from 1 to GetLength.
        var rows = (object[,])((Excel.Worksheet)saved).UsedRange.Value;
        for (int row = 1; row <= rows.GetLength(0); row++)
            Console.WriteLine(string.Join(" | ", Enumerable.Range(1, rows.GetLength(1)).Select(column => rows[row, column])));
    }

    /// <summary>
    /// Converts each text argument into what a worksheet function expects and prints the call with
    /// its result.
    /// </summary>
    private static void Call(string function, string[] arguments)
    {
        var values = new List<object>();
        foreach (string argument in arguments)
        {
            double number;
            // A reference is tried first, then a number in the invariant culture ("2.5" or "1e3"
            // in any locale), and anything else stays a string: "Sheet1!A1 2.5 abc" becomes a
            // reference, 2.5 and "abc".
            if (AddInHost.Reference(argument) is ExcelReference reference)
                values.Add(reference);
            else if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                values.Add(number);
            else
                values.Add(argument);
        }
        // Echoes the call as typed, such as =SUM(Sheet1!A1, 2):, above its result.
        Console.WriteLine("={0}({1}):", function, string.Join(", ", arguments));
        Console.WriteLine(AddInHost.Show(AddInHost.Call(function, values.ToArray())));
    }
}
