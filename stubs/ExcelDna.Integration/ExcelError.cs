// Stand-in for Excel-DNA (ExcelDna.Integration): Excel's error values, by their C API codes.
using System.Collections.Generic;
using System.Linq;

namespace ExcelDna.Integration
{
    /// <summary>
    /// Excel's error codes and their worksheet texts; unlike Excel-DNA, this enum has no
    /// ExcelErrorGettingData.
    /// </summary>
    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42
    }

    /// <summary>What a function receives for an argument the caller left out.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();

        private ExcelMissing()
        {
        }
    }
}

namespace ExcelDna.Integration
{
    internal static class ExcelErrors
    {
        public static readonly Dictionary<string, ExcelError> ByText = new Dictionary<string, ExcelError>
        {
            { "#NULL!", ExcelError.ExcelErrorNull }, { "#DIV/0!", ExcelError.ExcelErrorDiv0 }, { "#VALUE!", ExcelError.ExcelErrorValue },
            { "#REF!", ExcelError.ExcelErrorRef }, { "#NAME?", ExcelError.ExcelErrorName }, { "#NUM!", ExcelError.ExcelErrorNum }, { "#N/A", ExcelError.ExcelErrorNA }
        };

        public static string Text(ExcelError error) => ByText.First(pair => pair.Value == error).Key;
    }
}
