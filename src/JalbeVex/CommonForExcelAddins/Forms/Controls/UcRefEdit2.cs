using System;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Forms.Controls
{
    /// <summary>
    /// A cell picker in the manner of Excel's RefEdit: a box holding a range address. When the
    /// user has edited the box and leaves it, OnChanged is raised if the address differs from the
    /// one before; setting Address from code raises nothing.
    /// </summary>
    public class UcRefEdit2 : UserControl
    {
        private readonly TextBox textBox = new TextBox { Dock = DockStyle.Fill };
        private string address = "";
        private bool multiSelect = true;

        public event EventHandler OnChanged;

        public UcRefEdit2()
        {
            Controls.Add(textBox);
            textBox.LostFocus += (sender, e) => Commit();
        }

        public string Address
        {
            get { return address; }
            set
            {
                address = value ?? "";
                textBox.Text = address;
            }
        }

        /// <summary>
        /// Without multi-select, an address of several areas keeps only its first.
        /// </summary>
        public void SetMultiSelect(bool multiSelect)
        {
            this.multiSelect = multiSelect;
        }

        private void Commit()
        {
            string typed = textBox.Text.Trim();
            if (!multiSelect && typed.Contains(","))
                typed = typed.Substring(0, typed.IndexOf(','));
            textBox.Text = typed;
            if (typed == address)
                return;
            address = typed;
            OnChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
