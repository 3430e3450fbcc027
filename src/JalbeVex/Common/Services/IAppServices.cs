using System;
using System.Collections.Generic;
using JalbeVex.Common.Services.Enums;
using TextBoxBehaviors;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.Common.Services
{
    /// <summary>
    /// The add-in's view of the Excel it runs in.
    /// </summary>
    public interface IAppServices : IExcelInfo
    {
        Excel.Application App { get; }

        Excel.Workbook ActiveWorkbook { get; }

        bool EnableEvents { get; set; }

        ExcelVersions ExcelVersion { get; }

        char ListSeparator { get; }

        string ListSeparatorString { get; }

        bool IsExcelInEditMode { get; }

        List<string> GetSheetNames();

        bool IgnoreWorkbookActivationEvent { get; set; }

        bool IgnoreWorkbookDeactivateEvent { get; set; }

        /// <summary>
        /// The defined names of the active workbook, lower case.
        /// </summary>
        HashSet<string> NamesLocalLowerCase { get; }

        /// <summary>
        /// The names of the open workbooks, lower case.
        /// </summary>
        HashSet<string> WorkbookNamesLower { get; }

        /// <summary>
        /// True while something listens for zoom changes.
        /// </summary>
        bool IsZoomChangedLive { get; }

        void RaiseZoomChangedEvent();

        int ViewWindowsCount { get; set; }

        void RaiseViewWindowsChanged();

        bool IsPasteAvailable { get; set; }

        void RaiseCopyCellsEvent(string text);

        void RaiseEditModeChanged(bool isEditing);

        void RaiseRibbonHeightChanged(bool changed);

        /// <summary>
        /// True when Excel's user interface is in English.
        /// </summary>
        bool IsEnglish { get; }

        IntPtr AppHwndPtr { get; }

        string LicenseEmail { get; }

        /// <summary>
        /// Tells the active workbook from the other open ones.
        /// </summary>
        string ActiveWorkbookId { get; }
    }
}
