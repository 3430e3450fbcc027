using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.Utilities;

namespace JalbeVex.CommonForExcelAddins.Forms
{
    /// <summary>
    /// Lists the commands of a ShortcutUtility with their keys; the user picks a command, presses
    /// the new key and assigns it, or removes the command's key.
    /// </summary>
    public sealed class FormShortcutManager : Form
    {
        private readonly ShortcutUtility utility;

        /// <summary>
        /// The pressed key as Application.OnKey takes it; null until a key is pressed.
        /// </summary>
        private string newKey;

        internal readonly ListView commandList = new ListView { Location = new Point(12, 12), Size = new Size(536, 200), View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        internal readonly TextBox keyBox = new TextBox { Location = new Point(110, 224), Size = new Size(180, 22), ShortcutsEnabled = false };
        internal readonly Button assignButton = new Button { Text = "Assign", Location = new Point(300, 222), Size = new Size(80, 26) };
        internal readonly Button removeButton = new Button { Text = "Remove", Location = new Point(386, 222), Size = new Size(80, 26) };

        public FormShortcutManager(ShortcutUtility utility)
        {
            this.utility = utility;
            Text = "Keyboard Shortcuts";
            ClientSize = new Size(560, 298);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            commandList.Columns.Add("Command", 290);
            commandList.Columns.Add("Description", 110);
            commandList.Columns.Add("Shortcut", 130);
            var closeButton = new Button { Text = "Close", Location = new Point(468, 260), Size = new Size(80, 26), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { commandList, new Label { Text = "New shortcut:", Location = new Point(12, 227), AutoSize = true }, keyBox, assignButton, removeButton, closeButton });
            keyBox.KeyDown += CaptureKey;
            assignButton.Click += Apply;
            removeButton.Click += Apply;
            Fill();
        }

        private void Fill()
        {
            int selected = commandList.SelectedIndices.Count > 0 ? commandList.SelectedIndices[0] : 0;
            commandList.Items.Clear();
            foreach (ShortcutUtility.ShortcutCommand command in utility.Commands)
                commandList.Items.Add(new ListViewItem(new[] { command.Text, command.Description, string.Join(", ", command.GetShortcutKeys().Select(ShortcutUtility.KeyMapping.EscapeForSendKeys)) }) { Tag = command });
            if (selected < commandList.Items.Count)
                commandList.Items[selected].Selected = true;
        }

        /// <summary>
        /// Takes the pressed key with its modifiers, as OnKey writes it ("^+{F2}"); a modifier on
        /// its own, or a key OnKey has no name for, changes nothing.
        /// </summary>
        internal void CaptureKey(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
            string key;
            if (!ShortcutUtility.KeyMapping.KeyNameMap().TryGetValue(e.KeyCode, out key))
            {
                if (e.KeyCode < Keys.A || e.KeyCode > Keys.Z)
                    return;
                key = e.KeyCode.ToString().ToLowerInvariant();
            }
            newKey = (e.Control ? "^" : "") + (e.Shift ? "+" : "") + (e.Alt ? "%" : "") + key;
            keyBox.Text = ShortcutUtility.KeyMapping.EscapeForSendKeys(newKey);
        }

        /// <summary>
        /// Gives the selected command the pressed key, or no key for Remove. UpdateShortcut binds
        /// only the new key, so the old ones go back to Excel first; the key is saved either way.
        /// </summary>
        internal void Apply(object sender, EventArgs e)
        {
            string key = sender == removeButton ? "" : newKey;
            if (commandList.SelectedItems.Count == 0 || key == null)
                return;
            var command = (ShortcutUtility.ShortcutCommand)commandList.SelectedItems[0].Tag;
            utility.ReleaseKeys(command.GetShortcutKeys().ToList());
            utility.UpdateShortcut(command.Key(), command.Text, command.Description, key);
            Fill();
        }
    }
}
