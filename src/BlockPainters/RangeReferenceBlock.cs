/*
 * Draws a reference block in bold underlined text and keeps an Address and a Title for it. In
 * Mode2 it returns a header-high rectangle and paints nothing. Otherwise it paints the background,
 * the text and an outline like the other leaf painters. The text brush comes from the error state
 * first; when the manager's settings ask for colored ranges it comes from the manager's palette,
 * looked up by Address, and otherwise it is plain black.
 */
using System.Drawing;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;

namespace BlockPainters
{
    internal sealed class RangeReferenceBlock : RolledBlock
    {
        private string address;
        public Brush plainBrush;
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }
        public Brush referenceErrorBrush = new SolidBrush(Color.Red);
        public Brush highlightBrush = new SolidBrush(Color.Salmon);
        public Brush selectedBrush = new SolidBrush(Color.LightBlue);
        public RangeReferenceBlock(string text, FormulaParser.Token token, string address, string title) : base(text, token, null)
        {
            plainBrush = new SolidBrush(Color.Black);
            Address = address;
            Title = title;
        }
        /// <summary>
        /// Each brush is disposed and then set to null, so a repeated call skips it.
        /// </summary>
        public override void DisposeManagedResources()
        {
            if (plainBrush != null)
            {
                plainBrush.Dispose();
                plainBrush = null;
            }
            if (referenceErrorBrush != null)
            {
                referenceErrorBrush.Dispose();
                referenceErrorBrush = null;
            }
            if (highlightBrush != null)
            {
                highlightBrush.Dispose();
                highlightBrush = null;
            }
            if (selectedBrush != null)
            {
                selectedBrush.Dispose();
                selectedBrush = null;
            }
        }
        public override void DisposeNativeResources()
        {
        }
        public override Rectangle Draw(Graphics graphics, Point position)
        {
            // Measured in the bold underline font, the same font used to draw the text, so the box
            // fits it.
            Rectangle rectangle = new Rectangle(position, graphics.MeasureString(Text, BlockStyle.Current.boldUnderlineFont, 0, BlockStyle.Current.textFormat).ToSize());
            if (GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode2)
            {
                // Mode2 keeps the text width but uses the fixed header height, and returns without
                // painting.
                rectangle.Height = BlockStyle.Current.HeaderHeight;
                return rectangle;
            }
            if (IsHovered) graphics.FillRectangle(selectedBrush, rectangle);
            else if (IsSelected()) graphics.FillRectangle(highlightBrush, rectangle);
            Brush brush;
            if (IsError || IsCustomColored()) brush = this.referenceErrorBrush;
            else brush = GetManager().BlockSettings.IsFormulaViewerRangesColored ? GetManager().Palette.GetBrush(Address) : this.plainBrush;
            graphics.DrawString(Text, BlockStyle.Current.boldUnderlineFont, brush, position, BlockStyle.Current.textFormat);
            if (IsSelected()) graphics.DrawRectangle(BlockStyle.Current.outlinePen, rectangle);
            if (GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode0) SetBoundsNested(rectangle);
            else SetBounds(rectangle);
            return rectangle;
        }
    }
}
