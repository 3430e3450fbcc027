using System.Collections.Generic;
using System.Linq;
using App.Extensions;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Services;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
    /// <summary>
    /// Turns a formula's token tree into the rows of the formula tree: a function with a row per
    /// argument below it, a parenthesised part with its parts below it, and a row for each
    /// operator, reference and constant. Each row holds the value of its part of the formula,
    /// evaluated on the cell's sheet.
    /// </summary>
    public sealed class FormulaTreeProcessor
    {
        private readonly EvaluationService evaluationService = new EvaluationService();
        private readonly List<string> addressesOnSheet = new List<string>();
        private string formula;
        private Excel.Range cell;

        /// <summary>
        /// A row. StartPos and Length give its part of the formula text: for an operator, the
        /// operation it does, with its operands as Excel's precedence groups them. Location is the
        /// reference as written, so without a sheet it is on the cell's sheet.
        /// </summary>
        public sealed class FormulaLine
        {
            public string Element { get; set; }
            public string Info { get; set; }
            public string Value { get; set; }
            public string Location { get; set; }
            public string LocationDisplay { get; set; }
            public string Description { get; set; }
            public int StartPos { get; set; }
            public int Length { get; set; }
            public bool IsError { get; set; }
            /// <summary>An error with no other error inside its part of the formula.</summary>
            public bool IsRootError { get; set; }
            public bool LineFontIsBold { get; set; }
            /// <summary>Which of the distinct ranges on the cell's sheet it is; -1 for none.</summary>
            public int IndexOfRangeOnCurrentSheet { get; set; } = -1;
            public List<FormulaLine> ChildLines { get; } = new List<FormulaLine>();
        }

        public List<FormulaLine> Load(Token token, string formula, Excel.Range cell)
        {
            this.formula = formula;
            this.cell = cell;
            List<FormulaLine> lines = Lines(token.SubTokens);
            var all = new List<(FormulaLine Line, int Depth)>();
            Flatten(lines, 0, all);
            foreach (var (line, depth) in all)
                line.IsRootError = line.IsError && !all.Any(other => other.Line != line && other.Line.IsError && other.Line.StartPos >= line.StartPos
                    && other.Line.StartPos + other.Line.Length <= line.StartPos + line.Length && (other.Depth > depth || other.Line.Length < line.Length));
            return lines;
        }

        private static void Flatten(List<FormulaLine> lines, int depth, List<(FormulaLine, int)> all)
        {
            foreach (FormulaLine line in lines)
            {
                all.Add((line, depth));
                Flatten(line.ChildLines, depth + 1, all);
            }
        }

        /// <summary>Separators and closing parentheses get no row.</summary>
        private List<FormulaLine> Lines(List<Token> tokens)
        {
            List<Token> level = tokens.Where(t => t.ExcelToken.Type != ExcelFormulaTokenType.Argument && t.ExcelToken.GetSubtype() != ExcelFormulaTokenSubtype.Stop).ToList();
            return level.Select((t, i) => Line(level, i)).ToList();
        }

        private FormulaLine Line(List<Token> level, int index)
        {
            Token token = level[index];
            ExcelFormulaToken excelToken = token.ExcelToken;
            ExcelFormulaTokenSubtype subtype = excelToken.GetSubtype();
            int first = index, last = index;
            var line = new FormulaLine { Info = subtype == ExcelFormulaTokenSubtype.Nothing ? "Name" : subtype.ToString() };
            switch (excelToken.Type)
            {
                case ExcelFormulaTokenType.Function:
                case ExcelFormulaTokenType.DataTable:
                    line.Element = excelToken.Value;
                    line.Info = "Function";
                    line.LineFontIsBold = true;
                    // An argument of one token is shown as that token's row.
                    foreach (Token argument in token.SubTokens.Where(t => t.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH))
                        line.ChildLines.Add(argument.SubTokens.Count == 1 ? Lines(argument.SubTokens)[0] : Evaluated(new FormulaLine { Info = "Argument " + (argument.ParameterIndex + 1) }, argument, argument, Lines(argument.SubTokens)));
                    return Evaluated(line, token, token, null);
                case ExcelFormulaTokenType.Subexpression:
                    line.Info = "Parentheses";
                    return Evaluated(line, token, token, Lines(token.SubTokens));
                case ExcelFormulaTokenType.OperatorInfix:
                    first = Reach(level, index, -1, Rank(token));
                    last = Reach(level, index, 1, Rank(token) + 1);
                    break;
                case ExcelFormulaTokenType.OperatorPrefix:
                    last = System.Math.Min(index + 1, level.Count - 1);
                    break;
                case ExcelFormulaTokenType.OperatorPostfix:
                    first = System.Math.Max(index - 1, 0);
                    break;
            }
            if (excelToken.Type != ExcelFormulaTokenType.Operand)
            {
                line.Element = excelToken.Value;
                line.Info = "Operator";
            }
            else if (subtype == ExcelFormulaTokenSubtype.Range && Reference(line, token))
                return line;
            return Evaluated(line, level[first], level[last], null);
        }

        /// <summary>
        /// Fills in the location of a reference; a range of more than one cell gets the values of
        /// its cells as its value, as Excel writes an array ({1;2;3}), and true is returned.
        /// </summary>
        private bool Reference(FormulaLine line, Token token)
        {
            string text = Text(token.StartIndex, token.EndIndex);
            line.Location = text;
            line.LocationDisplay = text;
            Excel.Range range = text.Contains("!") ? cell.Application.GetRangeByReference(text) : cell.Worksheet.GetSheetRange(text);
            if (range == null)
                return false;
            string address = range.GetAddress(false, false);
            line.LocationDisplay = range.Worksheet.Name + "!" + address;
            if (range.Worksheet.Name == cell.Worksheet.Name)
            {
                if (!addressesOnSheet.Contains(address))
                    addressesOnSheet.Add(address);
                line.IndexOfRangeOnCurrentSheet = addressesOnSheet.IndexOf(address);
            }
            if (range.Cells.Count == 1)
                return false;
            var values = (object[,])range.Value;
            object[] cells = values.Cast<object>().ToArray();
            int width = values.GetLength(1);
            line.Element = text;
            line.Value = "{" + string.Join(";", Enumerable.Range(0, cells.Length / width).Select(row => string.Join(",", cells.Skip(row * width).Take(width)))) + "}";
            SetSpan(line, token.StartIndex, token.EndIndex);
            return true;
        }

        /// <summary>The row's part runs from the start of from to the end of to.</summary>
        private FormulaLine Evaluated(FormulaLine line, Token from, Token to, List<FormulaLine> children)
        {
            SetSpan(line, from.StartIndex, to.EndIndex);
            line.Element = line.Element ?? Text(from.StartIndex, to.EndIndex).Trim();
            if (children != null)
                line.ChildLines.AddRange(children);
            line.Value = evaluationService.EvaluateEx(cell, "=" + Text(from.StartIndex, to.EndIndex), false, cell.Worksheet.Name, out bool isError).Value;
            line.IsError = isError;
            return line;
        }

        private static void SetSpan(FormulaLine line, int start, int end)
        {
            line.StartPos = start;
            line.Length = end - start;
        }

        private string Text(int start, int end) => formula.Substring(start, end - start);

        /// <summary>
        /// How far an operator's operand reaches in the step's direction: over operands and over
        /// operators that bind at least as tightly as minRank.
        /// </summary>
        private static int Reach(List<Token> level, int index, int step, int minRank)
        {
            int reach = index;
            for (int i = index + step; i >= 0 && i < level.Count && !(level[i].ExcelToken.Type == ExcelFormulaTokenType.OperatorInfix && Rank(level[i]) < minRank); i += step)
                reach = i;
            return reach;
        }

        /// <summary>Excel's precedence of an infix operator: comparisons bind least.</summary>
        private static int Rank(Token token)
        {
            switch (token.ExcelToken.Value)
            {
                case "^": return 4;
                case "*": case "/": return 3;
                case "+": case "-": return 2;
                case "&": return 1;
                case "=": case "<>": case "<": case ">": case "<=": case ">=": return 0;
                default: return 5;
            }
        }
    }
}
