/*
 * Records one range reference found in formula text: its category, address text, start offset and
 * length, end column and row, and the token it came from. The constructor stores these through
 * Init with an empty suffix. It copies the token's Id, or an empty string when there is no token,
 * and then rejects a negative length. Disposing a RangePosition also disposes its source token.
 */
using System;
using System.Diagnostics;

namespace JalbeVex.Common.Parsers.FormulaParser
{
    [DebuggerDisplay("{RangeType} ({Start} to {End} = {Length}): {Text}")]
    public sealed class RangePosition : DisposableEx
    {
        /// <summary>
        /// Offset starts at -1 and is not set by the constructor.
        /// </summary>
        public int Offset = -1;
        public string Address;
        public RangeCategory RangeType;
        public int Start;
        public int Length;
        public string Suffix;
        public int Column;
        public int Row;
        public Token SourceToken;
        private string _ExcelTokenId;

        public RangePosition(RangeCategory rangeType, string excelText, int start, int length, int endCol, int endRow, Token token)
        {
            // Init receives an empty id, so Suffix is empty after construction.
            Init(rangeType, excelText, start, length, "", endCol, endRow, token);
        }

        public override void DisposeManagedResources()
        {
            Token t = SourceToken;
            if (t != null)
                t.Dispose();
        }

        public override void DisposeNativeResources()
        {
        }

        private void Init(RangeCategory rangeType, string excelText, int start, int length, string excelId, int endCol, int endRow, Token token)
        {
            RangeType = rangeType;
            Address = excelText;
            Start = start;
            Length = length;
            Suffix = excelId;
            Column = endCol;
            Row = endRow;
            SourceToken = token;
            // The Id is copied at construction; later changes to the token's Id are not reflected
            // here.
            this.SetTokenId(token == null ? "" : token.Id);

            // Zero length is accepted; only a negative length throws, and the fields are assigned
            // by then.
            if (Length < 0)
                throw new Exception("Length < 0");
        }

        public void SetTokenId(string value)
        {
            _ExcelTokenId = value;
        }

        public enum RangeCategory : int
        {
            Category0,
            Category1,
            Category2,
            Category3,
            Category4,
            Category5,
            Category6,
            Category7,
            Category8,
            Category9,
            Category10,
            Category11,
            Category12,
            Category13,
            Category14,
            Category15,
            Category16,
            Category17,
            Category18,
            Category19,
            Category20,
            Category21,
            Category22,
            Category23,
            Category24,
            Category25,
            Category26,
            Category27,
            Category28,
        }
    }
}
