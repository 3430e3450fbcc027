/*
 * Represents a node in the parsed formula tree. Each token wraps a formula token, links to its
 * parent and holds ordered sub-tokens. It also carries a start and end span, an Id drawn at
 * construction, and code builders and strings that later stages fill in. The sibling properties
 * treat a ParameterGFH parent with exactly one child as transparent and measure position in the
 * grandparent's list instead. Disposing a token also disposes its parent, its formula token and
 * its sub-tokens, then drops the sub-token list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace JalbeVex.Common.Parsers.FormulaParser
{
    [DebuggerDisplay("{ExcelToken.Type} - {ExcelToken.Value}")]
    public sealed class Token : DisposableEx
    {
        private int _variableIndex;
        private string _ResultRange;
        public Token Parent;
        public ExcelFormulaToken ExcelToken;
        /// <summary>
        /// Each instance draws a new number here when its fields are initialized, before the
        /// constructor body runs.
        /// </summary>
        public string Id = "TokenId_" + CellReferences.ColumnNames.GetUniqueNumber().ToString();
        private StringBuilder _initCode;
        private StringBuilder _inPlaceCode;
        private int _startIndex;
        /// <summary>
        /// The order of this list defines PrevSibling, NextSibling and SiblingIndex.
        /// </summary>
        public List<Token> SubTokens = new List<Token>();

        public int VariableIndex
        {
            get
            {
                return this._variableIndex;
            }
            set
            {
                this._variableIndex = value;
            }
        }

        public StringBuilder InitCode
        {
            get
            {
                return this._initCode;
            }
            set
            {
                this._initCode = value;
            }
        }

        public StringBuilder InPlaceCode
        {
            get
            {
                return this._inPlaceCode;
            }
            set
            {
                this._inPlaceCode = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return this._startIndex;
            }
            set
            {
                this._startIndex = value;
            }
        }

        public bool IsLetFunctionCalculationParam { get; set; }

        public Token(Token parent, ExcelFormulaToken excelToken, int startIndex, int endIndex)
        {
            this.Parent = parent;
            this.ExcelToken = excelToken;
            // VariableIndex starts at Int32.MaxValue rather than 0.
            this.VariableIndex = Int32.MaxValue;
            this.InitCode = new StringBuilder();
            this.InPlaceCode = new StringBuilder();
            // StartIndex must be set before EndIndex, because the EndIndex setter compares against
            // it and throws when the start is greater, for example start 5 with end 3.
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            // A negative start fails only here, after the end check: start -1 with end 2 passes
            // the setter and then throws.
            if (StartIndex < 0)
                throw new Exception("StartIndex < 0");
        }

        public override void DisposeManagedResources()
        {
            // The parent is disposed first, then the formula token, then every sub-token.
            // SubTokens is null afterwards, so reading it or AllSubTokens after disposal throws.
            this.Parent?.Dispose();

            this.ExcelToken?.Dispose();

            if (this.SubTokens != null)
                foreach (Token s in this.SubTokens)
                    s.Dispose();

            this.SubTokens?.Clear();
            this.SubTokens = null;

            this.InitCode = null;
            this.InPlaceCode = null;
        }

        public override void DisposeNativeResources()
        {
        }

        public List<Token> AllSubTokens
        {
            get
            {
                return FindChildren(this);
            }
        }

        /// <summary>
        /// The walk is depth-first and pre-order: each child comes before its own descendants, and
        /// the starting token is excluded. Example: for A with children B (which has child D) and
        /// C, the list is B, D, C.
        /// </summary>
        private List<Token> FindChildren(Token Parent)
        {
            var children = new List<Token>();
            foreach (Token child in Parent.SubTokens)
            {
                children.Add(child);
                children.AddRange(FindChildren(child));
            }
            return children;
        }

        public string Result { get; set; }

        public string ResultRange
        {
            get
            {
                return _ResultRange;
            }
            set
            {
                _ResultRange = value;
            }
        }

        public int ParameterIndex { get; set; }

        public int EndIndex
        {
            get
            {
                return _endIndex;
            }
            set
            {
                // Rejects negative ends and ends before StartIndex; an end equal to the start is
                // allowed and gives Length 0.
                if (value < 0)
                    throw new Exception("value < 0");
                if (StartIndex > value)
                    throw new Exception("StartIndex > value");

                _endIndex = value;
            }
        }

        public int Length
        {
            get
            {
                return EndIndex - StartIndex;
            }
        }

        private string _FullFunctionText;
        private string _FullFunctionTextForEval;

        public string FullFunctionText
        {
            get
            {
                return _FullFunctionText;
            }
            set
            {
                _FullFunctionText = value;
            }
        }

        public string FullFunctionTextForEval
        {
            get
            {
                // Falls back to FullFunctionText until an eval-specific text is set; setting null
                // restores the fallback.
                return _FullFunctionTextForEval ?? this.FullFunctionText;
            }
            set
            {
                _FullFunctionTextForEval = value;
            }
        }

        /// <summary>
        /// The text is encoded again on every read.
        /// </summary>
        public string FullFunctionTextHtmlEncoded => TextBoxBehaviors.HtmlEncoder.EncodeHtml(this.FullFunctionText);

        private int _endIndex;

        public Token PrevSibling
        {
            get
            {
                if (this.Parent == null) return null;

                Token parent;
                Token current;
                // A ParameterGFH parent with exactly one child is skipped: that parameter is
                // located in the grandparent's list, so the neighbours are the adjacent
                // parameters. Example: with parameters P1 and P2 each wrapping one token, the
                // token inside P2 gets P1. In this case the parameter must itself have a parent.
                if (this.Parent.ExcelToken != null &&
                    this.Parent.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH &&
                    this.Parent.SubTokens.Count == 1)
                {
                    parent = this.Parent.Parent;
                    current = this.Parent;
                }
                else
                {
                    parent = this.Parent;
                    current = this;
                }


                int ndx = parent.SubTokens.IndexOf(current);
                if (ndx == 0) return null;     //no prev
                else return parent.SubTokens[ndx - 1];
            }
        }

        public Token NextSibling
        {
            get
            {
                if (this.Parent == null) return null;
                Token parent;
                Token current;
                if (this.Parent.ExcelToken != null && this.Parent.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH && this.Parent.SubTokens.Count == 1)
                {
                    parent = this.Parent.Parent;
                    current = this.Parent;
                }
                else
                {
                    parent = this.Parent;
                    current = this;
                }


                int ndx = parent.SubTokens.IndexOf(current);
                // The last entry has no next sibling; the parameter skipping matches PrevSibling.
                if (ndx == parent.SubTokens.Count - 1) return null;     //no next
                else return parent.SubTokens[ndx + 1];
            }
        }

        public int SiblingIndex
        {
            get
            {

                // A root token returns -1, the same value as a token that is not a parameter.
                if (this.Parent == null) return -1;

                Token parent;
                Token current;
                if (this.Parent.ExcelToken != null &&
                    this.Parent.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH &&
                    this.Parent.SubTokens.Count == 1)
                {
                    parent = this.Parent.Parent;
                    current = this.Parent;
                }
                else
                {
                    parent = this.Parent;
                    current = this;
                }

                // Only ParameterGFH entries are counted, so the result is the position among
                // parameters, or -1 when current is not one of them. Example: with sub-tokens A,
                // P1, B, P2 where only P1 and P2 are ParameterGFH, P2 gets 1 and A gets -1.
                var list = parent.SubTokens.Where(x => x.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH).ToList();
                return list.IndexOf(current);

            }
        }

        public string RewrittenText { get; set; }
    }
}
