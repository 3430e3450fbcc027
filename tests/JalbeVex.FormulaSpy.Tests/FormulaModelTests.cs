using System.Drawing;
using System.Windows.Forms;
using BlockPainters;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.Common.Services.Enums;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class FormulaModelTests
    {
        [Fact]
        public void TokenSpanEndsWhereItIsPlacedAndStartsItsLengthBefore()
        {
            var token = new ExcelFormulaToken("SUM", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start, 4);

            Assert.Equal(1, token.StartIndex);
            Assert.Equal(3, token.Length);
            Assert.True(token.IsFunctionStart());
            Assert.False(token.IsSubexpressionStart());
            Assert.False(new ExcelFormulaToken("SUM", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Stop, 4).IsFunctionStart());
        }

        private static Token Child(Token parent, string text, ExcelFormulaTokenType type, int end)
        {
            var child = new Token(parent, new ExcelFormulaToken(text, type, end), end - text.Length, end);
            parent.SubTokens.Add(child);
            return child;
        }

        [Fact]
        public void SiblingsOfASingleTokenArgumentAreTheNeighbouringArguments()
        {
            // =IF(A1,B1+1,C1)
            var function = new Token(null, new ExcelFormulaToken("IF", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start, 3), 1, 15);
            var first = Child(function, "A1", ExcelFormulaTokenType.ParameterGFH, 6);
            var a1 = Child(first, "A1", ExcelFormulaTokenType.Operand, 6);
            var second = Child(function, "B1+1", ExcelFormulaTokenType.ParameterGFH, 11);
            var b1 = Child(second, "B1", ExcelFormulaTokenType.Operand, 9);
            var plus = Child(second, "+", ExcelFormulaTokenType.OperatorInfix, 10);
            var third = Child(function, "C1", ExcelFormulaTokenType.ParameterGFH, 14);
            var c1 = Child(third, "C1", ExcelFormulaTokenType.Operand, 14);

            Assert.Null(a1.PrevSibling);
            Assert.Same(second, a1.NextSibling);
            Assert.Same(second, c1.PrevSibling);
            Assert.Null(c1.NextSibling);
            Assert.Same(plus, b1.NextSibling);
            Assert.Null(b1.PrevSibling);
            Assert.Equal(1, second.SiblingIndex);
            Assert.Equal(new[] { first, second, third }, new FunctionToken(function).GetParameterTokens());
            Assert.Equal(new[] { first, a1, second, b1, plus, third, c1 }, function.AllSubTokens);
        }

        [Fact]
        public void HitTestFindsTheDeepestBlockUnderThePointAfterADraw()
        {
            using (var bitmap = new Bitmap(400, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                BlockStyle.Current = new BlockStyle(graphics);
                var root = new RolledBlock("", null);
                var sum = new RolledBlock("6", null);
                sum.AddColoredBlock("SUM(", null);
                var reference = new RangeReferenceBlock("A1:A3", null, "A1:A3", "A1:A3");
                sum.AddChild(reference);
                sum.AddColoredBlock(")", null);
                root.AddChild(sum);
                var manager = new BlockManager(false, ExcelVersions.Excel_2016, new BlockSettings()) { BaseBlock = root };
                BaseBlock clicked = null;
                manager.Function_OnLeftClickedMethod = (block, buttons, alt) => clicked = block;

                Rectangle drawn = manager.DrawRootBlock(graphics, new Point(0, 0), BlockManager.RenderMode.Mode0);
                Rectangle referenceBounds = reference.GetBoundsNested();
                manager.HitTestBlocks(new Point(referenceBounds.X + 2, referenceBounds.Y + 2), out _, out BaseBlock hit, out bool isClick);
                manager.HitTestBlocks(new Point(drawn.Right + 50, 90), out _, out BaseBlock outside, out _);
                hit.RaiseMouseEvent(MouseButtons.Left, false);

                Assert.True(drawn.Width > referenceBounds.Width && referenceBounds.X > 0);
                Assert.Same(reference, hit);
                Assert.True(isClick);
                Assert.Null(outside);
                Assert.Same(reference, clicked);
            }
        }
    }
}
