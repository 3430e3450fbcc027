using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonModules;
using JalbeVex.FormulaSpy.ExcelDNA;
using ExcelDna.Integration;

namespace JalbeVex.FormulaSpy
{
    public class ExcelDnaHelper : ExcelDnaHelperBase
    {
        internal static ExcelDnaHelper _Instance;

        private static bool _isKilled;

        public static ExcelDnaHelper Instance
        {
            get
            {
                // After Kill, this returns null instead of making a new helper, so callers must
                // allow for null.
                if (_Instance == null && !IsKilled)
                {
                    _Instance = new ExcelDnaHelper();
                }
                return _Instance;
            }
        }

        private static bool IsKilled
        {
            get
            {
                return _isKilled;
            }
            set
            {
                _isKilled = value;
            }
        }

        public static void Kill()
        {
            // The flag is set before disposing so no later Instance call can build a fresh helper.
            IsKilled = true;
            // _Instance keeps pointing at the disposed helper.
            ExcelDnaHelper excelDAddIn = _Instance;
            if (excelDAddIn != null)
            {
                excelDAddIn.Dispose();
            }
        }
    }
}
