/*
 * Excel-DNA ribbon whose nested ConfigData holds an Excel version number that is set once in the
 * constructor and can then only be read.
 */
using ExcelDna.Integration.CustomUI;

namespace JalbeVex.CommonForExcelAddins
{
    public sealed class BaseRibbon : ExcelRibbon
    {
        public BaseRibbon()
        {
        }
        
        public sealed class ConfigData
        {
            readonly int _excelVersionNumber;

            public ConfigData(int excelVersionNumber)
            {
                _excelVersionNumber = excelVersionNumber;
            }

            public int ExcelVersionNumber => _excelVersionNumber;
        }
    }
}
