/*
 * Reads or writes Excel's DisplayAlerts while the registry's flags for ignoring workbook
 * activation and deactivation events are held true, then puts back whatever values those flags had
 * before. It also looks up a worksheet or chart by exact name in the registry's application,
 * returning null when there is no active workbook, nothing matches, or a COMException occurs.
 */
using HostSupport;
using Excel = Microsoft.Office.Interop.Excel;

namespace App.Extensions
{
    static class ApplicationEventExtensions
    {
        public static bool GetDisplayAlertsQuietly(this Excel.Application application)
        {
            // Both flags are saved first so the finally block restores the caller's values rather
            // than forcing false, and an outer quiet call keeps its true flags.
            bool val = ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent;
            bool val2 = ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent;
            try
            {
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = true;
                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = true;
                // The property value is read before the finally block runs, so the flags are only
                // restored after Excel has been queried.
                return application.DisplayAlerts;
            }
            finally
            {
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = val;
                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = val2;
            }
        }

        public static void SetDisplayAlertsQuietly(this Excel.Application application, bool displayAlerts)
        {
            bool val = ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent;
            bool val2 = ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent;
            // Any exception in this body, including a failed COM write, is swallowed by the empty
            // catch, so the caller gets no signal that the value was not applied.
            try
            {
                // In edit mode the method returns before touching flags or DisplayAlerts, and the
                // finally block writes back the unchanged saved values.
                if (ServiceRegistry.GetAppServices().IsExcelInEditMode)
                {
                    return;
                }
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = true;
                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = true;
                // The property is written only when it differs, which avoids a redundant COM call.
                if (application.DisplayAlerts != displayAlerts)
                {
                    application.DisplayAlerts = displayAlerts;
                }
            }
            catch
            {
            }
            finally
            {
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = val;
                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = val2;
            }
        }

        public static object FindSheetOrChart(this Excel.Application application, string name)
        {
            try
            {
                if (ServiceRegistry.GetAppServices().ActiveWorkbook == null)
                {
                    return null;
                }
                // Sheets come from the registry's App, not the application argument, and are
                // checked in order, so the first exact, case-sensitive match wins and sheets of
                // any other type are skipped.
                foreach (object current in ServiceRegistry.GetAppServices().App.Sheets)
                {
                    if (current is Excel.Worksheet)
                    {
                        Excel.Worksheet worksheet = current as Excel.Worksheet;
                        if (worksheet.Name == name)
                        {
                            return worksheet;
                        }
                        continue;
                    }
                    if (current is Excel.Chart)
                    {
                        Excel.Chart chart = current as Excel.Chart;
                        if (chart.Name == name)
                        {
                            return chart;
                        }
                        continue;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            return null;
        }
    }
}
