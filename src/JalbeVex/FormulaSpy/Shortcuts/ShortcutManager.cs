/*
 * Binds keyboard shortcuts to Excel commands that open the precedents and dependents explorers for
 * the active workbook. A lazily built map from Command to shortcut text, read from Settings, feeds
 * Init, which registers each entry through one shared ShortcutUtility and then listens for
 * changes. Any change drops the cached map, so the next read rebuilds it. The ExcelCommand methods
 * are the entry points, and each logs errors instead of rethrowing them. KillResources clears the
 * map and disposes the utility.
 */
#region

using ExcelDna.Integration;
using JalbeVex.CommonForExcelAddins.Utilities;
using JalbeVex.FormulaSpy.FormulaTools.Ribbon;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using JalbeVex.FormulaSpy.Services;
using System;
using System.Collections.Generic;
using HostSupport;
using Helpers;

#endregion

namespace JalbeVex.FormulaSpy.Shortcuts
{
    public static class ShortcutManager
    {
        #region Fields

        /// <summary>
        /// Null means the map must be rebuilt from Settings on the next read of Shortcuts.
        /// </summary>
        private static Dictionary<Command, string> _Shortcuts = null;

        #endregion Fields

        #region Properties

        public static Dictionary<Command, string> Shortcuts
        {
            get
            {
                // Rebuilds after OnShortcutChanged or KillResources has reset the cache, so later
                // reads see current Settings values.
                if (_Shortcuts == null)
                    _Shortcuts = PopulateShortcuts();
                return _Shortcuts;
            }
        }

        private static ShortcutUtility ShortcutUtility = new ShortcutUtility();

        #endregion Properties

        #region Methods

        private static Dictionary<Command, string> PopulateShortcuts()
        {
            // Only the two explorer commands get entries, so Init registers no keys for the other
            // Command values.
            return new Dictionary<Command, string>()
            {
                {Command.ShowPrecedentsExplorer, Settings.Instance.ShortcutKeys_ShowPrecedentsExplorerForm},
                {Command.ShowDependentsExplorer, Settings.Instance.ShortcutKeys_ShowDependentsExplorerForm},
            };
        }

        private static void OnShortcutChanged(ShortcutUtility.ShortcutCommand shortcutCommand)
        {
            _Shortcuts = null;
        }

        public static void Init()
        {
            foreach (var command in Shortcuts.Keys)
                UpdateShortcut(command, Shortcuts[command]);

            // A later ShortcutChanged event discards the whole cached map instead of updating
            // single entries.
            ShortcutUtility.ShortcutChanged += new ShortcutUtility.ShortcutChangedHandler(OnShortcutChanged);
        }

        public static void KillResources()
        {
            _Shortcuts?.Clear();
            _Shortcuts = null;

            ShortcutUtility?.Dispose();
        }

        public static void UpdateShortcut(Command command, string shortcut)
        {
            // The enum name is the key, and ClearShortcut builds the same key with ToString, so
            // the two stay in step.
            ShortcutUtility.UpdateShortcut(command.ToString(), EnumMetadata.ToTitle(command), EnumMetadata.ToDescription(command), shortcut);
        }

        public static void ClearShortcut(Command command)
        {
            ShortcutUtility.ClearShortcut(command.ToString());
        }

        [ExcelCommand]
        public static void ShowFormShortcutManager()
        {
            try
            {
                ShortcutUtility.ShowFormShortcutManager();
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }

        [ExcelCommand]
        public static void ShowSheetViewer()
        {
            try
            {
                var wb = ServiceRegistry.GetAppServices().ActiveWorkbook;
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }

        [ExcelCommand]
        public static void ShowPrecedentsExplorer()
        {
            try
            {
                // Both the application's and the service's active workbook must be non-null before
                // its id is used to look up the manager; otherwise the command does nothing.
                if (ServiceRegistry.GetAppServices().App?.ActiveWorkbook != null)
                    if (ServiceRegistry.GetAppServices().ActiveWorkbook != null)
                    {
                        var manager = Global.GetFormulaToolManager(ServiceRegistry.GetAppServices().ActiveWorkbookId);

                        manager.ShowPrecedentsForm(UcPrecedents.PrecedentModes.Precedents);
                    }
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so no failure escapes the Excel command; with no logger
                // the error is dropped.
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }

        [ExcelCommand]
        public static void ShowDependentsExplorer()
        {
            try
            {
                if (ServiceRegistry.GetAppServices().App?.ActiveWorkbook != null)
                    if (ServiceRegistry.GetAppServices().ActiveWorkbook != null)
                    {
                        var manager = Global.GetFormulaToolManager(ServiceRegistry.GetAppServices().ActiveWorkbookId);

                        manager.ShowPrecedentsForm(UcPrecedents.PrecedentModes.Dependents);
                    }
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Value names double as the keys passed to ShortcutUtility, so renaming a value changes
        /// its stored key.
        /// </summary>
        public enum Command
        {
            [EnumMetadata.CommandDescription("Show Sheet Viewer.", "", "")]
            ShowSheetViewer,
            [EnumMetadata.CommandDescription("Show Tab Switch.", "", "")]
            ShowTabSwitchForm,
            [EnumMetadata.CommandDescription("Show Precedents Explorer.", "", "")]
            ShowPrecedentsExplorer,
            [EnumMetadata.CommandDescription("Show Precedents Explorer (in dependents mode).", "", "")]
            ShowDependentsExplorer
        }

        #endregion Nested Types
    }
}
