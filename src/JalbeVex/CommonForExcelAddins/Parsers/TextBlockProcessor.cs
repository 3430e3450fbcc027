using System;
using System.Collections.Generic;
using System.Linq;
using BlockPainters;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins.Services;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
    /// <summary>
    /// Turns a formula's token tree into the blocks the formula viewers draw: a rolled block for
    /// each function and parenthesised sub-expression, holding its result, and text blocks and
    /// reference blocks for the rest, each with the token and span it stands for.
    /// </summary>
    public sealed class TextBlockProcessor : IDisposable
    {
        private readonly Token rootToken;
        private readonly ExcelFormulaParser flatList;
        private readonly string formula;
        private readonly bool flatOnly;
        private readonly bool includeLeadingEquals;
        private readonly Excel.Range cell;
        private readonly EvaluationService evaluationService = new EvaluationService();
        private readonly Dictionary<long, string> referenceIds = new Dictionary<long, string>();
        private bool evaluateResults;
        private bool linkReferences;
        private bool evaluateNames;
        private bool keepWhitespace;
        private string worksheetName;
        private BlockSettings blockSettings;

        /// <summary>
        /// With flatOnly, functions and sub-expressions are not rolled into blocks of their own.
        /// </summary>
        public TextBlockProcessor(Token rootToken, ExcelFormulaParser flatList, string formula, bool flatOnly, bool includeLeadingEquals, Excel.Range cell)
        {
            this.rootToken = rootToken;
            this.flatList = flatList;
            this.formula = formula ?? "";
            this.flatOnly = flatOnly;
            this.includeLeadingEquals = includeLeadingEquals;
            this.cell = cell;
        }

        /// <summary>
        /// The blocks of the text up to readUpTo. With evaluateResults, a rolled block's text is
        /// its result, evaluated on the cell's sheet; with linkReferences, references are
        /// reference blocks the user can click; with evaluateNames, a defined name is rolled with
        /// its value; with keepWhitespace, the spaces of the formula stay. referenceIds gives the
        /// address of each reference by the number of its token.
        /// </summary>
        public RolledBlock GetTextBlocksNew(ref int readUpTo, bool evaluateResults, bool linkReferences, bool evaluateNames, bool keepWhitespace,
            out Dictionary<long, string> referenceIds, string worksheetName, BlockSettings blockSettings)
        {
            this.evaluateResults = evaluateResults;
            this.linkReferences = linkReferences;
            this.evaluateNames = evaluateNames;
            this.keepWhitespace = keepWhitespace;
            this.worksheetName = worksheetName;
            this.blockSettings = blockSettings;
            int end = Math.Min(Math.Max(readUpTo, 0), formula.Length);
            var root = new RolledBlock(rootToken);
            root.SetRange(0, end);
            int position = 0;
            if (formula.StartsWith("="))
            {
                if (includeLeadingEquals)
                    root.AddColoredBlock("=", new Token(null, new ExcelFormulaToken("=", ExcelFormulaTokenType.Noop, 1), 0, 1));
                position = 1;
            }
            AddChildren(root, rootToken.SubTokens, ref position, end);
            readUpTo = end;
            referenceIds = this.referenceIds;
            return root;
        }

        private void AddChildren(RolledBlock parent, IEnumerable<Token> tokens, ref int position, int end)
        {
            foreach (Token token in tokens.Where(t => t.StartIndex < end))
            {
                AddGap(parent, ref position, token.StartIndex);
                ExcelFormulaToken excelToken = token.ExcelToken;
                if (excelToken.Type == ExcelFormulaTokenType.ParameterGFH)
                {
                    AddChildren(parent, token.SubTokens, ref position, Math.Min(token.EndIndex, end));
                    AddGap(parent, ref position, Math.Min(token.EndIndex, end));
                    continue;
                }
                if (excelToken.GetSubtype() == ExcelFormulaTokenSubtype.Start)
                {
                    RolledBlock block = flatOnly ? parent : Rolled(parent, token);
                    // A function's opening text is its name with the parenthesis.
                    int opened = excelToken.Type == ExcelFormulaTokenType.Subexpression ? excelToken.EndIndex : Math.Min(excelToken.EndIndex + 1, formula.Length);
                    block.AddChild(new ColoredTextBlock2(formula.Substring(token.StartIndex, opened - token.StartIndex), token));
                    position = opened;
                    AddChildren(block, token.SubTokens, ref position, Math.Min(token.EndIndex, end));
                    AddGap(block, ref position, Math.Min(token.EndIndex, end));
                    continue;
                }
                string text = formula.Substring(token.StartIndex, Math.Min(token.EndIndex, end) - token.StartIndex);
                if (excelToken.Type == ExcelFormulaTokenType.Operand && excelToken.GetSubtype() == ExcelFormulaTokenSubtype.Range && linkReferences)
                {
                    parent.AddChild(new RangeReferenceBlock(text, token, text, text));
                    referenceIds[long.Parse(token.Id.Substring(token.Id.IndexOf('_') + 1))] = text;
                }
                else if (excelToken.Type == ExcelFormulaTokenType.Operand && excelToken.GetSubtype() == ExcelFormulaTokenSubtype.Nothing && evaluateNames && !text.StartsWith("{"))
                    Rolled(parent, token).AddChild(new ColoredTextBlock2(text, token));
                else
                {
                    ColoredTextBlock2 block = parent.AddColoredBlock(text, token);
                    block.IsError = excelToken.GetSubtype() == ExcelFormulaTokenSubtype.Error && HighlightErrors;
                }
                position = token.StartIndex + text.Length;
            }
        }

        /// <summary>
        /// A rolled block for the token, holding its result where results are evaluated.
        /// </summary>
        private RolledBlock Rolled(RolledBlock parent, Token token)
        {
            var block = new RolledBlock(Evaluate(token, out bool isError), token);
            block.SetRange(token.StartIndex, token.EndIndex);
            block.IsError = isError && HighlightErrors;
            block.SetCaption(block.Text);
            parent.AddChild(block);
            return block;
        }

        private string Evaluate(Token token, out bool isError)
        {
            isError = false;
            if (!evaluateResults || cell == null)
                return "";
            string text = token.FullFunctionTextForEval ?? formula.Substring(token.StartIndex, token.Length);
            return evaluationService.EvaluateEx(cell, "=" + text, false, worksheetName, out isError).Value;
        }

        private bool HighlightErrors => blockSettings == null || blockSettings.HighlightErrors;

        /// <summary>
        /// Text between tokens that the tree leaves out, such as spaces: each of its tokens in the
        /// flat list becomes a text block.
        /// </summary>
        private void AddGap(RolledBlock parent, ref int position, int end)
        {
            int from = position;
            if (keepWhitespace)
                foreach (ExcelFormulaToken gap in flatList.Tokens.Where(t => t.StartIndex >= from && t.EndIndex <= end && t.Length > 0))
                    parent.AddColoredBlock(gap.Value, new Token(null, gap, gap.StartIndex, gap.EndIndex));
            position = Math.Max(position, end);
        }

        public void Dispose()
        {
        }
    }
}
