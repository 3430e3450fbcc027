/*
 * A COM add-in that runs the ExcelBeginShutdown subscribers when Excel begins shutting down,
 * before the base handler. Subscribers are added and removed without locks, using compare-exchange
 * loops on one delegate field.
 */
using System;
using System.Threading;
using ExcelDna.Integration;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
    public sealed class ExcelCloseDetector : ExcelComAddIn
    {
        private ExcelClosingDelegate excelBeginShutdown;

        public event ExcelClosingDelegate ExcelBeginShutdown
        {
            add
            {
                ExcelClosingDelegate current = excelBeginShutdown;
                ExcelClosingDelegate expected;
                do
                {
                    expected = current;
                    var combined = (ExcelClosingDelegate)Delegate.Combine(expected, value);
                    // CompareExchange returns the field value it found. If another thread changed
                    // the field after the read, the loop retries with that newer list, so no
                    // concurrent subscription is lost.
                    current = Interlocked.CompareExchange(ref excelBeginShutdown, combined, expected);
                } while (current != expected);
            }

            remove
            {
                ExcelClosingDelegate current = excelBeginShutdown;
                ExcelClosingDelegate expected;
                do
                {
                    expected = current;
                    var combined = (ExcelClosingDelegate)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange(ref excelBeginShutdown, combined, expected);
                } while (current != expected);
            }
        }

        public override void OnBeginShutdown(ref Array custom)
        {
            // Subscribers run in order of addition, before the base shutdown handling.
            if (excelBeginShutdown != null)
                excelBeginShutdown();
            base.OnBeginShutdown(ref custom);
        }

        public delegate void ExcelClosingDelegate();
    }
}
