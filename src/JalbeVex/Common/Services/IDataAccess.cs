using System;

namespace JalbeVex.Common.Services
{
    /// <summary>
    /// The add-in's settings.
    /// </summary>
    public interface IDataAccess
    {
        DateTime LastUpdateCheck { get; set; }

        /// <summary>
        /// True when the add-in found no settings of an earlier run.
        /// </summary>
        bool IsFirstRun { get; }

        int FormulaBarIndentSize { get; }

        string LicenseEmail { get; }

        bool IsFormulaViewerRangesColored { get; }

        /// <summary>
        /// Where the update check asks for the newest version; empty means no check.
        /// </summary>
        string UpdateAddress { get; }

        bool TryUpdateSetting(string key, string value);

        string ShortcutKeys_ShowPrecedentsExplorer { get; }

        string ShortcutKeys_ShowDependentsExplorer { get; }
    }
}
