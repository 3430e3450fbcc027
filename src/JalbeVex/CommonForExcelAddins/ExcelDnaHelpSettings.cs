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
        public bool method_0() => zoom;

        /// <summary>Watch for cells being copied.</summary>
        public bool method_2() => paste;

        /// <summary>Watch for Excel entering and leaving cell edit mode.</summary>
        public bool method_4() => editMode;

        /// <summary>Watch the ribbon's height.</summary>
        public bool method_6() => ribbonHeight;

        /// <summary>Watch which window is active.</summary>
        public bool method_8() => activeWindow;

        /// <summary>Watch the number of windows of the active workbook.</summary>
        public bool method_10() => windowCount;
    }
}
