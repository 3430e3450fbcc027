/*
 * Checks GraphProcessor's token tree and the references it finds, by comparing text dumps. Parse
 * hands its strings to AddInDomain.Run, which exposes them as AddInDomain.Values inside the
 * domain: the first value selects the separator setup and the rest are formulas. Each formula is
 * parsed against an application with one workbook and the add-in loaded. The sheet list and the
 * name sets and list passed to GraphProcessor hold the names that the expected output shows as
 * plain operands rather than references. Dump writes the tree with separators and stop tokens left
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using HostSupport;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins.Parsers;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Parses each formula (one per value) in the loaded add-in and writes its tree as
        /// "F{ arg | arg }", "( ... )", operands as value&lt;subtype&gt;, operators as they are;
        /// then " => " and the references as address@start.
        /// </summary>
        private static string[] Parse(params string[] formulasAndOptions)
        {
            return AddInDomain.Run(() =>
            {
                string[] values = AddInDomain.Values;
                var excel = new ExcelStandIn.XlApplication();
                // "semicolon" turns off the system separators and makes "," the decimal separator.
                // The expected output then uses ";" between arguments and reads 1,5 as one number.
                if (values[0] == "semicolon")
                {
                    excel.UseSystemSeparators = false;
                    excel.DecimalSeparator = ",";
                }
                excel.AddWorkbook("Book1", "Sheet1");
                // The add-in is loaded into this application before any GraphProcessor asks
                // ServiceRegistry for services.
                ExcelDna.Integration.AddInHost.Load(typeof(DnaStartup).Assembly, excel);
                var lines = new List<string>();
                foreach (string formula in values.Skip(1))
                {
                    string text = formula;
                    int readUpTo = 0;
                    var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref text, ref readUpTo, new List<string> { "Sheet1" }, null,
                        new HashSet<string> { "tax" }, new HashSet<string> { "book2.xlsx" }, false, new List<string> { "x", "ab1" });
                    Token root = graph.GetAllTokensGraph(false, true);
                    // "!readUpTo" would mark a parse that stopped before the end of the text; no
                    // expected line contains it.
                    lines.Add(Dump(root) + " => " + string.Join(" ", graph.Refs.Select(r => r.Address + "@" + r.Start)) + (readUpTo == text.Length ? "" : " !readUpTo"));
                }
                return string.Join("\n", lines);
            }, formulasAndOptions).Split('\n');
        }

        private static string Dump(Token token)
        {
            // Argument separators and Stop tokens are dropped, so function arguments show only
            // their contents.
            IEnumerable<Token> children = token.SubTokens.Where(t => t.ExcelToken.Type != ExcelFormulaTokenType.Argument && t.ExcelToken.GetSubtype() != ExcelFormulaTokenSubtype.Stop);
            ExcelFormulaToken excel = token.ExcelToken;
            // The root token has no ExcelToken, so only its children are written.
            if (excel == null)
                return string.Join(" ", children.Select(Dump));
            // Arguments are joined by " | ", and an empty argument leaves nothing between two
            // bars, as in IF{ A1<Range> |  | 2<Number> }.
            if (excel.Type == ExcelFormulaTokenType.Function || excel.Type == ExcelFormulaTokenType.DataTable)
                return excel.Value + "{ " + string.Join(" | ", children.Select(Dump)) + " }";
            // A ParameterGFH token writes its children with no brackets, while a Subexpression
            // token wraps them in "( " and " )".
            if (excel.Type == ExcelFormulaTokenType.ParameterGFH || excel.Type == ExcelFormulaTokenType.Subexpression)
                return (excel.Type == ExcelFormulaTokenType.Subexpression ? "( " : "") + string.Join(" ", children.Select(Dump)) + (excel.Type == ExcelFormulaTokenType.Subexpression ? " )" : "");
            if (excel.Type == ExcelFormulaTokenType.Operand)
                return excel.Value + "<" + excel.GetSubtype() + ">";
            // Prefix and postfix operators are marked, and an Unknown token gets "(?)", as the
            // stray ")" does in the unbalanced test.
            return excel.Value + (excel.Type == ExcelFormulaTokenType.OperatorPrefix ? "(pre)" : excel.Type == ExcelFormulaTokenType.OperatorPostfix ? "(post)" : excel.Type == ExcelFormulaTokenType.Unknown ? "(?)" : "");
        }

        [Fact]
        public void NestedFunctionsHoldTheirArgumentsInOrderAndTheReferencesAreFound()
        {
            string[] parsed = Parse("comma",
                "=IF(SUM(Sheet2!A1:B3)>10,\"big \"&TEXT(A1,\"0.0\"),-C$4%)",
                "='[Book 2.xlsx]Data'!$A$1+{1,2;3,4}");

            // The Replace adds the space that splits the > operator from the operand 10.
            // "Sheet2!A1:B3@8" is right because "=IF(SUM(" takes indexes 0 to 7.
            Assert.Equal("IF{ SUM{ Sheet2!A1:B3<Range> } >10<Number> | \"big \"<Text> & TEXT{ A1<Range> | \"0.0\"<Text> } | -(pre) C$4<Range> %(post) }"
                .Replace(" >10", " > 10") + " => Sheet2!A1:B3@8 A1@37 C$4@48", parsed[0]);
            // The array constant {1,2;3,4} stays one operand with subtype Nothing, and the quoted
            // book reference starts at index 1, just after "=".
            Assert.Equal("'[Book 2.xlsx]Data'!$A$1<Range> + {1,2;3,4}<Nothing> => '[Book 2.xlsx]Data'!$A$1@1", parsed[1]);
        }

        [Fact]
        public void EveryReferenceFormIsFoundAndNamesAreNot()
        {
            string[] parsed = Parse("comma",
                "=A1+$B$2+C3:D4+E:F+1:3+Sheet1!G7+'My Sheet'!H8+[Book.xlsx]Sheet1!I9+'C:\\d\\[a.xlsx]S 1'!$J$10",
                "=tax+Book2.xlsx!Rate+Other+Sheet1!Rate+x+ab1+1.5E+3+TRUE+#N/A");

            // Whole columns (E:F), whole rows (1:3), sheet, quoted sheet, book and path forms are
            // all expected to be found as references.
            Assert.EndsWith(" => A1@1 $B$2@4 C3:D4@9 E:F@15 1:3@19 Sheet1!G7@23 'My Sheet'!H8@33 [Book.xlsx]Sheet1!I9@47 'C:\\d\\[a.xlsx]S 1'!$J$10@68", parsed[0]);
            // No reference is expected: the given names, book name and variables, and Sheet1!Rate,
            // come out as plain operands.
            Assert.Equal("tax<Nothing> + Book2.xlsx!Rate<Nothing> + Other<Nothing> + Sheet1!Rate<Nothing> + x<Nothing> + ab1<Nothing> + 1.5E+3<Number> + TRUE<Logical> + #N/A<Error> => ", parsed[1]);
        }

        [Fact]
        public void SeparatorsAndParenthesesInsideTextOrAnArgumentListDoNotSplitIt()
        {
            string[] parsed = Parse("comma",
                "=CONCAT(\"a,b\",\"(x)\",(A1+B1)*2)",
                "=IF(A1,,2)+NOW()",
                "=SUM(A1,(B1,C1))");

            // The comma and parentheses inside the quoted strings stay part of their text
            // operands.
            Assert.Equal("CONCAT{ \"a,b\"<Text> | \"(x)\"<Text> | ( A1<Range> + B1<Range> ) * 2<Number> } => A1@21 B1@24", parsed[0]);
            Assert.Equal("IF{ A1<Range> |  | 2<Number> } + NOW{  } => A1@4", parsed[1]);
            // (B1,C1) is a single argument: a subexpression with "," as an operator between the
            // two references.
            Assert.Equal("SUM{ A1<Range> | ( B1<Range> , C1<Range> ) } => A1@5 B1@9 C1@12", parsed[2]);
        }

        [Fact]
        public void AnUnbalancedFormulaEndsWithItsText()
        {
            string[] parsed = Parse("comma", "=SUM(A1,MAX(B1", "=A1)+B1");

            // Missing closing parentheses are treated as if they closed at the end of the text.
            Assert.Equal("SUM{ A1<Range> | MAX{ B1<Range> } } => A1@5 B1@12", parsed[0]);
            // An extra ")" becomes an Unknown token, and parsing goes on after it.
            Assert.Equal("A1<Range> )(?) + B1<Range> => A1@1 B1@5", parsed[1]);
        }

        [Fact]
        public void ACommaDecimalMakesTheSemicolonTheListSeparator()
        {
            string[] parsed = Parse("semicolon", "=IF(A1>1,5;SUM(B1;C1);{x})");

            Assert.Equal("IF{ A1<Range> > 1,5<Number> | SUM{ B1<Range> | C1<Range> } | {x}<Nothing> } => A1@4 B1@15 C1@18", parsed[0]);
        }

        [Fact]
        public void TokenSpansIndexTheCallersText()
        {
            string seen = AddInDomain.Run(() =>
            {
                AddInDomain.LoadInto("Sheet1!A1=1");
                string formula = "=IF(SUM( A1:B2 )>1, \"x\" ,-C3)";
                int readUpTo = 0;
                var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref readUpTo, new List<string>(), null, null, null, false, null);
                // This test passes true as the first argument to GetAllTokensGraph, where the
                // other tests pass false, and the formula has spaces inside it.
                Token root = graph.GetAllTokensGraph(true, true);
                var tokens = Descendants(root).ToList();
                // Function-start tokens are compared by FullFunctionText, which runs to the
                // closing parenthesis; other tokens are compared by Value. An empty list means
                // each span indexes the caller's formula exactly.
                var wrong = tokens.Where(t => formula.Substring(t.StartIndex, t.Length) != (t.ExcelToken.IsFunctionStart() ? t.FullFunctionText : t.ExcelToken.Value));
                Token sum = tokens.First(t => t.ExcelToken.Value == "SUM");
                // root.SubTokens[0] is the IF call, and its full text is everything after "=".
                return string.Join(";", wrong.Select(t => t.ExcelToken.Value)) + "|" + sum.FullFunctionText + "|" + root.SubTokens[0].FullFunctionText;
            });

            Assert.Equal("|SUM( A1:B2 )|IF(SUM( A1:B2 )>1, \"x\" ,-C3)", seen);
        }

        private static IEnumerable<Token> Descendants(Token token)
        {
            // Lists tokens in pre-order: each token comes before its own subtokens, and the root
            // itself is left out.
            return token.SubTokens.SelectMany(t => new[] { t }.Concat(Descendants(t)));
        }
    }
}
