/*
 * Display flags: error highlighting defaults on, range coloring off.
 */
namespace JalbeVex.Common.Models
{
    public sealed class BlockSettings
    {
        public bool IsFormulaViewerRangesColored { get; set; }
        public bool HighlightErrors { get; set; } = true;
    }
}
