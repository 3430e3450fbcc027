/*
 * Turns the formula of one worksheet cell into a named LAMBDA function. The constructor reads the
 * active cell's formula. Clicking a block in the formula view asks for a variable name, and
 * CreateNewVariable swaps that span of ModifiedFormula for a "{name}" placeholder, recording the
 * span on a Variable. After each change, PopulateVariables rebuilds the tree list,
 * PopulateLambdaFunction builds the "=LAMBDA(...)" text, and CheckLambdaFormula parses it to set
 * the status line and the Save button. Deleting, resetting, reordering and picking a new cell all
 * rebuild from the shared OriginalFormula, ModifiedFormula and Variables; Save then adds the text
 * as a workbook name.
 */
namespace JalbeVex.FormulaSpy.Forms
{
    using Common.Forms.UserControls;
    using Common.Models.BuildingBlockText;
    using CommonForExcelAddins.Forms.Controls;
    using CommonForExcelAddins.Parsers;
    using FormulaTools.UserControls;
    using HostSupport;
    using CellReferences;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    public class FormLambdaCreate : Form
    {
        /// <summary>
        /// OriginalFormula holds the cell's FormulaLocal as read and is never edited.
        /// ModifiedFormula starts equal to it and collects the "{name}" placeholders.
        /// </summary>
        private string OriginalFormula = "";
        private string ModifiedFormula = "";
        /// <summary>
        /// First cell of the chosen address; it is passed to every SetFormula call.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range Cell;

        /// <summary>
        /// The order of this list is the order of the LAMBDA parameters. Drag-drop replaces the
        /// list with one rebuilt from the tree order.
        /// </summary>
        private List<Variable> Variables = new List<Variable>();
        /// <summary>
        /// A parameter name plus every span of the formula it replaced. Picking the same name again
        /// adds another Pos rather than another Variable.
        /// </summary>
        [DebuggerDisplay("Name: '{Name}'")]
        public class Variable
        {
            private string _Name;
            private readonly List<Pos> _Positions = new List<Pos>();

            /// <summary>
            /// A Variable always starts with one position, so Positions is never empty right after
            /// construction.
            /// </summary>
            public Variable(string name, int start, int length, string replacedText)
            {
                this.Name = name;

                this.Positions.Add(new Pos(start, length, replacedText, this));
            }

            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public List<Pos> Positions
            {
                get { return _Positions; }
            }

            /// <summary>
            /// Start and Length index into ModifiedFormula as it stood when this span was replaced,
            /// after all earlier placeholders. Start and Length are settable because deleting a
            /// variable shifts them.
            /// </summary>
            [DebuggerDisplay("Start: {Start}, Length: {Length}, ReplacedText: '{ReplacedText}', Name: '{ParentVariable.Name}'")]
            public class Pos
            {
                private int _Start;
                private int _Length;
                private string _ReplacedText;
                /// <summary>
                /// Taken from DateTime.Now in the constructor. Deletion sorts on this value to
                /// replay replacements in the order they were made.
                /// </summary>
                private readonly DateTime _CreationTime;
                private readonly Variable _ParentVariable;

                public Pos(int start, int length, string replacedText, Variable parentVariable)
                {
                    this.Start = start;
                    this.Length = length;
                    this.ReplacedText = replacedText;
                    this._CreationTime = DateTime.Now;
                    this._ParentVariable = parentVariable;
                }

                public int Start
                {
                    get { return _Start; }
                    set { _Start = value; }
                }

                public int Length
                {
                    get { return _Length; }
                    set { _Length = value; }
                }

                public string ReplacedText
                {
                    get { return _ReplacedText; }
                    set { _ReplacedText = value; }
                }

                public DateTime CreationTime
                {
                    get { return _CreationTime; }
                }

                public Variable ParentVariable
                {
                    get { return _ParentVariable; }
                }
            }
        }

        /// <summary>
        /// Builds a new list of lowercase names on each read. It is passed to the formula view and
        /// the parser so they recognise the parameters.
        /// </summary>
        private List<string> VariableNamesLower => this.Variables.Select(v => v.Name.ToLowerInvariant()).ToList();

        /// <summary>
        /// Last cursor position seen by DragOver, used to skip repeat work while the pointer is
        /// still.
        /// </summary>
        private Point mousePoint;

        private IContainer components;
        private UcRefEdit2 ucRefEdit21;
        private Label label1;
        private UcFormulaSlim ucFormulaSlim1;
        private Panel panel1;
        private Label label2;
        private Panel panel2;
        private Label label4;
        private TextBox textBoxName;
        private Label label5;
        private RichTextBox richTextBoxFormula;
        private Panel panel3;
        private Button buttonSave;
        private Button buttonCancel;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private Panel panel4;
        private Label label6;
        private Label labelStatus;
        private SplitContainer splitContainer2;
        private PictureBox pictureBox1;
        private Button buttonShowVideo;
        private Label label7;
        private Panel panel7;
        private Button buttonReset;
        private TableLayoutPanel tableLayoutPanel1;
        private ToolTip toolTip1;
        private TreeView treeView1;
        private Panel panelInsertLine;

        /// <summary>
        /// SetFormula runs before Reset, and Reset then clears the variables and redraws. Any
        /// exception is logged and swallowed, so the form can still open with empty formula state.
        /// </summary>
        public FormLambdaCreate()
        {
            this.InitializeComponent();
            this.ucRefEdit21.OnChanged += this.ucRefEdit21_OnChanged;

            try
            {
                this.labelStatus.Text = "";
                // The A1 address has its "$" signs removed, so "$B$3" becomes "B3".
                this.ucRefEdit21.Address = ServiceRegistry.GetAppServices().App.ActiveCell.Address[Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");

                this.ucFormulaSlim1.BlockSettings.HighlightErrors = false;
                this.ucFormulaSlim1.OnDrilldownStart += this.ucFormulaSlim1_OnDrilldownStart;
                this.ucFormulaSlim1.OnDrilldownEnd += this.ucFormulaSlim1_OnDrilldownEnd;
                var range = ServiceRegistry.GetAppServices().App.Range[this.ucRefEdit21.Address];
                this.Cell = range[1] as Microsoft.Office.Interop.Excel.Range;
                this.OriginalFormula = this.Cell.FormulaLocal as string;
                this.ModifiedFormula = this.OriginalFormula;

                this.ucFormulaSlim1.SetFormula(this.ModifiedFormula, this.Cell, true,
                    this.VariableNamesLower);

                this.Reset();

                // The insertion marker is moved into the tree's panel so DragOver can place it
                // over the node list.
                this.panelInsertLine.Visible = false;
                this.panelInsertLine.Parent = this.splitContainer2.Panel1;
                this.panelInsertLine.BringToFront();
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }

        }

        /// <summary>
        /// Choosing another cell discards every variable, because their positions refer to the old
        /// formula. The formula is then re-read, and the list, LAMBDA text and view are rebuilt.
        /// </summary>
        private void ucRefEdit21_OnChanged(object sender, EventArgs e)
        {
            var range = ServiceRegistry.GetAppServices().App.Range[this.ucRefEdit21.Address];
            this.Cell = range[1] as Microsoft.Office.Interop.Excel.Range;
            this.Variables.Clear();
            this.OriginalFormula = this.Cell.FormulaLocal as string;
            this.ModifiedFormula = this.OriginalFormula;
            this.PopulateVariables();
            this.PopulateLambdaFunction();
            this.ucFormulaSlim1.SetFormula(this.ModifiedFormula, this.Cell, true,
                this.VariableNamesLower);
            NativeWindowMethods.FlashWindow(this.Handle, false);
        }

        private void ucFormulaSlim1_OnDrilldownStart(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {
            return;
        }

        /// <summary>
        /// A rolled block with nested blocks uses its whole range; any other block uses its single
        /// token. The length passed on is end - start, so StartIndex 4 and EndIndex 9 replace
        /// Substring(4, 5) of ModifiedFormula.
        /// </summary>
        private void ucFormulaSlim1_OnDrilldownEnd(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {
            if (flatBlockClicked)
                return;

            int start = 0;
            int end = 0;
            if (block is RolledBlock && (block as RolledBlock).NestedBlocks.Count > 0)
            {
                var rolledBlock = block as RolledBlock;
                start = rolledBlock.StartIndex;
                end = rolledBlock.EndIndex;
            }
            else
            {
                start = block.Token.StartIndex;
                end = block.Token.EndIndex;
            }
            // Existing names are offered in sorted order; choosing one adds another position to
            // that variable.
            var choices = this.Variables.Select(v => v.Name).OrderBy(n => n);
            var result = FormPrompt.ShowDialog("Replace with variable", "Variable name:", "", out var variableName, choices, "Choose an existing variable or enter a new one:");
            if (result != DialogResult.OK)
                return;
            string failMsg;
            if (IsValidVariableName(variableName, out failMsg))
            {
                // The name is trimmed here as well, because IsValidVariableName trims only its own
                // copy.
                CreateNewVariable(variableName.Trim(), start, end - start);
            }
            else
            {
                MessageBox.Show(this, "Invalid variable name: " + failMsg, "Invalid variable name", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Rules, in order: the name is not blank; its first character is a letter; every character
        /// is a letter, digit or underscore; and the first Math.Min(5, length) characters are
        /// letters or underscores. "Rate_12" passes, since "Rate_" has no digit. "ab1" fails the
        /// last check at index 2.
        /// </summary>
        private static bool IsValidVariableName(string text, out string failReason)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                failReason = "No name specified";
                return false;
            }
            text = text.Trim();
            if (!char.IsLetter(text[0]))
            {
                failReason = "Invalid first letter. Must be a letter.";
                return false;
            }
            foreach (var c in text)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    continue;
                failReason =
                    "Name contains invalid characters. Only letter, number and underscore characters allowed.";
                return false;
            }
            for (int i = 0; i < Math.Min(5, text.Length); i++)
            {
                var c = text[i];
                if (char.IsLetter(c) || c == '_')
                    continue;
                failReason = "First 4 characters can only be letter or underscore";
                return false;
            }
            failReason = "";
            return true;
        }

        /// <summary>
        /// The lookup ignores case, and every name is created through it, so at most one variable
        /// matches and SingleOrDefault does not throw. Typing "RATE" when "rate" exists reuses
        /// "rate", and the placeholder keeps the existing spelling.
        /// </summary>
        private void CreateNewVariable(string name, int start, int length)
        {
            var variable = this.Variables.SingleOrDefault(v => v.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            // The replaced text is taken before the splice, while start still points at the
            // original characters.
            var replacedText = this.ModifiedFormula.Substring(start, length);
            if (variable == null)
            {
                variable = new Variable(name, start, length, replacedText);
                this.Variables.Add(variable);
            }
            else
            {
                variable.Positions.Add(new Variable.Pos(start, length, replacedText, variable));
            }

            this.PopulateVariables();

            // For example, "=A1*2" with start 1, length 2 and name rate becomes "={rate}*2". The
            // placeholder is Name.Length + 2 characters long, which the delete handler relies on.
            this.ModifiedFormula = this.ModifiedFormula.Substring(0, start) + "{" + variable.Name + "}" +
                                   this.ModifiedFormula.Substring(start + length);

            this.PopulateLambdaFunction();

            this.ucFormulaSlim1.SetFormula(this.ModifiedFormula, this.Cell, true,
                this.VariableNamesLower);
        }

        /// <summary>
        /// Rebuilds the list in Variables order. Each node's Tag holds its Variable, which the
        /// delete and drag-drop handlers read back.
        /// </summary>
        private void PopulateVariables()
        {
            this.treeView1.BeginUpdate();
            this.treeView1.Nodes.Clear();
            for (var i = 0; i < this.Variables.Count; i++)
            {
                var variable = this.Variables[i];

                var node = new TreeNode(variable.Name) { Tag = variable };
                this.treeView1.Nodes.Add(node);
            }
            this.treeView1.EndUpdate();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts only when a selected node carries a Variable. treeView1_MouseDown makes the
            // right-clicked node the selected one.
            if (!(this.treeView1.SelectedNode?.Tag is Variable variable)) return;
            try
            {
                Cursor = Cursors.WaitCursor;
                /*
                 * All positions are re-applied to the original formula in the order they were created.
                 * When a variable was placed "over" another variable (the user selected a portion of the formula
                 * that contains another variable), removing it shifts the start of every position created later
                 * and placed after it by the difference between the replaced text and the variable placeholder.
                 */
                ModifiedFormula = OriginalFormula;
                // Sorting by CreationTime reproduces the order in which the spans were first
                // replaced, which is what makes each stored Start valid again during the replay.
                var positions
                    = Variables.SelectMany(v => v.Positions).OrderBy(p => p.CreationTime).ToList();
                int totalDiff = 0;
                foreach (var pos in positions)
                {
                    if (pos.ParentVariable == variable)
                    {
                        // diff is the text length minus the placeholder length. Restoring "A1:B10"
                        // (6) instead of "{x}" (3) gives diff 3, so later-created positions
                        // further right move 3 characters on.
                        var diff = pos.Length - (pos.ParentVariable.Name.Length + 2);
                        foreach (var item in positions.Where(p => p.Start > pos.Start && p.CreationTime > pos.CreationTime).ToList())
                            item.Start += diff;
                        // Later-created positions that enclosed this placeholder grow by the same
                        // diff, because the text they covered is now the restored original.
                        foreach (var item in positions.Where(p => p.Start <= pos.Start && p.Start + p.Length >= pos.Start + pos.ParentVariable.Name.Length + 2 && p.CreationTime > pos.CreationTime).ToList())
                            item.Length += diff;
                        continue;
                    }
                    // Positions of other variables are re-spliced in order; the deleted variable's
                    // spans are skipped and so keep their original text.
                    var start = pos.Start;
                    ModifiedFormula = ModifiedFormula.Substring(0, start) + "{" + pos.ParentVariable.Name + "}" +
                                      ModifiedFormula.Substring(start + pos.Length);

                    var currentDiff = pos.ParentVariable.Name.Length - pos.Length + 2;
                    totalDiff += currentDiff;
                }
                // Removed only after the replay, since the loop matches positions by their
                // ParentVariable. The shifted Start and Length values remain on the surviving Pos
                // objects.
                Variables.Remove(variable);
                PopulateVariables();

                PopulateLambdaFunction();
                ucFormulaSlim1.SetFormula(ModifiedFormula, Cell, true,
                    VariableNamesLower);

            }
            catch
            {
                throw;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void buttonReset_Click(object sender, System.EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Drops all variables and restores the cell's formula, then redraws. Unlike the other
        /// SetFormula calls, this one passes false as the third argument.
        /// </summary>
        private void Reset()
        {
            ModifiedFormula = OriginalFormula;
            this.Variables.Clear();
            PopulateVariables();
            PopulateLambdaFunction();
            this.ucFormulaSlim1.SetFormula(this.ModifiedFormula, this.Cell, false, this.VariableNamesLower);
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// With variables rate and qty, list separator "," and ModifiedFormula "={rate}*{qty}", the
        /// result is "=LAMBDA(rate, qty, rate*qty)". Placeholders are swapped for bare names, and
        /// leading spaces and "=" are trimmed from the body.
        /// </summary>
        private void PopulateLambdaFunction()
        {
            var modifiedText = this.ModifiedFormula;

            StringBuilder functionBuilder = new StringBuilder(200);
            functionBuilder.Append("=LAMBDA(");
            for (int i = 0; i < Variables.Count; i++)
            {
                var variable = Variables[i];
                if (i > 0)
                    functionBuilder.Append(string.Format("{0} ", ServiceRegistry.GetAppServices().ListSeparator));
                functionBuilder.Append(variable.Name);
                modifiedText = modifiedText.Replace("{" + variable.Name + "}", variable.Name);
            }
            // The separator before the body is appended even with no variables. CheckLambdaFormula
            // disables Save in that case.
            functionBuilder.Append(string.Format("{0} ", ServiceRegistry.GetAppServices().ListSeparator));
            functionBuilder.Append(modifiedText.TrimStart(' ', '='));
            functionBuilder.Append(")");
            string lambdaFormula = functionBuilder.ToString();
            this.richTextBoxFormula.Text = lambdaFormula;
            CheckLambdaFormula(lambdaFormula);
        }

        private void CheckLambdaFormula(string lambdaFormula)
        {
            // Parameter names are removed from the set of local names, so the parser treats them
            // as variables rather than existing names.
            HashSet<string> names = ServiceRegistry.GetAppServices().NamesLocalLowerCase;
            foreach (var v in VariableNamesLower)
                if (names.Contains(v))
                    names.Remove(v);

            string formulaText = lambdaFormula;
            int readUpTo = 0;
            var contentProcessor
                = new GraphProcessor(ServiceRegistry.GetAppServices(),
                    ref formulaText, ref readUpTo, ServiceRegistry.GetAppServices().GetSheetNames(), null, names,
                    ServiceRegistry.GetAppServices().WorkbookNamesLower, false, VariableNamesLower);
            // Tokenising fills contentProcessor.Refs, which is read below to detect cell
            // references left in the body.
            contentProcessor.GetAllTokensGraph(true, true);

            if (Variables.Count == 0)
            {
                this.labelStatus.Text = "Warning: Cannot save as Lambda requires at least one variable.";
                this.buttonSave.Enabled = false;
            }
            else if (contentProcessor.Refs.Count > 0)
            {
                this.labelStatus.Text = "Warning: Function still contains references to actual cells";
                this.buttonSave.Enabled = true;
            }
            else
            {
                this.labelStatus.Text = "";
                this.buttonSave.Enabled = true;
            }
        }

        private void buttonSave_Click(object sender, System.EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// The name check trims the text, but Names.Add receives textBoxName.Text as typed. Zero
        /// variables is refused here too, even if the Save button was enabled.
        /// </summary>
        private void Save()
        {
            if (string.IsNullOrEmpty(this.textBoxName.Text.Trim()))
            {
                MessageBox.Show(this, "The function name is empty.", "Function name missing", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (this.Variables.Count == 0)
            {
                MessageBox.Show(this, "You need to create variables.", "No variables", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            object lambdaFormula
                = this.richTextBoxFormula.Text;
            // The LAMBDA text goes in the RefersToLocal position, which matches the local-language
            // formula and list separator used to build it.
            ServiceRegistry.GetAppServices().App.Names.Add(this.textBoxName.Text, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, lambdaFormula, Type.Missing, Type.Missing, Type.Missing);
            this.Close();
        }
        private void buttonShowVideo_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell.
            Process.Start("https://go.help-center.example/app-custom-functions-create");
        }

        /// <summary>
        /// Reordering needs at least two nodes. Only a left-button drag starts the move.
        /// </summary>
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (this.treeView1.Nodes.Count < 2)
                return;

            var item = (TreeNode)e.Item;
            if (e.Button == MouseButtons.Left)
                this.treeView1.DoDragDrop(item, DragDropEffects.Move);
        }

        private void treeView1_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// Inserting at the hovered node's index puts the dragged node before it; dropping on empty
        /// space appends it. Variables is then rebuilt from the tree order, so only the parameter
        /// order changes, not ModifiedFormula. Any exception is swallowed.
        /// </summary>
        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                this.panelInsertLine.Visible = false;
                var point = this.treeView1.PointToClient(new Point(e.X, e.Y));
                var hoverNode = this.treeView1.GetNodeAt(point);
                var draggedNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

                if (draggedNode == null)
                {
                    this.panelInsertLine.Visible = false;
                    return;
                }

                if (hoverNode == null)
                {
                    draggedNode.Remove();
                    this.treeView1.Nodes.Insert(this.treeView1.Nodes.Count, draggedNode);
                }
                else
                {
                    draggedNode.Remove();
                    this.treeView1.Nodes.Insert(hoverNode.Index, draggedNode);
                }

                var vars = new List<Variable>();

                foreach (TreeNode node in this.treeView1.Nodes)
                {
                    if (node.Tag is Variable variable)
                    {
                        vars.Add(variable);
                    }
                }

                this.Variables = vars;

                this.PopulateLambdaFunction();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns early while the cursor has not moved. The marker goes at the top of the hovered
        /// node, or below the last node when none is hovered, matching where DragDrop inserts.
        /// treeView1.Top is added because the marker sits in the tree's parent panel.
        /// </summary>
        private void treeView1_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (this.mousePoint.Equals(Cursor.Position))
                    return;

                mousePoint = Cursor.Position;

                TreeNode hoverNode = null;
                var point = this.treeView1.PointToClient(new Point(e.X, e.Y));

                if (e.Data.GetDataPresent(typeof(TreeNode)))
                {
                    this.panelInsertLine.Height = 2;
                    this.panelInsertLine.Left = this.treeView1.Left;
                    this.panelInsertLine.Width = this.treeView1.Width;

                    hoverNode = this.treeView1.GetNodeAt(point);

                    if (hoverNode != null)
                    {
                        this.panelInsertLine.Top =
                            this.treeView1.Top + hoverNode.Bounds.Top;
                        this.panelInsertLine.Visible = true;
                        e.Effect = DragDropEffects.Move;
                    }
                    else
                    {
                        hoverNode = this.treeView1.Nodes[this.treeView1.Nodes.Count - 1];

                        this.panelInsertLine.Top = this.treeView1.Top + hoverNode.Bounds.Bottom;
                        this.panelInsertLine.Visible = true;
                        e.Effect = DragDropEffects.Move;
                    }
                }
                else
                {
                    this.panelInsertLine.Visible = false;
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the node under the pointer for any button, so the context menu's remove command
        /// acts on the node that was clicked.
        /// </summary>
        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            var pt = new Point(e.X, e.Y);
            var node = this.treeView1.GetNodeAt(pt);
            if (node == null)
                return;

            this.treeView1.SelectedNode = node;
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Resizing and closing both store the form's settings; Load applies the stored ones.
        /// </summary>
        private void FormLambdaCreate_SizeChanged(object sender, EventArgs e)
        {
            ServiceRegistry.GetDataAccess().UpsertFormSettings(this, null);
        }

        private void FormLambdaCreate_Load(object sender, EventArgs e)
        {
            ServiceRegistry.GetDataAccess().ApplyFormSettings(this, out string setFormSizeToSaved);
        }

        private void FormLambdaCreate_FormClosing(object sender, FormClosingEventArgs e)
        {
            ServiceRegistry.GetDataAccess().UpsertFormSettings(this, null);
        }

        /// <summary>
        /// Disposes the designer container, which holds the context menu and tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the button, tree-drag, context-menu and form events. The
        /// formula view's drilldown events and the address control's change event are wired in the
        /// constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(FormLambdaCreate));
            this.label1 = new Label();
            this.ucRefEdit21 = new UcRefEdit2();
            this.ucFormulaSlim1 = new UcFormulaSlim();
            this.panel1 = new Panel();
            this.panelInsertLine = new Panel();
            this.buttonShowVideo = new Button();
            this.pictureBox1 = new PictureBox();
            this.label2 = new Label();
            this.panel2 = new Panel();
            this.richTextBoxFormula = new RichTextBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.textBoxName = new TextBox();
            this.panel3 = new Panel();
            this.labelStatus = new Label();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.panel4 = new Panel();
            this.panel7 = new Panel();
            this.buttonReset = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.label7 = new Label();
            this.treeView1 = new TreeView();
            this.label6 = new Label();
            this.splitContainer2 = new SplitContainer();
            this.toolTip1 = new ToolTip(this.components);
            this.panel1.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this.splitContainer2).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label1.ForeColor = Color.Black;
            this.label1.Location = new Point(3, 46);
            this.label1.Name = "label1";
            this.label1.Size = new Size(391, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "2.   Select the cell with the formula to convert into custom function:";
            // 
            // ucRefEdit21
            // 
            this.ucRefEdit21.Address = "";
            this.ucRefEdit21.Anchor = AnchorStyles.Left;
            this.ucRefEdit21.Location = new Point(400, 40);
            this.ucRefEdit21.Name = "ucRefEdit21";
            this.ucRefEdit21.SetMultiSelect(false);
            this.ucRefEdit21.Size = new Size(209, 25);
            this.ucRefEdit21.TabIndex = 1;
            // 
            // ucFormulaSlim1
            // 
            this.ucFormulaSlim1.AutoScroll = true;
            this.ucFormulaSlim1.BackColor = Color.White;
            this.ucFormulaSlim1.BorderStyle = BorderStyle.FixedSingle;
            this.ucFormulaSlim1.DisposableId = new Guid("00000000-0000-0000-0000-000000000000");
            this.ucFormulaSlim1.Dock = DockStyle.Fill;
            this.ucFormulaSlim1.Location = new Point(3, 0);
            this.ucFormulaSlim1.Name = "ucFormulaSlim1";
            this.ucFormulaSlim1.Size = new Size(762, 145);
            this.ucFormulaSlim1.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.panelInsertLine);
            this.panel1.Controls.Add(this.buttonShowVideo);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(788, 72);
            this.panel1.TabIndex = 4;
            // 
            // panelInsertLine
            // 
            this.panelInsertLine.BackColor = Color.Black;
            this.panelInsertLine.Location = new Point(127, 48);
            this.panelInsertLine.Name = "panelInsertLine";
            this.panelInsertLine.Size = new Size(54, 10);
            this.panelInsertLine.TabIndex = 10;
            this.panelInsertLine.Visible = false;
            // 
            // buttonShowVideo
            // 
            this.buttonShowVideo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonShowVideo.Image = (Image)resources.GetObject("buttonShowVideo.Image");
            this.buttonShowVideo.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonShowVideo.Location = new Point(670, 12);
            this.buttonShowVideo.Name = "buttonShowVideo";
            this.buttonShowVideo.Size = new Size(106, 32);
            this.buttonShowVideo.TabIndex = 9;
            this.buttonShowVideo.Text = "                 Help";
            this.buttonShowVideo.TextAlign = ContentAlignment.MiddleLeft;
            this.buttonShowVideo.UseVisualStyleBackColor = true;
            this.buttonShowVideo.Click += new EventHandler(this.buttonShowVideo_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(12, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(48, 48);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(87, 11);
            this.label2.Name = "label2";
            this.label2.Size = new Size(442, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "Create a custom (Lambda) function from an existing formula";
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.Navy;
            this.panel2.Controls.Add(this.richTextBoxFormula);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new Padding(3, 0, 3, 3);
            this.panel2.Size = new Size(616, 100);
            this.panel2.TabIndex = 6;
            // 
            // richTextBoxFormula
            // 
            this.richTextBoxFormula.Dock = DockStyle.Fill;
            this.richTextBoxFormula.Location = new Point(3, 23);
            this.richTextBoxFormula.Name = "richTextBoxFormula";
            this.richTextBoxFormula.Size = new Size(610, 74);
            this.richTextBoxFormula.TabIndex = 5;
            this.richTextBoxFormula.Text = "";
            // 
            // label4
            // 
            this.label4.BackColor = Color.Navy;
            this.label4.Dock = DockStyle.Top;
            this.label4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label4.ForeColor = Color.White;
            this.label4.Location = new Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(610, 23);
            this.label4.TabIndex = 0;
            this.label4.Text = "New Function";
            this.label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.BackColor = Color.Transparent;
            this.label5.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label5.ForeColor = Color.Black;
            this.label5.Location = new Point(3, 11);
            this.label5.Name = "label5";
            this.label5.Size = new Size(117, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "1.   Function name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Anchor = AnchorStyles.Left;
            this.textBoxName.Location = new Point(400, 7);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(209, 20);
            this.textBoxName.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.BackColor = SystemColors.ControlDark;
            this.panel3.Controls.Add(this.labelStatus);
            this.panel3.Controls.Add(this.buttonSave);
            this.panel3.Controls.Add(this.buttonCancel);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new Point(0, 424);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(788, 48);
            this.panel3.TabIndex = 7;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelStatus.ForeColor = Color.Red;
            this.labelStatus.Location = new Point(19, 10);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(595, 26);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "label7";
            this.labelStatus.TextAlign = ContentAlignment.MiddleRight;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSave.Location = new Point(620, 13);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(75, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(701, 13);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.deleteToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(162, 26);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new Size(161, 22);
            this.deleteToolStripMenuItem.Text = "Remove variable";
            this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // panel4
            // 
            this.panel4.BackColor = SystemColors.Control;
            this.panel4.Controls.Add(this.panel7);
            this.panel4.Controls.Add(this.tableLayoutPanel1);
            this.panel4.Dock = DockStyle.Fill;
            this.panel4.Location = new Point(0, 72);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new Padding(10);
            this.panel4.Size = new Size(788, 252);
            this.panel4.TabIndex = 8;
            // 
            // panel7
            // 
            this.panel7.BackColor = Color.Transparent;
            this.panel7.Controls.Add(this.buttonReset);
            this.panel7.Controls.Add(this.ucFormulaSlim1);
            this.panel7.Dock = DockStyle.Fill;
            this.panel7.Location = new Point(10, 94);
            this.panel7.Name = "panel7";
            this.panel7.Padding = new Padding(3, 0, 3, 3);
            this.panel7.Size = new Size(768, 148);
            this.panel7.TabIndex = 10;
            // 
            // buttonReset
            // 
            this.buttonReset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonReset.Image = (Image)resources.GetObject("buttonReset.Image");
            this.buttonReset.Location = new Point(734, 3);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new Size(28, 26);
            this.buttonReset.TabIndex = 8;
            this.toolTip1.SetToolTip(this.buttonReset, "Undo changes");
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new EventHandler(this.buttonReset_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ucRefEdit21, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxName, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label7, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(10, 10);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(768, 84);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(this.label7, 2);
            this.label7.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label7.ForeColor = Color.Black;
            this.label7.Location = new Point(3, 70);
            this.label7.Name = "label7";
            this.label7.Size = new Size(362, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "3.   Click green lines to convert parts of formula into variables:";
            // 
            // treeView1
            // 
            this.treeView1.AllowDrop = true;
            this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.HotTracking = true;
            this.treeView1.Location = new Point(3, 24);
            this.treeView1.Name = "treeView1";
            this.treeView1.ShowPlusMinus = false;
            this.treeView1.ShowRootLines = false;
            this.treeView1.Size = new Size(162, 73);
            this.treeView1.TabIndex = 9;
            this.treeView1.ItemDrag += new ItemDragEventHandler(this.treeView1_ItemDrag);
            this.treeView1.DragDrop += new DragEventHandler(this.treeView1_DragDrop);
            this.treeView1.DragEnter += new DragEventHandler(this.treeView1_DragEnter);
            this.treeView1.DragOver += new DragEventHandler(this.treeView1_DragOver);
            this.treeView1.MouseDown += new MouseEventHandler(this.treeView1_MouseDown);
            // 
            // label6
            // 
            this.label6.BackColor = Color.SteelBlue;
            this.label6.Dock = DockStyle.Top;
            this.label6.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label6.ForeColor = Color.White;
            this.label6.Location = new Point(3, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(162, 24);
            this.label6.TabIndex = 7;
            this.label6.Text = "New Variables";
            this.label6.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Bottom;
            this.splitContainer2.FixedPanel = FixedPanel.Panel1;
            this.splitContainer2.Location = new Point(0, 324);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.BackColor = Color.SteelBlue;
            this.splitContainer2.Panel1.Controls.Add(this.treeView1);
            this.splitContainer2.Panel1.Controls.Add(this.label6);
            this.splitContainer2.Panel1.Padding = new Padding(3, 0, 3, 3);
            this.splitContainer2.Panel2.Controls.Add(this.panel2);
            this.splitContainer2.Size = new Size(788, 100);
            this.splitContainer2.SplitterDistance = 168;
            this.splitContainer2.TabIndex = 9;
            // 
            // FormLambdaCreate
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(788, 472);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.splitContainer2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.MinimumSize = new Size(797, 511);
            this.Name = "FormLambdaCreate";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Create new function (Lambda)";
            this.FormClosing += new FormClosingEventHandler(this.FormLambdaCreate_FormClosing);
            this.Load += new EventHandler(this.FormLambdaCreate_Load);
            this.SizeChanged += new EventHandler(this.FormLambdaCreate_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer2).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
