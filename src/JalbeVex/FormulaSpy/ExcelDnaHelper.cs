/*
 * Holds one lazily created helper that exposes Excel state and events to the rest of the add-in.
 * Instance builds it on first read, and Kill disposes it and blocks recreation, so Instance
 * returns null from then on. The events carry no logic here: other code sets properties such as
 * ViewWindowsCount and calls the Raise methods, which invoke any subscribers. Sets of defined
 * names are lower-cased for case-insensitive lookups; one is cached per active workbook and the
 * other is rebuilt on every read.
 */
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using HostSupport;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Events;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy
{
    public class ExcelDnaHelper : ExcelDnaHelperBase, IAppServices
    {
        /// <summary>
        /// Kill reads this field directly, so disposing never creates a new helper.
        /// </summary>
        internal static ExcelDnaHelper _Instance;

        private static bool _isKilled;

        public static ExcelDnaHelper Instance
        {
            get
            {
                if (_Instance == null && !IsKilled)
                {
                    _Instance = new ExcelDnaHelper();
                }
                return _Instance;
            }
        }

        private static bool IsKilled
        {
            get
            {
                return _isKilled;
            }
            set
            {
                _isKilled = value;
            }
        }

        public static void Kill()
        {
            // Setting the flag before Dispose means any Instance read during or after disposal
            // returns null instead of building a fresh helper.
            IsKilled = true;
            ExcelDnaHelper instance = _Instance;
            if (instance != null)
            {
                instance.Dispose();
            }
            _Instance = null;
        }

        private HashSet<string> namesLocalLowerCase;
        private string namesWorkbook;

        public event ExcelInfoServiceEvents.EmptyEvent ZoomChanged;
        public event ExcelInfoServiceEvents.EmptyEvent ViewWindowsChanged;
        public event ExcelInfoServiceEvents.StringEvent CopyCells;
        public event ExcelInfoServiceEvents.EditModeChanged EditModeChanged;
        public event ExcelInfoServiceEvents.BoolEvent RibbonHeightChanged;

        public bool IgnoreWorkbookActivationEvent { get; set; }

        public bool IgnoreWorkbookDeactivateEvent { get; set; }

        /// <summary>
        /// Read again when another workbook is active; until then callers share one set.
        /// </summary>
        public HashSet<string> NamesLocalLowerCase
        {
            get
            {
                Excel.Workbook workbook = ActiveWorkbook;
                string workbookName = workbook?.Name;
                // The cache is keyed only by workbook name. With Book1 active, a read builds the
                // set; switching to Book2 rebuilds it; returning to Book1 rebuilds it again. Names
                // added to Book1 while it stays active are not seen.
                if (namesLocalLowerCase == null || namesWorkbook != workbookName)
                {
                    namesLocalLowerCase = workbook == null ? new HashSet<string>() : new HashSet<string>(workbook.Names.Cast<Excel.Name>().Select(n => n.NameLocal.ToLowerInvariant()));
                    namesWorkbook = workbookName;
                }
                return namesLocalLowerCase;
            }
        }

        /// <summary>
        /// Unlike NamesLocalLowerCase, this builds a new set on every read.
        /// </summary>
        public HashSet<string> WorkbookNamesLower => new HashSet<string>(WorkbookNames.Select(n => n.ToLowerInvariant()));

        public bool IsZoomChangedLive => ZoomChanged != null;

        /// <summary>
        /// Each Raise method does nothing when nobody has subscribed.
        /// </summary>
        public void RaiseZoomChangedEvent() => ZoomChanged?.Invoke();

        public int ViewWindowsCount { get; set; }

        public void RaiseViewWindowsChanged() => ViewWindowsChanged?.Invoke();

        public bool IsPasteAvailable { get; set; }

        public void RaiseCopyCellsEvent(string text) => CopyCells?.Invoke(text);

        public void RaiseEditModeChanged(bool isEditing) => EditModeChanged?.Invoke(isEditing);

        public void RaiseRibbonHeightChanged(bool changed) => RibbonHeightChanged?.Invoke(changed);

        /// <summary>
        /// The primary language of Excel's user interface is English (language id 9).
        /// </summary>
        public bool IsEnglish => (App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI] & 0x3FF) == 9;

        public IntPtr AppHwndPtr => AppHwndCached;

        /// <summary>
        /// Fetched from the data-access service on every read, not cached.
        /// </summary>
        public string LicenseEmail => ServiceRegistry.GetDataAccess().LicenseEmail;

        /// <summary>
        /// The active workbook's name, which Excel keeps unique among the open workbooks.
        /// </summary>
        public string ActiveWorkbookId => ActiveWorkbook?.Name;
    }
}
