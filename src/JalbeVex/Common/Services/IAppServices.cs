using TextBoxBehaviors;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.Common.Services
{
    /// <summary>
    /// The add-in's view of the Excel it runs in.
    /// </summary>
    public interface IAppServices : IExcelInfo
    {
        Excel.Application App { get; }

        Excel.Workbook ActiveWorkbook { get; }

        bool IsExcelInEditMode { get; }

        bool IgnoreWorkbookActivationEvent { get; set; }

        bool IgnoreWorkbookDeactivateEvent { get; set; }
    }
}
