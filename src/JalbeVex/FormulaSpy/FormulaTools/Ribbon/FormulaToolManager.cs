using System;
using System.Windows.Forms;
using HostSupport;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.FormulaTools.Ribbon
{
    /// <summary>
    /// The formula tools of one workbook.
    /// </summary>
    public sealed class FormulaToolManager : IDisposable
    {
        private Form precedentsForm;
        private UcPrecedents precedents;

        /// <summary>
        /// Shows the precedents explorer for the active cell in the given mode; the workbook keeps
        /// one explorer window, made again only after it is closed.
        /// </summary>
        public void ShowPrecedentsForm(UcPrecedents.PrecedentModes mode)
        {
            if (precedentsForm == null || precedentsForm.IsDisposed)
            {
                precedents = new UcPrecedents { Dock = DockStyle.Fill };
                precedentsForm = new Form { Width = 480, Height = 300, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen };
                precedentsForm.Controls.Add(precedents);
            }
            Excel.Range cell = ServiceRegistry.GetAppServices().App.ActiveCell;
            precedentsForm.Text = mode + " of " + cell.Worksheet.Name + "!" + cell.Address[false, false];
            precedents.ShowFor(cell, mode);
            precedentsForm.Show();
            precedentsForm.Activate();
        }

        /// <summary>
        /// Closes the explorer window.
        /// </summary>
        public void Dispose()
        {
            precedentsForm?.Dispose();
        }
    }
}
