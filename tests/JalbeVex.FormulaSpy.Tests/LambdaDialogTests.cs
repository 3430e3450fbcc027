/*
 * Drives FormLambdaCreate, which builds a LAMBDA from a cell's formula by turning chosen blocks
 * into named variables. Open selects the cell before creating the form. Choose finds a block in
 * the form's slim viewer and attaches an Application.Idle handler that answers the modal dialog
 * the choice opens, either typing the name or closing a message box. It then ends a drilldown on
 * that block. Handle calls the form's private event handlers with the variable tree as sender.
 * Results are read from the private formula box and status label.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.FormulaSpy.Forms;
using JalbeVex.FormulaSpy.FormulaTools.UserControls;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.Tests
{
    public class LambdaDialogTests
    {
        private static T Field<T>(FormLambdaCreate form, string name)
        {
            return (T)typeof(FormLambdaCreate).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Opens the dialog on the cell, as the user does with the cell selected.
        /// </summary>
        private static FormLambdaCreate Open(Excel.Application excel, string cell)
        {
            // The expected LAMBDA text comes from the selected cell's formula, so the selection
            // has to be made before the form is constructed.
            excel.Range[cell].Select();
            return new FormLambdaCreate();
        }

        /// <summary>
        /// Clicks the block the viewer in the dialog shows (as its bar reports it) and answers the
        /// dialog's prompt with the name; a message box shown then is closed and its caption
        /// noted. Gives the LAMBDA text and the status line.
        /// </summary>
        private static string Choose(FormLambdaCreate form, Func<BaseBlock, bool> which, string name)
        {
            var slim = Field<UcFormulaSlim>(form, "ucFormulaSlim1");
            BaseBlock block = slim.ActiveTextBox.BaseBlock.GetFlattenedBlocks().First(which);
            string message = "";
            // Runs while a modal dialog's message loop is idle, which gives the test a chance to
            // fill in and close it.
            EventHandler answer = (sender, e) =>
            {
                // The last open modal form is taken to be the dialog just shown. With none open,
                // the handler does nothing.
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (modal == null)
                    return;
                // A dialog with a text box is treated as the name prompt, and any other modal form
                // as a message box whose caption is noted.
                TextBox box = modal.Controls.OfType<TextBox>().FirstOrDefault();
                if (box != null)
                    box.Text = name;
                else
                    message = " | message: " + modal.Text;
                // Setting DialogResult on a modal form closes it and returns control to the code
                // that opened it.
                modal.DialogResult = DialogResult.OK;
            };
            // The handler is attached only around this one call, so other dialogs are not
            // answered.
            Application.Idle += answer;
            // The drilldown-end handler is called directly, without any mouse input.
            slim.OnDrilldownEnd(block, MouseButtons.Left, false);
            Application.Idle -= answer;
            return Shown(form) + message;
        }

        private static string Choose(FormLambdaCreate form, string text, string name) => Choose(form, b => b.Text == text, name);

        private static string Shown(FormLambdaCreate form)
        {
            return Field<RichTextBox>(form, "richTextBoxFormula").Text + " | " + Field<Label>(form, "labelStatus").Text;
        }

        private static string Handle(FormLambdaCreate form, string handler, EventArgs e)
        {
            // The form's handlers take the variable tree as sender, followed by the event
            // arguments.
            typeof(FormLambdaCreate).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Field<TreeView>(form, "treeView1"), e });
            return Shown(form);
        }

        [Fact]
        public void ChosenVariablesMakeTheLambdaThatSaveAddsToTheWorkbook()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=2", "B1=3", "C1==A1*2+B1");
                FormLambdaCreate form = Open(excel, "C1");
                // After only A1 becomes x, B1 still refers to a cell, hence the warning in the
                // expected text.
                string first = Choose(form, "A1", "x");
                string second = Choose(form, "B1", "y");
                Field<TextBox>(form, "textBoxName").Text = "DOUBLEPLUS";
                Handle(form, "buttonSave_Click", EventArgs.Empty);
                // Single also checks that saving added exactly one name to the workbook.
                Excel.Name name = excel.ActiveWorkbook.Names.Cast<Excel.Name>().Single();
                return string.Join("\n", first, second, name.Name + " " + name.RefersTo);
            });

            Assert.Equal(new[]
            {
                "=LAMBDA(x, x*2+B1) | Warning: Function still contains references to actual cells",
                "=LAMBDA(x, y, x*2+y) | ",
                "DOUBLEPLUS =LAMBDA(x, y, x*2+y)"
            }, seen.Split('\n'));
        }

        [Fact]
        public void BadNamesAreRefusedAndVariablesCanBeReorderedAndRemoved()
        {
            string seen = AddInDomain.Run(() =>
            {
                FormLambdaCreate form = Open(AddInDomain.LoadInto("Sheet1!A1=2", "B1=3", "C1==A1*2+B1"), "C1");
                // "1x" is refused with an "Invalid variable name" message, leaving an empty
                // parameter list and the at-least-one-variable warning.
                string refused = Choose(form, "A1", "1x");
                Choose(form, "A1", "x");
                Choose(form, "B1", "y");
                TreeView variables = Field<TreeView>(form, "treeView1");
                TreeNode x = variables.Nodes[0];
                // Dropped below the last variable, x moves to the end.
                string reordered = Handle(form, "treeView1_DragDrop", new DragEventArgs(new DataObject(x), 0, 0, 5000, DragDropEffects.Move, DragDropEffects.Move));
                variables.SelectedNode = x;
                // Removing x puts A1 back into the body, and the cell-reference warning returns.
                string removed = Handle(form, "deleteToolStripMenuItem_Click", EventArgs.Empty);
                return string.Join("\n", refused, reordered, removed);
            });

            Assert.Equal(new[]
            {
                "=LAMBDA(, A1*2+B1) | Warning: Cannot save as Lambda requires at least one variable. | message: Invalid variable name",
                "=LAMBDA(y, x, x*2+y) | ",
                "=LAMBDA(y, A1*2+y) | Warning: Function still contains references to actual cells"
            }, seen.Split('\n'));
        }

        [Fact]
        public void ANameInAnotherCaseIsTheSameVariableAndRemovingAnInnerVariableKeepsTheOuterOne()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=2", "B1=3", "C1==A1*B1", "D1==(A1*2)+B1");
                FormLambdaCreate product = Open(excel, "C1");
                Choose(product, "B1", "Rate");
                // "rate" is taken as the existing "Rate": both cells become the same parameter,
                // and the first spelling is kept.
                string cased = Choose(product, "A1", "rate");
                FormLambdaCreate form = Open(excel, "D1");
                Choose(form, "A1", "inner");
                // The one rolled block with children and a parent in =(A1*2)+B1 is the
                // parenthesised subexpression, which contains the inner variable.
                Choose(form, b => b is RolledBlock r && r.NestedBlocks.Count > 0 && r.GetParentBlock() != null, "outer");
                Field<TreeView>(form, "treeView1").SelectedNode = Field<TreeView>(form, "treeView1").Nodes[0];
                // Deleting the first node, inner, keeps outer, which still stands for the whole
                // subexpression.
                return cased + "\n" + Handle(form, "deleteToolStripMenuItem_Click", EventArgs.Empty);
            });

            Assert.Equal(new[]
            {
                "=LAMBDA(Rate, Rate*Rate) | ",
                "=LAMBDA(outer, outer+B1) | Warning: Function still contains references to actual cells"
            }, seen.Split('\n'));
        }
    }
}
