namespace JalbeVex.Common.Parsers.FormulaParser
{
    public enum ExcelFormulaTokenType
    {
        Noop,
        Operand,
        Function,
        Subexpression,
        Argument,
        OperatorPrefix,
        OperatorInfix,
        OperatorPostfix,
        Whitespace,
        Unknown,
        /// <summary>
        /// Groups the tokens of one function argument.
        /// </summary>
        ParameterGFH,
        /// <summary>
        /// A data table formula, {=TABLE(row, column)}.
        /// </summary>
        DataTable
    }

    public enum ExcelFormulaTokenSubtype
    {
        Nothing,
        Start,
        Stop,
        Text,
        Number,
        Logical,
        Error,
        Range,
        Math,
        Concatenation,
        Intersection,
        Union
    }
}
