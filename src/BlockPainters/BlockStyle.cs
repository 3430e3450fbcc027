/*
 * Holds the fonts, pens, colors and text format that the block painters read through the static
 * Current instance when they measure and draw. The constructor fixes the text format and then
 * calls Reset. Reset builds the six fonts through CreateFonts when the family differs from the
 * current one, then measures the line height again with the regular font. Painters use LineHeight
 * and HeaderHeight for vertical placement and the color pairs for header gradients. Disposal hands
 * each font, each pen and the format to LiveCheckerQueue.DisposeItem.
 */
using System.Drawing;
using JalbeVex.Common;
using JalbeVex.Common.Parsers;
using TextBoxBehaviors;

namespace BlockPainters
{
    internal sealed class BlockStyle : DisposableEx
    {
        /// <summary>
        /// Shared instance that every Draw method in these files reads; it must be set to a built
        /// style before any block is drawn, or those reads fail on null.
        /// </summary>
        public static BlockStyle Current;
        public StringFormat textFormat;
        /// <summary>
        /// Family the fonts were last built with; Reset compares against it so the same family is
        /// not rebuilt.
        /// </summary>
        private string currentFontFamily;
        public Font regularFont;
        public Font boldFont;
        public Font italicFont;
        public Font underlineFont;
        public Font boldUnderlineFont;
        public Font smallFont;
        /// <summary>
        /// Truncated pixel height of one line of regular text, set only by Reset; the dark and
        /// normal layouts place children and size single-line bounds with it.
        /// </summary>
        private int lineHeight;
        public bool isPrintMode;
        public int LineHeight
        {
            get
            {
                return lineHeight;
            }
            private set
            {
                lineHeight = value;
            }
        }
        public int HeaderHeight
        {
            get
            {
                return headerHeight;
            }
        }
        public float defaultFontSize = 10f;
        /// <summary>
        /// Fixed height in pixels of the thin header bars drawn in Mode2; nothing here changes it
        /// after construction.
        /// </summary>
        private int headerHeight = 8;
        /// <summary>
        /// Start and end colors of the dark layout's header gradient; RolledBlock picks the ok,
        /// warning or root error pair from the block's error state.
        /// </summary>
        public Color okColorStart = ColorTranslator.FromHtml("#EEFF99");
        public Color okColorEnd = ColorTranslator.FromHtml("#66EE33");
        public Color warningColorStart = Color.Orange;
        public Color warningColorEnd = Color.DarkOrange;
        public Color rootErrorColorStart = ColorTranslator.FromHtml("#ff99a5");
        public Color rootErrorColorEnd = ColorTranslator.FromHtml("Red");
        public Color neutralColor = Color.LightGray;
        public Color textColor = Color.Black;
        /// <summary>
        /// Outline drawn around selected or focused blocks; errorPen underlines root errors in
        /// compact mode.
        /// </summary>
        public Pen outlinePen = new Pen(Color.DarkRed, 0.5f);
        public Pen errorPen = new Pen(Color.Red, 2f);
        public Pen guidePen = new Pen(Color.LightGray, 1f);
        public BlockStyle(Graphics g, string fontFamily = "Courier New", float fontSize = 10f)
        {
            // GenericTypographic drops GDI+ padding, so measured widths let adjacent blocks touch.
            // MeasureTrailingSpaces keeps padding spaces in the width. It is set before Reset
            // measures the line height with it.
            textFormat = StringFormat.GenericTypographic;
            textFormat.Trimming = StringTrimming.None;
            textFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
            Reset(g, fontFamily, fontSize);
        }
        /// <summary>
        /// Every font, every pen and the format are passed to LiveCheckerQueue.DisposeItem rather
        /// than disposed here directly.
        /// </summary>
        public override void DisposeManagedResources()
        {
            LiveCheckerQueue.DisposeItem(regularFont);
            LiveCheckerQueue.DisposeItem(boldFont);
            LiveCheckerQueue.DisposeItem(italicFont);
            LiveCheckerQueue.DisposeItem(underlineFont);
            LiveCheckerQueue.DisposeItem(boldUnderlineFont);
            LiveCheckerQueue.DisposeItem(smallFont);
            LiveCheckerQueue.DisposeItem(outlinePen);
            LiveCheckerQueue.DisposeItem(errorPen);
            LiveCheckerQueue.DisposeItem(guidePen);
            LiveCheckerQueue.DisposeItem(textFormat);
        }
        public override void DisposeNativeResources()
        {
        }
        /// <summary>
        /// A null family, or the family already in use, keeps the existing fonts; the line height
        /// is measured again in every case.
        /// </summary>
        public void Reset(Graphics graphics, string fontFamily, float fontSize)
        {
            if (fontFamily != null && fontFamily != currentFontFamily) CreateFonts(fontFamily, fontSize);
            // Width 0 sets no wrapping limit. The height of a sample string in the regular font,
            // truncated by ToSize, becomes LineHeight; for example, a measured 15.8 gives 15.
            Size rectangle = graphics.MeasureString("ABC", regularFont, 0, textFormat).ToSize();
            LineHeight = rectangle.Height;
        }
        /// <summary>
        /// The old fonts are disposed before new ones replace them, so nothing may keep using the
        /// previous Font objects after this runs.
        /// </summary>
        private void CreateFonts(string fontFamily, float fontSize)
        {
            currentFontFamily = fontFamily;
            if (regularFont != null) regularFont.Dispose();
            if (boldFont != null) boldFont.Dispose();
            if (italicFont != null) italicFont.Dispose();
            if (underlineFont != null) underlineFont.Dispose();
            if (boldUnderlineFont != null) boldUnderlineFont.Dispose();
            if (smallFont != null) smallFont.Dispose();
            regularFont = new Font(currentFontFamily, fontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
            boldFont = new Font(currentFontFamily, fontSize, FontStyle.Bold, GraphicsUnit.Point, 0);
            italicFont = new Font(currentFontFamily, fontSize, FontStyle.Italic, GraphicsUnit.Point, 0);
            underlineFont = new Font(currentFontFamily, fontSize, FontStyle.Underline, GraphicsUnit.Point, 0);
            boldUnderlineFont = new Font(currentFontFamily, fontSize, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0);
            // The small font is 4 points below the base size, 6 points for the default 10; a base
            // size of 4 or less gives a non-positive size, which the Font constructor rejects with
            // an exception.
            smallFont = new Font(currentFontFamily, fontSize - 4f, FontStyle.Regular, GraphicsUnit.Point, 0);
        }
    }
}
