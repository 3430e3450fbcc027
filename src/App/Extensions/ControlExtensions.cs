/*
 * Pauses and resumes window painting for a WinForms control through native helpers, and repaints
 * on resume. Both methods do nothing once the control is disposed.
 */
using System.Windows.Forms;
using System.Security;

namespace App.Extensions
{
    static class ControlExtensions
    {
        [SecuritySafeCritical]
        public static void SuspendRedraw(this Control control)
        {
            // Reading Handle makes WinForms create the window handle if the control does not have
            // one yet.
            if (!control.IsDisposed) Addressing.WindowNativeMethods.SuspendRedraw(control.Handle);
        }

        [SecuritySafeCritical]
        public static void ResumeRedraw(this Control control)
        {
            if (!control.IsDisposed)
            {
                Addressing.WindowNativeMethods.ResumeRedraw(control.Handle);
                // Refresh repaints the control so changes made while drawing was suspended become
                // visible.
                control.Refresh();
            }
        }
    }
}
