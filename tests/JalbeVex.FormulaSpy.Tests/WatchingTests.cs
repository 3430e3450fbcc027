/*
 * Tests what the ExcelDnaHelper watches while the add-in is loaded: its timer, the events each
 * tick raises, the command bars it keeps per workbook, temporary workbooks, function probes,
 * localized function names cached in the registry, and the update check. Because the timer and
 * queued macros run on the message loop, the tests pump that loop with Pump instead of sleeping.
 * CommandBarsKept reads the helper's private CommandBarEvents dictionary by reflection to see
 * which workbooks have command bars kept. Each test returns one string from AddInDomain.Run that
 * is compared whole.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelStandIn;
using HostSupport;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class WatchingTests
    {
        /// <summary>
        /// Lets Excel's message loop run, where the helper's timer and queued macros run.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            // Calls DoEvents and sleeps 10 ms in a loop until the time is up, so each call lasts
            // at least the given time.
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Lists the workbook names that key the private CommandBarEvents field, sorted so the
        /// result does not depend on insertion order.
        /// </summary>
        private static string CommandBarsKept() =>
            string.Join(",", ((Dictionary<string, List<Microsoft.Office.Core.CommandBars>>)typeof(JalbeVex.CommonForExcelAddins.ExcelDnaHelperBase)
                .GetField("CommandBarEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ExcelDnaHelper.Instance)).Keys.OrderBy(name => name));

        [Fact]
        public void TheStartSetsTheTimerGoingAndUnloadingStopsIt()
        {
            string seen = AddInDomain.Run(() =>
            {
                AddInDomain.LoadInto("Sheet1!A1=1");
                int ticks = 0;
                // Counts the event raised on each tick to see whether the timer is running.
                ExcelDnaHelper.Instance.OnExcelCommandBars_Update += () => ticks++;
                // Pumps long enough for a tick while loaded, then just as long after Unload, and
                // no tick may arrive in the second span.
                Pump(700);
                int whileLoaded = ticks;
                AddInHost.Unload();
                Pump(700);
                return (whileLoaded > 0) + " " + (ticks == whileLoaded);
            });

            Assert.Equal("True True", seen);
        }

        [Fact]
        public void EachTickCheckRaisesItsEventOnTheChangeItWatchesOnly()
        {
            // One expected log per step, in order: the first tick after load reports zoom, the
            // active window and the window count, and the second step, with nothing changed,
            // reports nothing.
            string[] expected = { "zoom window:Book1 windows:1", "", "copied:5", "ribbon", "window:Book2", "window:Book2:2 windows:2", "zoom" };
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=5");
                var helper = ExcelDnaHelper.Instance;
                var log = new StringBuilder();
                helper.ZoomChanged += () => log.Append("zoom ");
                helper.CopyCells += text => log.Append("copied:" + text + " ");
                helper.RibbonHeightChanged += changed => log.Append("ribbon ");
                helper.OnNewWindowActivated += () => log.Append("window:" + helper.App.ActiveWindow.Caption + " ");
                helper.ViewWindowsChanged += () => log.Append("windows:" + helper.ViewWindowsCount + " ");
                int steps = 0;
                // Each step takes its expected log from AddInDomain.Values with a running index,
                // then clears the log before making its change.
                Func<Action, string> step = change =>
                {
                    string wanted = AddInDomain.Values[steps++];
                    log.Clear();
                    change();
                    // Waits for the tick that reports the change, a few seconds at most; a change
                    // that should raise nothing is given two ticks.
                    var clock = Stopwatch.StartNew();
                    do
                        Pump(50);
                    while ((log.ToString().Trim() != wanted && clock.ElapsedMilliseconds < 5000) || (wanted == "" && clock.ElapsedMilliseconds < 500));
                    return "[" + log.ToString().Trim() + "]";
                };
                // Removing PasteFormatting from DisabledMso is seen as a copy and raises CopyCells
                // with the cell's 5; a new workbook raises only the window event, a second window
                // on it also changes the count to 2, and a zoom raises only ZoomChanged.
                return step(() => { }) + step(() => { }) + step(() => excel.DisabledMso.Remove("PasteFormatting"))
                    + step(() => excel.Ribbon.Height = 60) + step(() => excel.AddWorkbook("Book2", "Sheet1"))
                    + step(() => excel.FindWorkbook("Book2").NewWindow()) + step(() => ((XlWindow)excel.ActiveWindow).Zoom = 200);
            }, expected);

            Assert.Equal(string.Concat(expected.Select(e => "[" + e + "]")), seen);
        }

        [Fact]
        public void NewAndOpenedWorkbooksHaveTheirCommandBarsKeptUntilTheyClose()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1");
                // A temp workbook made first does not show up in the list, so no command bars are
                // kept for it.
                ExcelDnaHelper.Instance.CreateTempWorkbook("Scratch");
                string atStart = CommandBarsKept();
                // A workbook added through the interop Workbooks collection is listed at once,
                // with no pumping.
                Excel.Workbook added = ((Excel.Application)excel).Workbooks.Add();
                string afterNew = CommandBarsKept();
                excel.OpenWorkbook("Report", "Sheet1");
                // An opened workbook is listed only after the message loop has run, so the test
                // pumps here.
                Pump(400);
                string afterOpen = CommandBarsKept();
                // Closing Book2 drops its entry, so the last list holds only Plan and Report.
                added.Close();
                excel.OpenWorkbook("Plan", "Sheet1");
                Pump(400);
                return atStart + "|" + afterNew + "|" + afterOpen + "|" + CommandBarsKept();
            });

            Assert.Equal("|Book2|Book2,Report|Plan,Report", seen);
        }

        [Fact]
        public void ATempWorkbookIsHiddenAndSavedInTheTempFolderAndThePreviousOneStaysActive()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1");
                var helper = ExcelDnaHelper.Instance;
                Excel.Workbook temp = helper.CreateTempWorkbook("Scratch");
                // The file must be in the temp folder and be named after the given name with
                // .xlsx.
                bool inTemp = temp.FullName.StartsWith(Path.GetTempPath()) && temp.FullName.EndsWith(Path.DirectorySeparatorChar + "Scratch.xlsx");
                // Expects the temp workbook's single window to be hidden, the workbook saved,
                // Book1 still active, EnableEvents, ScreenUpdating and DisplayAlerts all true
                // again, reading SharedTempWorkbook twice to give the same object, and 3 workbook
                // names.
                return string.Join(" ", inTemp, temp.Windows.Cast<Excel.Window>().Single().Visible, temp.Saved, helper.ActiveWorkbookName,
                    excel.EnableEvents, excel.ScreenUpdating, excel.DisplayAlerts, helper.SharedTempWorkbook == helper.SharedTempWorkbook, helper.WorkbookNames.Count);
            });

            Assert.Equal("True False True Book1 True True True True 3", seen);
        }

        [Fact]
        public void FunctionProbesAnswerFalseInThisExcelAndAskItOnlyOnce()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1");
                var helper = ExcelDnaHelper.Instance;
                // The three probes all answer False and leave three entries in the result cache.
                string first = string.Join(" ", helper.IsFunctionAvailable_Lambda, helper.IsFunctionAvailable_Let, helper.IsFunctionAvailable_Unique, Evaluation.ResultCache.results.Count);
                // After the cache is cleared, asking again still gives False and the count stays
                // 0, so the helper keeps its first answer and does not ask Excel again.
                Evaluation.ResultCache.results.Clear();
                return first + " | " + helper.IsFunctionAvailable_Lambda + " " + Evaluation.ResultCache.results.Count + " " + excel.DisplayAlerts;
            });

            Assert.Equal("False False False 3 | False 0 True", seen);
        }

        [Fact]
        public void AGermanExcelsFunctionNamesAreDerivedOnceThenReadFromTheRegistry()
        {
            // Each application domain has its own view of Mono's registry, so the registry is
            // only ever touched in the add-in's domain.
            Func<string> load = () =>
            {
                // values[0] is the UI language ID, or empty when the call only cleans up;
                // values[1] says what to do to the cached value first.
                string[] values = AddInDomain.Values;
                const string name = "Function Translations (1031)";
                // The cached names are stored under this key, in a value named with the language
                // ID.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\JalbeVex\FD_FORMULAS");
                if (values[1] == "clear")
                    key.DeleteValue(name, false);
                if (values[1] == "tamper")
                    key.SetValue(name, ((string)key.GetValue(name)).Replace("<sum>summe</sum>", "<sum>summe-aus-dem-cache</sum>"));
                if (values[0] == "")
                    return "";
                var excel = new XlApplication { UILanguage = int.Parse(values[0]) };
                excel.AddWorkbook("Book1", "Sheet1");
                AddInHost.Load(typeof(DnaStartup).Assembly, excel);
                var helper = ExcelDnaHelper.Instance;
                // Opened again: under Mono a key opened before does not see what a key closed since wrote.
                key = Registry.CurrentUser.OpenSubKey(@"Software\JalbeVex\FD_FORMULAS");
                // For English the names stay as they are and no value is written, so the Contains
                // check is null and prints as empty; for German the names are translated and the
                // value is written.
                return string.Join(" ", helper.GetLocalFunctionNameLower("SUM"), helper.GetLocalFunctionNameLower("If"), helper.GetLocalFunctionNameLower("PI"),
                    excel.Workbooks.Count, (key.GetValue(name) as string)?.Contains("<sum>summe</sum>"));
            };
            try
            {
                Assert.Equal("sum if pi 1 ", AddInDomain.Run(load, "1033", "clear"));
                Assert.Equal("summe wenn pi 1 True", AddInDomain.Run(load, "1031", ""));
                // A second start takes the names from the registry, not from Excel.
                Assert.Equal("summe-aus-dem-cache wenn pi 1 False", AddInDomain.Run(load, "1031", "tamper"));
            }
            finally
            {
                // An empty language skips the load and only deletes the cached value.
                AddInDomain.Run(load, "", "clear");
            }
        }

        [Fact]
        public void TheUpdateCheckShowsTheToastForANewerVersionAndNotForTheSameOne()
        {
            // The update check is due only on a first run, so the add-in's settings file is kept
            // aside and deleted, then put back in finally.
            string settings = Path.Combine(new SettingsDataAccess("FD_FORMULAS").Folder, "settings.xml");
            byte[] kept = File.Exists(settings) ? File.ReadAllBytes(settings) : null;
            File.Delete(settings);
            try
            {
                string seen = AddInDomain.Run(() =>
                {
                    string offered = typeof(DnaStartup).Assembly.GetName().Version.ToString();
                    // Port 0 lets the system pick a free port; the listener is stopped at once so
                    // the HttpListener can use that port.
                    var port = new TcpListener(IPAddress.Loopback, 0);
                    port.Start();
                    string address = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/update";
                    port.Stop();
                    var server = new HttpListener();
                    server.Prefixes.Add(address + "/");
                    server.Start();
                    // A background thread answers each request with JSON built from the current
                    // value of offered, so changing offered below changes what later checks
                    // receive.
                    new Thread(() =>
                    {
                        try
                        {
                            while (true)
                            {
                                HttpListenerContext request = server.GetContext();
                                byte[] answer = Encoding.UTF8.GetBytes("{\"version\": \"" + offered + "\", \"url\": \"" + address + "/get\", \"notes\": \"\"}");
                                request.Response.OutputStream.Write(answer, 0, answer.Length);
                                request.Response.Close();
                            }
                        }
                        catch (HttpListenerException)
                        {
                            // The server was stopped.
                        }
                    }) { IsBackground = true }.Start();

                    // A first run, so the check is due: it asks 20 seconds after the start.
                    AddInDomain.LoadInto("Sheet1!A1=1");
                    // Points the add-in's check at the local server after the load.
                    ServiceRegistry.GetDataAccess().TryUpdateSetting("UpdateAddress", address + "/");
                    DateTime today = DateTime.UtcNow.Date;
                    UpdateHelper.ProductInfo same;
                    // A direct check against the same version succeeds but is not newer, so no
                    // toast should follow from it.
                    string sameVersion = ExcelDnaHelper.Instance.TryCheckForUpdates(out same) + " " + same.IsNewer();
                    // From here on the server offers a higher version, so the scheduled check
                    // should show the toast.
                    offered = "99.0";
                    var clock = Stopwatch.StartNew();
                    // Waits up to 40 seconds for the first form to open, to leave room for the
                    // 20-second delay.
                    while (Application.OpenForms.Count == 0 && clock.Elapsed.TotalSeconds < 40)
                        Pump(200);
                    Form toast = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    server.Stop();
                    DateTime checkedOn = ServiceRegistry.GetDataAccess().LastUpdateCheck;
                    // The check date may equal today taken before or after the wait, in case the
                    // day changes while waiting.
                    return sameVersion + " | " + toast?.Controls[0].Text + " " + (checkedOn == today || checkedOn == DateTime.UtcNow.Date);
                });

                Assert.Equal("True False | Version 99.0 is available. True", seen);
            }
            finally
            {
                // Deletes whatever the test wrote and restores the saved bytes when there were
                // any.
                File.Delete(settings);
                if (kept != null)
                    File.WriteAllBytes(settings, kept);
            }
        }
    }
}
