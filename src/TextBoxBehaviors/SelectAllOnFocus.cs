/*
 * Makes a TextBox select all its text when it gains focus. A keyboard entry selects on Enter; a
 * mouse entry selects on the first MouseUp that leaves no selection. _mouseDown records that
 * select-all has already happened during the current focus, and Leave resets it. Disposing the
 * behavior detaches its handlers and disposes the TextBox.
 */
using System;
using System.Windows.Forms;

using JalbeVex.Common;

namespace TextBoxBehaviors {
    /// <summary>
    /// When a textbox is entered its content is selected, so a user can click into the content and then replace it with text
    /// </summary>
    internal sealed class SelectAllOnFocus : DisposableEx {
        private bool _mouseDown;

        private readonly TextBox _textBox;

        public SelectAllOnFocus(TextBox textBox) {
            _textBox = textBox;

            Initialize();
        }

        public override void DisposeNativeResources() {}

        public override void DisposeManagedResources() {
            Deinitialize();
            // The behavior owns the TextBox, so disposing it disposes the control as well.
            _textBox?.Dispose();
        }

        private void Initialize() {
            _textBox.Enter += _textBox_Enter;
            _textBox.MouseUp += _textBox_MouseUp;
            _textBox.Leave += _textBox_Leave;
        }

        private void Deinitialize() {
            _textBox.Enter -= _textBox_Enter;
            _textBox.MouseUp -= _textBox_MouseUp;
            _textBox.Leave -= _textBox_Leave;
        }

        private void _textBox_Enter(object sender, EventArgs e) {
            // With a mouse button held, the focusing click could move the caret after a select-all
            // here, so selection waits for MouseUp.
            if (Control.MouseButtons == MouseButtons.None) {
                _textBox.SelectAll();
                _mouseDown = true;
            }
        }

        private void _textBox_MouseUp(object sender, MouseEventArgs e) {
            // A non-zero SelectionLength means the user drag-selected text, and that selection is
            // kept.
            if (!_mouseDown && _textBox.SelectionLength == 0) {
                _mouseDown = true;
                _textBox.SelectAll();
            }
        }

        private void _textBox_Leave(object sender, EventArgs e) {
            _mouseDown = false;
        }
    }
}
