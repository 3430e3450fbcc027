namespace JalbeVex.CommonForExcelAddins
{
    /// <summary>
    /// Which of Excel's states the helper watches on its timer.
    /// </summary>
    public sealed class ExcelDnaHelpSettings
    {
        private readonly bool zoom;
        private readonly bool paste;
        private readonly bool editMode;
        private readonly bool ribbonHeight;
        private readonly bool activeWindow;
        private readonly bool windowCount;

        public ExcelDnaHelpSettings(bool zoom, bool paste, bool editMode, bool ribbonHeight, bool activeWindow, bool windowCount)
        {
            this.zoom = zoom;
            this.paste = paste;
            this.editMode = editMode;
            this.ribbonHeight = ribbonHeight;
            this.activeWindow = activeWindow;
            this.windowCount = windowCount;
        }

        /// <summary>Watch the visible range for zoom and scroll changes.</summary>
        public bool WatchZoom() => zoom;

        /// <summary>Watch for cells being copied.</summary>
        public bool WatchPaste() => paste;

        /// <summary>Watch for Excel entering and leaving cell edit mode.</summary>
        public bool WatchEditMode() => editMode;

        /// <summary>Watch the ribbon's height.</summary>
        public bool WatchRibbonHeight() => ribbonHeight;

        /// <summary>Watch which window is active.</summary>
        public bool WatchActiveWindow() => activeWindow;

        /// <summary>Watch the number of windows of the active workbook.</summary>
        public bool WatchWindowCount() => windowCount;
    }
}
