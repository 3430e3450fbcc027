/*
 * Represents one formula token: its text, its type and subtype, the span it covers in the formula,
 * a note string and a mark flag. Every public constructor passes through Init, which derives the
 * start from the end index and the text length. Callers therefore pass the position just past the
 * token's text. The Is...Start helpers test for the Start subtype together with the function,
 * subexpression or data table type.
 */
using System;
using System.Diagnostics;

namespace JalbeVex.Common.Parsers.FormulaParser
{
    [DebuggerDisplay("{Type}.{Subtype} - {Value}. Start: {StartIndex}, End: {EndIndex}, Length: {Length}")]
    public sealed class ExcelFormulaToken : DisposableEx
    {
        private string _Value;
        private ExcelFormulaTokenType _type;
        private ExcelFormulaTokenSubtype _subtype;
        private int _startIndex;
        public bool IsMarked;
        private int _endIndex;
        private string _Id;
        private DateTime _timestamp = DateTime.Now;

        /// <summary>
        /// Leaves every field at its default with a null Value; Init does not run.
        /// </summary>
        private ExcelFormulaToken()
        {
        }

        /// <summary>
        /// This shortcut uses subtype Nothing and an empty note.
        /// </summary>
        public ExcelFormulaToken(string value, ExcelFormulaTokenType type, int endIndex)
            : this(value, type, ExcelFormulaTokenSubtype.Nothing, endIndex)
        {
        }

        public ExcelFormulaToken(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype excelFormulaSubtype, int endIndex, string excelId)
        {
            Init(value, type, excelFormulaSubtype, endIndex, excelId);
        }

        public ExcelFormulaToken(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype excelFormulaSubtype, int endIndex)
        {
            Init(value, type, excelFormulaSubtype, endIndex, "");
        }

        public override void DisposeManagedResources()
        {
        }

        public override void DisposeNativeResources()
        {
        }

        private void Init(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype excelFormulaSubtype, int endIndex, string excelId)
        {
            _Value = value;
            _type = type;
            _subtype = excelFormulaSubtype;
            // The start is derived rather than passed: a value "SUM" ending at 7 gives start 4 and
            // Length 3. A null value throws here.
            StartIndex = endIndex - value.Length;
            EndIndex = endIndex;
            this.SetNote(excelId);
            if (StartIndex > EndIndex)
                throw new Exception("StartIndex is greater than EndIndex");
        }

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Setting Value later does not move StartIndex or EndIndex, so Length can then
                // differ from the text's length.
                _Value = value;
            }
        }

        public ExcelFormulaTokenType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public ExcelFormulaTokenSubtype GetSubtype()
        {
            return _subtype;
        }

        public void SetSubtype(ExcelFormulaTokenSubtype value)
        {
            _subtype = value;
        }

        /// <summary>
        /// The index setters do no checks, so later assignments can make Length negative.
        /// </summary>
        public int StartIndex
        {
            get
            {
                return _startIndex;
            }
            set
            {
                _startIndex = value;
            }
        }

        public int EndIndex
        {
            get
            {
                return _endIndex;
            }
            set
            {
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

        /// <summary>
        /// The note holds the id passed to the constructor, or an empty string when none was given.
        /// </summary>
        public string GetNote()
        {
            return _Id;
        }

        public void SetNote(string value)
        {
            _Id = value;
        }

        public bool IsFunctionStart()
        {
            return this.Type == ExcelFormulaTokenType.Function && this.GetSubtype() == ExcelFormulaTokenSubtype.Start;
        }

        public bool IsSubexpressionStart()
        {
            return this.Type == ExcelFormulaTokenType.Subexpression && this.GetSubtype() == ExcelFormulaTokenSubtype.Start;
        }

        public bool IsDataTableStart()
        {
            return this.Type == ExcelFormulaTokenType.DataTable && this.GetSubtype() == ExcelFormulaTokenSubtype.Start;
        }
    }
}
