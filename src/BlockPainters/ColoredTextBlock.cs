/*
 * Paints a block's text in orange, or red when it is flagged as an error or custom colored, with
 * an optional hover or selection fill. It then stores the measured rectangle as either the nested
 * or the plain bounds, depending on the manager's render mode.
 */
using JalbeVex.Common.Models.BuildingBlockText;
using System.Drawing;

namespace BlockPainters
{
    internal sealed class ColoredTextBlock : RolledBlock
    {
        public Brush OrangeBrush = new SolidBrush(Color.Orange);
        public Brush RedBrush = new SolidBrush(Color.Red);

        public ColoredTextBlock(string text, JalbeVex.Common.Parsers.FormulaParser.Token token) : base(text, token, null)
        {
        }

        public override void DisposeManagedResources()
        {
            if (this.OrangeBrush != null) this.OrangeBrush.Dispose();
            if (this.RedBrush != null) RedBrush.Dispose();
        }

        public override void DisposeNativeResources()
        {
        }

        public override Rectangle Draw(Graphics g, Point location)
        {
            Rectangle result = new Rectangle(location, g.MeasureString(this.Text, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize());
            // Hover wins over selection for the fill, but the outline below is still drawn
            // whenever the block is selected.
            if (this.IsHovered)                g.FillRectangle(Brushes.LightBlue, result);
            else if (this.IsSelected())          g.FillRectangle(Brushes.Salmon, result);

            Brush b = this.IsError || this.IsCustomColored() ? RedBrush : OrangeBrush;
            g.DrawString(this.Text, BlockStyle.Current.regularFont, b, location, BlockStyle.Current.textFormat);

            if (this.IsSelected())    g.DrawRectangle(BlockStyle.Current.outlinePen, result);
            // In Mode0 the rectangle is stored as the nested bounds, otherwise as the plain
            // bounds; HitTestBlocks accepts either, but reports isClick only for points inside the
            // nested bounds.
            if (this.GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode0) this.SetBoundsNested(result);
            else                                        this.SetBounds(result);
            return result;
        }
    }
}
