/*
 * Wraps a function token. It takes its name from the underlying formula token's value and
 * collects, in order, the direct sub-tokens of type ParameterGFH as its parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeVex.Common.Parsers.FormulaParser
{
    public sealed class FunctionToken
    {
        private readonly Token ownedToken;
        public Token GetToken()
        {
            return ownedToken;
        }
        private readonly string excelName;
        private readonly List<Token> _Parameters = new List<Token>();

        public FunctionToken(Token ownedToken)
        {
            this.excelName = ownedToken.ExcelToken.Value;
            this.ownedToken = ownedToken;
            // Only direct children are scanned, not deeper ones. GetParameterTokens returns the
            // live list, so callers that add to it change this object.
            foreach (var item in ownedToken.SubTokens.Where(x => x.ExcelToken.Type == ExcelFormulaTokenType.ParameterGFH))
                this.GetParameterTokens().Add(item);
        }

        public string Name
        {
            get
            {
                return this.excelName;
            }
        }

        public List<Token> GetParameterTokens()
        {
            return this._Parameters;
        }
    }
}
