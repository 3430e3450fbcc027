// Plays the host's part for the add-in: builds a workbook in the in-memory Excel stand-in from
// the command line, loads the add-in as Excel-DNA does, shows what the add-in sees, and unloads it.
using System;
using ExcelDna.Integration;
using ExcelStandIn;
using JalbeVex.FormulaSpy;
using Excel = Microsoft.Office.Interop.Excel;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: FormulaSpyExample Sheet1!A1=5 B1==A1*2 ...");
            return 1;
        }
        var excel = new XlApplication();
        var cells = excel.AddWorkbook("Book1").Enter(args);

        AddInHost.Load(typeof(DnaStartup).Assembly, excel);
        Console.WriteLine("Add-in loaded.");
        ExcelDnaHelper helper = ExcelDnaHelper.Instance;
        Console.WriteLine("Active workbook: " + helper.ActiveWorkbook.Name);
        Console.WriteLine("Sheets: " + string.Join(", ", helper.GetSheetNames()));
        foreach (Excel.Range cell in cells)
            Console.WriteLine("{0}!{1}: {2}  ->  {3}", cell.Worksheet.Name, cell.Address[false, false], cell.Formula, cell.Text);

        AddInHost.Unload();
        Console.WriteLine("Add-in unloaded; Excel shutting down seen: " + helper.ExcelIsShuttingDown + "; helper disposed: " + helper.IsDisposed);
        return 0;
    }
}
