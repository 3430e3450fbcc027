// Stand-in for Excel-DNA (ExcelDna.Integration.CustomUI): a task pane that Excel shows beside a
// workbook. The add-in only holds one; there is no Excel window here to show it in.
namespace ExcelDna.Integration.CustomUI
{
    public interface CustomTaskPane
    {
    }
}
