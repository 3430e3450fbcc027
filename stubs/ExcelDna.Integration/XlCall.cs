// Stand-in for Excel-DNA (ExcelDna.Integration): Excel's C API calls the add-in makes, answered
// from the in-memory Excel (ExcelStandIn).
using System;

namespace ExcelDna.Integration
{
    public static class XlCall
    {
        public const int xlSheetNm = 0x4000 | 5;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            switch (xlFunction)
            {
                case xlSheetNm:
                    var sheet = ((ExcelReference)parameters[0]).Sheet;
                    return "[" + sheet.Book.Name + "]" + sheet.Name;
                default:
                    throw new NotSupportedException("C API function " + xlFunction);
            }
        }
    }
}
