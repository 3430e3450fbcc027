/*
 * Hidden Excel functions plus static state used to watch recalculation. CountOfRecalculations
 * keeps a per-cell counter in a shared dictionary keyed by sheet, column and row.
 * ClearCalculationCounters empties that dictionary, and WriteCalculationCountersToDisk writes it
 * out as key|count lines. CheckIfCellChanged raises RangeValueChangedEvent with a referenced
 * cell's address unless the static busy flag is set. GetVolatileCounter marks itself non-volatile
 * and times the coercion of its argument.
 */
using App.Extensions;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace JalbeVex.FormulaSpy.UDF
{
    public static class VolatilityHelperFunctions
    {
        /// <summary>
        /// While this is true, CheckIfCellChanged returns 0 without raising RangeValueChangedEvent.
        /// </summary>
        public static bool BusySettingRangesToMonitorForChanges = false;

        public delegate void RangeValueChangedEventHandler(string rangeAddress);

        public static RangeValueChangedEventHandler RangeValueChangedEvent;

        private static Dictionary<string, long> CalculationCounters = new Dictionary<string, long>();

        [ExcelFunction(Name = "FD.Internal.ClearCalculationCounters",
           Description = "Private function used by JalbeVex. Not intended to be used by Excel users!",
           IsHidden = true, Category = "General")]
        public static string ClearCalculationCounters()
        {
            // The count is read before Clear, so the returned message reports how many entries
            // were removed.
            int countOfClearedCounters = CalculationCounters.Count;
            CalculationCounters.Clear();
            return String.Format("{0} CalculationCounters cleared. {1}", countOfClearedCounters, DateTime.Now.ToLongTimeString());
        }

        [ExcelFunction(Name = "FD.Internal.WriteCalculationCountersToDisk",
            Description = "Private function used by JalbeVex. Not intended to be used by Excel users!",
            IsHidden = true, Category = "General")]

        public static string WriteCalculationCountersToDisk(string path)
        {
            StringBuilder sb = new StringBuilder(1000);

            // Each line has the form key|count. For example, "Sheet1,2,5|3" means the cell at
            // column 2, row 5 on Sheet1 was counted 3 times.
            foreach (var key in CalculationCounters.Keys)
                sb.AppendLine(String.Format("{0}|{1}", key, CalculationCounters[key]));

            File.WriteAllText(path, sb.ToString());
            return "";
        }

        private static short _CurrentUniqueNumber = 3;

        /// <summary>
        /// Increments a shared short and skips 0. At Int16.MaxValue it wraps to Int16.MinValue and
        /// climbs again, passing from -1 straight to 1. The field starts at 3, so the first call
        /// returns 4.
        /// </summary>
        private static int GetUniqueNumber()
        {
            if (_CurrentUniqueNumber < Int16.MaxValue)
            {
                _CurrentUniqueNumber++;
                if (_CurrentUniqueNumber == 0)
                    _CurrentUniqueNumber++;
            }
            else
                _CurrentUniqueNumber = Int16.MinValue;

            return _CurrentUniqueNumber;
        }

        [ExcelFunctionAttribute(Description = "Private function used by JalbeVex. Not intended to be used by Excel users!", Category = "General")]
        public static object GetCalcTicks(object range)
        {
            // The stopwatch is stopped right after starting, so the ticks returned cover only that
            // Start/Stop pair.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            stopWatch.Stop();

            return stopWatch.ElapsedTicks;
        }

        [DebuggerStepThrough]
        [ExcelFunctionAttribute(Name = "FD.Internal.GetVolatileCounter", 
            Description ="Private function used by JalbeVex. Not intended to be used by Excel users!", 
            IsHidden = true, Category = "General")]
        public static long GetVolatileCounter(object range)
        {
            // xlfVolatile with false registers this call as non-volatile, so Excel recalculates it
            // only when its argument changes.
            XlCall.Excel(XlCall.xlfVolatile, false);
            
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // The coerced value is discarded. Only the time taken to fetch it is returned, and
                // -1 is returned if an exception occurs.
                XlCall.TryExcel(XlCall.xlCoerce, out object value, range);

                stopWatch.Stop();

                return stopWatch.ElapsedTicks;
            }
            catch (Exception)
            {
                return -1;
            }            
        }

        [ExcelFunctionAttribute(Name = "FD.Internal.CheckIfCellChanged", Description = "TODO", IsHidden = true, Category = "General")]
        public static object CheckIfCellChanged([ExcelArgument(AllowReference = true)] object val, object rangeAddress)
        {
            if (BusySettingRangesToMonitorForChanges)
                return 0;

            // Only a cell reference raises the event; a plain value passed in returns 0 silently.
            ExcelReference r = (val as ExcelReference);
            if (r == null)
                return 0;

            var address = ExcelReferenceFormatter.FormatAddress(r);

            if (RangeValueChangedEvent != null)
                RangeValueChangedEvent(address);

            return 0;
        }

        [ExcelFunctionAttribute(Name = "FD.Internal.CountOfRecalculations", Description = "TODO", IsHidden = true, Category = "General")]
        public static object CountOfRecalculations([ExcelArgument(AllowReference = true)] object range, string sheetName)
        {
            ExcelReference reference = range as ExcelReference;

            // Without a reference, there is no key to count, so the current second is returned
            // instead.
            if (reference == null)
                return DateTime.Now.Second;

            // Only the top-left cell is used, so every range sharing that corner shares one
            // counter.
            string key = String.Format("{0},{1},{2}", sheetName, reference.ColumnFirst, reference.RowFirst);

            // Starting at -1 makes the first call report count 0.
            if (CalculationCounters.ContainsKey(key) == false)
                CalculationCounters.Add(key, -1);

            long newValue = CalculationCounters[key] + 1;

            CalculationCounters[key] = newValue;

            // Example: on its second call, for a cell holding 10, this returns "10, count: 1".
            return String.Format("{0}, count: {1}", reference.GetValue(), newValue);
        }
    }
}
