/*
 * Draws one piece of formula text as a leaf block and returns the rectangle it covers, so the
 * parent can place the next block at that rectangle's top-right corner. In Mode2 it paints no
 * text, only a header-high bar as wide as the text, filled when hasGradient is set. In other modes
 * it paints a background that depends on hover and selection, then the text, then an outline when
 * selected. The bounds are stored through SetBoundsNested in Mode0 and through SetBounds
 * otherwise.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;

namespace BlockPainters
{
    using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;

    public sealed class ColoredTextBlock2 : BaseBlock
    {
        /// <summary>
        /// Text brush for the normal state, built from the constructor color; black when no color
        /// is given.
        /// </summary>
        public Brush customBrush;
        private bool isHighlighted;
        /// <summary>
        /// Read only in Mode2: when false, the bar is measured and recorded but left unpainted.
        /// </summary>
        public bool hasGradient = false;
        public bool IsHighlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                isHighlighted = value;
            }
        }
        public Brush errorBrush = new SolidBrush(Color.Red);
        public Brush highlightTextBrush = new SolidBrush(Color.Orange);
        public Brush hoverBrush = new SolidBrush(Color.Salmon);
        public Brush selectedBrush = new SolidBrush(Color.LightBlue);
        public ColoredTextBlock2(string text, Color color, FormulaParser.Token token) : base(text, token)
        {
            this.customBrush = new SolidBrush(color);
        }
        public ColoredTextBlock2(string text, FormulaParser.Token token) : this(text, Color.Black, token)
        {
        }
        /// <summary>
        /// Each brush is disposed and then set to null, so a repeated call skips it.
        /// </summary>
        public override void DisposeManagedResources()
        {
            if (this.customBrush != null)
            {
                this.customBrush.Dispose();
                this.customBrush = null;
            }
            if (this.errorBrush != null)
            {
                this.errorBrush.Dispose();
                this.errorBrush = null;
            }
            if (this.highlightTextBrush != null)
            {
                this.highlightTextBrush.Dispose();
                this.highlightTextBrush = null;
            }
            if (this.hoverBrush != null)
            {
                this.hoverBrush.Dispose();
                this.hoverBrush = null;
            }
            if (this.selectedBrush != null)
            {
                this.selectedBrush.Dispose();
                this.selectedBrush = null;
            }
        }
        public override void DisposeNativeResources()
        {
        }
        public override Rectangle Draw(Graphics graphics, Point position)
        {
            if (this.GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode2)
            {
                // The width comes from the text measured in the regular font, and the height is
                // then replaced by HeaderHeight, so the bar is as wide as the text but only a
                // header tall.
                Rectangle bar = new Rectangle(position, graphics.MeasureString(this.Text, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize());
                bar.Height = BlockStyle.Current.HeaderHeight;
                // LinearGradientBrush throws on a rectangle with zero width or height, so empty
                // text gets no fill; the start and end colors are the same, giving a flat fill.
                if (this.hasGradient && bar.Width > 0 && bar.Height > 0)
                {
                    // A selected block fills with the error color, any other block with the ok
                    // color.
                    if (IsSelected())
                    {
                        using Brush errorGradientBrush = new LinearGradientBrush(bar, GetErrorColor(), GetErrorColor(), 90f);
                        graphics.FillRectangle(errorGradientBrush, bar);
                    }
                    else
                    {
                        using Brush okGradientBrush = new LinearGradientBrush(bar, GetOkColor(), GetOkColor(), 90f);
                        graphics.FillRectangle(okGradientBrush, bar);
                    }
                }
                SetBounds(bar);
                return bar;
            }
            Rectangle rectangle = new Rectangle(position, graphics.MeasureString(this.Text, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize());
            if (this.IsHovered) graphics.FillRectangle(this.selectedBrush, rectangle);
            else if (IsSelected()) graphics.FillRectangle(this.hoverBrush, rectangle);
            // Error or custom-colored blocks draw with errorBrush; a highlighted block overrides
            // both with highlightTextBrush.
            Brush brush = ((IsError || IsCustomColored()) ? this.errorBrush : this.customBrush);
            if (this.IsHighlighted) brush = this.highlightTextBrush;
            graphics.DrawString(this.Text, BlockStyle.Current.regularFont, brush, position, BlockStyle.Current.textFormat);
            if (IsSelected()) graphics.DrawRectangle(BlockStyle.Current.outlinePen, rectangle);
            // Mode0 is the normal layout, which records bounds through SetBoundsNested; other
            // modes record them through SetBounds.
            if (this.GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode0) SetBoundsNested(rectangle);
            else SetBounds(rectangle);
            // The parent uses the returned rectangle's top-right corner as the next block's
            // position.
            return rectangle;
        }
    }
}
