using System.Windows.Forms;

namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    /// <summary>
    /// The precedents explorer.
    /// </summary>
    public sealed class UcPrecedents : UserControl
    {
        public enum PrecedentModes
        {
            Precedents,
            Dependents
        }
    }
}
