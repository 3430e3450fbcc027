// Stand-in for Excel-DNA (ExcelDna.Integration): what an add-in implements to hear that it is
// loaded and unloaded.
namespace ExcelDna.Integration
{
    public interface IExcelAddIn
    {
        void AutoOpen();

        void AutoClose();
    }
}
