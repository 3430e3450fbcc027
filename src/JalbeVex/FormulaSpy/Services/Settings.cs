using HostSupport;

namespace JalbeVex.FormulaSpy.Services
{
    /// <summary>
    /// The add-in's settings as its screens read them.
    /// </summary>
    public sealed class Settings
    {
        public static Settings Instance { get; } = new Settings();

        /// <summary>
        /// Each reference in the formula viewers gets its own colour, as Excel colours them.
        /// </summary>
        public bool IsFormulaViewerRangesColored => ServiceRegistry.GetDataAccess().IsFormulaViewerRangesColored;

        /// <summary>
        /// The keys of the explorer commands, as Application.OnKey takes them ("^+{F2}"); empty for
        /// none. They are the settings ShortcutUtility saves under the commands' names.
        /// </summary>
        public string ShortcutKeys_ShowPrecedentsExplorerForm => ServiceRegistry.GetDataAccess().ShortcutKeys_ShowPrecedentsExplorer;

        public string ShortcutKeys_ShowDependentsExplorerForm => ServiceRegistry.GetDataAccess().ShortcutKeys_ShowDependentsExplorer;
    }
}
