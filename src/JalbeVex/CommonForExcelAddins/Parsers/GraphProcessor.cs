using System.Collections.Generic;
using System.Linq;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.Common.Services;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
    /// <summary>
    /// Parses a formula: the constructor splits it into tokens and finds the cell references in
    /// it; GetAllTokensGraph builds the tree of those tokens.
    /// </summary>
    public sealed class GraphProcessor
    {
        private readonly string formula;

        /// <summary>
        /// readUpTo is set to where reading stopped: the end of the formula. Names in
        /// namesLocalLowerCase and placeHolderNames are names, not references; a prefix in
        /// workbookNamesLower is a workbook, so what follows it is a name of that workbook. With
        /// includeNamesInRefs, names are listed in Refs beside the references.
        /// </summary>
        public GraphProcessor(IAppServices appServices, ref string formula, ref int readUpTo, List<string> sheetNames, Excel.Range cell,
            HashSet<string> namesLocalLowerCase, HashSet<string> workbookNamesLower, bool includeNamesInRefs, List<string> placeHolderNames)
        {
            this.formula = formula ?? "";
            ExcelFormulaParserFlatList = new ExcelFormulaParser(this.formula, appServices.ListSeparator, namesLocalLowerCase, workbookNamesLower, placeHolderNames);
            foreach (ExcelFormulaToken token in ExcelFormulaParserFlatList.Tokens.Where(t => t.Type == ExcelFormulaTokenType.Operand))
            {
                bool isName = includeNamesInRefs && token.GetSubtype() == ExcelFormulaTokenSubtype.Nothing && !token.Value.StartsWith("{") && namesLocalLowerCase != null && namesLocalLowerCase.Contains(token.Value.ToLowerInvariant());
                if (token.GetSubtype() != ExcelFormulaTokenSubtype.Range && !isName)
                    continue;
                ExcelFormulaParser.TryReadReference(token.Value, out int endColumn, out int endRow);
                Refs.Add(new RangePosition(RangePosition.RangeCategory.Category0, token.Value, token.StartIndex, token.Length, endColumn, endRow, null));
            }
            readUpTo = this.formula.Length;
        }

        /// <summary>
        /// The tokens in the order of the text.
        /// </summary>
        public ExcelFormulaParser ExcelFormulaParserFlatList { get; }

        /// <summary>
        /// The cell references in the formula, as written, with their place in the text.
        /// </summary>
        public List<RangePosition> Refs { get; } = new List<RangePosition>();

        /// <summary>
        /// The token tree. The root spans the whole formula. A function holds one ParameterGFH
        /// token per argument, in order, with the separators between them; a parenthesised
        /// sub-expression holds its tokens. With includeStopTokens a function or sub-expression
        /// ends with its closing parenthesis; forRefactor keeps the white space, so that the
        /// tree covers every character of the text.
        /// </summary>
        public Token GetAllTokensGraph(bool forRefactor, bool includeStopTokens)
        {
            var root = new Token(null, null, 0, formula.Length) { FullFunctionText = formula };
            Token parent = root;
            foreach (ExcelFormulaToken excelToken in ExcelFormulaParserFlatList.Tokens)
            {
                ExcelFormulaTokenSubtype subtype = excelToken.GetSubtype();
                if (excelToken.Type == ExcelFormulaTokenType.Whitespace && !forRefactor)
                    continue;
                if (subtype == ExcelFormulaTokenSubtype.Stop)
                {
                    Token opened = CloseArgument(parent, excelToken.StartIndex);
                    if (includeStopTokens)
                        opened.SubTokens.Add(new Token(opened, excelToken, excelToken.StartIndex, excelToken.EndIndex));
                    Close(opened, excelToken.EndIndex);
                    parent = opened.Parent;
                    continue;
                }
                if (excelToken.Type == ExcelFormulaTokenType.Argument)
                {
                    Token function = CloseArgument(parent, excelToken.StartIndex);
                    function.SubTokens.Add(new Token(function, excelToken, excelToken.StartIndex, excelToken.EndIndex));
                    parent = OpenArgument(function, excelToken.EndIndex);
                    continue;
                }
                var token = new Token(parent, excelToken, excelToken.StartIndex, excelToken.EndIndex);
                parent.SubTokens.Add(token);
                Refs.Where(r => r.Start == excelToken.StartIndex && r.SourceToken == null).ToList().ForEach(r => r.SourceToken = token);
                if (subtype == ExcelFormulaTokenSubtype.Start)
                    parent = excelToken.Type == ExcelFormulaTokenType.Subexpression ? token : OpenArgument(token, excelToken.EndIndex + 1);
            }
            // An unbalanced formula: what is still open ends with the text.
            while (parent != root)
            {
                Token opened = CloseArgument(parent, formula.Length);
                Close(opened, formula.Length);
                parent = opened.Parent;
            }
            return root;
        }

        private static Token OpenArgument(Token function, int start)
        {
            var argument = new Token(function, new ExcelFormulaToken("", ExcelFormulaTokenType.ParameterGFH, start), start, start)
            {
                ParameterIndex = function.SubTokens.Count(t => t.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH)
            };
            function.SubTokens.Add(argument);
            return argument;
        }

        /// <summary>
        /// Ends the argument that is open in a function at end and gives the function; a
        /// sub-expression is given as it is. A function called with nothing between its
        /// parentheses keeps no argument.
        /// </summary>
        private Token CloseArgument(Token parent, int end)
        {
            if (parent.ExcelToken?.Type != ExcelFormulaTokenType.ParameterGFH)
                return parent;
            Token function = parent.Parent;
            if (parent.SubTokens.Count == 0 && parent.ParameterIndex == 0 && end == parent.StartIndex)
                function.SubTokens.Remove(parent);
            else
            {
                parent.ExcelToken.Value = formula.Substring(parent.StartIndex, end - parent.StartIndex);
                parent.ExcelToken.EndIndex = end;
                parent.EndIndex = end;
            }
            return function;
        }

        private void Close(Token opened, int end)
        {
            opened.EndIndex = end;
            opened.FullFunctionText = formula.Substring(opened.StartIndex, end - opened.StartIndex);
        }
    }
}
