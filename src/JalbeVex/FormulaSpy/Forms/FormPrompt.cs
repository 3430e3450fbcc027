/*
 * Builds a modal dialog in code that asks for one text and lays its controls out top to bottom.
 * The prompt sits above the text box. An optional list of choices follows, and the OK and Cancel
 * buttons go last. The dialog returns how it was closed and hands back whatever the box holds.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace JalbeVex.FormulaSpy.Forms
{
    /// <summary>
    /// Asks for one text: the prompt over a box for the answer and, when there are choices, the
    /// choices under their caption; picking one puts it in the box.
    /// </summary>
    public static class FormPrompt
    {
        public static DialogResult ShowDialog(string title, string prompt, string defaultValue, out string value, IEnumerable<string> choices, string choicesCaption)
        {
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var textBox = new TextBox { Text = defaultValue, Location = new Point(12, 32), Width = 296 };
                form.Controls.Add(new Label { Text = prompt, Location = new Point(12, 12), AutoSize = true });
                form.Controls.Add(textBox);
                int top = 66;
                // An empty sequence of choices leaves out both the list and its caption, so the
                // buttons sit right under the box.
                string[] listed = choices.ToArray();
                if (listed.Length > 0)
                {
                    var listBox = new ListBox { Location = new Point(12, top + 20), Size = new Size(296, 82) };
                    listBox.Items.AddRange(listed);
                    // Picking a choice replaces whatever was typed in the box.
                    listBox.SelectedIndexChanged += (sender, e) => textBox.Text = (string)listBox.SelectedItem;
                    form.Controls.Add(new Label { Text = choicesCaption, Location = new Point(12, top), AutoSize = true });
                    form.Controls.Add(listBox);
                    // This moves the buttons below the list: a 20-pixel caption offset, plus the
                    // 82-pixel list, plus a 10-pixel gap.
                    top += 112;
                }
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, top) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, top) };
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Height is 35 pixels below the buttons' row, for example 66 + 35 = 101 without
                // choices and 178 + 35 = 213 with them.
                form.ClientSize = new Size(320, top + 35);
                DialogResult result = form.ShowDialog();
                // The box is read whether OK or Cancel closed the dialog, so callers must check
                // the result.
                value = textBox.Text;
                return result;
            }
        }
    }
}
