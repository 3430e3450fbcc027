using System;
using System.Diagnostics;
using Evaluation;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Services
{
    /// <summary>
    /// Evaluates formula text as Excel would on a cell's sheet, without writing it to a cell.
    /// </summary>
    public sealed class EvaluationService
    {
        /// <summary>
        /// Evaluates on the cell's sheet. With useCache, an earlier result for the same sheet and
        /// formula is returned instead. An Excel error value gives a result with IsError set.
        /// </summary>
        public ResultCache.CachedResult EvaluateEx(Excel.Range cell, string formula, bool useCache, string sheetName, out bool isError)
        {
            string key = sheetName + "|" + formula;
            ResultCache.CachedResult result;
            if (!useCache || !ResultCache.results.TryGetValue(key, out result))
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                object value = cell.Worksheet.Evaluate(formula);
                stopwatch.Stop();
                // Excel hands error values out as Int32 codes.
                bool error = value is int;
                result = new ResultCache.CachedResult(error ? ErrorText((int)value) : Convert.ToString(value), stopwatch.Elapsed, error);
                ResultCache.results[key] = result;
            }
            isError = result.IsError;
            return result;
        }

        private static string ErrorText(int code)
        {
            switch (code)
            {
                case -2146826288: return "#NULL!";
                case -2146826281: return "#DIV/0!";
                case -2146826273: return "#VALUE!";
                case -2146826265: return "#REF!";
                case -2146826259: return "#NAME?";
                case -2146826252: return "#NUM!";
                default: return "#N/A";
            }
        }
    }
}
