using JalbeVex.FormulaSpy.FormulaTools.UserControls;

namespace JalbeVex.FormulaSpy.FormulaTools.Ribbon
{
    /// <summary>
    /// The formula tools of one workbook.
    /// </summary>
    public sealed class FormulaToolManager
    {
        /// <summary>
        /// Shows the precedents explorer; it comes with the explorer's own change.
        /// </summary>
        public void ShowPrecedentsForm(UcPrecedents.PrecedentModes mode)
        {
        }
    }
}
