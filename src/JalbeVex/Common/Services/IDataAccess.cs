using System;
using System.Windows.Forms;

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

        /// <summary>
        /// Keeps the form's size and position, and extra, a text of the form's own (null for none).
        /// </summary>
        void UpsertFormSettings(Form form, string extra);

        /// <summary>
        /// Gives the form the size and position kept for it, if any; extra is what was kept with
        /// them, null when nothing was.
        /// </summary>
        void ApplyFormSettings(Form form, out string extra);
    }
}
