/*
 * Models a block that holds an ordered list of child blocks and draws them left to right, each
 * starting at the previous one's top-right corner. Draw picks a layout from the manager's
 * FormulaBlockGenerationMode. Mode1 draws a gradient header with the block's text and, when
 * expanded, the children one line below. Mode2 draws a thin header bar with the children always
 * below it, and any other mode draws the children inline, adding an underline and caption for root
 * errors in compact mode. The constructor and AddChild set this block as each child's parent, and
 * GetFlattenedBlocks walks the tree in pre-order.
 */
namespace JalbeVex.Common.Models.BuildingBlockText
{
    using BlockPainters;
    using JalbeVex.Common.Models;
    using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;
    using Helpers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;

    [DebuggerDisplay("{TypeName}  {Text} Top: {BoundsNested.Y}, Left: {BoundsNested.X}, Height: {BoundsNested.Height}, IsError: {IsError}, IsRootError: {IsRootError}")]
    public class RolledBlock : BaseBlock
    {
        // Fields

        private bool isExpanded;
        /// <summary>
        /// Marks the block as a range: the dark and normal layouts then draw its text bold and
        /// underlined, and a selected range in the dark layout gets the flat highlight fill instead
        /// of the gradient.
        /// </summary>
        private bool isRange;

        /// <summary>
        /// Children in drawing order, left to right. The constructor adopts the caller's list
        /// object itself, so later changes to that list show up here; after disposal the field is
        /// null.
        /// </summary>
        private List<BaseBlock> nestedBlocks = new List<BaseBlock>();
        /// <summary>
        /// Both indices stay -1 until SetRange is called; nothing in this class reads them for
        /// drawing.
        /// </summary>
        private int startIndex = -1;
        private int endIndex = -1;

        /// <summary>
        /// Brushes owned and disposed by each instance: the normal layout draws text with the plain
        /// brush, the dark layout's header uses the dark and light brushes, and the compact-mode
        /// caption uses the error brush.
        /// </summary>
        public Brush plainTextBrush = new SolidBrush(Color.Black);
        public Brush errorBrush = new SolidBrush(Color.Red);
        public Brush darkTextBrush = new SolidBrush(Color.Black);
        public Brush lightTextBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Static and shared by every rolled block, so DisposeManagedResources leaves it alone.
        /// </summary>
        public static Brush HighlightBrush = new SolidBrush(Color.Salmon);


        public bool IsRange { get { return this.isRange; } set { this.isRange = value; } }


        // Properties

        /// <returns>
        /// <c>True</c> if <see cref="IsError"/> is set and none of the <see cref="NestedBlocks"/> has an error. <br/>
        /// Otherwise, <c>False</c>.
        /// </returns>
        public virtual bool IsRootError
        {
            // Only direct children are checked. For example, an erroring block whose one child
            // also errors is not a root error, but the same block with error-free children is; a
            // block without an error is never one.
            get
            {
                bool result = false;
                if (this.IsError)
                {
                    result = !this.NestedBlocks.Any(b => b.IsError);
                }
                return result;
            }
        }

        public ReadOnlyCollection<BaseBlock> NestedBlocks
        {
            // Returns a new read-only wrapper over the live list on each call, so callers see
            // later AddChild calls but cannot add or remove through it.
            get { return this.nestedBlocks.AsReadOnly(); }
        }

        public int StartIndex { get { return this.startIndex; } private set { this.startIndex = value; } }

        public int EndIndex { get { return this.endIndex; } private set { this.endIndex = value; } }

        public bool IsExpanded { get { return this.isExpanded; } set { this.isExpanded = value; } }


        /// <summary>
        /// Starts with empty text and no children.
        /// </summary>
        public RolledBlock(FormulaParser.Token token)
            : this("", token)
        { }

        public RolledBlock(string resultText, FormulaParser.Token token, List<BaseBlock> nestedBlocks = null)
            : base(resultText, token)
        {
            // A missing list becomes an empty one, so loops and Count checks do not meet null
            // before disposal.
            if (nestedBlocks == null) nestedBlocks = new List<BaseBlock>();
            this.nestedBlocks = nestedBlocks;

            // Each given child is linked back to this block, the same link that AddChild makes.
            foreach (BaseBlock nestedBlock in this.NestedBlocks)
            {
                nestedBlock.SetParentBlock(this);
            }
        }


        // Methods

        public override void DisposeManagedResources()
        {
            // Children are disposed together with the parent, so a block must not be shared
            // between two parents or kept after its parent is disposed. The list is then set to
            // null, so NestedBlocks, AddChild and Draw cannot be used afterwards.
            if (this.nestedBlocks != null)
            {
                foreach (var nestedBlock in this.nestedBlocks)
                {
                    nestedBlock.Dispose();
                }
            }
            this.nestedBlocks = null;

            if (this.plainTextBrush != null) { this.plainTextBrush.Dispose(); this.plainTextBrush = null; }
            if (this.errorBrush != null) { this.errorBrush.Dispose(); this.errorBrush = null; }
            if (this.darkTextBrush != null) { this.darkTextBrush.Dispose(); this.darkTextBrush = null; }
            if (this.lightTextBrush != null) { this.lightTextBrush.Dispose(); this.lightTextBrush = null; }
        }

        public override void DisposeNativeResources()
        { }


        /// <summary>
        /// Stores both indices as given, without checking them.
        /// </summary>
        public void SetRange(int startIndex, int endIndex)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
        }


        /// <summary>
        /// Appends at the end, so a child added later draws to the right of earlier ones, and sets
        /// this block as its parent.
        /// </summary>
        public void AddChild(BaseBlock baseBlock)
        {
            this.nestedBlocks.Add(baseBlock);
            baseBlock.SetParentBlock(this);
        }

        /// <summary>
        /// Returns the new child so the caller can set its brush, gradient flag or highlight.
        /// </summary>
        public ColoredTextBlock2 AddColoredBlock(string text, FormulaParser.Token token)
        {
            ColoredTextBlock2 newBlock = new ColoredTextBlock2(text, token);
            this.AddChild(newBlock);
            return newBlock;
        }

        public void AddPlainBlock(string text, FormulaParser.Token token)
        {
            this.AddChild(new ColoredTextBlock(text, token));
        }

        public void AddLeafBlock(string text, FormulaParser.Token token)
        {
            this.AddChild(new LeafRolledBlock(text, token));
        }


        public override Rectangle Draw(Graphics graphics, Point currentPosition)
        {
            // Mode1 gives the dark layout and Mode2 the white one; Mode0 and any other value fall
            // through to the normal layout.
            if (this.GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode1) return DrawDarkLayout(graphics, currentPosition);
            else if (this.GetManager().FormulaBlockGenerationMode == BlockManager.RenderMode.Mode2) return DrawWhiteLayout(graphics, currentPosition);
            else return DrawNormalLayout(graphics, currentPosition);
        }

        private Rectangle DrawDarkLayout(Graphics graphics, Point currentPosition)
        {
            // A block without children draws nothing in this layout and returns an empty
            // rectangle, leaving its stored bounds untouched.
            if (this.NestedBlocks.Count == 0) return new Rectangle();

            // A prototype is a root block with no text: its header is skipped and only the
            // children are drawn.
            bool isPrototype = (this.GetParentBlock() == null && string.IsNullOrEmpty(this.Text));

            string workingText = this.Text;
            // Four spaces give an empty header a measurable width, since the text format counts
            // trailing spaces.
            if (string.IsNullOrEmpty(workingText)) workingText = "    ";

            // prepare Bounds:
            Point newLocation = new Point(-1, -1);
            // Bounds are reset to an empty rectangle at -1,-1 before the children draw; both the
            // expanded and the collapsed path set them again below.
            SetBounds(new Rectangle(-1, -1, 0, 0));

            // measure blockResult:
            Point blockResultLocation = currentPosition;
            Size blockResultSize = graphics.MeasureString(workingText, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize();
            Rectangle boundsBlockResult = new Rectangle(currentPosition, blockResultSize);

            // A prototype has a zero-size header. The children start one line down, and the total
            // height is counted from the drawing position.
            if (isPrototype) boundsBlockResult = new Rectangle();

            // measure blockNested:
            if (this.IsExpanded | isPrototype)
            {
                // Children start one line below the header's top, at its left edge.
                newLocation = new Point(currentPosition.X, currentPosition.Y + BlockStyle.Current.LineHeight);
                int nestedHeight = 0;
                foreach (var nestedBlock in this.NestedBlocks)
                {
                    // Hover is set on the children only while they draw, so they share the
                    // parent's highlight. It is put back right after, so their own state is
                    // kept between paints.
                    bool isHovered = nestedBlock.IsHovered;
                    if (this.IsSelected() || this.IsHovered || this.IsFocused) nestedBlock.IsHovered = true;
                    Rectangle boundsBlockNested = nestedBlock.Draw(graphics, newLocation);
                    // Each next child starts at the top-right corner of the one just drawn, so the
                    // children sit side by side with the same top.
                    newLocation = GeometryHelper.TopRight(boundsBlockNested);
                    // The height is measured from the drawing position, the header top. Each
                    // child's bottom edge, less that top, gives the tallest extent.
                    int offsetY = boundsBlockNested.Y - currentPosition.Y;
                    nestedHeight = Math.Max(nestedHeight, offsetY + boundsBlockNested.Height);
                    if (this.IsSelected() || this.IsHovered || this.IsFocused) nestedBlock.IsHovered = isHovered;
                }

                // set Bounds:
                int width = Math.Max(boundsBlockResult.Width, newLocation.X - currentPosition.X);
                // Example: a 20px header and a tallest child reaching 35px below the header top
                // give a height of 35.
                int height = Math.Max(boundsBlockResult.Height, nestedHeight);
                SetBounds(new Rectangle(currentPosition.X, currentPosition.Y, width, height));
                if (boundsBlockResult.Width != width)
                {
                    // Integer division rounds the centering offset down, so an odd difference
                    // leaves the extra pixel on the right.
                    blockResultLocation.X += (width - boundsBlockResult.Width) / 2;
                    boundsBlockResult.Width = width;
                }
            }
            else SetBounds(boundsBlockResult);

            // draw blockResult:
            if (!(isPrototype))
            {
                Color colorStart;
                Color colorEnd;

                // Print mode always uses the flat ok color. Otherwise a root error takes the root
                // error pair and an error-free block without custom coloring takes the ok pair.
                // Anything else, an error above a failing child or a custom-colored block, takes
                // the warning pair.
                if (BlockStyle.Current.isPrintMode)
                {
                    colorStart = GetOkColor();
                    colorEnd = GetOkColor();
                }
                else if (IsRootError)
                {
                    colorStart = BlockStyle.Current.rootErrorColorStart;
                    colorEnd = BlockStyle.Current.rootErrorColorEnd;
                }
                else if (!IsError && !IsCustomColored())
                {
                    colorStart = BlockStyle.Current.okColorStart;
                    colorEnd = BlockStyle.Current.okColorEnd;
                }
                else
                {
                    colorStart = BlockStyle.Current.warningColorStart;
                    colorEnd = BlockStyle.Current.warningColorEnd;
                }

                // LinearGradientBrush throws on a zero width or height, so an empty header is not
                // filled.
                if (boundsBlockResult.Width > 0 && boundsBlockResult.Height > 0)
                {
                    using Brush gradientBrush = new LinearGradientBrush(boundsBlockResult, colorStart, colorEnd, 90f);
                    // A selected range uses the flat highlight fill in place of the gradient.
                    if (this.IsRange && this.IsSelected()) graphics.FillRectangle(HighlightBrush, boundsBlockResult);
                    else graphics.FillRectangle(gradientBrush, boundsBlockResult);
                }

                // Error or custom-colored headers get the white text brush, all others the black
                // one.
                Brush brush = (IsError || IsCustomColored()) ? this.lightTextBrush : this.darkTextBrush;
                if (this.IsRange) graphics.DrawString(workingText, BlockStyle.Current.boldUnderlineFont, brush, blockResultLocation, BlockStyle.Current.textFormat);
                else graphics.DrawString(workingText, BlockStyle.Current.regularFont, brush, blockResultLocation, BlockStyle.Current.textFormat);

                if (this.IsSelected() || this.IsFocused)
                {
                    // The outline covers the full bounds, header and children, not just the
                    // header.
                    Rectangle bounds = GetBounds();
                    Rectangle outline = new Rectangle(currentPosition.X, currentPosition.Y, bounds.Width, bounds.Height);
                    graphics.DrawRectangle(BlockStyle.Current.outlinePen, outline);
                }
            }

            // return Bounds:
            return this.GetBounds();
        }

        private Rectangle DrawWhiteLayout(Graphics graphics, Point currentPosition)
        {
            // Blocks without children, prototypes and empty text follow the same rules as in the
            // dark layout.
            if (this.NestedBlocks.Count == 0) return new Rectangle();

            bool isPrototype = (this.GetParentBlock() == null && string.IsNullOrEmpty(this.Text));

            string workingText = this.Text;
            if (string.IsNullOrEmpty(workingText)) workingText = "    ";

            // prepare Bounds:
            Point newLocation = new Point(-1, -1);
            SetBounds(new Rectangle(-1, -1, 0, 0));

            // measure blockResult:
            Point blockResultLocation = currentPosition;
            Size blockResultSize = graphics.MeasureString(workingText, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize();
            Rectangle boundsBlockResult = new Rectangle(currentPosition, blockResultSize);

            // The header is always HeaderHeight tall whatever the font, and in this layout the
            // children are drawn whether or not the block is expanded.
            boundsBlockResult.Height = BlockStyle.Current.HeaderHeight;
            if (isPrototype) boundsBlockResult = new Rectangle();

            // measure blockNested:
            newLocation = new Point(currentPosition.X, currentPosition.Y + BlockStyle.Current.HeaderHeight);
            // Children start two pixels below the header bar. For example, with the default
            // HeaderHeight of 8, the first child's top is 10px below the block's top.
            newLocation.Y += 2;
            int nestedHeight = 0;
            foreach (var nestedBlock in this.NestedBlocks)
            {
                // Hover is shared with the children and restored as in the dark layout, and the
                // children again sit side by side from each top-right corner.
                bool isHovered = nestedBlock.IsHovered;
                if (this.IsSelected() || this.IsHovered || this.IsFocused) nestedBlock.IsHovered = true;
                Rectangle boundsBlockNested = nestedBlock.Draw(graphics, newLocation);
                newLocation = GeometryHelper.TopRight(boundsBlockNested);
                int offsetY = boundsBlockNested.Y - currentPosition.Y;
                nestedHeight = Math.Max(nestedHeight, offsetY + boundsBlockNested.Height);
                if (this.IsSelected() || this.IsHovered || this.IsFocused) nestedBlock.IsHovered = isHovered;
            }

            // set Bounds:
            int width = Math.Max(boundsBlockResult.Width, newLocation.X - currentPosition.X);
            // For example, an 8px header with a child 10px down and 8px tall gives a height of 18.
            int height = Math.Max(boundsBlockResult.Height, nestedHeight);
            SetBounds(new Rectangle(currentPosition.X, currentPosition.Y, width, height));
            if (boundsBlockResult.Width != width)
            {
                // The header bar is stretched to the full width; blockResultLocation is moved to
                // the center, but this layout draws no text there.
                blockResultLocation.X += (width - boundsBlockResult.Width) / 2;
                boundsBlockResult.Width = width;
            }

            // draw blockResult:
            if (!(isPrototype) && boundsBlockResult.Width > 0 && boundsBlockResult.Height > 0)
            {
                // A selected block's bar gets the flat error color and any other block the flat ok
                // color; the start and end colors match, so the gradient brush gives an even fill.
                if (this.IsSelected())
                {
                    using Brush errorGradientBrush = new LinearGradientBrush(boundsBlockResult, GetErrorColor(), GetErrorColor(), 90f);
                    graphics.FillRectangle(errorGradientBrush, boundsBlockResult);
                }
                else
                {
                    using Brush okGradientBrush = new LinearGradientBrush(boundsBlockResult, GetOkColor(), GetOkColor(), 90f);
                    graphics.FillRectangle(okGradientBrush, boundsBlockResult);
                }
            }

            // return Bounds:
            return this.GetBounds();
        }

        private Rectangle DrawNormalLayout(Graphics graphics, Point currentPosition)
        {
            // Children are drawn inline from the block's own position, with no header.
            Point newLocation = currentPosition;

            if (this.NestedBlocks.Count == 0)
            {
                // Empty text with no children draws nothing and leaves the nested bounds as they
                // were.
                if (!string.IsNullOrEmpty(this.Text))
                {
                    SetBoundsNested(new Rectangle(currentPosition, graphics.MeasureString(this.Text, BlockStyle.Current.regularFont, 0, BlockStyle.Current.textFormat).ToSize()));
                    Font font = BlockStyle.Current.regularFont;
                    // In compact mode a childless root error draws in the small font; a range
                    // always uses the bold underline font instead.
                    if (this.GetManager().GetCompactMode() && IsRootError) font = BlockStyle.Current.smallFont;
                    if (this.IsRange) graphics.DrawString(this.Text, BlockStyle.Current.boldUnderlineFont, this.plainTextBrush, currentPosition, BlockStyle.Current.textFormat);
                    else graphics.DrawString(this.Text, font, this.plainTextBrush, currentPosition, BlockStyle.Current.textFormat);
                }
            }
            else
            {
                foreach (var nestedBlock in this.NestedBlocks)
                {
                    bool isCustomColored = nestedBlock.IsCustomColored();
                    bool isHovered = nestedBlock.IsHovered;
                    // A root error marks each child as custom-colored only for its own draw, so
                    // the child painters in these files pick their error brushes; the child's own
                    // flag and hover are put back right after.
                    if (IsRootError) nestedBlock.SetCustomColored(true);
                    if (this.IsSelected() || this.IsHovered) nestedBlock.IsHovered = true;
                    newLocation = GeometryHelper.TopRight(nestedBlock.Draw(graphics, newLocation));
                    if (this.IsSelected() || this.IsHovered) nestedBlock.IsHovered = isHovered;
                    if (IsRootError) nestedBlock.SetCustomColored(isCustomColored);
                }

                // set Bounds:
                SetBoundsNested(new Rectangle(currentPosition.X, currentPosition.Y, newLocation.X - currentPosition.X, BlockStyle.Current.LineHeight));
            }

            // Unlike the dark layout, hover alone also draws the outline here.
            if (this.IsSelected() || this.IsFocused || this.IsHovered)
            {
                int height = GetBoundsNested().Height;
                Rectangle outline = new Rectangle(currentPosition.X, currentPosition.Y, GetBoundsNested().Width, height);
                graphics.DrawRectangle(BlockStyle.Current.outlinePen, outline);
            }

            // Compact root errors get a red underline along the bottom edge with the caption
            // centered under it.
            if (this.GetManager().GetCompactMode() && IsRootError)
            {
                graphics.DrawLine(BlockStyle.Current.errorPen, GeometryHelper.BottomLeft(GetBoundsNested()), GeometryHelper.BottomRight(GetBoundsNested()));
                string caption = GetCaption();
                SizeF captionSize = graphics.MeasureString(caption, BlockStyle.Current.smallFont, 0, BlockStyle.Current.textFormat);
                // For example, a 100px block and a 40px caption give an offset of 30; a caption
                // wider than the block gives a negative offset, so it overhangs both sides evenly.
                int offsetX = Convert.ToInt32((GetBoundsNested().Width - captionSize.Width) / 2f);
                Point captionLocation = new Point(GeometryHelper.BottomLeft(GetBoundsNested()).X + offsetX, GeometryHelper.BottomLeft(GetBoundsNested()).Y);
                graphics.DrawString(caption, BlockStyle.Current.smallFont, this.errorBrush, captionLocation, BlockStyle.Current.textFormat);
                // The bounds grow by the caption height, so the returned rectangle includes the
                // caption.
                SetBoundsNested(new Rectangle(GetBoundsNested().Location, new Size(GetBoundsNested().Width, GetBoundsNested().Height + Convert.ToInt32(captionSize.Height))));
            }

            // return Bounds:
            return this.GetBoundsNested();
        }

        /// <summary>
        /// Lists the tree in pre-order: this block first, then each child's own flattened list in
        /// order. For example, A with children B, which holds C, and D gives A, B, C, D.
        /// </summary>
        public override List<BaseBlock> GetFlattenedBlocks()
        {
            List<BaseBlock> result = new List<BaseBlock>() { this };
            foreach (BaseBlock nestedBlock in this.NestedBlocks) result.AddRange(nestedBlock.GetFlattenedBlocks());
            return result;
        }
    }
}
