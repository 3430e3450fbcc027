/*
 * Excel worksheet function that runs a JMESPath query over JSON text, taken either from a
 * referenced cell or from a string argument, and shapes the result for Excel. An array made only
 * of scalar values is returned as a comma-joined string, a row, or a single column, depending on
 * returnStyle. An array containing objects or nested arrays, or any array when style 2 is
 * requested, is returned as raw JSON text. A quoted string result loses its quotes, and other
 * results are re-typed by ConvertToCorrectType. Any exception produces #N/A.
 */
using DevLab.JmesPath;
using ExcelDna.Integration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace JalbeVex.FormulaSpy.UDF
{
    public static class JsonFunctions
    {
        /// how return of array should be returned
        private enum ReturnStyles
        {
            /// ArrayAsCsv
            ArrayAsCsv = 1,

            /// ArrayAsJson
            ArrayAsJson = 2,

            /// ArrayAsHorizontalRange
            ArrayAsHorizontalRange = 3,

            /// ArrayAsVerticalRange
            ArrayAsVerticalRange = 4,
        }

        /// <summary>
        /// The bounds come from the enum values, so they are 1 and 4; they are used only to reject
        /// out-of-range styles.
        /// </summary>
        private static int ReturnStyles_MIN = Enum.GetValues(typeof(ReturnStyles)).Cast<int>().Min();
        private static int ReturnStyles_MAX = Enum.GetValues(typeof(ReturnStyles)).Cast<int>().Max();

        [ExcelFunction(Name = "JsonQuery",
               Description = "Display cell's formula in Equation.",
               Category = "Utility", IsVolatile = false, IsHidden = false)]
        public static object JsonQuery([ExcelArgument(AllowReference = true)]object json, string jmesPathQuery, int returnStyle = 1)
        {
            try
            {
                // An out-of-range style falls back to CSV. For example, returnStyle 0 or 7 behaves
                // like 1.
                if (returnStyle < ReturnStyles_MIN || returnStyle > ReturnStyles_MAX)
                    returnStyle = (int)ReturnStyles.ArrayAsCsv;

                ReturnStyles returnType = (ReturnStyles)returnStyle;

                string excelArgument = "";

                // A referenced cell must contain text. A number, an empty cell or an error in the
                // cell gives #N/A. Any argument that is neither a reference nor a string also
                // gives #N/A.
                if (json is ExcelReference)
                {
                    var result = ((ExcelReference)json).GetValue();

                    if (result is string)
                        excelArgument = result as string;
                    else
                        return ExcelError.ExcelErrorNA;
                }
                else if (json is string)
                {
                    excelArgument = json as string;
                }
                else
                {
                    return ExcelError.ExcelErrorNA;
                }

                var jmesPath = new JmesPath();
                var queryResult = jmesPath.Transform(excelArgument, jmesPathQuery);

                // A bracketed result is parsed to tell scalar arrays from arrays that hold
                // objects. If it does not parse to a JArray, it drops through to the string and
                // scalar handling below.
                if (queryResult.StartsWith("[") && queryResult.EndsWith("]"))
                {
                    var jArray = JsonConvert.DeserializeObject(queryResult) as JArray;

                    if (jArray != null)
                    {
                        if (returnType == ReturnStyles.ArrayAsJson)
                            return queryResult;
                        else
                        {
                            // A single JObject or JArray element sends the whole result back as
                            // the query's JSON text.
                            var containsComplex = jArray.Any(x => !(x is JValue));

                            if (!containsComplex)
                            {
                                // ExcelDna returns a one-dimensional object array to Excel as a
                                // single row.
                                object[] result = new object[jArray.Count];

                                if (returnType == ReturnStyles.ArrayAsHorizontalRange)
                                {
                                    for (int index = 0; index < jArray.Count; index++)
                                    {
                                        // Each element is turned into text and then re-typed, so
                                        // JSON strings and JSON numbers both go through the same
                                        // numeric checks.
                                        var value = Convert.ToString((jArray[index] as JValue).Value);
                                        result[index] = ConvertToCorrectType(value);
                                    }

                                    return result;
                                }
                                else if (returnType == ReturnStyles.ArrayAsVerticalRange)
                                {
                                    var rowCount = jArray.Count;
                                    // An [n, 1] array makes Excel spill the n values down one
                                    // column.
                                    var resultVertical = new object[rowCount, 1];

                                    for (int index = 0; index < rowCount; index++)
                                    {
                                        var value = Convert.ToString((jArray[index] as JValue).Value);
                                        resultVertical[index, 0] = ConvertToCorrectType(value);
                                    }

                                    return resultVertical;
                                }
                                else if (returnType == ReturnStyles.ArrayAsCsv)
                                {
                                    for (int index = 0; index < jArray.Count; index++)
                                    {
                                        var value = Convert.ToString((jArray[index] as JValue).Value);
                                        result[index] = ConvertToCorrectType(value);
                                    }

                                    // Example: the query result [1,2,3] becomes the single cell
                                    // text "1, 2, 3".
                                    return String.Join(", ", result);
                                }
                            }
                            else
                                return queryResult;
                        }
                    }
                }

                if (queryResult.StartsWith("\"") && queryResult.EndsWith("\""))
                {
                    // JMESPath renders a string result as quoted JSON. Trim removes every leading
                    // and trailing quote character, so "abc" in quotes becomes abc.
                    return queryResult.Trim(new char[] { '"' });
                }

                // Anything else, such as numbers, booleans or null text, is re-typed from its JSON
                // text.
                return ConvertToCorrectType(queryResult);             
            }
            catch (Exception)
            {
                // Parse errors, query errors and cast failures all surface to the worksheet as
                // #N/A.
                return ExcelError.ExcelErrorNA;
            }
        }

        /// <summary>
        /// Tries int, then long, then double, so the narrowest matching numeric type wins; text
        /// that matches none is returned unchanged as a string.
        /// </summary>
        private static object ConvertToCorrectType(string value)
        {
            if (value.IsInteger())
                return int.Parse(value);
            if (value.IsLong())
                return long.Parse(value);
            if (value.IsDouble())
                return double.Parse(value);

            return value;
        }
    }
}
