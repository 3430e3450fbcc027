/*
 * Gives the add-in clipboard text writing through IClipboardService by passing each call straight
 * to ClipboardWriter's retrying text setter.
 */
#region

using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.Services;
using CellReferences;

#endregion

namespace JalbeVex.FormulaSpy.Services
{
    internal sealed class ClipboardService : IClipboardService
    {
        #region Methods

        public void SetTextWithRetries(string text)
        {
            ClipboardWriter.SetTextWithRetries(text);
        }

        #endregion Methods
    }
}
