using ExcelDna.Integration;
using HostSupport;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Utilities;

namespace JalbeVex.FormulaSpy
{
    /// <summary>
    /// The add-in's start and end: Init runs when Excel has loaded the add-in, on Excel's thread;
    /// Killresources undoes it when the add-in is unloaded.
    /// </summary>
    internal static class Global
    {
        private static ExcelCloseDetector closeDetector;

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
        }

        public static void Killresources()
        {
            ExcelDnaHelperBase.IsKilling = true;
            if (closeDetector != null)
                closeDetector.ExcelBeginShutdown -= OnExcelBeginShutdown;
            ExcelDnaHelper.Kill();
            ServiceRegistry.Kill();
        }

        private static void OnExcelBeginShutdown()
        {
            ExcelDnaHelper.Instance.ExcelIsShuttingDown = true;
        }
    }
}
