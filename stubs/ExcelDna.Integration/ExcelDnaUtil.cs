// Stand-in for Excel-DNA (ExcelDna.Integration): the Excel the add-in is loaded in, here the
// in-memory Excel (ExcelStandIn) that AddInHost.Load was given.
namespace ExcelDna.Integration
{
    public static class ExcelDnaUtil
    {
        public static object Application => AddInHost.Excel;

        public static double ExcelVersion => 16.0;
    }
}
