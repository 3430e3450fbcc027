/*
 * Builds in code a borderless-taskbar notice window that stays on top and names the available
 * version. It offers a link that opens the download address. It places itself at the corner of the
 * owner's screen and closes itself when its timer first ticks.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using JalbeVex.Common;

namespace Updates
{
    /// <summary>
    /// A small note in the corner of Excel's screen that a newer version is available. It closes
    /// by itself after the given number of seconds.
    /// </summary>
    internal sealed class FormUpdateToast : Form
    {
        private readonly Timer closeTimer = new Timer();

        public FormUpdateToast(UpdateHelper.ProductInfo productInfo, int seconds, IntPtr ownerHwnd)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Text = "JalbeVex FormulaSpy";
            ClientSize = new Size(320, 70);
            var message = new Label { Text = string.Format("Version {0} is available.", productInfo.Version), Location = new Point(10, 10), AutoSize = true };
            var download = new LinkLabel { Text = "Download", Location = new Point(10, 38), AutoSize = true };
            // Starting a process with the address lets the shell open it.
            download.LinkClicked += (sender, e) => Process.Start(productInfo.DownloadUrl);
            Controls.Add(message);
            Controls.Add(download);
            // The working area of the monitor that holds the owner window, excluding the taskbar,
            // decides the corner; the toast sits 10 pixels in from the right and bottom.
            Rectangle area = Screen.FromHandle(ownerHwnd).WorkingArea;
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            // Seconds become milliseconds, so 8 gives 8000; a Windows Forms timer requires at
            // least 1.
            closeTimer.Interval = seconds * 1000;
            closeTimer.Tick += (sender, e) => Close();
            closeTimer.Start();
        }

        /// <summary>
        /// The timer is disposed with the form so it stops ticking.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                closeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
