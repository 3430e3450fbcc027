/*
 * Appends text at the end of a RichTextBox in a chosen color and optional font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Extensions
{
    internal static class RichTextBoxExtensions
    {
        public static void AppendColoredText(this RichTextBox richTextBox, string text, Color color, Font font = null)
        {
            // An empty selection at the end makes the following formatting apply to the appended
            // text.
            richTextBox.SelectionStart = richTextBox.TextLength;
            richTextBox.SelectionLength = 0;
            richTextBox.SelectionColor = color;
            if (font != null)
                richTextBox.SelectionFont = font;
            richTextBox.AppendText(text);
            richTextBox.SelectionColor = richTextBox.ForeColor;
        }
    }
}
