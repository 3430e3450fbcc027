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
    }
}
