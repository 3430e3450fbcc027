using System;
using System.Drawing;
using System.Windows.Forms;
using BlockPainters;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Services.Enums;

namespace JalbeVex.Common.Forms.UserControls
{
    /// <summary>
    /// Draws a formula's block tree: the formula as one line of text, and below it, unless only
    /// the text is wanted, its structure, as thin bars in slim mode or as a breakdown of results
    /// when that view is included. It grows to what it drew, and reports hovers and clicks on
    /// the blocks.
    /// </summary>
    public class UcTextBox : UserControl
    {
        public delegate void TextBoxClickedEvent(BaseBlock block, MouseButtons e, bool flatBlockClicked);

        public delegate void RangeBoxClickedEvent(BaseBlock block, MouseButtons e, string address, bool flatBlockClicked);

        public delegate void HoverStartEvent(BaseBlock block, bool isFlatBlock);

        private const int Gap = 6;

        private readonly BlockManager blockManager;
        private BlockStyle blockStyle;
        private BaseBlock hoveredBlock;
        private bool clickIsFlat;
        private bool isDoubleClick;

        public event RangeBoxClickedEvent OnRangeBoxClicked;
        public event RangeBoxClickedEvent OnRangeBoxDoubleClicked;
        public event TextBoxClickedEvent OnNonRangeRolledBlockClicked;
        public event TextBoxClickedEvent OnNonRangeRolledBlockDoubleClicked;
        public event TextBoxClickedEvent OnTextboxClicked;
        public event HoverStartEvent OnTextboxHoverStart;
        public event TextBoxClickedEvent OnTextboxHoverEnd;

        public UcTextBox(ExcelVersions excelVersion, BlockSettings blockSettings)
        {
            DoubleBuffered = true;
            blockManager = new BlockManager(true, excelVersion, blockSettings);
            blockManager.Function_OnLeftClickedMethod = OnBlockClicked;
        }

        /// <summary>
        /// The tree shown. The caller owns it and disposes it.
        /// </summary>
        public RolledBlock BaseBlock
        {
            get { return blockManager.BaseBlock; }
            set
            {
                hoveredBlock = null;
                blockManager.BaseBlock = value;
            }
        }

        public bool IsSlimMode { get; set; }

        public bool IsDrawTextOnly { get; set; }

        public bool IncludeBreakdownView { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (BaseBlock == null || BaseBlock.IsDisposed)
                return;
            // Formulas are drawn in the block style's own font, Courier New.
            if (blockStyle == null)
                blockStyle = new BlockStyle(e.Graphics);
            BlockStyle.Current = blockStyle;

            Point origin = new Point(Padding.Left + AutoScrollPosition.X, Padding.Top + AutoScrollPosition.Y);
            Rectangle drawn = blockManager.DrawRootBlock(e.Graphics, origin, BlockManager.RenderMode.Mode0);
            drawn.Height = Math.Max(drawn.Height, blockStyle.LineHeight);
            BlockManager.RenderMode structure = IsSlimMode ? BlockManager.RenderMode.Mode2 : BlockManager.RenderMode.Mode1;
            if (!IsDrawTextOnly && (IsSlimMode || IncludeBreakdownView))
                drawn = Rectangle.Union(drawn, blockManager.DrawRootBlock(e.Graphics, new Point(origin.X, drawn.Bottom + Gap), structure));
            // Blocks that draw nothing give an empty rectangle at 0,0; the union keeps the origin.
            Size needed = new Size(drawn.Right - AutoScrollPosition.X + Padding.Right + Gap, drawn.Bottom - AutoScrollPosition.Y + Padding.Bottom + Gap);
            if (needed != Size)
            {
                // What was drawn at the old size is lost with it: draw again at the new one.
                Size = needed;
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            BaseBlock hit = HitTest(e.Location, out bool isFlat);
            if (hit == hoveredBlock)
                return;
            if (hoveredBlock != null)
            {
                hoveredBlock.IsHovered = false;
                OnTextboxHoverEnd?.Invoke(hoveredBlock, MouseButtons.None, isFlat);
            }
            hoveredBlock = hit;
            if (hit != null)
            {
                hit.IsHovered = true;
                OnTextboxHoverStart?.Invoke(hit, isFlat);
            }
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (hoveredBlock == null)
                return;
            hoveredBlock.IsHovered = false;
            OnTextboxHoverEnd?.Invoke(hoveredBlock, MouseButtons.None, false);
            hoveredBlock = null;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Click(e, false);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Click(e, true);
        }

        /// <summary>
        /// Selects the block under the pointer and hands the click to the block, which passes it
        /// on through its manager to OnBlockClicked.
        /// </summary>
        private void Click(MouseEventArgs e, bool doubleClick)
        {
            BaseBlock hit = HitTest(e.Location, out clickIsFlat);
            if (hit == null)
                return;
            foreach (BaseBlock block in BaseBlock.GetFlattenedBlocks())
                block.SetSelected(block == hit);
            isDoubleClick = doubleClick;
            hit.RaiseMouseEvent(e.Button, (ModifierKeys & Keys.Alt) == Keys.Alt);
            Invalidate();
        }

        private void OnBlockClicked(BaseBlock block, MouseButtons buttons, bool altPressed)
        {
            if (block is RangeReferenceBlock range)
                (isDoubleClick ? OnRangeBoxDoubleClicked : OnRangeBoxClicked)?.Invoke(block, buttons, range.Address, clickIsFlat);
            else if (block is RolledBlock rolled && rolled.NestedBlocks.Count > 0)
                (isDoubleClick ? OnNonRangeRolledBlockDoubleClicked : OnNonRangeRolledBlockClicked)?.Invoke(block, buttons, clickIsFlat);
            else
                OnTextboxClicked?.Invoke(block, buttons, clickIsFlat);
        }

        private BaseBlock HitTest(Point location, out bool isFlat)
        {
            isFlat = false;
            if (BaseBlock == null || BaseBlock.IsDisposed)
                return null;
            blockManager.HitTestBlocks(location, out _, out BaseBlock hit, out isFlat);
            return hit;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                blockManager.Dispose();
                blockStyle?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
