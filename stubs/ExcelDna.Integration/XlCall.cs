// Stand-in for Excel-DNA (ExcelDna.Integration): Excel's C API calls the add-in makes, answered
// from the in-memory Excel (ExcelStandIn).
using System;

namespace ExcelDna.Integration
{
    /// <summary>
    /// Answers only xlSheetNm and xlCoerce of a reference, and xlfVolatile; any other call fails
    /// here, while Excel runs any C API function.
    /// </summary>
    public enum XlReturn
    {
        XlReturnSuccess = 0,
        XlReturnFailed = 32
    }

    public static class XlCall
    {
        public const int xlCoerce = 0x4000 | 2;
        public const int xlSheetNm = 0x4000 | 5;
        public const int xlfVolatile = 237;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            object result;
            if (TryExcel(xlFunction, out result, parameters) != XlReturn.XlReturnSuccess)
                throw new InvalidOperationException("C API call " + xlFunction + " failed");
            return result;
        }

        public static XlReturn TryExcel(int xlFunction, out object result, params object[] parameters)
        {
            result = null;
            ExcelReference reference = parameters.Length > 0 ? parameters[0] as ExcelReference : null;
            switch (xlFunction)
            {
                case xlSheetNm when reference != null:
                    result = "[" + reference.Sheet.Book.Name + "]" + reference.Sheet.Name;
                    return XlReturn.XlReturnSuccess;
                case xlCoerce when reference != null:
                    result = reference.GetValue();
                    return XlReturn.XlReturnSuccess;
                case xlfVolatile:
                    // The stand-in recalculates nothing by itself, so there is nothing to mark.
                    result = true;
                    return XlReturn.XlReturnSuccess;
                default:
                    return XlReturn.XlReturnFailed;
            }
        }
    }
}
