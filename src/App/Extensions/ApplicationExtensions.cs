/*
 * Thin wrappers over Excel Application calls that skip redundant COM writes and turn specific
 * failures into a silent return or null. A busy Excel, an unresolved reference and a missing or
 * unreadable window are absorbed, while other exceptions propagate. Range union adds null handling
 * and a same-sheet check before calling Union. UnionAllRanges folds a sequence through
 * UnionRanges, so nulls are dropped and every range must sit on one worksheet.
 */
using System;
using System.Diagnostics;
using Excel = global::Microsoft.Office.Interop.Excel;

using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using System.Collections.Generic;
using HostSupport;
using System.Linq;

namespace App.Extensions
{
    static class ApplicationExtensions
    {
        [DebuggerStepThrough]
        public static void SetEnableEvents(this Excel.Application application, bool enabled)
        {
            try
            {
                // The property is written only on change, so no COM write happens when events are
                // already in the requested state.
                if (application.EnableEvents != enabled)
                    application.EnableEvents = enabled;
            }
            catch (Exception ex)
            {
                // When Excel reports it is busy the change is dropped silently, and any other
                // exception is rethrown with its original stack.
                if (global::Helpers.ComExceptionChecker.IsExcelBusy(ex))
                    return;
                else throw;
            }
        }

        public static List<object> GetWorksheets(this Excel.Application application)
        {
            List<object> list;
            try
            {
                // The COM collection is copied into a list here, so the result does not follow
                // later sheet additions or deletions.
                list = application.Worksheets.Cast<object>().ToList();
            }
            catch (Exception)
            {
                // When enumeration fails and there is no active workbook, a new exception with
                // this message replaces the original one, which is otherwise rethrown.
                if (application.ActiveWorkbook == null) throw new Exception("ActiveWorkbook is null.");

                throw;
            }
            return list;
        }

        /// <summary>
        /// Returns the first workbook whose name from WorkbookExtensions.GetName equals the given
        /// name, or null if none matches.
        /// </summary>
        public static Excel.Workbook FindWorkbookByName(this Excel.Application application, string name)
        {
            // Workbooks are checked in collection order, so with duplicate names the earlier
            // workbook is returned.
            foreach (Excel.Workbook workbook in application.Workbooks)
                if (WorkbookExtensions.GetName(workbook) == name)
                    return workbook;

            return null;
        }

        [DebuggerStepThrough]
        public static Excel.Range GetVisibleRange(this Excel.Application application)
        {
            // The window comes from the registry's App rather than the argument, and a null window
            // or a failed VisibleRange read both yield null.
            Excel.Window activeWindow = ServiceRegistry.GetAppServices().App.ActiveWindow;
            if (activeWindow != null)
                try
                {
                    return activeWindow.VisibleRange;
                }
                catch
                {
                    return null;
                }
            return null;
        }

        [DebuggerStepThrough]
        public static Excel.Range GetRangeByReference(this Excel.Application application, object reference)
        {
            try
            {
                // The reference is passed unchanged to the Range indexer, and only failures the
                // checker classes as unresolved references become null.
                return application.Range[reference];
            }
            catch (Exception ex)
            {
                if (global::Helpers.ComExceptionChecker.IsUnresolvedReference(ex))
                    return null;
                else throw;
            }
        }

        public static Excel.Range UnionRanges(this Excel.Application application, Excel.Range first, Excel.Range second, bool skipChecks = false)
        {
            // With skipChecks true, nulls and ranges on different sheets go straight to Union
            // without these checks.
            if (!skipChecks)
            {
                // A null first range makes this usable as a fold seed: UnionRanges(null, A1)
                // returns A1 unchanged.
                if (first == null) return second;

                if (second == null) return first;

                if (first.Worksheet != second.Worksheet)
                    throw new Exception("Ranges are on different sheets.");
            }

            return application.Union(first, second);
        }

        public static bool IsManualCalc(this Excel.Application application)
        {
            // Only manual mode counts, so automatic and semiautomatic both return false.
            return application.Calculation == Excel.XlCalculation.xlCalculationManual;
        }

        public static void SetManualCalc(this Excel.Application application, bool manual)
        {
            // Passing false always selects automatic and does not bring back any earlier mode such
            // as semiautomatic.
            application.Calculation = manual ? Excel.XlCalculation.xlCalculationManual : Excel.XlCalculation.xlCalculationAutomatic;
        }

        public static Excel.Range UnionAllRanges(this Excel.Application application, IEnumerable<Excel.Range> ranges)
        {
            // An empty sequence returns null. For [A1, null, B2] the fold gives A1, then A1 again
            // because the null is skipped, then Union(A1, B2).
            Excel.Range result = null;
            foreach (Excel.Range range in ranges)
                result = application.UnionRanges(result, range, false);

            return result;
        }
    }
}
