// Stand-in for Excel-DNA (ExcelDna.Integration.CustomUI): the base of a ribbon class. There is no
// ribbon here to show it in.
namespace ExcelDna.Integration.CustomUI
{
    public class ExcelRibbon : ExcelComAddIn
    {
    }
}
