/*
 * Tests how a formula is turned into a tree of nested blocks, and how the block viewers draw that
 * tree and respond to clicks. Each test runs its body inside AddInDomain.Run after loading cells
 * with AddInDomain.LoadInto, and returns a string that is asserted outside that call. Blocks
 * builds the tree in two steps: a GraphProcessor tokenizes the formula, then its token graph and
 * flat token list feed a TextBlockProcessor, which yields the root RolledBlock. The click tests
 * paint a UcTextBox first, then read a block's bounds and call the protected Control handlers
 * through reflection to simulate the click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BlockPainters;
using HostSupport;
using JalbeVex.Common.Forms.UserControls;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class FormulaViewerTests
    {
        /// <summary>
        /// The formula shared by most tests. A1:A3, B1 and C1 are its references, and the 1/0
        /// inside IF makes that call's result an error, as the first test's expected dump shows.
        /// </summary>
        private const string Formula = "=SUM(A1:A3)*B1+IF(C1>1/0,1,2)";

        /// <summary>
        /// Writes a block tree as text: a rolled block as [result! span: children] (! marks an
        /// error), a reference as &lt;address&gt;, other blocks as their text.
        /// </summary>
        private static string Dump(BaseBlock block)
        {
            // The span filter in the first test treats a RangeReferenceBlock as a RolledBlock, so
            // references are tested first to make them print as <address>.
            if (block is RangeReferenceBlock reference)
                return "<" + reference.Address + ">";
            // Only rolled blocks with children, or the root, get the bracketed form, and a
            // childless rolled block falls through to its text. EndIndex is exclusive: SUM(A1:A3)
            // prints as 1-11 because its closing parenthesis is at index 10.
            if (block is RolledBlock rolled && (rolled.NestedBlocks.Count > 0 || rolled.GetParentBlock() == null))
                return "[" + rolled.Text + (rolled.IsError ? "!" : "") + " " + rolled.StartIndex + "-" + rolled.EndIndex + ": " + string.Join(" ", rolled.NestedBlocks.Select(Dump)) + "]";
            return block.Text;
        }

        /// <summary>
        /// The same formula and readUpTo variables are passed by ref through GraphProcessor,
        /// TextBlockProcessor and GetTextBlocksNew, so the position the parser reaches carries into
        /// block building.
        /// </summary>
        private static RolledBlock Blocks(string formula, Excel.Range cell, BlockSettings settings)
        {
            int readUpTo = 0;
            var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref readUpTo, new List<string>(), cell, null, null, false, null);
            // The token root and the processor are both disposed before the method returns, so
            // callers work only with the returned RolledBlock tree.
            using (Token root = graph.GetAllTokensGraph(false, true))
            using (var processor = new TextBlockProcessor(root, graph.ExcelFormulaParserFlatList, formula, false, true, cell))
                return processor.GetTextBlocksNew(ref readUpTo, true, true, false, true, out _, cell.Worksheet.Name, settings);
        }

        [Fact]
        public void FunctionsAndSubexpressionsBecomeRolledBlocksWithResultsSpansAndReferences()
        {
            string seen = AddInDomain.Run(() =>
            {
                // With A1..A3 set to 1, 2 and 3, the SUM block's result is 6. C1 is 5, so the IF
                // condition meets 1/0.
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "B1=4", "C1=5", "D1=" + Formula);
                Excel.Range cell = ((Excel.Application)excel).Range["D1"];
                RolledBlock shown = Blocks(Formula, cell, new BlockSettings());
                // With HighlightErrors off, the expected dump still shows #N/A as the result but
                // without the trailing "!" error mark.
                RolledBlock quiet = Blocks("=( 1 + #N/A )", cell, new BlockSettings { HighlightErrors = false });
                // Keeps leaf blocks and references whose text differs from Formula at their
                // token's span, skipping texts that end in "(" such as "SUM(". The empty third
                // expected line means every other block's text matches its place in Formula.
                var spans = shown.GetFlattenedBlocks().Where(b => !(b is RolledBlock) || b is RangeReferenceBlock)
                    .Where(b => Formula.Substring(b.Token.StartIndex, b.Token.Length) != b.Text && !b.Text.EndsWith("(")).Select(b => b.Text);
                return Dump(shown) + "\n" + Dump(quiet) + "\n" + string.Join(",", spans);
            });

            // In the first expected line, "#DIV/0!!" is the IF block's result followed by Dump's
            // "!" error mark.
            Assert.Equal(new[]
            {
                "[ 0-29: = [6 1-11: SUM( <A1:A3> )] * <B1> + [#DIV/0!! 15-29: IF( <C1> > 1 / 0 , 1 , 2 )]]",
                "[ 0-13: = [#N/A 1-13: (   1   +   #N/A   )]]",
                ""
            }, seen.Split('\n'));
        }

        /// <summary>
        /// Calls a protected Control handler such as OnPaint or OnMouseClick by name. Reflection
        /// wraps any exception it throws in a TargetInvocationException, which the selection test
        /// catches.
        /// </summary>
        private static void Raise(Control control, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        private static void Paint(UcTextBox textBox)
        {
            // Paints off screen onto an 800 by 200 bitmap, with a clip rectangle that covers the
            // whole bitmap.
            using (var bitmap = new Bitmap(800, 200))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                Raise(textBox, "OnPaint", new PaintEventArgs(graphics, new Rectangle(0, 0, 800, 200)));
        }

        /// <summary>
        /// Paints the text box and clicks (or double-clicks) the middle of the block with that
        /// text in its line of formula text.
        /// </summary>
        private static void PaintAndClick(UcTextBox textBox, string blockText, string handler = "OnMouseClick")
        {
            Paint(textBox);
            // First throws if no flattened block has exactly that text, and the bounds are read
            // only after the Paint call above.
            Rectangle bounds = textBox.BaseBlock.GetFlattenedBlocks().First(b => b.Text == blockText).GetBoundsNested();
            // Clicks the centre of the block: bounds at X 40 with width 20 give x = 40 + 20 / 2 =
            // 50.
            Raise(textBox, handler, new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
        }

        [Fact]
        public void AClickOnAReferenceInTheDrawnTextReportsItsAddress()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "B1=4", "C1=5", "D1=" + Formula);
                var textBox = new UcTextBox(Common.Services.Enums.ExcelVersions.Excel_2016, new BlockSettings()) { IsSlimMode = true };
                textBox.BaseBlock = Blocks(Formula, ((Excel.Application)excel).Range["D1"], new BlockSettings());
                string clicked = "";
                // Each of the three handlers appends its own entry, so the order of the string
                // shows which events a click raised.
                textBox.OnRangeBoxClicked += (block, button, address, flat) => clicked += address + " " + flat + ";";
                textBox.OnNonRangeRolledBlockClicked += (block, button, flat) => clicked += "rolled " + block.Text + ";";
                textBox.OnTextboxClicked += (block, button, flat) => clicked += "text " + block.Text + ";";
                // Clicking B1 must raise the range event with flat set to True, while clicking "*"
                // raises only the plain text event. StartsWith lets other entries follow.
                PaintAndClick(textBox, "B1");
                PaintAndClick(textBox, "*");
                // The height goes after the last ';' so that the assertion can cut it off and
                // parse it.
                return clicked + textBox.Size.Height;
            });

            Assert.StartsWith("B1 True;text *;", seen);
            Assert.True(int.Parse(seen.Substring(seen.LastIndexOf(';') + 1)) > 20, "the box grows to the text and the bars below it");
        }

        [Fact]
        public void TheSlimAndBreakdownViewersEndAGapBelowTheLowestBlockTheyDraw()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "B1=4", "C1=5", "D1=" + Formula);
                Excel.Range cell = ((Excel.Application)excel).Range["D1"];
                var slim = new UcFormulaSlim();
                slim.SetFormula((string)cell.FormulaLocal, cell, false, new List<string>());
                // The breakdown view needs IncludeBreakdownView and Cell set before Expand is
                // called.
                var breakdown = new UcFormulaHorizontal { IncludeBreakdownView = true, Cell = cell };
                // The functions' results are shown with their own parts below them.
                breakdown.Expand();
                // UcFormulaHorizontal's ActiveTextBox is non-public, so it is read through
                // reflection.
                var boxes = new[] { slim.ActiveTextBox, (UcTextBox)typeof(UcFormulaHorizontal).GetProperty("ActiveTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(breakdown) };
                return string.Join(" ", boxes.Select(box =>
                {
                    Paint(box);
                    // Rolled blocks with children are left out, since their bounds enclose other
                    // blocks. Height minus the lowest remaining bottom must be 6 in both viewers.
                    return box.Height - box.BaseBlock.GetFlattenedBlocks().Where(b => !(b is RolledBlock rolled && rolled.NestedBlocks.Count > 0)).Max(b => b.GetBounds().Bottom);
                }));
            });

            // The text box leaves a gap of 6 below what it drew.
            Assert.Equal("6 6", seen);
        }

        [Fact]
        public void ClickingAReferenceInTheSlimViewerSelectsItsRangeInExcel()
        {
            string seen = AddInDomain.Run(() =>
            {
                // D1 refers to Sheet1 and to Sheet2, so one click selects on the active sheet and
                // the other selects on another sheet.
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "A3=3", "Sheet2!A1=10", "Sheet1!D1==SUM(A1:A3)+Sheet2!A1");
                Excel.Range cell = ((Excel.Application)excel).Range["D1"];
                var viewer = new UcFormulaSlim();
                viewer.SetFormula((string)cell.FormulaLocal, cell, false, new List<string>());
                var selected = new List<string>();
                foreach (string reference in new[] { "A1:A3", "Sheet2!A1" })
                {
                    // A failure while bringing the window forward is ignored; the expected string
                    // shows that the selection was already made by then.
                    try
                    {
                        PaintAndClick(viewer.ActiveTextBox, reference);
                    }
                    catch (TargetInvocationException e) when (e.InnerException is EntryPointNotFoundException || e.InnerException is DllNotFoundException)
                    {
                        // After selecting, the viewer brings Excel's window forward through user32,
                        // which Mono does not have.
                    }
                    // Excel's selection is read after each click, as sheet!address without dollar
                    // signs.
                    var selection = (Excel.Range)excel.Selection;
                    selected.Add(selection.Worksheet.Name + "!" + selection.Address[false, false]);
                }
                // A double click on a reference to a hidden sheet starts no drilldown.
                ((Excel.Worksheet)excel.Worksheets["Sheet2"]).Visible = Excel.XlSheetVisibility.xlSheetHidden;
                // The handler is attached only after Sheet2 is hidden, and the expected string has
                // no "started", so this double click must not raise OnDrilldownStart.
                viewer.OnDrilldownStart += (block, button, flat) => selected.Add("started");
                PaintAndClick(viewer.ActiveTextBox, "Sheet2!A1", "OnMouseDoubleClick");
                return string.Join(" ", selected);
            });

            Assert.Equal("Sheet1!A1:A3 Sheet2!A1", seen);
        }

        [Fact]
        public void ViewersShowAMessageForSeveralCellsAndTheValueForACellWithoutFormula()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1", "A2=2", "B1==A1+A2");
                var app = (Excel.Application)excel;
                var slim = new UcFormulaSlim();
                // With a two-cell range, the message replaces the formula text even though "=A1"
                // was passed.
                slim.SetFormula("=A1", app.Range["A1:A2"], false, new List<string>());
                string several = slim.ActiveTextBox.BaseBlock.Text;
                // A constant such as "1" in the slim viewer gives an empty text, as the empty
                // middle part of the expected string shows.
                slim.SetFormula("1", app.Range["A1"], false, new List<string>());
                string constant = slim.ActiveTextBox.BaseBlock.Text;
                // The horizontal viewer on A2, which holds the constant 2, shows that value.
                var horizontal = new UcFormulaHorizontal { Cell = app.Range["A2"] };
                string value = ((UcTextBox)typeof(UcFormulaHorizontal).GetProperty("ActiveTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(horizontal)).BaseBlock.Text;
                return several + "|" + constant + "|" + value;
            });

            Assert.Equal("Multiple cells selected||2", seen);
        }
    }
}
