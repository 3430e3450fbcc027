// Stand-in for Excel-DNA (ExcelDna.Integration): runs work on Excel's thread when Excel is ready
// for it, here through the Windows Forms message loop of the thread that loaded the add-in.
using System.Windows.Forms;

namespace ExcelDna.Integration
{
    public delegate void ExcelAction();

    public static class ExcelAsyncUtil
    {
        private static Control excelThread;

        internal static void Bind()
        {
            // A hidden window of Excel's thread: reading Handle creates it.
            excelThread = new Control { Visible = false };
            _ = excelThread.Handle;
        }

        internal static void Unbind()
        {
            excelThread?.Dispose();
            excelThread = null;
        }

        public static void QueueAsMacro(ExcelAction action)
        {
            excelThread.BeginInvoke(action);
        }
    }
}
