// Stand-in for Excel-DNA (ExcelDna.Integration): connects a COM add-in to Excel, so that Excel
// tells it of its shutdown.
namespace ExcelDna.Integration
{
    public static class ExcelComAddInHelper
    {
        public static void LoadComAddIn(ExcelComAddIn addIn)
        {
            AddInHost.ComAddIns.Add(addIn);
        }
    }
}
