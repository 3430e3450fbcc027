/*
 * Serves as the Excel-DNA entry point for the add-in. The constructor turns on Windows Forms
 * visual styles, hooks process-wide and UI-thread exception handlers, and configures UpdateHelper.
 * Excel-DNA then calls AutoOpen when the add-in loads, which runs Global.Init, and AutoClose when
 * it unloads, which runs Global.Killresources. Both handlers drop exceptions while Excel is
 * shutting down, and otherwise pass them to the registry's logger when one exists.
 */
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins;
using ExcelDna.Integration;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace JalbeVex.FormulaSpy
{
    public class DnaStartup : IExcelAddIn
    {
        internal static bool IgnoreWorkbookCloseEvent;

        public DnaStartup()
        {            
            // Must run before any Windows Forms control is created, or it has no effect.
            Application.EnableVisualStyles();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            UpdateHelper.RegSection = "FD_FORMULAS";
            UpdateHelper.AddOldKey("JalbeVex FormulaSpy");
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Errors raised while Excel is shutting down are discarded rather than logged.
            if (ExcelDnaHelper.Instance.ExcelIsShuttingDown)
                return;
            JalbeVex.Common.Services.ILoggerService logger = HostSupport.ServiceRegistry.GetLogger();
            if (logger == null) return;
            logger.LogError(e.Exception);

        }

        /// <summary>
        /// Lets this handler run for corrupted-state exceptions, such as access violations, on .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (ExcelDnaHelper.Instance.ExcelIsShuttingDown)
                return;
            // SEH exceptions are logged through the null-conditional call, so a missing logger is
            // simply skipped.
            if (e.ExceptionObject is SEHException)
            {
                var sehException = (SEHException)e.ExceptionObject;
                HostSupport.ServiceRegistry.GetLogger()?.LogError(sehException);
            }
            else
            {
                Exception exception = (Exception)e.ExceptionObject;
                JalbeVex.Common.Services.ILoggerService logger = HostSupport.ServiceRegistry.GetLogger();
                if (logger == null) return;
                logger.LogError(exception);
            }
        }

        public void AutoOpen()
        {            
            Global.Init();
        }

        public void AutoClose()
        {
            Global.Killresources();            
        }
    }
}
