/*
 * Keeps one multicast handler list per workbook or sheet event kind. SubscriptionStates shows
 * which kinds currently have handlers, and SubscriptionChanged is called after each add or remove
 * so outside code can react. The Raise methods call the stored lists directly. When the
 * one-millisecond WinForms timer ticks, it queues ProcessPendingSheet through Excel-DNA. That
 * method finds the pending workbook, scans its sheets for a worksheet or chart whose key equals
 * pendingSheetKey, and raises the sheet-time event when none matches before clearing the pending
 * key and name. Disposal stops the timer and, when a parent subscriber is set, asks app services
 * to remove that parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using JalbeVex.Common;
using System.Windows.Forms;

using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Range = Microsoft.Office.Interop.Excel.Range;
using Colors;
using HostSupport;
using JalbeVex.Common.Services.Events;
using ExcelDna.Integration;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using Toggles;
using App.Extensions;

namespace JalbeVex.CommonForExcelAddins.Services.Events
{
    public sealed class WorkbookEventSubscriber : DisposableEx
    {
        /// <summary>
        /// Signature of SubscriptionChanged, which receives the single kind whose handler list was
        /// just changed.
        /// </summary>
        public delegate void EnumEventHandler(WorkbookEventKind kind);
        public delegate void SubscriberEvent(WorkbookEventSubscriber subscriber);
        public delegate void SheetEventHandler(string name, int index);
        public delegate void WorkbookInfoHandler(string name, NamedItem item);
        public delegate void IndexedInfoHandler(string name, int index, NamedItem item);
        public delegate void SheetTimeHandler(string name, int index, long key);
        public delegate void PathEventHandler(string name, long key, string text);
        public delegate void RangeChangeHandler(string name, long key, string first, string second, ChangeKind kind);

        /// <summary>
        /// Init iterates every value here, so each member, including None, gets a
        /// SubscriptionStates entry.
        /// </summary>
        public enum WorkbookEventKind : int
        {
            None = 0,
            WorkbookActivated = 1,
            SheetActivated = 2,
            SheetDeactivated = 3,
            SheetCalculated = 4,
            WorkbookOpened = 5,
            SheetChanged = 6,
            SheetSelectionChanged = 7,
            RangeChanged = 8,
            PathChanged = 9,
            WorkbookKeyPressed = 10,
            WorkbookBeforeClose = 11,
            WorkbookBeforeSave = 12,
            WindowActivated = 13,
            WindowDeactivated = 14,
            ApplicationEvent = 15,
            WorkbookSaved = 16,
            SheetIndexChanged = 17
        }

        /// <summary>
        /// Init fills this with all 18 enum values set to false. Within this class only the Add and
        /// Remove methods change entries, each touching just its own kind.
        /// </summary>
        public Dictionary<WorkbookEventKind, bool> SubscriptionStates;

        /// <summary>
        /// Invoked through NotifySubscriptionChanged, which logs anything it throws instead of
        /// letting the exception reach the caller.
        /// </summary>
        public EnumEventHandler SubscriptionChanged;

        private SheetEventHandler sheetActivated;

        private SheetEventHandler sheetDeactivated;

        private SheetEventHandler sheetCalculated;

        private SheetEventHandler sheetChanged;

        private SheetEventHandler sheetSelectionChanged;

        private SheetEventHandler workbookOpened;

        private SheetEventHandler workbookSaved;

        private WorkbookInfoHandler workbookInfo;

        private IndexedInfoHandler indexedInfo;

        private IndexedInfoHandler sheetIndexInfo;

        private SheetTimeHandler sheetTime;

        private RangeChangeHandler rangeChanged;

        private PathEventHandler pathEvent;

        private PathEventHandler workbookKeyPressed;

        private ExcelInfoServiceEvents.EmptyEvent emptyEvent;

        /// <summary>
        /// When set, Dispose passes this to RemoveWorkbookEventSubscriber.
        /// </summary>
        private WorkbookEventSubscriber parentSubscriber;

        /// <summary>
        /// A WinForms timer, so Tick is raised on the thread that runs the message loop.
        /// </summary>
        private Timer deferTimer;

        /// <summary>
        /// Together with the workbook name and index below, this is read by ProcessPendingSheet to
        /// decide whether to raise the sheet-time event.
        /// </summary>
        private long pendingSheetKey;

        private string pendingWorkbookName;

        private int pendingIndex;

        /// <summary>
        /// Each Raise method calls its handlers synchronously in the order they were added, and an
        /// exception from one handler skips the rest and propagates to the caller.
        /// </summary>
        public void RaiseSheetActivated(string name, int index)
        {
            sheetActivated(name, index);
        }

        public void RaiseSheetDeactivated(string name, int index)
        {
            sheetDeactivated(name, index);
        }

        public void RaiseSheetCalculated(string name, int index)
        {
            sheetCalculated(name, index);
        }

        public void RaiseSheetChanged(string name, int index)
        {
            sheetChanged(name, index);
        }

        public void RaiseSheetSelectionChanged(string name, int index)
        {
            sheetSelectionChanged(name, index);
        }

        public void RaiseWorkbookSaved(string name, int index)
        {
            workbookSaved(name, index);
        }

        public void RaiseWorkbookOpened(string name, int index)
        {
            workbookOpened(name, index);
        }

        public void RaiseWorkbookInfo(string name, NamedItem item)
        {
            workbookInfo(name, item);
        }

        public void RaiseIndexedInfo(string name, int index, NamedItem item)
        {
            indexedInfo(name, index, item);
        }

        public void RaiseSheetIndexInfo(string name, int index, NamedItem item)
        {
            sheetIndexInfo(name, index, item);
        }

        public void RaiseSheetTime(string name, int index, long key)
        {
            sheetTime(name, index, key);
        }

        public void RaiseRangeChanged(string name, long key, string first, string second, ChangeKind kind)
        {
            rangeChanged(name, key, first, second, kind);
        }

        public void RaisePathEvent(string name, long key, string text)
        {
            pathEvent(name, key, text);
        }

        public void RaiseWorkbookKeyPressed(string name, long key, string text)
        {
            workbookKeyPressed(name, key, text);
        }

        public void RaiseEmptyEvent()
        {
            emptyEvent();
        }

        /// <summary>
        /// Init runs here so the state map and timer exist before any handler is added.
        /// </summary>
        public WorkbookEventSubscriber()
        {
            Init();
        }

        public override void DisposeNativeResources()
        {
        }

        public override void DisposeManagedResources()
        {
            // The null-conditional calls let disposal proceed even if no timer was created.
            deferTimer?.Stop();
            deferTimer?.Dispose();
            if (parentSubscriber != null)
            {
                // The registry call is null-conditional, so disposal continues quietly when no app
                // services are available.
                ServiceRegistry.GetAppServices()?.RemoveWorkbookEventSubscriber(parentSubscriber);
                return;
            }
        }

        private void Init()
        {
            SubscriptionStates = new Dictionary<WorkbookEventKind, bool>();
            // Enum.GetValues returns each declared value once, so the Add calls cannot collide.
            foreach (WorkbookEventKind item in System.Enum.GetValues(typeof(WorkbookEventKind)).Cast<WorkbookEventKind>().ToList())
                SubscriptionStates.Add(item, false);

            deferTimer = new Timer();
            deferTimer.Tick += DeferTimer_Tick;
            // Once started, the timer ticks after one millisecond at the earliest, because ticks
            // only arrive when the message loop runs.
            deferTimer.Interval = 1;
        }

        private void NotifySubscriptionChanged(WorkbookEventKind kind)
        {
            try
            {
                // Listeners are optional, and an exception thrown by one is logged below.
                if (SubscriptionChanged != null) SubscriptionChanged(kind);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void AddSheetActivatedHandler(SheetEventHandler handler)
        {
            try
            {
                // Combine appends, so adding the same handler twice makes it run twice per event.
                sheetActivated = (SheetEventHandler)Delegate.Combine(sheetActivated, handler);
                // Set true after every add, even when the handler passed in is null.
                SubscriptionStates[WorkbookEventKind.SheetActivated] = true;
                NotifySubscriptionChanged(WorkbookEventKind.SheetActivated);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void RemoveSheetActivatedHandler(SheetEventHandler handler)
        {
            try
            {
                // Remove drops the last matching occurrence, so after adding A twice and removing
                // it once the state stays true.
                sheetActivated = (SheetEventHandler)Delegate.Remove(sheetActivated, handler);
                SubscriptionStates[WorkbookEventKind.SheetActivated] = sheetActivated != null;
                NotifySubscriptionChanged(WorkbookEventKind.SheetActivated);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void AddSheetDeactivatedHandler(SheetEventHandler handler)
        {
            try
            {
                sheetDeactivated = (SheetEventHandler)Delegate.Combine(sheetDeactivated, handler);
                // Same add pattern as for sheet activation: append, mark the kind true, notify.
                SubscriptionStates[WorkbookEventKind.SheetDeactivated] = true;
                NotifySubscriptionChanged(WorkbookEventKind.SheetDeactivated);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void RemoveSheetDeactivatedHandler(SheetEventHandler handler)
        {
            try
            {
                // Same remove pattern: the state becomes false only when the list is empty.
                sheetDeactivated = (SheetEventHandler)Delegate.Remove(sheetDeactivated, handler);
                SubscriptionStates[WorkbookEventKind.SheetDeactivated] = sheetDeactivated != null;
                NotifySubscriptionChanged(WorkbookEventKind.SheetDeactivated);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void AddWorkbookOpenedHandler(SheetEventHandler handler)
        {
            try
            {
                workbookOpened = (SheetEventHandler)Delegate.Combine(workbookOpened, handler);
                SubscriptionStates[WorkbookEventKind.WorkbookOpened] = true;
                NotifySubscriptionChanged(WorkbookEventKind.WorkbookOpened);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void RemoveWorkbookOpenedHandler(SheetEventHandler handler)
        {
            try
            {
                workbookOpened = (SheetEventHandler)Delegate.Remove(workbookOpened, handler);
                SubscriptionStates[WorkbookEventKind.WorkbookOpened] = workbookOpened != null;
                NotifySubscriptionChanged(WorkbookEventKind.WorkbookOpened);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void AddWorkbookSavedHandler(SheetEventHandler handler)
        {
            try
            {
                // Adding a saved handler marks WorkbookSaved true and notifies listeners like the
                // other adds.
                workbookSaved = (SheetEventHandler)Delegate.Combine(workbookSaved, handler);
                SubscriptionStates[WorkbookEventKind.WorkbookSaved] = true;
                NotifySubscriptionChanged(WorkbookEventKind.WorkbookSaved);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        private void DeferTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before queuing, so each tick queues ProcessPendingSheet only
            // once.
            deferTimer.Stop();
            // QueueAsMacro runs ProcessPendingSheet later in Excel's macro context rather than
            // inside the timer callback.
            ExcelAsyncUtil.QueueAsMacro(ProcessPendingSheet);
        }

        public void AddWorkbookKeyPressedHandler(PathEventHandler handler)
        {
            try
            {
                workbookKeyPressed = (PathEventHandler)Delegate.Combine(workbookKeyPressed, handler);
                SubscriptionStates[WorkbookEventKind.WorkbookKeyPressed] = true;
                NotifySubscriptionChanged(WorkbookEventKind.WorkbookKeyPressed);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        public void RemoveWorkbookKeyPressedHandler(PathEventHandler handler)
        {
            try
            {
                // Same remove pattern applied to the key-pressed list.
                workbookKeyPressed = (PathEventHandler)Delegate.Remove(workbookKeyPressed, handler);
                SubscriptionStates[WorkbookEventKind.WorkbookKeyPressed] = workbookKeyPressed != null;
                NotifySubscriptionChanged(WorkbookEventKind.WorkbookKeyPressed);
            }
            catch (Exception e)
            {
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }

        private void ProcessPendingSheet()
        {
            try
            {
                bool sheetMissing = true;
                Workbook workbook;
                // When the lookup fails the method returns early, leaving the pending key and
                // workbook name set.
                if (!WorkbookLookup.smethod_1(ServiceRegistry.GetAppServices().App.Workbooks, pendingWorkbookName, out workbook))
                    return;

                Sheets sheets = workbook.Sheets;
                // The Sheets collection is 1-based, hence the loop from 1 to Count inclusive.
                for (int i = 1; i <= sheets.Count; i++)
                {
                    // Only worksheets and charts are compared, and sheets of any other type are
                    // passed over.
                    if (sheets[i] is Worksheet)
                    {
                        Worksheet worksheet = sheets[i] as Worksheet;
                        if (worksheet != null && WorksheetHelper.smethod_13(worksheet) == pendingSheetKey)
                        {
                            sheetMissing = false;
                            break;
                        }
                        continue;
                    }
                    if (sheets[i] is Chart)
                    {
                        Chart chart = sheets[i] as Chart;
                        // GetChartKey also refreshes ChartExtensions' name map for this chart
                        // while producing the key.
                        if (chart != null && chart.GetChartKey() == pendingSheetKey)
                        {
                            sheetMissing = false;
                            break;
                        }
                    }
                }

                // The event fires only when no sheet matched. With pending key K and sheets keyed
                // A and B, it raises RaiseSheetTime(name, index, K).
                if (sheetMissing)
                    RaiseSheetTime(pendingWorkbookName, pendingIndex, pendingSheetKey);

                // The key and name are cleared after a completed scan, whether or not the event
                // was raised.
                pendingSheetKey = 0L;
                pendingWorkbookName = string.Empty;
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the pending fields keep their values.
                ServiceRegistry.GetLogger()?.LogError(e);
            }
        }
    }
}
