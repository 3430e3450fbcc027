using System.Collections.Generic;
using ExcelDna.Integration;
using HostSupport;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Utilities;
using JalbeVex.FormulaSpy.FormulaTools.Ribbon;
using JalbeVex.FormulaSpy.Shortcuts;

namespace JalbeVex.FormulaSpy
{
    /// <summary>
    /// The add-in's start and end: Init runs when Excel has loaded the add-in, on Excel's thread;
    /// Killresources undoes it when the add-in is unloaded.
    /// </summary>
    internal static class Global
    {
        private static ExcelCloseDetector closeDetector;

        private static readonly Dictionary<string, FormulaToolManager> formulaToolManagers = new Dictionary<string, FormulaToolManager>();

        public static void Init()
        {
            SettingsDataAccess dataAccess = new SettingsDataAccess(UpdateHelper.RegSection);
            ExcelDnaHelper helper = ExcelDnaHelper.Instance;
            helper.BindToExcel();
            ServiceRegistry.Init(helper, new FileLogger(dataAccess.Folder), dataAccess);
            helper.MySettings = new ExcelDnaHelpSettings(true, true, true, true, true, true);
            helper.StartWatching();

            closeDetector = new ExcelCloseDetector();
            closeDetector.ExcelBeginShutdown += OnExcelBeginShutdown;
            ExcelComAddInHelper.LoadComAddIn(closeDetector);
            ShortcutManager.Init();
        }

        /// <summary>
        /// The formula tools of a workbook, made on first use.
        /// </summary>
        public static FormulaToolManager GetFormulaToolManager(string workbookId)
        {
            FormulaToolManager manager;
            if (!formulaToolManagers.TryGetValue(workbookId, out manager))
                formulaToolManagers[workbookId] = manager = new FormulaToolManager();
            return manager;
        }

        public static void Killresources()
        {
            ExcelDnaHelperBase.IsKilling = true;
            if (closeDetector != null)
                closeDetector.ExcelBeginShutdown -= OnExcelBeginShutdown;
            foreach (FormulaToolManager manager in formulaToolManagers.Values)
                manager.Dispose();
            formulaToolManagers.Clear();
            // The keys go back to Excel while it can still be told; the saved keys stay.
            foreach (ShortcutManager.Command command in ShortcutManager.Shortcuts.Keys)
                ShortcutManager.ClearShortcut(command);
            ShortcutManager.KillResources();
            ExcelDnaHelper.Kill();
            ServiceRegistry.Kill();
        }

        private static void OnExcelBeginShutdown()
        {
            ExcelDnaHelper.Instance.ExcelIsShuttingDown = true;
        }
    }
}
