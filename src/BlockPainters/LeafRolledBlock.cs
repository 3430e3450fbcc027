/*
 * A rolled block built without children that draws only its own text, green when valid and red on
 * error or custom coloring, with the same hover, selection and bounds handling as the other leaf
 * painters. Its Draw replaces RolledBlock's layouts, so no mode draws a header or nested blocks
 * for it.
 */
using System.Drawing;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;

namespace BlockPainters
{
    internal sealed class LeafRolledBlock : RolledBlock
    {
        public Brush validBrush = new SolidBrush(Color.Green);
        public Brush invalidBrush = new SolidBrush(Color.Red);
        public LeafRolledBlock(string text, FormulaParser.Token token) : base(text, token, null)
        {
        }
        public override void DisposeManagedResources()
        {
            if (validBrush != null) validBrush.Dispose();
            if (invalidBrush != null) invalidBrush.Dispose();
        }
        public override void DisposeNativeResources()
        {
        }
        public override Rectangle Draw(Graphics graphics, Point position)
        {
            Rectangle rectangle = new Rectangle(position, graphics.MeasureString(Text, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize());
            // Hover fills light blue and selection salmon; hover wins when both hold.
            if (IsHovered) graphics.FillRectangle(Brushes.LightBlue, rectangle);
            else if (IsSelected()) graphics.FillRectangle(Brushes.Salmon, rectangle);
            Brush brush = ((IsError || IsCustomColored()) ? this.invalidBrush : this.validBrush);
            graphics.DrawString(Text, BlockStyle.Current.regularFont, brush, position, BlockStyle.Current.textFormat);
            if (IsSelected()) graphics.DrawRectangle(BlockStyle.Current.outlinePen, rectangle);
            // Mode0 stores nested bounds, other modes plain bounds.
            if (GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode0) SetBoundsNested(rectangle);
            else SetBounds(rectangle);
            return rectangle;
        }
    }
}
