using System;
using System.Collections.Generic;
using System.Linq;
using HostSupport;
using JalbeVex.CommonForExcelAddins.Parsers;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
    public static class WorkbookExtensions
    {
        /// <summary>
        /// The workbook's full name; throws when the workbook can no longer be reached.
        /// </summary>
        public static string GetFullName(Excel.Workbook workbook)
        {
            return workbook.FullName;
        }

        /// <summary>
        /// The workbook's name, as Excel shows it in the window title.
        /// </summary>
        public static string GetName(Excel.Workbook workbook)
        {
            return workbook.Name;
        }

        /// <summary>
        /// The handle of the workbook's first window; 0 while it has none yet.
        /// </summary>
        public static int GetFirstWindowHwnd(Excel.Workbook workbook)
        {
            Excel.Window window = GetWindows(workbook).FirstOrDefault();
            return window == null ? 0 : window.Hwnd;
        }

        public static IEnumerable<Excel.Window> GetWindows(Excel.Workbook workbook)
        {
            return workbook.Windows.Cast<Excel.Window>();
        }

        /// <summary>
        /// One series of a chart whose formula refers to another workbook.
        /// </summary>
        public class ChartWrapper
        {
            private Excel.Chart chart;
            private readonly string formula;

            public ChartWrapper(Excel.Chart chart, string formula)
            {
                this.chart = chart;
                this.formula = formula;
            }

            /// <summary>
            /// The chart.
            /// </summary>
            public Excel.Chart GetChart()
            {
                return chart;
            }

            /// <summary>
            /// The series formula.
            /// </summary>
            public string GetFormula()
            {
                return formula;
            }

            public void Clear()
            {
                chart = null;
            }
        }

        /// <summary>
        /// The cells, names and chart series (embedded or on chart sheets) of the workbook whose
        /// formulas refer to other workbooks, by the workbook as the formula names it: a file name,
        /// or a path and file name ("C:\d\a.xlsx" for 'C:\d\[a.xlsx]S1'!A1).
        /// </summary>
        public static Dictionary<string, List<object>> FindExternallLinkCells(this Excel.Workbook workbook, bool cellFormulas, bool names, bool charts)
        {
            var links = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                if (cellFormulas)
                    foreach (Excel.Range cell in sheet.UsedRange)
                        if (cell.HasFormula)
                            AddLinks(links, (string)cell.FormulaLocal, cell);
                if (charts)
                    foreach (Excel.ChartObject chartObject in (Excel.ChartObjects)sheet.ChartObjects())
                        AddChartLinks(links, chartObject.Chart);
            }
            if (charts)
                foreach (Excel.Chart chart in workbook.Charts)
                    AddChartLinks(links, chart);
            if (names)
                foreach (Excel.Name name in workbook.Names)
                    AddLinks(links, (string)name.RefersTo, name);
            return links;
        }

        private static void AddChartLinks(Dictionary<string, List<object>> links, Excel.Chart chart)
        {
            foreach (Excel.Series series in (Excel.SeriesCollection)chart.SeriesCollection())
                AddLinks(links, series.Formula, new ChartWrapper(chart, series.Formula));
        }

        private static void AddLinks(Dictionary<string, List<object>> links, string formula, object user)
        {
            int readUpTo = 0;
            var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref readUpTo, null, null, null, null, false, null);
            foreach (string file in graph.Refs.Select(r => r.Address).Where(a => a.IndexOf(']') > 0)
                         .Select(a => a.Substring(0, a.IndexOf(']')).Replace("[", "").Trim('\'')).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!links.TryGetValue(file, out List<object> users))
                    links.Add(file, users = new List<object>());
                users.Add(user);
            }
        }
    }
}
