/*
 * Wraps Excel's application object, reached through Excel-DNA, for an add-in: it caches facts
 * about Excel, polls Excel's state and reports changes as events. The App getter is the gate for
 * all Excel access. It returns null once the helper is disposed, throws when called off the thread
 * recorded by BindToExcel, and fetches the application object again when it is missing or stale.
 * StartWatching starts a 250 ms timer whose OnTick runs the checks enabled in MySettings. Each
 * check compares Excel's state with the last value kept in a field and raises events on the
 * registered app services. Worker threads only sleep, then queue their work back to Excel with
 * QueueAsMacro; DisposeManagedResources undoes StartWatching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDna.Integration;
using Excel = Microsoft.Office.Interop.Excel;
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Services;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Events;
using System.Threading;
using IWin32Window = System.Windows.Forms.IWin32Window;
using System.Xml;

namespace JalbeVex.CommonForExcelAddins
{
    public class ExcelDnaHelperBase : DisposableEx
    {
        /// <summary>
        /// Refreshed each time the App getter succeeds, so it holds the last main window handle
        /// that was read, even when App can no longer be reached.
        /// </summary>
        public nint AppHwndCached = IntPtr.Zero;
        /// <summary>
        /// Raised by ClearAllCachedItemsInExcelDnaAndTryToGetAppAgain before and after the
        /// application object is fetched again; exceptions from the handler are swallowed.
        /// </summary>
        public ExcelInfoServiceEvents.EmptyEvent OnMustDisposeGlobalWorkbookEventMonitor;
        public ExcelInfoServiceEvents.EmptyEvent OnMustCreateNewGlobalWorkbookEventMonitor;
        /// <summary>
        /// Raised through RaiseWindowChanged when CheckActiveWindow sees a new workbook and caption
        /// pair.
        /// </summary>
        public ExcelInfoServiceEvents.EmptyEvent OnNewWindowActivated;
        /// <summary>
        /// Static, so it is shared by every instance; the workbook-open path and its delayed
        /// retries check it and stop queuing further work once it is set.
        /// </summary>
        public static bool IsKilling;
        /// <summary>
        /// Set by DisposeNativeResources; after that App returns null, and most members that read
        /// App fall back to their defaults.
        /// </summary>
        private bool IsKilled { get; set; } = false;
        /// <summary>
        /// OnTick reads its Watch flags on every tick, so it must be assigned before StartWatching
        /// starts the timer.
        /// </summary>
        public ExcelDnaHelpSettings MySettings;
        public EventHandler OnLanguageChanged;

        /// <summary>
        /// Reports the state the last tick detected, not a live query of Excel.
        /// </summary>
        public bool IsExcelInEditMode => this.IsEditModeDetected;
        public bool ExcelIsShuttingDown { get; set; }
        private Excel.Application excelApp;
        private int excelVersionCached;
        /// <summary>
        /// Unknown means not read yet; ExcelVersion fills it on first use.
        /// </summary>
        private JalbeVex.Common.Services.Enums.ExcelVersions excelVersion = JalbeVex.Common.Services.Enums.ExcelVersions.Unknown;
        private bool? excelIs32bit;
        /// <summary>
        /// The visible range seen on the last zoom check, used as the baseline for the next
        /// comparison.
        /// </summary>
        private Excel.Range ZoomRange;
        /// <summary>
        /// While true, CheckEditModeChanged does nothing, so the edit mode flag and the Edit fields
        /// stay as they are.
        /// </summary>
        public bool IgnoreEditModeChangeEvent;
        /// <summary>
        /// Key in the form "workbook name:window caption" for the window that was active on the
        /// last check.
        /// </summary>
        private string activeWindowKey;
        /// <summary>
        /// EditCell, EditWorkbook and EditWindowHwnd are captured when edit mode is first detected
        /// and cleared when it is seen to end.
        /// </summary>
        public Excel.Range EditCell;
        public Excel.Workbook EditWorkbook;
        /// <summary>
        /// Compared with the active workbook's first window handle to decide that editing ended in
        /// the same window it began in.
        /// </summary>
        public int EditWindowHwnd;
        private bool IsEditModeDetected { get; set; }
        private JalbeVex.CommonForExcelAddins.Services.EvaluationService evaluationService = new JalbeVex.CommonForExcelAddins.Services.EvaluationService();
        private string activeSheetName;
        public string _ActiveWorkbookName;
        /// <summary>
        /// Keyed by workbook name; holding the CommandBars reference keeps that object, and any
        /// events attached to it, alive while the name stays open.
        /// </summary>
        private Dictionary<string, List<Microsoft.Office.Core.CommandBars>> CommandBarEvents = new Dictionary<string, List<Microsoft.Office.Core.CommandBars>>();
        public int DummyToPreventOptimizingAwayUnusedVariables { get; set; }
        /// <summary>
        /// int.MinValue marks that no height has been read yet, so the first reading is stored
        /// without raising an event.
        /// </summary>
        private int ribbonHeight = int.MinValue;
        /// <summary>
        /// Handles already confirmed to belong to an editor window class, so later ticks skip the
        /// class name lookup for them.
        /// </summary>
        private System.Collections.Generic.HashSet<nint> editorWindowHandles = new System.Collections.Generic.HashSet<nint>();
        /// <summary>
        /// Filled once for known Excel versions and then reused.
        /// </summary>
        private List<System.Drawing.Color> selectionColors;
        /// <summary>
        /// Created on the first read of SharedTempWorkbook and reused after that.
        /// </summary>
        private Excel.Workbook sharedTempWorkbook;
        /// <summary>
        /// Deletes every file whose name starts with "_DELETE_" in the folder the temp locator
        /// returns; each file gets its own try block, so one locked file does not stop the rest.
        /// </summary>
        private void DummyToPreventOptimizingAwayUnusedMethods()
        {
            {
                string[] files = System.IO.Directory.GetFiles(TempFiles.TempFolderLocator.GetTempFolder(), "_DELETE_*");
                for (int j = 0; j < files.Length; j++)
                {
                    string file = files[j];
                    try
                    {
                        CellReferences.FileRetryDeleter.DeleteWithRetries(file, 1, 80);
                    }
                    catch
                    {
                        
                    }
                }

            }
        }
        private void DummyToPreventOptimizingAwayUnusedMethods2()
        {
            // Reading ExcelVersionNumber also fills its cache as a side effect.
            DummyToPreventOptimizingAwayUnusedVariables = ExcelVersionNumber;
        }
        public override void DisposeNativeResources()
        {
            // Once this is set, the App getter returns null on every call.
            IsKilled = true;
        }
        private int excelThreadId;

        /// <summary>
        /// Binds the helper to Excel. Called on Excel's thread, the only thread that may use App.
        /// </summary>
        public void BindToExcel()
        {
            // App compares the current thread's managed id with this value, so BindToExcel must
            // run on Excel's thread before App is read.
            excelThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        private System.Windows.Forms.Timer watchTimer;
        private Thread updateCheckThread;

        /// <summary>
        /// Sets the watching going, on Excel's thread once the services are registered: the timer
        /// that runs OnTick, the handlers of Excel's workbook open and new workbook events, the
        /// function-name translations and the update check.
        /// </summary>
        public void StartWatching()
        {
            // A Windows Forms timer raises Tick on the thread that created it, so OnTick runs on
            // Excel's thread and may use App; it fires about four times a second.
            watchTimer = new System.Windows.Forms.Timer { Interval = 250 };
            watchTimer.Tick += (sender, e) => OnTick();
            watchTimer.Start();
            // The same method groups are removed in DisposeManagedResources, which is what lets
            // the unsubscribe match.
            App.WorkbookOpen += OnWorkbookOpen;
            App.NewWorkbook += OnNewWorkbook;
            // This runs synchronously, and on a non-English UI with no cached registry entry it
            // may create, fill and close a temporary workbook.
            LoadFunctionTranslations();
            // The update thread is only started when CheckForUpdates says a check is due.
            StartUpdateCheck();
        }

        /// <summary>
        /// Stops what StartWatching set going, while Excel can still be reached.
        /// </summary>
        public override void DisposeManagedResources()
        {
            // A null timer means StartWatching never ran, so there are no handlers to remove and
            // App is not touched.
            if (watchTimer == null) return;
            watchTimer.Dispose();
            App.WorkbookOpen -= OnWorkbookOpen;
            App.NewWorkbook -= OnNewWorkbook;
            // WaitThenCheckForUpdates catches the abort during its 20 second sleep and returns
            // quietly.
            updateCheckThread?.Abort();
        }

        /// <summary>
        /// Keeps a reference to Excel's command bars for each workbook, so their events stay
        /// connected while the workbook is open.
        /// </summary>
        private void EnsureCommandBarsProcessed(Excel.Workbook workbook)
        {
            // Null workbooks and names already present are skipped, so each workbook name gets one
            // entry; two open workbooks with the same name share an entry.
            if (workbook == null || CommandBarEvents.ContainsKey(workbook.Name)) return;
            // App.CommandBars belongs to the whole application, so each entry holds a reference to
            // the same Excel collection under a different workbook name.
            CommandBarEvents[workbook.Name] = new List<Microsoft.Office.Core.CommandBars> { App.CommandBars };
        }

        /// <summary>
        /// Drops the command bars of workbooks that are closed and takes those of the active one.
        /// </summary>
        private void RefreshCommandBarEventListener()
        {
            // Takes a snapshot of the open workbook names; ToList on the stale keys lets entries
            // be removed without changing the collection being enumerated.
            List<string> open = WorkbookNames;
            foreach (string name in CommandBarEvents.Keys.Where(n => !open.Contains(n)).ToList())
                CommandBarEvents.Remove(name);
            // Runs after the pruning, so the active workbook is always tracked even when it was
            // just pruned under a reused name.
            EnsureCommandBarsProcessed(App.ActiveWorkbook);
        }
        private Dictionary<string, string> localFunctionNames;
        private Dictionary<string, string> englishFunctionNames;
        private Excel.Workbook lastActiveWorkbook;
        public ExcelInfoServiceEvents.EmptyEvent OnExcelCommandBars_Update;


        /// <summary>
        /// The first call only records the ribbon height. Later calls raise the event only when it
        /// differs: a change from 150 to 120 raises once and stores 120, and the next tick at 120
        /// raises nothing.
        /// </summary>
        private void CheckRibbonHeight()
        {
            int height = HostSupport.ServiceRegistry.GetAppServices().App.CommandBars["Ribbon"].Height;
            if (ribbonHeight == int.MinValue)
            {
                ribbonHeight = height;
                return;
            }
            if (height != ribbonHeight)
            {
                ribbonHeight = height;
                HostSupport.ServiceRegistry.GetAppServices().RaiseRibbonHeightChanged(true);
            }
        }
        public bool IsOnExcelThread => System.Threading.Thread.CurrentThread.ManagedThreadId == excelThreadId;
        /// <summary>
        /// Reads the handle live through App, so it throws off Excel's thread.
        /// </summary>
        public int AppHwnd => this.App.Hwnd;
        /// <summary>
        /// The order of checks matters: killed first, so a disposed helper returns null on any
        /// thread; then the thread check; then a lazy fetch of the application object.
        /// </summary>
        public Excel.Application App
        {
            get
            {
                if (IsKilled) return null;
                if (!this.IsOnExcelThread) throw new System.Exception("App accessed on wrong thread");
                if (excelApp == null)
                    ClearAllCachedItemsInExcelDnaAndTryToGetAppAgain();
                try
                {
                    // The fetch can leave excelApp null when Excel-DNA has no application; callers
                    // then get null.
                    if (excelApp == null) return excelApp;
                    // Reading Hwnd doubles as a liveness probe, because a stale COM reference
                    // throws here and sends control to the catch, which fetches the object again.
                    AppHwndCached = new IntPtr(excelApp.Hwnd);
                }
                catch
                {
                    // Retries once with a freshly fetched object; a failure of this second read is
                    // not caught here.
                    ClearAllCachedItemsInExcelDnaAndTryToGetAppAgain();
                    AppHwndCached = new IntPtr(excelApp.Hwnd);
                }
                return excelApp;
            }
        }
        public bool ScreenUpdating
        {
            get
            {
                // With no application, the getter reports screen updating as on.
                if (this.App == null) return true;
                {
                    return this.App.ScreenUpdating;
                }
            }
            set
            {
                if (this.App == null) return;
                try
                {
                    // Writes only on a real change, and sets the wait cursor while updating is off
                    // and the default cursor when it is back on.
                    if (value != this.App.ScreenUpdating)
                    {
                        this.App.ScreenUpdating = value;
                        if (value)
                            this.App.Cursor = Excel.XlMousePointer.xlDefault;
                        else
                            this.App.Cursor = Excel.XlMousePointer.xlWait;
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions that the checker classes as Excel being busy are dropped, which
                    // leaves the setting unchanged; all others propagate.
                    if (!Helpers.ComExceptionChecker.IsExcelBusy(ex))
                        throw;
                }
            }
        }
        public bool EnableEvents
        {
            get
            {
                if (this.App == null) return true;
                return this.App.EnableEvents;
            }
            set
            {
                if (this.App == null) return;
                // The extension method does the actual write; with no application, the setter does
                // nothing.
                global::App.Extensions.ApplicationExtensions.SetEnableEvents(this.App, value);
                return;
            }
        }
        /// <summary>
        /// Same as the ScreenUpdating setter but leaves the mouse cursor alone, for short internal
        /// operations like CreateTempWorkbook.
        /// </summary>
        public bool ScreenUpdating_And_NoSetCursor
        {
            set
            {
                if (this.App == null) return;
                try
                {
                    if (this.App.ScreenUpdating != value)
                        this.App.ScreenUpdating = value;
                }
                catch (System.Exception ex)
                {
                    if (!Helpers.ComExceptionChecker.IsExcelBusy(ex))
                        throw;
                }
            }
        }
        /// <summary>
        /// Turns screen updating and events off so the new workbook does not flash and Excel raises
        /// no application events, including NewWorkbook, for it. It saves the workbook as .xlsx in
        /// a folder of its own and gives focus back to the workbook that was active. The finally
        /// block restores both settings even when adding or saving fails.
        /// </summary>
        public Excel.Workbook CreateTempWorkbook(string name)
        {
            var screenUpdating = this.ScreenUpdating;
            var enableEvents = this.EnableEvents;
            try
            {
                this.ScreenUpdating_And_NoSetCursor = false;
                this.EnableEvents = false;

                // Remembered before the add, because Workbooks.Add makes the new workbook the
                // active one.
                var activeWorkbook = ActiveWorkbook;
                {
                    App.Workbooks.Add();
                    // Relies on the add having just activated the new workbook.
                    var newWorkbook = ActiveWorkbook;
                    WorkbookExtensions.GetWindows(newWorkbook).First().Visible = false;

                    // Alerts are off for the SaveAs so no dialog stops it; afterwards they are
                    // turned back on.
                    global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(App, false);
                    // A folder named by a GUID without hyphens per call, so two calls with the
                    // same name never write to the same path.
                    var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString().Replace("-", ""));
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    var filePath = Path.Combine(folder, name + ".xlsx");
                    newWorkbook.SaveAs(filePath, Excel.XlFileFormat.xlOpenXMLWorkbook, AccessMode: Excel.XlSaveAsAccessMode.xlNoChange);
                    global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(App, true);

                    // Returns focus to the workbook that was active before, so the hidden workbook
                    // does not stay active.
                    if (activeWorkbook != null)
                        activeWorkbook.Activate();
                    return newWorkbook;
                }
            }
            finally
            {
                this.ScreenUpdating_And_NoSetCursor = screenUpdating;
                this.EnableEvents = enableEvents;
            }
        }
        
        /// <summary>
        /// Handles Excel's NewWorkbook event: it keeps the command bars reference and remembers the
        /// workbook, so ActiveWorkbook can fall back to it; errors are logged without showing
        /// anything.
        /// </summary>
        private void OnNewWorkbook(Excel.Workbook workbook)
        {
            try
            {
                EnsureCommandBarsProcessed(workbook);
                this.lastActiveWorkbook = workbook;
            }
            catch (System.Exception ex)
            {
                HostSupport.ServiceRegistry.GetLogger()?.LogErrorSilent(ex);
            }
        }
        /// <summary>
        /// Falls back when Excel reports no active workbook. With none open it returns null. With
        /// exactly one open, it returns that one and tries to activate it. With two or more, it
        /// returns the last remembered workbook if its name can still be read; a closed workbook
        /// throws there and gives null.
        /// </summary>
        public Excel.Workbook ActiveWorkbook
        {
            get
            {
                if (this.App == null) return null;
                {
                    if (this.App.ActiveWorkbook != null)
                    {
                        // Every successful read refreshes the remembered workbook that the later
                        // fallbacks use.
                        lastActiveWorkbook = this.App.ActiveWorkbook;
                        return lastActiveWorkbook;
                    }
                    if (this.App.Workbooks.Count == 0) return null;
                    if (this.App.Workbooks.Count == 1)
                    {
                        lastActiveWorkbook = this.App.Workbooks[1];
                        try
                        {
                            lastActiveWorkbook.Activate();
                        }
                        catch
                        {

                        }
                        return lastActiveWorkbook;
                    }
                    if (lastActiveWorkbook != null)
                    {
                        try
                        {
                            // Reading Name serves as a check that the remembered COM object still
                            // refers to an open workbook.
                            return (lastActiveWorkbook.Name.Length > 0) ? lastActiveWorkbook : null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    return null;
                }
            }
        }
        /// <summary>
        /// Handles Excel's WorkbookOpen event. A first window handle of 0 means the workbook has no
        /// window yet, so the check is repeated later; otherwise the command bars are refreshed
        /// after a short delay.
        /// </summary>
        private void OnWorkbookOpen(Excel.Workbook workbook)
        {
            try
            {
                if (ExcelDnaHelperBase.IsKilling) return;
                {
                    if (WorkbookExtensions.GetFirstWindowHwnd(workbook) == 0)
                    {
                       RetryWorkbookOpenLater(workbook);
                    }
                    else
                    {
                        RefreshCommandBarsLater();
                    }
                }
            }
            catch (System.Exception ex)
            {
                HostSupport.ServiceRegistry.GetLogger()?.LogErrorSilent(ex);
            }
        }
        private void RefreshCommandBarsLater()
        {
            // The wait runs on a new thread so Excel's thread is not blocked; the refresh itself
            // is queued back to Excel.
            new Thread(new ThreadStart(WaitThenRefreshCommandBars)).Start();
        }
        /// <summary>
        /// Waits about 100 ms on a worker thread, then queues the check back onto Excel's macro
        /// context. It repeats, with no limit, for as long as the check still returns zero. Once it
        /// is nonzero, it hands the workbook to OnWorkbookOpen.
        /// </summary>
        private void RetryWorkbookOpenLater(Excel.Workbook workbook)
        {
            if (ExcelDnaHelperBase.IsKilling) return;
            {
                new Thread(() =>
                {
                    // Sleeping here, off Excel's thread, gives Excel time to create the workbook's
                    // window.
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        // QueueAsMacro runs the lambda later on Excel's thread, when Excel can
                        // take macro calls, so App and the workbook may be used inside it.
                        ExcelDna.Integration.ExcelAsyncUtil.QueueAsMacro(() =>
                        {
                            // Checked again because the helper may have started shutting down
                            // during the wait.
                            if (ExcelDnaHelperBase.IsKilling) return;
                            try
                            {
                                if (WorkbookExtensions.GetFirstWindowHwnd(workbook) == 0)
                                    RetryWorkbookOpenLater(workbook);
                                else
                                    OnWorkbookOpen(workbook);
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch (System.Exception ex)
                    {
                        HostSupport.ServiceRegistry.GetLogger()?.LogError(ex);
                    }
                }).Start();
            }
        }
        /// <summary>
        /// Runs the enabled checks in a fixed order inside one try block, so an exception in one
        /// check skips the checks after it for that tick only. For example, a throwing zoom check
        /// leaves edit mode, paste, ribbon, window and count unchecked until the next tick 250 ms
        /// later. Errors are logged silently, and a failing logger is ignored too.
        /// </summary>
        private void OnTick()
        {
            try
            {
                if (MySettings.WatchZoom())
                    this.CheckZoomChanged();

                if (MySettings.WatchEditMode())
                    this.CheckEditModeChanged();

                if (MySettings.WatchPaste())
                    this.CheckPasteAvailable();

                if (MySettings.WatchRibbonHeight())
                    this.CheckRibbonHeight();

                if (MySettings.WatchActiveWindow())
                    this.CheckActiveWindow();

                // This event is not gated by a setting; it fires on every tick while a handler is
                // attached.
                if (OnExcelCommandBars_Update != null)
                    this.FireCommandBarUpdateEvent();

                if (MySettings.WatchWindowCount())
                    CheckWindowCountChanged();
            }
            catch (System.Exception ex)
            {
                try
                {
                    HostSupport.ServiceRegistry.GetLogger()?.LogErrorSilent(ex);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Handler exceptions are dropped so a failing subscriber cannot break the remaining checks
        /// of the tick.
        /// </summary>
        private void FireCommandBarUpdateEvent()
        {
            try
            {
                OnExcelCommandBars_Update();
            }
            catch
            {

            }
        }
        /// <summary>
        /// The thread is kept in a field so DisposeManagedResources can abort it.
        /// </summary>
        private void StartUpdateCheck()
        {
            if (!this.CheckForUpdates()) return;
            (updateCheckThread = new Thread(new ThreadStart(this.WaitThenCheckForUpdates))).Start();
        }
        /// <summary>
        /// A check is due when the assembly file and the last recorded check are both at least one
        /// whole day old, or on first run. TimeSpan.Days truncates, so 23 hours counts as 0.
        /// Example: assembly 5 days old, last check 2 days ago gives Min(5, 2) = 2 and the check is
        /// due; an assembly written this morning gives 0 and none is due.
        /// </summary>
        private bool CheckForUpdates()
        {
            DateTime assemblyWritten = new System.IO.FileInfo(Helpers.AssemblyInfoReader.GetAssemblyFile(System.Reflection.Assembly.GetExecutingAssembly())).LastWriteTimeUtc;
            var age = DateTime.UtcNow - assemblyWritten;
            int assemblyAgeDays = age.Days;
            age = DateTime.UtcNow - HostSupport.ServiceRegistry.GetDataAccess().LastUpdateCheck;
            int daysSinceLastCheck = age.Days;
            return Math.Min(assemblyAgeDays, daysSinceLastCheck) > 0 || HostSupport.ServiceRegistry.GetDataAccess().IsFirstRun;
        }
        /// <summary>
        /// Exceptions from the handler are swallowed so fetching the application object again still
        /// completes.
        /// </summary>
        private void RaiseMustCreateNewGlobalWorkbookEventMonitor()
        {
            try
            {
                if (OnMustCreateNewGlobalWorkbookEventMonitor != null)
                    OnMustCreateNewGlobalWorkbookEventMonitor();
            }
            catch { }
        }
        private void RaiseMustDisposeGlobalWorkbookEventMonitor()
        {
            try
            {
                if (OnMustDisposeGlobalWorkbookEventMonitor != null)
                    OnMustDisposeGlobalWorkbookEventMonitor();
            }
            catch { }
        }
        /// <summary>
        /// Listeners are told to drop their workbook event monitors before the application object
        /// is replaced, and to build new ones only after it was obtained. If the fetch throws,
        /// excelApp becomes null and no create event is raised.
        /// </summary>
        private Excel.Application ClearAllCachedItemsInExcelDnaAndTryToGetAppAgain()
        {
            try
            {
                RaiseMustDisposeGlobalWorkbookEventMonitor();
                this.excelApp = (Excel.Application)ExcelDnaUtil.Application;
                RaiseMustDisposeGlobalWorkbookEventMonitor();
                RaiseMustCreateNewGlobalWorkbookEventMonitor();
            }
            catch
            {
                excelApp = null;
            }
            return excelApp;
        }
        public int ExcelVersionNumber
        {
            get
            {
                // Zero means not read yet. A failed read returns a fixed 16 without caching it, so
                // the next call tries Excel-DNA again.
                if (this.excelVersionCached == 0)
                {
                    try
                    {
                        this.excelVersionCached = (int)ExcelDnaUtil.ExcelVersion;
                    }
                    catch
                    {
                        return 16;
                    }
                }
                return this.excelVersionCached;
            }
        }
        public ExcelVersions ExcelVersion
        {
            get
            {
                if (this.excelVersion == ExcelVersions.Unknown)
                    this.excelVersion = (ExcelVersions)ExcelVersionNumber;
                return this.excelVersion;
            }
        }
        public bool ExcelIs32bit
        {
            get
            {
                // Computed once from the version and cached for the helper's lifetime.
                if (!this.excelIs32bit.HasValue)
                    this.excelIs32bit = new CellReferences.ExcelBitnessChecker(this.ExcelVersion).ExcelIs32bit;
                return this.excelIs32bit.Value;
            }
        }
        /// <summary>
        /// Only active while the app services report live zoom tracking. It compares the A1 address
        /// of the visible range with the one stored last time, so any change of that address,
        /// including a scroll, raises the event. On the first run the stored range is null and its
        /// address differs, so the event fires once to set the baseline.
        /// </summary>
        private void CheckZoomChanged()
        {
            if (HostSupport.ServiceRegistry.GetAppServices().IsZoomChangedLive)
            {
                Excel.Range visibleRange = null;
                try
                {
                    visibleRange = global::App.Extensions.ApplicationExtensions.GetVisibleRange(HostSupport.ServiceRegistry.GetAppServices().App);
                }
                catch
                {
                    // When the visible range cannot be read, the tick is skipped and the baseline
                    // is kept.
                    return;
                }

                try
                {
                    // Probes the stored range; a stale COM range throws here, and the catch
                    // replaces it with the current range, so no event is raised on that tick.
                    _ = this.ZoomRange?.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                }
                catch
                {
                    this.ZoomRange = visibleRange;
                }
                {
                    // Example: a stored A1:T40 against a current A1:Z55 after zooming out raises
                    // the event and stores the new range; the next tick finds them equal.
                    if (visibleRange != null)
                        if (this.ZoomRange?.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing] != visibleRange.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
                        {
                            HostSupport.ServiceRegistry.GetAppServices().RaiseZoomChangedEvent();
                            this.ZoomRange = visibleRange;
                        }
                }
            }
        }

        /// <summary>
        /// The null-conditional chain makes the check a no-op while there is no active workbook.
        /// Otherwise, opening a second window on the same workbook changes the count from 1 to 2,
        /// and the new count is stored before the event is raised.
        /// </summary>
        private void CheckWindowCountChanged()
        {
            if (HostSupport.ServiceRegistry.GetAppServices()?.App?.ActiveWorkbook?.Windows != null)
            {
                if (HostSupport.ServiceRegistry.GetAppServices().ViewWindowsCount != HostSupport.ServiceRegistry.GetAppServices().ActiveWorkbook.Windows.Count)
                {
                    HostSupport.ServiceRegistry.GetAppServices().ViewWindowsCount = HostSupport.ServiceRegistry.GetAppServices().ActiveWorkbook.Windows.Count;
                    HostSupport.ServiceRegistry.GetAppServices().RaiseViewWindowsChanged();
                }
            }
        }
        /// <summary>
        /// Uses whether the PasteFormatting control is enabled as a sign that copied cells are on
        /// the clipboard. The copy event fires only on the change from not available to available,
        /// with text read from the current selection. The state is stored every tick, so a copy
        /// raises the event once and later ticks stay quiet until paste becomes unavailable again.
        /// </summary>
        private void CheckPasteAvailable()
        {
            bool pasteEnabled = HostSupport.ServiceRegistry.GetAppServices().App.CommandBars.GetEnabledMso("PasteFormatting");
            if (!HostSupport.ServiceRegistry.GetAppServices().IsPasteAvailable & pasteEnabled)
            {
                Excel.Range selection = this.App.Selection as Excel.Range;
                // A selection that is not a range, such as a shape, gives null here and no event,
                // although the available state is still stored below.
                if (selection != null)
                {
                    string clip_text = RangeExtensions.GetCopiedText(selection, true, false);
                    HostSupport.ServiceRegistry.GetAppServices().RaiseCopyCellsEvent(clip_text);
                }
            }
            HostSupport.ServiceRegistry.GetAppServices().IsPasteAvailable = pasteEnabled;
        }
        /// <summary>
        /// Treats a disabled FileNewDefault command as a sign of cell editing. Entry is confirmed
        /// only when focus is on an editor window class, which avoids false starts while a dialog
        /// disables the command. Exit is accepted only when focus is on the grid class and the
        /// active workbook's first window is the one where editing began. If not, edit mode stays
        /// set, even when the command is enabled again.
        /// </summary>
        private void CheckEditModeChanged()
        {
            if (!this.IgnoreEditModeChangeEvent && HostSupport.ServiceRegistry.GetAppServices().App != null)
            {
                bool editing;
                // The assignment inside the condition keeps the command's result; the focus checks
                // below run only while edit mode is not yet set.
                if ((editing = !HostSupport.ServiceRegistry.GetAppServices().App.CommandBars.GetEnabledMso("FileNewDefault")) && !this.IsEditModeDetected)
                {
                    IntPtr focus = CellReferences.NativeWindowMethods.GetFocus();
                    // No focused window at all is taken as not editing.
                    if (focus == IntPtr.Zero)
                        editing = false;
                    else if (!editorWindowHandles.Contains(focus))
                    {
                        // Window class names are compared in lower case; only these two classes
                        // count as editors, and a confirmed handle is cached so later checks skip
                        // this lookup.
                        string lower = CellReferences.NativeWindowMethods.GetWindowClassName(focus).ToLower();
                        if (lower == "excel6" || lower == "excel<")
                            editorWindowHandles.Add(focus);
                        else
                            editing = false;
                    }
                }
                if (editing)
                {
                    // Already set means the event was raised earlier, so it is not repeated.
                    if (this.IsEditModeDetected) return;
                    this.IsEditModeDetected = true;
                    // Captures the cell, workbook and window when editing starts, so the exit
                    // check can tell that focus came back to the same window.
                    this.EditCell = HostSupport.ServiceRegistry.GetAppServices().App.ActiveCell;
                    this.EditWorkbook = HostSupport.ServiceRegistry.GetAppServices().ActiveWorkbook;
                    this.EditWindowHwnd = WorkbookExtensions.GetFirstWindowHwnd(this.EditWorkbook);
                    HostSupport.ServiceRegistry.GetAppServices().RaiseEditModeChanged(this.IsEditModeDetected);
                }
                else
                {
                    if (!this.IsEditModeDetected) return;
                    // The class of the window that now has focus decides, together with the window
                    // match below, whether editing really ended.
                    string lower = CellReferences.NativeWindowMethods.GetWindowClassName(CellReferences.NativeWindowMethods.GetFocus()).ToLowerInvariant();
                    try
                    {
                        bool sameWindow = HostSupport.ServiceRegistry.GetAppServices().ActiveWorkbook != null && WorkbookExtensions.GetFirstWindowHwnd(HostSupport.ServiceRegistry.GetAppServices().ActiveWorkbook) == EditWindowHwnd;
                        if (lower == "excel7" & sameWindow)
                        {
                            // The flag is cleared before the event is raised, so handlers see
                            // IsExcelInEditMode as false.
                            this.IsEditModeDetected = false;
                            HostSupport.ServiceRegistry.GetAppServices().RaiseEditModeChanged(this.IsEditModeDetected);
                            EditCell = null;
                            EditWorkbook = null;
                            EditWindowHwnd = 0;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Builds a key from the workbook name and the window caption, so switching to another
        /// workbook, or to another window of the same workbook whose caption differs, raises the
        /// event once. Example: going from "Book1:Book1" to "Book2:Book2" stores the new key and
        /// raises.
        /// </summary>
        private void CheckActiveWindow()
        {
            Excel.Window window = HostSupport.ServiceRegistry.GetAppServices().App.ActiveWindow;
            if (window == null) return;
            object caption = window.Caption;
            Excel.Workbook workbook = window.Parent as Excel.Workbook;
            string windowKey = string.Format("{0}:{1}", workbook.Name, caption);
            if (windowKey != this.activeWindowKey)
            {
                this.activeWindowKey = windowKey;
                RaiseWindowChanged();
            }
        }
        private void RaiseWindowChanged()
        {
            try
            {
                if (OnNewWindowActivated != null)
                    OnNewWindowActivated();
            }
            catch
            {

            }
        }
        /// <summary>
        /// The cached sheet name is reused until it is cleared. A null or empty value makes the
        /// getter read the active sheet again; a chart sheet is not a Worksheet, so it gives null
        /// and is read again on the next call.
        /// </summary>
        public string ActiveSheetName
        {
            get
            {
                if (string.IsNullOrEmpty(activeSheetName))
                {
                    Excel.Worksheet worksheet = this.App.ActiveSheet as Excel.Worksheet;
                    if (worksheet != null)
                        this.activeSheetName = worksheet.Name;
                    else
                        this.activeSheetName = null;
                }
                return this.activeSheetName;
            }
            // Setting null also clears the cached workbook name; any other value records the name
            // of the workbook that is active at that moment next to it.
            set
            {
                this.activeSheetName = value;
                if (this.activeSheetName == null)
                {
                    _ActiveWorkbookName = null;
                    return;
                }
                var activeWorkbook = ActiveWorkbook;
                {
                    _ActiveWorkbookName = activeWorkbook.Name;
                }
            }
        }
        /// <summary>
        /// On success it refreshes the cached name and returns it; if a COM call throws, it returns
        /// the name cached before, which may belong to an earlier workbook.
        /// </summary>
        public string ActiveWorkbookName
        {
            get
            {
                try
                {
                    if (this.App == null)
                    {
                        _ActiveWorkbookName = null;
                        return null;
                    }
                    var wb = ActiveWorkbook;
                    if (wb == null)
                    {
                        _ActiveWorkbookName = null;
                        return null;
                    }
                    _ActiveWorkbookName = wb.Name;
                }
                catch
                {

                }
                return _ActiveWorkbookName;
            }
        }
        /// <summary>
        /// The Excel collection is 1-based, so the loop runs from 1 to Count inclusive; the names
        /// come out in Excel's workbook order.
        /// </summary>
        public System.Collections.Generic.List<string> WorkbookNames
        {
            get
            {
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                Excel.Workbooks workbooks = this.App.Workbooks;
                for (int index = 1; index <= workbooks.Count; ++index)
                {
                    Excel.Workbook workbook = workbooks[index];
                    names.Add(workbook.Name);
                }
                return names;
            }
        }
        /// <summary>
        /// The enum member's name is passed as the control id, so each member name has to match an
        /// Office control id exactly.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public void ExecuteMso(JalbeVex.Common.Services.Enums.MsoNames name)
        {
            App.CommandBars.ExecuteMso(name.ToString());
        }
        /// <summary>
        /// Looks for the first direct child of the given window with class "EXCEL&lt;" and an empty
        /// title; returns zero while Excel is shutting down or when no such window exists.
        /// </summary>
        public nint GetFormulaEditorPointer(nint excelAppHwnd)
        {
            if (this.ExcelIsShuttingDown) return IntPtr.Zero;
            return CellReferences.NativeWindowMethods.FindWindowEx(excelAppHwnd, IntPtr.Zero, "EXCEL<", "");
        }
        /// <summary>
        /// Looks for the "EXCEL6" window first among the direct children of the main window, then
        /// under its "XLDESK" child; zero when neither search finds it.
        /// </summary>
        public nint GetFormulaInCellEditorPointer(nint excelAppHwnd)
        {
            if (this.ExcelIsShuttingDown) return IntPtr.Zero;
            var editorHwnd = CellReferences.NativeWindowMethods.FindWindowEx(excelAppHwnd, IntPtr.Zero, "EXCEL6", "");
            if (editorHwnd == IntPtr.Zero)
            {
                var deskHwnd = CellReferences.NativeWindowMethods.FindWindowEx(excelAppHwnd, IntPtr.Zero, "XLDESK", "");
                if (deskHwnd != IntPtr.Zero)
                    editorHwnd = CellReferences.NativeWindowMethods.FindWindowEx(deskHwnd, IntPtr.Zero, "EXCEL6", "");
            }
            return editorHwnd;
        }
        /// <summary>
        /// Returns an empty list while shutting down or with no active workbook; otherwise the
        /// sheet names, sorted with the default string comparer.
        /// </summary>
        public List<string> GetSheetNames()
        {
            if (this.ExcelIsShuttingDown) return new List<string>();
            
            List<string> names = new List<string>();
            if (ActiveWorkbook != null)
            {
                foreach (Excel.Worksheet sheet in global::App.Extensions.ApplicationExtensions.GetWorksheets(App))
                {
                    if (sheet != null)
                        names.Add(sheet.Name);
                    else if (sheet is Excel.Chart)
                        names.Add(((Excel.Chart)sheet).Name);
                }
            }
            return names.OrderBy(t => t).ToList();
        }
        public void SetFormulaBarHeight(int height)
        {
            this.App.FormulaBarHeight = height;
        }
        /// <summary>
        /// Writes the referenced range's displayed text, not its underlying value, into the current
        /// selection; for example a cell holding 0.5 and formatted as a percentage gives "50%". An
        /// address that does not resolve does nothing.
        /// </summary>
        public void PasteDisplayText(string fromAddress)
        {
            Excel.Range range = global::App.Extensions.ApplicationExtensions.GetRangeByReference(HostSupport.ServiceRegistry.GetAppServices().App, fromAddress);
            if (range == null) return;
            
            object text = range.Text;
            (HostSupport.ServiceRegistry.GetAppServices().App.Selection as Excel.Range).Value = text;
        }
        /// <summary>
        /// Leading whitespace is ignored before the "=" check, so "  =SUM(A1)" counts as a formula
        /// and "123" does not; any failure to read the active cell gives false.
        /// </summary>
        public bool ActiveCellIsFormula
        {
            get
            {
                try
                {
                    string formula;
                    int row;
                    int column;
                    CellReferences.ActiveCellReader.ReadActiveCell(out formula, out row, out column);
                    return !string.IsNullOrEmpty(formula) && formula.TrimStart().StartsWith("=");
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Seven fixed colors for each of three Excel versions; for any other version the field
        /// stays null, the getter returns null, and the version test is repeated on every read.
        /// </summary>
        public List<System.Drawing.Color> SelectionColors
        {
            get
            {
                if (this.selectionColors == null)
                {
                    if (this.ExcelVersion == ExcelVersions.Excel_2010)
                    {
                        this.selectionColors = new List<System.Drawing.Color>();
                        this.selectionColors.Add(System.Drawing.Color.Blue);
                        this.selectionColors.Add(System.Drawing.Color.Green);
                        this.selectionColors.Add(System.Drawing.Color.Purple);
                        this.selectionColors.Add(System.Drawing.Color.Brown);
                        this.selectionColors.Add(System.Drawing.Color.LimeGreen);
                        this.selectionColors.Add(System.Drawing.Color.Orange);
                        this.selectionColors.Add(System.Drawing.Color.DeepPink);
                    }
                    else if (this.ExcelVersion == ExcelVersions.Excel_2013)
                    {
                        this.selectionColors = new List<System.Drawing.Color>();
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(95, 140, 237));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(235, 94, 96));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(141, 97, 194));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(45, 150, 57));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(191, 76, 145));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(227, 130, 34));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(55, 127, 158));
                    }
                    else if (this.ExcelVersion == ExcelVersions.Excel_2016)
                    {
                        this.selectionColors = new List<System.Drawing.Color>();
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(50, 106, 199));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(192, 53, 62));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(129, 87, 183));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(0, 124, 32));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(189, 62, 154));
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(182, 73, 0)); 
                        this.selectionColors.Add(System.Drawing.Color.FromArgb(38, 115, 146));
                    }
                }
                return this.selectionColors;
            }
        }
        /// <summary>
        /// Created through CreateTempWorkbook with a GUID in its name, so it is saved to its own
        /// file and stays hidden. The reference is then reused without checking whether the
        /// workbook is still open.
        /// </summary>
        public Excel.Workbook SharedTempWorkbook
        {
            get
            {
                if (sharedTempWorkbook == null)
                {
                    sharedTempWorkbook = CreateTempWorkbook(string.Format("JalbeVexSharedTempWorkbook{0}", Guid.NewGuid()));
                }
                return this.sharedTempWorkbook;
            }
        }
        /// <summary>
        /// Moves keyboard focus to the "EXCEL&lt;" window found by GetFormulaEditorPointer; when
        /// none is found, a zero handle is passed on.
        /// </summary>
        public void SetEditModeOnFormulaEditor(nint excelAppHwnd)
        {
            CellReferences.NativeWindowMethods.SetFocus(this.GetFormulaEditorPointer(excelAppHwnd));
        }
        /// <summary>
        /// Reports true when there is no active workbook or when reading its full name throws,
        /// which is used as a test of whether Excel currently accepts object model calls.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public bool IsAppDisabled
        {
            get
            {
                try
                {
                    if (ActiveWorkbook == null)
                        return true;
                    WorkbookExtensions.GetFullName(ActiveWorkbook);
                    return false;
                }
                catch
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// The separator and its string form are cached together; listSeparatorTime is when they
        /// were read, and both count as fresh for 10 seconds.
        /// </summary>
        private char? listSeparator;
        private DateTime lastCheckTime = DateTime.MinValue;
        private DateTime listSeparatorTime = DateTime.MinValue;
        private string listSeparatorString;
        /// <summary>
        /// Takes the first character of Excel's list separator setting. When the user turned off
        /// system separators and uses "," as decimal separator, it returns ";" instead, so "1,5"
        /// stays one argument. Read at t=0, a call at t=9 s is served from cache and one at t=10 s
        /// reads Excel again.
        /// </summary>
        public char ListSeparator
        {
            get
            {
                if (this.listSeparator.HasValue && System.DateTime.Now.Subtract(this.listSeparatorTime).TotalSeconds < 10.0)
                    return this.listSeparator.Value;
                this.listSeparator = ((string)this.App.International[Excel.XlApplicationInternational.xlListSeparator])[0];
                if (!HostSupport.ServiceRegistry.GetAppServices().App.UseSystemSeparators && HostSupport.ServiceRegistry.GetAppServices().App.DecimalSeparator == ",")
                    this.listSeparator = ';';
                this.listSeparatorTime = System.DateTime.Now;
                this.listSeparatorString = this.listSeparator.Value.ToString();
                return this.listSeparator.Value;
            }
        }
        /// <summary>
        /// Within the 10 second window it returns the cached string; otherwise ListSeparator
        /// refreshes both cached values and its character is converted.
        /// </summary>
        public string ListSeparatorString
        {
            get
            {
                if (this.listSeparatorTime != System.DateTime.MinValue && System.DateTime.Now.Subtract(this.listSeparatorTime).TotalSeconds < 10.0)
                    return this.listSeparatorString;
                return this.ListSeparator.ToString();
            }
        }
        /// <summary>
        /// The input is lower-cased first, so "SQRT" and "sqrt" find the same entry. An English UI,
        /// or a name missing from the table, returns the lower-cased English name. The table has to
        /// be loaded by LoadFunctionTranslations before this is called on a non-English UI.
        /// </summary>
        public string GetLocalFunctionNameLower(string englishFunctionName)
        {
            englishFunctionName = englishFunctionName.ToLowerInvariant();
            if (HostSupport.ServiceRegistry.GetAppServices().IsEnglish)
                return englishFunctionName;
            if (this.localFunctionNames.ContainsKey(englishFunctionName))
                return this.localFunctionNames[englishFunctionName];
            return englishFunctionName;
        }
        /// <summary>
        /// Stores the table as XML under the current user's registry key, in a value whose name
        /// includes the UI language id, so each language keeps its own entry. The version attribute
        /// lets GetCachedDictionaryFromRegistry reject entries written with another
        /// translationsVersion.
        /// </summary>
        private void SaveFunctionTranslationsToRegistry()
        {
            var cultureCode = App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
            var newDoc = new XmlDocument();
            var documentRoot = newDoc.CreateElement("function-translations");
            Helpers.XmlAttributeHelper.AddAttribute(documentRoot, "language-id", cultureCode);
            Helpers.XmlAttributeHelper.AddAttribute(documentRoot, "version", translationsVersion);
            Helpers.XmlAttributeHelper.AddAttribute(documentRoot, "build-date", Helpers.AssemblyInfoReader.GetBuildDate(System.Reflection.Assembly.GetExecutingAssembly()));
            newDoc.AppendChild(documentRoot);
            // Each English name becomes an element whose name is that English name and whose text
            // is the local name.
            var funcsNode = Helpers.XmlAttributeHelper.AddElement(documentRoot, "functions");
            foreach (string name in localFunctionNames.Keys)
                funcsNode.AppendChild(Colors.XmlSettingsHelper.CreateValueElement(newDoc, name, this.localFunctionNames[name]));
            var registryPath = string.Format("Software\\JalbeVex\\{0}", UpdateHelper.RegSection);
            using var registryKey = TextBoxBehaviors.RegistryHelper.OpenOrCreateSubKey(Microsoft.Win32.Registry.CurrentUser, registryPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            registryKey?.SetValue($"Function Translations ({cultureCode})", newDoc.OuterXml);
        }
        /// <summary>
        /// Each early return leaves localFunctionNames null, which tells LoadFunctionTranslations
        /// to build the table from Excel. That happens with no key, no value for this language, XML
        /// that does not parse, a missing or non-numeric version, or a version other than
        /// translationsVersion.
        /// </summary>
        private void GetCachedDictionaryFromRegistry()
        {
            var registryPath = string.Format("Software\\JalbeVex\\{0}", UpdateHelper.RegSection);
            using var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

            if (registryKey == null)
                return;

            var cultureCode = App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
            var registryValue = registryKey.GetValue($"Function Translations ({cultureCode})");

            if (registryValue == null)
                return;

            var xmlDocStr = registryValue as string;

            var xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(xmlDocStr);
            }
            catch
            {
                return;
            }
            var rootNode = xmlDocument.SelectSingleNode("function-translations");
            int version;
            if (!int.TryParse(rootNode.Attributes["version"]?.Value, out version))
                return;
            if (version != this.translationsVersion) return;
            // Both tables are built from the same pairs, one in each direction, and all keys and
            // values are lower-cased.
            localFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
            englishFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
            foreach (XmlNode childNode in rootNode.SelectSingleNode("functions").ChildNodes)
            {
                var key = childNode.Name.ToLowerInvariant();
                var value = childNode.InnerText.ToLowerInvariant();
                localFunctionNames.Add(key, value);
                englishFunctionNames.Add(value, key);
            }
        }
        /// <summary>
        /// Tries the sources from cheapest to most costly: already loaded, English UI (empty
        /// tables), registry cache, and finally Excel itself. For Excel it writes each English
        /// function into a temporary workbook's Formula and reads FormulaLocal back to learn the
        /// local name, then saves the result to the registry.
        /// </summary>
        private void LoadFunctionTranslations()
        {
            if (localFunctionNames != null) return;
            if (HostSupport.ServiceRegistry.GetAppServices().IsEnglish)
            {
                localFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
                englishFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
                return;
            }
            this.GetCachedDictionaryFromRegistry();
            if (localFunctionNames != null)
                return;
            var cultureCode = App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
            // The fixed set of eighteen English function names that get translated.
            var functionNames = "sum,if,sqrt,sqrtpi,product,abs,floor.math,ceiling.math,fact,factdouble,exp,round,degrees,radians,power,log,log10,pi".Split(',');
            this.localFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
            this.englishFunctionNames = new System.Collections.Generic.Dictionary<string, string>();
            Excel.Workbook templateWorkbook = null;
            try
            {
                templateWorkbook = CreateTempWorkbook("JalbeVex_Function_Translations");
                var cell = ((templateWorkbook.Worksheets[1] as Excel.Worksheet).Range["A1"]);
                for (var index = 0; index < functionNames.Length; ++index)
                {
                    var functionName = functionNames[index];
                    var entered = false;
                    // Excel rejects a formula with the wrong number of arguments by throwing, so
                    // argument counts 0 to 9 are tried in turn. Each count is tried with a comma
                    // first, then with the app's list separator. For example PI is accepted as
                    // "=pi()" at once, while ROUND is rejected until "=round(1,1)".
                    for (var tryParamCount = 0; tryParamCount < 10; ++tryParamCount)
                    {
                        try
                        {
                            var arguments = "";
                            for (int l = 0; l < tryParamCount; l++)
                            {
                                if (l == 0)
                                    arguments += "1";
                                else
                                    arguments += ",1";
                            }
                            cell.Formula = "=" + functionName + "(" + arguments + ")";
                            entered = true;
                            break;
                        }
                        catch
                        {

                        }
                        try
                        {
                            var arguments = "";
                            for (int l = 0; l < tryParamCount; l++)
                            {
                                if (l == 0)
                                    arguments += "1";
                                else
                                    arguments += string.Format("{0}1", HostSupport.ServiceRegistry.GetAppServices().ListSeparator);
                            }
                            cell.Formula = "=" + functionName + "(" + arguments + ")";
                            entered = true;
                            break;
                        }
                        catch
                        {

                        }
                    }
                    // If none of the twenty attempts is accepted, the throw is caught below and
                    // logged. The tables then keep the names translated so far, and nothing is
                    // saved to the registry.
                    if (!entered)
                        throw new System.Exception("Could not get translation for [" + functionName + "]");
                    // FormulaLocal returns the formula in the UI language, and the name is the
                    // text between "=" and the first "(". For "=ABC(1)", IndexOf gives 4 and
                    // Substring(1, 3) gives "abc".
                    var localFormulaName = cell.FormulaLocal.ToString();
                    var englishName = functionName.ToLowerInvariant();
                    var localName = localFormulaName.Substring(1, localFormulaName.IndexOf("(")-1).ToLowerInvariant();
                    localFunctionNames.Add(englishName, localName);

                    englishFunctionNames.Add(localName, englishName);
                }
                SaveFunctionTranslationsToRegistry();
            }
            catch (System.Exception ex)
            {
                HostSupport.ServiceRegistry.GetLogger()?.LogError(ex);
            }
            finally
            {
                // Marking the workbook saved lets Close run without a prompt; after that its file
                // is deleted, and a failed delete is ignored.
                if (templateWorkbook != null)
                {
                    var fileName = templateWorkbook.FullName;
                    templateWorkbook.Saved = true;
                    templateWorkbook.Close();
                    if (System.IO.File.Exists(fileName))
                    {
                        try
                        {
                            System.IO.File.Delete(fileName);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each probe runs at most once; its result, including a failure, is kept for the helper's
        /// lifetime.
        /// </summary>
        private bool? lambdaAvailable;
        private bool? letAvailable;
        private bool? uniqueAvailable;
        /// <summary>
        /// Evaluates an inline LAMBDA call on the first worksheet cell found; with ";" as separator
        /// the formula is "=LAMBDA(x; x * 5)(3)". A non-error result means the function exists,
        /// while an error result or any exception gives false. Alerts are turned off for the probe,
        /// and the finally block restores the earlier setting only when it changed.
        /// </summary>
        public bool IsFunctionAvailable_Lambda
        {
            get
            {
                if (this.lambdaAvailable.HasValue)
                    return this.lambdaAvailable.Value;
                var displayAlerts = global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App);
                try
                {
                    if (displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, false);
                    var formula = string.Format("=LAMBDA(x{0} x * 5)(3)", ListSeparator);
                    bool isError;
                    var resultValue = this.evaluationService.EvaluateEx(GetFirstAvailableCell(), formula, false, this.ActiveSheetName, out isError);
                    this.lambdaAvailable = !resultValue.IsError;
                }
                catch
                {
                    this.lambdaAvailable = false;
                }
                finally
                {
                    if (global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App) != displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, displayAlerts);
                }
                return this.lambdaAvailable.Value;
            }
        }
        /// <summary>
        /// Same probe pattern as the LAMBDA check, using "=LET(x, 3, x * 5)" with the current list
        /// separator between arguments.
        /// </summary>
        public bool IsFunctionAvailable_Let
        {
            get
            {
                if (this.letAvailable.HasValue)
                    return this.letAvailable.Value;
                var displayAlerts = global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App);
                try
                {
                    if (displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, false);
                    var formula = string.Format("=LET(x{0} 3{0} x * 5)", ListSeparator);
                    bool isError;
                    var resultValue = this.evaluationService.EvaluateEx(GetFirstAvailableCell(), formula, false, this.ActiveSheetName, out isError);
                    this.letAvailable = !resultValue.IsError;
                }
                catch
                {
                    this.letAvailable = false;
                }
                finally
                {
                    if (global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App) != displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, displayAlerts);
                }
                return this.letAvailable.Value;
            }
        }
        /// <summary>
        /// Unlike the other two probes, this one evaluates against the active cell, so with no
        /// active cell it throws and caches false.
        /// </summary>
        public bool IsFunctionAvailable_Unique
        {
            get
            {
                if (this.uniqueAvailable.HasValue)
                    return this.uniqueAvailable.Value;
                var displayAlerts = global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App);
                try
                {
                    if (displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, false);
                    var formula = "=UNIQUE(A1)";
                    bool isError;
                    var resultValue = this.evaluationService.EvaluateEx(this.App.ActiveCell, formula, false, this.ActiveSheetName, out isError);
                    this.uniqueAvailable = !resultValue.IsError;
                }
                catch
                {
                    this.uniqueAvailable = false;
                }
                finally
                {
                    if (global::App.Extensions.ApplicationEventExtensions.GetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App) != displayAlerts)
                        global::App.Extensions.ApplicationEventExtensions.SetDisplayAlertsQuietly(HostSupport.ServiceRegistry.GetAppServices().App, displayAlerts);
                }
                return this.uniqueAvailable.Value;
            }
        }
        public bool IsFeatureAvailable_FocusCell
        {
            get
            {
                // Compares Excel's build number with a fixed threshold.
                return HostSupport.ServiceRegistry.GetAppServices().App.Build > 18118;
            }
        }
        /// <summary>
        /// Walks open workbooks in order and returns cell A1 of the first worksheet it finds,
        /// skipping sheets that are not worksheets. It throws when none exists, which the function
        /// probes turn into a cached false.
        /// </summary>
        private static Excel.Range GetFirstAvailableCell()
        {
            Excel.Range range = null;
            for (int workbookIndex = 1; workbookIndex <= HostSupport.ServiceRegistry.GetAppServices().App.Workbooks.Count; workbookIndex++)
            {
                var workbook = HostSupport.ServiceRegistry.GetAppServices().App.Workbooks[workbookIndex];
                for (int sheetIndex = 1; sheetIndex <= workbook.Worksheets.Count; sheetIndex++)
                {
                    var worksheet = workbook.Worksheets[sheetIndex] as Excel.Worksheet;
                    if (worksheet != null)
                    {
                        range = (worksheet.Cells[1, 1] as Excel.Range);
                        break;
                    }
                }
                if (range != null)
                    break;
            }
            if (range == null)
                throw new Exception("No available cell found");
            return range;
        }
        /// <summary>
        /// Runs on the worker thread started by RefreshCommandBarsLater: it waits 100 ms off
        /// Excel's thread, then queues the refresh onto Excel.
        /// </summary>
        private void WaitThenRefreshCommandBars()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                ExcelDna.Integration.ExcelAsyncUtil.QueueAsMacro(new ExcelDna.Integration.ExcelAction(RefreshCommandBarsIfWorkbookActive));
            }
            catch (System.Exception ex)
            {
                HostSupport.ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }
        /// <summary>
        /// While Excel still has no active workbook, it schedules another delayed round, so it
        /// keeps trying every 100 ms or so until one is active; errors are ignored.
        /// </summary>
        private void RefreshCommandBarsIfWorkbookActive()
        {
            if (ExcelDnaHelperBase.IsKilling) return;
            try
            {
                if (this.App.ActiveWorkbook == null)
                    this.RefreshCommandBarsLater();
                else
                    this.RefreshCommandBarEventListener();
            }
            catch
            {
            }
        }
        private void WaitThenCheckForUpdates()
        {
            // The check waits 20 seconds after startup so it does not compete with Excel's own
            // loading.
            int delaySeconds = 20;
            try
            {
                System.Threading.Thread.Sleep(1000 * delaySeconds);
            }
            catch (System.Threading.ThreadAbortException)
            {
                return;
            }
            try
            {
                JalbeVex.Common.UpdateHelper.ProductInfo productInfo;
                // The toast is a form, so it is created and shown through QueueAsMacro on Excel's
                // thread rather than on this worker thread.
                if (TryCheckForUpdates(out productInfo) && productInfo != null && productInfo.IsNewer())
                    ExcelDna.Integration.ExcelAsyncUtil.QueueAsMacro(() => new Updates.FormUpdateToast(productInfo, 10, HostSupport.ServiceRegistry.GetAppServices().AppHwndPtr).Show());
            }
            catch (System.Exception ex)
            {
                HostSupport.ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }
        /// <summary>
        /// Returns false, after logging, when no app services are registered, and false when the
        /// update service gives no product info. On success it stores the current time as the last
        /// check, so CheckForUpdates finds nothing due again on the same day.
        /// </summary>
        public bool TryCheckForUpdates(out JalbeVex.Common.UpdateHelper.ProductInfo productInfo)
        {
            if (HostSupport.ServiceRegistry.GetAppServices() == null)
            {
                productInfo = null;
                HostSupport.ServiceRegistry.GetLogger()?.LogErrorSilent(new System.Exception("ServiceFactory.ExcelInfoService is null in CheckForUpdates"));
                return false;
            }
            productInfo = new JalbeVex.Common.UpdateHelper("", "").GetNewestVersion(UpdateHelper.ProductKey, ExcelVersion.ToString(), new CellReferences.ExcelBitnessChecker(this.ExcelVersion).ExcelIs32bit, "", HostSupport.ServiceRegistry.GetAppServices().LicenseEmail);
            if (productInfo == null) return false;
            HostSupport.ServiceRegistry.GetDataAccess().LastUpdateCheck = DateTime.UtcNow;
            return true;
        }
        /// <summary>
        /// Compared with the version stored with the registry cache; a different value makes
        /// GetCachedDictionaryFromRegistry ignore the stored table so it is built again from Excel.
        /// </summary>
        private int translationsVersion = 1;
    }
}
