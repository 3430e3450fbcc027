/*
 * A user control with a formula rich-text box in a top panel, above a worksheet map container that
 * fills the rest; its constructor only builds those designer-laid-out controls.
 */
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.CommonForExcelAddins.Services;
using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.FormulaSpy.Services;

namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    public partial class UcFormulaMap : UserControl
    {
        public UcFormulaMap()
        {
            InitializeComponent();


        }
    }
}
