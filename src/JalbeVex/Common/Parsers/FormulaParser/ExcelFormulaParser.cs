/*
 * Tokenizes an Excel formula in one left-to-right pass run by the constructor, filling Tokens.
 * Characters gather from operandStart until a delimiter (whitespace, a parenthesis, the list
 * separator or an operator) flushes them as one operand. Classify labels that operand by trying,
 * in order, number, logical, error, known name, workbook-qualified name and then address. A stack
 * of open Start tokens decides whether a ")" ends a function, a data table or a subexpression, and
 * whether a separator splits arguments or forms a union. Quoted text, quoted sheet names, workbook
 * brackets, errors and braces are skipped whole, so characters inside them are not read as
 * delimiters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JalbeVex.Common.Parsers.FormulaParser
{
    /// <summary>
    /// Splits formula text into a flat list of tokens whose spans index the text. Operands are
    /// numbers, text, logical values, errors, references, names, array constants and {name}
    /// placeholders; parentheses open functions and sub-expressions; the list separator separates
    /// arguments, and unites ranges outside a function.
    /// </summary>
    public sealed class ExcelFormulaParser
    {
        /// <summary>
        /// Matched case-insensitively, and only at the start of an operand; the first entry that
        /// matches, in this order, sets how many characters the error token takes.
        /// </summary>
        private static readonly string[] Errors = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A", "#GETTING_DATA", "#SPILL!", "#CALC!" };
        /// <summary>
        /// These two-character operators are checked before the one-character ones, so "&gt;="
        /// becomes one token rather than "&gt;" followed by "=".
        /// </summary>
        private static readonly string[] Comparisons = { ">=", "<=", "<>" };

        /// <summary>
        /// An address: a cell, cells, columns or rows, behind an optional sheet prefix such as
        /// Sheet1!, 'My Sheet'!, [Book.xlsx]Sheet1! or 'C:\path\[Book.xlsx]Sheet1'!.
        /// </summary>
        private static readonly Regex Reference = new Regex(
            @"^(?<prefix>('([^']|'')+'|(\[[^\]]+\])?[^'!\[\]]+)!)?(?<area>\$?[A-Za-z]{1,3}\$?[0-9]{1,7}(:\$?[A-Za-z]{1,3}\$?[0-9]{1,7})?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?[0-9]{1,7}:\$?[0-9]{1,7})$",
            RegexOptions.Compiled);

        private readonly string formula;
        private readonly char listSeparator;
        /// <summary>
        /// Classify looks up the lower-cased operand in this set and in the workbook set, so they
        /// find a name only if their entries are already lower case.
        /// </summary>
        private readonly HashSet<string> namesLower;
        private readonly HashSet<string> workbookNamesLower;
        private readonly HashSet<string> placeHolderNamesLower;

        public ExcelFormulaParser(string formula, char listSeparator, HashSet<string> namesLower, HashSet<string> workbookNamesLower, IEnumerable<string> placeHolderNames)
        {
            this.formula = formula ?? "";
            this.listSeparator = listSeparator;
            this.namesLower = namesLower ?? new HashSet<string>();
            this.workbookNamesLower = workbookNamesLower ?? new HashSet<string>();
            // Placeholder names are lower-cased here, unlike the two other sets, which are taken
            // as given.
            placeHolderNamesLower = new HashSet<string>((placeHolderNames ?? Enumerable.Empty<string>()).Select(n => n.ToLowerInvariant()));
            // Tokenizing happens only here, so Tokens is complete when the constructor returns.
            Tokenize();
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the list exists when Tokenize adds
        /// to it.
        /// </summary>
        public List<ExcelFormulaToken> Tokens { get; } = new List<ExcelFormulaToken>();

        /// <summary>
        /// The address, end column and end row of a reference operand; false for any other text.
        /// </summary>
        public static bool TryReadReference(string text, out int endColumn, out int endRow)
        {
            endColumn = endRow = 0;
            Match match = Reference.Match(text);
            if (!match.Success)
                return false;
            // Only the last corner counts. For "Sheet1!$B$2:$AB$10" this is "AB10".
            string last = match.Groups["area"].Value.Split(':').Last().Replace("$", "");
            string letters = new string(last.TakeWhile(char.IsLetter).ToArray());
            // The letters are read in base 26 with A as 1. "AB" gives 1 and then 1*26+2 = 28.
            foreach (char letter in letters.ToUpperInvariant())
                endColumn = endColumn * 26 + letter - 'A' + 1;
            // A whole-column area such as "A:C" has no digits left, so the parse fails and endRow
            // stays 0. A whole-row area such as "1:5" has no letters, so endColumn stays 0.
            int.TryParse(last.Substring(letters.Length), out endRow);
            // An address past 16384 columns or 1048576 rows is not a reference. For example,
            // "ZZZ1" gives column 18278.
            return endColumn <= 16384 && endRow <= 1048576;
        }

        private void Tokenize()
        {
            // The Start tokens of the parentheses still open.
            var open = new Stack<ExcelFormulaToken>();
            // A leading "=" produces no token, but the token end offsets still count it.
            int i = formula.StartsWith("=") ? 1 : 0;
            // Start of the operand text gathered so far. While i > operandStart, characters are
            // pending.
            int operandStart = i;
            while (i < formula.Length)
            {
                char c = formula[i];
                int start = i;
                // A string literal is read only where an operand may begin; a quote inside other
                // text stays part of that text.
                if (c == '"' && i == operandStart)
                {
                    i = SkipQuoted(i, '"');
                    Add(ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Text, start, i);
                }
                else if (c == '\'' || c == '[')
                {
                    // Quoted sheet names and workbook brackets belong to the operand they are in.
                    i = SkipQuoted(i, c == '[' ? ']' : '\'');
                    // The continue leaves operandStart unchanged, so the skipped part joins the
                    // pending operand, as in 'My Sheet'!A1.
                    continue;
                }
                else if (c == '#' && i == operandStart && Errors.Any(e => string.Compare(formula, start, e, 0, e.Length, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    i += Errors.First(e => string.Compare(formula, start, e, 0, e.Length, StringComparison.OrdinalIgnoreCase) == 0).Length;
                    Add(ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Error, start, i);
                }
                else if (c == '{' && i == operandStart)
                {
                    // An array constant, or a {name} placeholder: one operand either way.
                    i = SkipQuoted(i, '}');
                    // SkipQuoted does not nest braces, so the operand ends at the first "}".
                    Add(ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Nothing, start, i);
                }
                else if (char.IsWhiteSpace(c))
                {
                    FlushOperand(operandStart, i);
                    while (i < formula.Length && char.IsWhiteSpace(formula[i])) i++;
                    Add(ExcelFormulaTokenType.Whitespace, ExcelFormulaTokenSubtype.Nothing, start, i);
                }
                else if (c == '(')
                {
                    // Text right before "(" is the function name. It becomes the Start token
                    // itself instead of being flushed as an operand.
                    if (i > operandStart)
                    {
                        string name = formula.Substring(operandStart, i - operandStart);
                        var type = name.Equals("TABLE", StringComparison.OrdinalIgnoreCase) ? ExcelFormulaTokenType.DataTable : ExcelFormulaTokenType.Function;
                        Add(type, ExcelFormulaTokenSubtype.Start, operandStart, i);
                    }
                    else
                        Add(ExcelFormulaTokenType.Subexpression, ExcelFormulaTokenSubtype.Start, i, i + 1);
                    // The Start token just added is remembered, so the matching ")" can copy its
                    // type.
                    open.Push(Tokens.Last());
                    i++;
                }
                else if (c == ')')
                {
                    FlushOperand(operandStart, i);
                    i++;
                    // A ")" with nothing open becomes an Unknown token rather than stopping the
                    // scan.
                    if (open.Count == 0)
                        Add(ExcelFormulaTokenType.Unknown, ExcelFormulaTokenSubtype.Nothing, start, i);
                    else
                        Add(open.Pop().Type, ExcelFormulaTokenSubtype.Stop, start, i);
                }
                else if (c == listSeparator)
                {
                    FlushOperand(operandStart, i);
                    i++;
                    // Inside a function or TABLE, the separator splits arguments. At the top
                    // level, or directly inside plain parentheses, it is the union operator: with
                    // "," as separator, SUM((A1,B1)) gives a union.
                    if (open.Count > 0 && open.Peek().Type != ExcelFormulaTokenType.Subexpression)
                        Add(ExcelFormulaTokenType.Argument, ExcelFormulaTokenSubtype.Nothing, start, i);
                    else
                        Add(ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Union, start, i);
                }
                else if ("+-*/^&=<>%".IndexOf(c) >= 0 && !IsExponentSign(operandStart, i))
                {
                    // This is computed before FlushOperand adds a token, because PrecedesPrefix
                    // looks at the last token. Only a + or - with no pending operand can be a
                    // sign: "=-A1" gives a prefix, while "=A1-B1" gives an infix.
                    bool prefix = i == operandStart && (c == '+' || c == '-') && PrecedesPrefix();
                    FlushOperand(operandStart, i);
                    // For "<>", the match gives length 2 and the scan moves past both characters.
                    string op = Comparisons.FirstOrDefault(o => string.CompareOrdinal(formula, start, o, 0, 2) == 0) ?? c.ToString();
                    i += op.Length;
                    // "%" becomes a postfix operator, then signs become prefix operators.
                    // Everything else is infix: & is concatenation, + - * / ^ are math, and = < >
                    // <= >= <> are logical.
                    if (c == '%')
                        Add(ExcelFormulaTokenType.OperatorPostfix, ExcelFormulaTokenSubtype.Nothing, start, i);
                    else if (prefix)
                        Add(ExcelFormulaTokenType.OperatorPrefix, ExcelFormulaTokenSubtype.Nothing, start, i);
                    else
                        Add(ExcelFormulaTokenType.OperatorInfix, op == "&" ? ExcelFormulaTokenSubtype.Concatenation : "+-*/^".Contains(op) ? ExcelFormulaTokenSubtype.Math : ExcelFormulaTokenSubtype.Logical, start, i);
                }
                else
                {
                    // Any other character belongs to the pending operand, and operandStart stays
                    // where it is.
                    i++;
                    continue;
                }
                // Once a token is added, the next operand can begin only after it.
                operandStart = i;
            }
            // Text left at the end, such as the A1 of "=A1", becomes the last operand.
            FlushOperand(operandStart, i);
        }

        private void Add(ExcelFormulaTokenType type, ExcelFormulaTokenSubtype subtype, int start, int end)
        {
            // The token text is the span's substring, and end is passed as the offset just past it
            // in the formula.
            Tokens.Add(new ExcelFormulaToken(formula.Substring(start, end - start), type, subtype, end));
        }

        /// <summary>
        /// The index after the closing character. A doubled quote stays inside quotes; brackets
        /// nest. An unclosed one runs to the end of the formula.
        /// </summary>
        private int SkipQuoted(int i, char close)
        {
            int depth = 1;
            for (i++; i < formula.Length; i++)
            {
                // Only brackets nest: "[a[b]c]" ends at the second "]".
                if (close == ']' && formula[i] == '[')
                    depth++;
                else if (formula[i] == close)
                {
                    // A doubled quote, as in 'It''s', is skipped as one character of the content.
                    if ((close == '"' || close == '\'') && i + 1 < formula.Length && formula[i + 1] == close)
                        i++;
                    else if (--depth == 0)
                        return i + 1;
                }
            }
            return formula.Length;
        }

        /// <summary>
        /// A sign right after the E of a number such as 1.5E+3 belongs to the number.
        /// </summary>
        private bool IsExponentSign(int operandStart, int i)
        {
            // With "1.5E" pending, the "+" of "1.5E+3" joins the operand, which later classifies
            // as a number. Pending "E" alone does not match, so its sign stays an operator.
            return (formula[i] == '+' || formula[i] == '-') && i - operandStart >= 2 && Regex.IsMatch(formula.Substring(operandStart, i - operandStart), @"^[0-9]+([.,][0-9]*)?[eE]$");
        }

        /// <summary>
        /// A + or - is a sign when nothing stands before it that it could add to.
        /// </summary>
        private bool PrecedesPrefix()
        {
            // Whitespace is passed over, so in "=A1 -B1" the last token is the operand A1 and the
            // "-" is infix.
            ExcelFormulaToken last = Tokens.LastOrDefault(t => t.Type != ExcelFormulaTokenType.Whitespace);
            // A sign is a prefix at the start of the formula, or after an operator, a separator,
            // or an opening parenthesis or function name.
            return last == null || last.Type == ExcelFormulaTokenType.OperatorInfix || last.Type == ExcelFormulaTokenType.OperatorPrefix
                || last.Type == ExcelFormulaTokenType.Argument || last.GetSubtype() == ExcelFormulaTokenSubtype.Start;
        }

        private void FlushOperand(int start, int end)
        {
            // Empty spans add nothing, so two delimiters in a row make no empty operand.
            if (end <= start) return;
            Add(ExcelFormulaTokenType.Operand, Classify(formula.Substring(start, end - start)), start, end);
        }

        private ExcelFormulaTokenSubtype Classify(string text)
        {
            string lower = text.ToLowerInvariant();
            // Text is never empty here. A leading comma counts as a decimal comma only when the
            // list separator is not a comma. With ";" as separator, "1,5" becomes "1.5" and parses
            // as a number.
            if (char.IsDigit(text[0]) || text[0] == '.' || (text[0] == ',' && listSeparator != ','))
            {
                string number = listSeparator == ',' ? text : text.Replace(',', '.');
                if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    return ExcelFormulaTokenSubtype.Number;
            }
            if (lower == "true" || lower == "false")
                return ExcelFormulaTokenSubtype.Logical;
            // Any text containing "#REF!", such as "Sheet1!#REF!", is an error, because a "#" that
            // does not start an operand is not matched in Tokenize.
            if (lower.Contains("#ref!"))
                return ExcelFormulaTokenSubtype.Error;
            // Names and placeholders are checked before addresses, so an operand in either set is
            // never classed as a range.
            if (namesLower.Contains(lower) || placeHolderNamesLower.Contains(lower))
                return ExcelFormulaTokenSubtype.Nothing;
            int bang = text.LastIndexOf('!');
            // If the text before the last "!", with single quotes trimmed, is in the workbook set,
            // the operand is treated as a name rather than a range.
            if (bang > 0 && workbookNamesLower.Contains(text.Substring(0, bang).Trim('\'').ToLowerInvariant()))
                return ExcelFormulaTokenSubtype.Nothing;
            // The operand is a Range only if the address matches and fits the sheet. Anything
            // else, such as an unknown name, is Nothing.
            return TryReadReference(text, out _, out _) ? ExcelFormulaTokenSubtype.Range : ExcelFormulaTokenSubtype.Nothing;
        }
    }
}
