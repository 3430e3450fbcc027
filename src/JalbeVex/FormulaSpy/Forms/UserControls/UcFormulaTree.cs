/*
 * Shows one Excel cell's formula as an expandable tree of parsed parts, with the formula text
 * above and a description pane beside it. Refresh resolves an address to a range, and Populate
 * parses the formula with GraphProcessor and FormulaTreeProcessor into FormulaLine rows bound to
 * the active TreeListView. Selecting a row bolds and colours that row's span in the formula box
 * and shows its description. Clicking or double-clicking a row with a location selects that range
 * in Excel. Tree views are stacked in panelTree, one per drilldown level, and the expand/collapse
 * mode is static, so it is shared by every instance.
 */
using JalbeVex.Common.Parsers;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;
using BrightIdeasSoftware;
using JalbeVex.Common;
using App.Extensions;
using CellReferences;
using Colors;
using HostSupport;
using TextBoxBehaviors;

namespace JalbeVex.FormulaSpy.Forms.UserControls
{
    public class UcFormulaTree : UserControl, IDisposableEx
    {
        #region Properties

        /// <summary>
        /// The setter ignores Guid.Empty, so once an id has been assigned it cannot be cleared;
        /// before any assignment the getter returns Guid.Empty.
        /// </summary>
        public Guid DisposableId
        {
            set
            {
                if (value == Guid.Empty)
                    return;

                _DisposableId = value;
            }
            get
            {
                return _DisposableId;
            }
        }

        private Guid _DisposableId = Guid.Empty;


        /// <summary>
        /// Called from the constructor before the design-mode check, so design-time instances are
        /// registered as well; Dispose undoes it through LiveCheckerQueuePop.
        /// </summary>
        public void LiveCheckerQueuePush()
        {
            LiveCheckerQueue.Push(this);
        }


        public void LiveCheckerQueuePop()
        {
            LiveCheckerQueue.Pop(this);
        }

        /// <summary>
        /// Reports Control.IsDisposed, while IsDisposedEx is set by Dispose at its start, before
        /// the base disposal runs.
        /// </summary>
        bool IDisposableEx.IsDisposed
        {
            get
            {
                return this.IsDisposed;
            }
        }

        /// <summary>
        /// Set at the start of Dispose, so a second call to Dispose returns at the guard without
        /// popping the queue again.
        /// </summary>
        public bool IsDisposedEx
        {
            private set;
            get;
        }
        #endregion

        private enum ExpandLevels
        {
            Collapsed = 0,
            Expanded = 1
        }

        private List<Color> RangeColors;
        private Excel.Range Cell;
        /// <summary>
        /// Static, so Collapse or Expand on one control changes the mode every instance applies in
        /// its next SetExpandLevel; the default value is Collapsed (0).
        /// </summary>
        private static ExpandLevels ExpandLevel;

        public ExcelInfoServiceEvents.EmptyEvent OnNavigateStart;
        /// <summary>
        /// OnDrilldownStart and OnDrilldownEnd are raised by OnHyperlinkClicked; the end event is
        /// raised from a finally block, so it fires even when the start event was not raised.
        /// </summary>
        public ExcelInfoServiceEvents.EmptyEvent OnNavigateEnd;
        public ExcelInfoServiceEvents.EmptyEvent OnDrilldownStart;
        public ExcelInfoServiceEvents.EmptyEvent OnDrilldownEnd;

        /// <summary>
        /// Defaults to false, and the constructor collapses the description pane from it.
        /// </summary>
        private bool ShowDescriptions;

        private IContainer components;
        private SplitContainer splitContainerMain;
        private Panel panelMain;
        private SplitContainer splitContainerTop;
        private Panel panelTree;
        private ToolTip toolTip1;
        private BarRenderer barRendererPercent;
        private Panel panelParamDescription;
        private RichTextBox richTextBoxParamDesc;
        private Label label3;
        private Panel panelFormula;
        private RichTextBox richTextBoxFormula;
        private Panel panel1;

        private bool InDesignMode
        {
            get
            {
                // Either the designer usage mode or a host executable path containing devenv.exe,
                // compared ignoring case, is enough to count as design mode.
                return (LicenseManager.UsageMode == LicenseUsageMode.Designtime) ||
                    Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1;
            }
        }

        /// <summary>
        /// One tree view per drilldown level; the last entry is the active one, and each is a child
        /// of panelTree.
        /// </summary>
        private List<TreeListView> TreeListViews = new List<TreeListView>();

        public UcFormulaTree()
        {
            // The design-mode return comes before any ServiceRegistry access, so in the designer
            // no tree view is created and RangeColors stays null.
            InitializeComponent();

            LiveCheckerQueuePush();

            if (InDesignMode)
                return;

            splitContainerTop.Panel2Collapsed = !ShowDescriptions;
            RangeColors = ExcelPalettes.GetColors(ServiceRegistry.GetAppServices().ExcelVersion);
            AddTreeListView();
        }

        public void Dispose()
        {
            // Order: guard, mark as disposed, leave the live-checker queue, free managed state,
            // free native state, then suppress finalization.
            if (this.IsDisposed || IsDisposedEx)
                return;

            IsDisposedEx = true;

            LiveCheckerQueuePop();

            // Free managed resources.
            DisposeManagedResources();

            // Free native resources.
            DisposeNativeResources();

            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The disposing path goes through the public Dispose so its guard and queue pop are
            // shared; the finalizer path only frees native resources.
            if (disposing)
                Dispose();
            else
            {
                DisposeNativeResources();

                GC.SuppressFinalize(this);
            }
        }

        public void DisposeNativeResources()
        {
            // Skipped once the control reports disposed; otherwise runs the UserControl disposal
            // with disposing set to false.
            if (this.IsDisposed)
                return;

            base.Dispose(false);
        }

        public void DisposeManagedResources()
        {
            // Drops the Excel range reference, empties the palette and disposes every tree view
            // before releasing the list.
            Cell = null;

            RangeColors.Clear();
            RangeColors = null;

            foreach (var treeListView in TreeListViews)
                treeListView.Dispose();

            TreeListViews.Clear();
            TreeListViews = null;
        }

        private TreeListView ActiveTreeListView
        {
            get
            {
                // Creates a tree view on demand when none exists, so the getter always returns an
                // instance, the most recently added one.
                if (TreeListViews.Count == 0)
                    AddTreeListView();

                return TreeListViews[TreeListViews.Count - 1];
            }
        }

        private TreeListView AddTreeListView()
        {
            var treeListView = new TreeListView();
            treeListView.HighlightBackgroundColor = Color.LightGray;
            treeListView.Cursor = Cursors.Default;
            treeListView.CellEditUseWholeCell = false;
            treeListView.Dock = System.Windows.Forms.DockStyle.Fill;
            treeListView.Font = new Font(this.Font.FontFamily, 8F);
            treeListView.FullRowSelect = true;
            treeListView.HideSelection = false;
            treeListView.Margin = new System.Windows.Forms.Padding(2);
            treeListView.ShowItemToolTips = true;
            treeListView.UseCustomSelectionColors = true;
            treeListView.UseHotItem = true;
            treeListView.UseHyperlinks = true;
            treeListView.View = System.Windows.Forms.View.Details;
            treeListView.UseCellFormatEvents = true;

            // Aspect names bind to FormulaLine properties; Location is the fourth column, index 3,
            // which treeListView1_FormatCell relies on.
            AddNewColumn(treeListView, "Element", "Element", 160);
            AddNewColumn(treeListView, "Info", "Info", 90);
            AddNewColumn(treeListView, "Value", "Value", 90);
            AddNewColumn(treeListView, "LocationDisplay", "Location", 90);

            treeListView.FormatRow += treeListView1_FormatRow;
            treeListView.FormatCell += treeListView1_FormatCell;
            treeListView.SelectedIndexChanged += treeListView1_SelectedIndexChanged;
            treeListView.DoubleClick += treeListView1_DoubleClick;
            treeListView.CellClick += treeListView1_CellClick;

            TreeListViews.Add(treeListView);
            panelTree.Controls.Add(treeListView);
            // Bringing the new tree to the front makes it cover earlier trees in the same panel
            // and, with Fill docking, take the space left below panel1.
            treeListView.BringToFront();

            return treeListView;
        }

        private OLVColumn AddNewColumn(TreeListView tree, string aspect, string text, int width)
        {
            var column = new BrightIdeasSoftware.OLVColumn();
            column.AspectName = aspect;
            column.Text = text;
            column.Width = width;

            // The column goes into both AllColumns and Columns so it is part of the list's full
            // column set and is also shown.
            tree.AllColumns.Add(column);
            tree.Columns.Add(column);

            return column;
        }

        internal void Refresh(string cellAddress)
        {
            // cellAddress must be resolvable by Application.Range; the stored range is what
            // Populate and OnHyperlinkClicked work from.
            Cell = ExcelDnaHelper.Instance.App.Range[cellAddress];
            Populate();
        }

        private void Populate()
        {
            // The active tree is cleared first, so the early-return paths below leave it empty
            // instead of showing the previous cell's tree.
            ActiveTreeListView.ClearObjects();

            Excel.Range cell = this.Cell;

            // Dollar signs are removed from the address so absolute-reference markers do not
            // appear in the title.
            this.Text = string.Format("{0}       (Formula Tree)", cell.GetAddress(true, false).Replace("$", ""));

            string formula = "";
            string text = "";
            bool isSingleCellTable = cell.IsSingleCellTableFormula();

            // For one table formula spread over several cells, the first cell's text is read. Text
            // that starts with "=" is treated as a formula, and anything else is only shown as plain text.
            if (isSingleCellTable)
            {
                // For a multi-cell range FormulaLocal is a 2-D array with 1-based indexes, so [1,
                // 1] is the first cell.
                var formulaLocal = ((dynamic)this.Cell.FormulaLocal)[1, 1] as string;
                if (formulaLocal != null && formulaLocal.StartsWith("="))
                    formula = formulaLocal;
                else
                    text = formulaLocal;
            }

            // A single cell with no formula gets no tree: its text is shown in the formula box and
            // the tree panel is disabled.
            if (string.IsNullOrEmpty(formula) && cell.Cells.Count == 1 && (bool)cell.HasFormula == false)
            {
                string message;

                if (isSingleCellTable)
                    message = text;
                else
                {
                    var value = cell.Text;
                    // A null cell Text becomes an empty string so the box is cleared.
                    message = (value == null ? null : value.ToString()) ?? "";
                }

                panelTree.Enabled = false;
                richTextBoxFormula.Text = message;
                return;
            }

            splitContainerMain.Panel1Collapsed = false;
            ActiveTreeListView.Visible = true;
            richTextBoxParamDesc.Visible = true;

            string formulaText = isSingleCellTable ? formula : cell.FormulaLocal as string;
            int readUpTo = 0;

            // GraphProcessor is given the workbook-level services, so the cell's workbook is
            // activated first when the application reports no active workbook.
            if (ServiceRegistry.GetAppServices().ActiveWorkbook == null)
                cell.Worksheet.GetParentWorkbook().Activate();

            // Passes formulaText and readUpTo by ref, and formulaText is passed on to
            // FormulaTreeProcessor.Load and shown in the formula box afterwards.
            var rootToken = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formulaText, ref readUpTo, ExcelDnaHelper.Instance.GetSheetNames(), cell, ServiceRegistry.GetAppServices().NamesLocalLowerCase, ServiceRegistry.GetAppServices().WorkbookNamesLower, false, null)
                .GetAllTokensGraph(false, true);

            // The returned lines are the root rows; each carries StartPos and Length into
            // formulaText and its own ChildLines.
            var lines = new FormulaTreeProcessor().Load(rootToken, formulaText, cell);

            ActiveTreeListView.CanExpandGetter = delegate (object x)
            {
                // A row shows an expand glyph only when it has at least one child line.
                return ((FormulaTreeProcessor.FormulaLine)x).ChildLines.Count > 0;
            };

            ActiveTreeListView.ChildrenGetter = delegate (object x)
            {
                IEnumerable children;

                try
                {
                    children = ((FormulaTreeProcessor.FormulaLine)x).ChildLines;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // The collapse and message are posted with BeginInvoke so they run after the
                    // tree finishes asking for children; an empty list is returned meanwhile.
                    BeginInvoke((MethodInvoker)delegate
                    {
                        ActiveTreeListView.Collapse(x);
                        MessageBox.Show(this, ex.Message, "ObjectListViewDemo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    });
                    children = new ArrayList();
                }

                return children;
            };

            ActiveTreeListView.Roots = lines;
            // Applies the shared expand mode to the freshly bound roots.
            SetExpandLevel();

            // For a multi-cell selection that is not one table formula, the tree is still built
            // but disabled, and the formula box shows a notice instead of the formula.
            if (!isSingleCellTable && cell.Cells.Count > 1)
            {
                panelTree.Enabled = false;
                richTextBoxFormula.Text = "Multiple cells selected";
            }
            else
            {
                panelTree.Enabled = true;
                richTextBoxFormula.Text = formulaText;
            }
        }

        /// <summary>
        /// Flattens the active tree's roots in pre-order; a root A with children B (which has child
        /// C) and D gives A, B, C, D.
        /// </summary>
        private List<FormulaTreeProcessor.FormulaLine> GetAllObjects(TreeListView tree)
        {
            List<FormulaTreeProcessor.FormulaLine> result = new List<FormulaTreeProcessor.FormulaLine>();

            foreach (var root in ActiveTreeListView.RootObjects)
            {
                var rootLine = root as FormulaTreeProcessor.FormulaLine;
                result.Add(rootLine);
                result.AddRange(GetAllChildren(rootLine));
            }

            return result;
        }

        private List<FormulaTreeProcessor.FormulaLine> GetAllChildren(FormulaTreeProcessor.FormulaLine line)
        {
            List<FormulaTreeProcessor.FormulaLine> result = new List<FormulaTreeProcessor.FormulaLine>();

            // Each child is added before its own descendants, which keeps the pre-order of
            // GetAllObjects.
            foreach (var child in line.ChildLines)
            {
                result.Add(child);
                result.AddRange(GetAllChildren(child));
            }

            return result;
        }

        public void EnsureHistoryCellsAreDisplayed(List<Excel.Range> history, Excel.Range focusedCell)
        {
            return;
        }

        private void SetExpandLevel()
        {
            // An empty tree is left as it is.
            if (ActiveTreeListView.RootObjectCount == 0)
                return;

            // BeginUpdate and EndUpdate bracket the expand or collapse and the scroll so the list
            // redraws once.
            ActiveTreeListView.BeginUpdate();

            switch (ExpandLevel)
            {
                case ExpandLevels.Collapsed:
                    ActiveTreeListView.CollapseAll();
                    break;
                case ExpandLevels.Expanded:
                    ActiveTreeListView.ExpandAll();
                    break;
            }

            ActiveTreeListView.EnsureModelVisible(ActiveTreeListView.GetObjects().Cast<FormulaTreeProcessor.FormulaLine>().ToList());

            ActiveTreeListView.EndUpdate();
        }

        private void treeListView1_DoubleClick(object sender, EventArgs e)
        {
            // Double-click only acts on a selected row whose line has a non-blank Location.
            if (ActiveTreeListView.SelectedItem == null)
                return;

            var line = ActiveTreeListView.SelectedItem.RowObject as FormulaTreeProcessor.FormulaLine;

            if (line != null && !string.IsNullOrWhiteSpace(line.Location))
            {
                // The location is resolved through Application.Range, then its sheet is activated
                // and the range is selected and scrolled to with Goto.
                var rng = ExcelDnaHelper.Instance.App.Range[line.Location];
                rng.Worksheet.Activate();
                rng.Select();
                ExcelDnaHelper.Instance.App.Goto(rng);
            }
        }

        private void treeListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes are ignored when nothing is selected, such as while the tree is
            // being cleared.
            if (ActiveTreeListView.SelectedItem == null)
                return;

            var line = (FormulaTreeProcessor.FormulaLine)ActiveTreeListView.SelectedItem.RowObject;
            var defaultFont = new Font(richTextBoxFormula.Font, FontStyle.Regular);

            // Redraw is suspended while the whole box is reset to regular black and then the row's
            // span is reformatted, so the intermediate state is not painted.
            richTextBoxFormula.SuspendRedraw();

            richTextBoxFormula.SelectAll();
            richTextBoxFormula.SelectionFont = defaultFont;
            richTextBoxFormula.SelectionColor = Color.Black;

            // StartPos and Length index into the formula text shown in richTextBoxFormula. This
            // relies on that box holding the same string formulaText that was parsed in Populate.
            richTextBoxFormula.Select(line.StartPos, line.Length);
            richTextBoxFormula.SelectionFont = new Font(defaultFont, FontStyle.Bold);
            // Colour priority matches the row formatting: a root error is red, any other error is
            // orange, and everything else is blue.
            if (line.IsRootError)
                richTextBoxFormula.SelectionColor = Color.Red;
            else if (line.IsError)
                richTextBoxFormula.SelectionColor = Color.Orange;
            else
                richTextBoxFormula.SelectionColor = Color.Blue;

            string description = string.Empty;

            if (!string.IsNullOrEmpty(line.Description))
            {
                // For example "Returns <b>x</b>" becomes "Returns  \b x \b0 ", so x is bold in the
                // pane.
                description = line.Description.Replace("<b>", @" \b ").Replace("</b>", @" \b0 ");
            }

            // Builds the description as RTF, with the description text placed after the header's
            // closing space and not escaped. The Replace above turns <b> and </b> into the RTF
            // bold-on and bold-off control words.
            string rtf = @"{\rtf1\ansi " + description;
            rtf += @"\par}";

            richTextBoxParamDesc.Rtf = rtf;

            richTextBoxFormula.ResumeRedraw();
        }

        private void treeListView1_CellClick(object sender, CellClickEventArgs e)
        {
            // Left clicks outside the cell body, text or empty space, such as on the expand glyph,
            // return unhandled so the tree keeps its default behaviour for them.
            if (e.Button == MouseButtons.Left &&
                e.HitTest.HitTestLocation != HitTestLocation.InCell &&
                e.HitTest.HitTestLocation != HitTestLocation.Text &&
                e.HitTest.HitTestLocation != HitTestLocation.Nothing)
                return;

            // Only left and right buttons go on to navigation.
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left && (e.Button & MouseButtons.Right) != MouseButtons.Right)
                return;

            // Marked handled before the null-item check, so clicks on empty space are also kept
            // from the tree's default handling.
            e.Handled = true;

            if (e.Item == null)
                return;

            var line = e.Item.RowObject as FormulaTreeProcessor.FormulaLine;

            OnHyperlinkClicked(line);
        }

        private void OnHyperlinkClicked(FormulaTreeProcessor.FormulaLine formulaLine)
        {
            try
            {
                // Locations containing "!" name a sheet and are resolved across the application;
                // others are resolved on the sheet of the cell being shown.
                var location = formulaLine.Location;

                if (string.IsNullOrWhiteSpace(location))
                    return;

                Excel.Range range = null;

                if (location.Contains("!"))
                    range = Cell.Application.GetRangeByReference(location);
                else
                    range = Cell.Worksheet.GetSheetRange(location);

                if (range == null)
                    return;

                // Ranges on hidden sheets cannot be selected, so the user is told and no drilldown
                // events except the end event are raised.
                if (range.Worksheet.Visible != Excel.XlSheetVisibility.xlSheetVisible)
                {
                    MessageBox.Show(this, "The cell cannot be selected as it's on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                if (OnDrilldownStart != null)
                    OnDrilldownStart();

                if (range.Worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                {
                    range.Show();
                    range.Worksheet.Select();
                    range.Select();
                }

                // The parent form is made topmost while Excel is forced to the foreground, so the
                // form stays above Excel; its earlier TopMost value is then restored.
                var topMost = this.ParentForm.TopMost;

                if (!topMost)
                    this.ParentForm.TopMost = true;

                IntPtr hWnd = new IntPtr(ServiceRegistry.GetAppServices().App.Hwnd);

                // A minimised Excel window is restored before it is brought to the foreground.
                if (NativeWindowMethods.IsIconic(hWnd))
                {
                    NativeWindowMethods.ShowWindow(hWnd, NativeWindowMethods.WindowShowStyle.Restore);
                }

                NativeWindowMethods.ForceForegroundWindow(hWnd, false);

                if (this.ParentForm.TopMost != topMost)
                    this.ParentForm.TopMost = topMost;
            }
            finally
            {
                if (OnDrilldownEnd != null)
                    OnDrilldownEnd();
            }
        }

        private void treeListView1_FormatRow(object sender, FormatRowEventArgs e)
        {
            // Bold lines get a bold row font; root errors are red on salmon, other errors orange
            // on yellow, and other rows keep the defaults.
            var line = (FormulaTreeProcessor.FormulaLine)e.Item.RowObject;

            if (line.LineFontIsBold)
                e.Item.Font = new Font(e.Item.Font, FontStyle.Bold);

            if (line.IsRootError)
            {
                e.Item.ForeColor = Color.Red;
                e.Item.BackColor = Color.LightSalmon;
            }
            else
                if (line.IsError)
                {
                    e.Item.ForeColor = Color.Orange;
                    e.Item.BackColor = Color.Yellow;
                }
        }

        private void treeListView1_FormatCell(object sender, FormatCellEventArgs e)
        {
            // Only the Location column, index 3, is formatted here.
            if (e.ColumnIndex != 3)
                return;

            var line = (FormulaTreeProcessor.FormulaLine)e.Item.RowObject;

            // A negative index means the range has no colour slot on the current sheet, so the
            // link is black; it is underlined in both cases.
            if (line.IndexOfRangeOnCurrentSheet < 0)
            {
                e.SubItem.ForeColor = Color.Black;

                if (!e.SubItem.Font.Underline)
                    e.SubItem.Font = new Font(e.SubItem.Font, FontStyle.Underline);
            }
            else
            {
                // Colours cycle through the palette; with 10 colours, index 12 gives colour 2.
                e.SubItem.ForeColor = RangeColors[line.IndexOfRangeOnCurrentSheet % RangeColors.Count];

                if (!e.SubItem.Font.Underline)
                    e.SubItem.Font = new Font(e.SubItem.Font, FontStyle.Underline);
            }
        }

        public void Collapse()
        {
            // Collapse and Expand change the shared static mode and apply it to this control's
            // active tree at once.
            ExpandLevel = ExpandLevels.Collapsed;
            SetExpandLevel();
        }

        public void Expand()
        {
            ExpandLevel = ExpandLevels.Expanded;
            SetExpandLevel();
        }

        internal void SetDrilldownLevel(int level)
        {
            // level is a 1-based count of trees; at most one tree is added per call. With 2 trees
            // and level 3, one is added and index 2 is shown; with 3 trees and level 1, indexes 2
            // and 1 are removed and index 0 is shown.
            if (level > TreeListViews.Count)
                AddTreeListView();
            else if (level < TreeListViews.Count)
                RemoveTreeListViews(level);

            for (int i = 0; i < TreeListViews.Count; i++)
            {
                var tree = TreeListViews[i];

                // Only the tree at index level - 1 stays visible and on top; all others are
                // hidden.
                if (i == level - 1)
                {
                    tree.Visible = true;
                    tree.BringToFront();
                }
                else
                {
                    tree.Visible = false;
                }
            }
        }

        /// <summary>
        /// Walks from the end so RemoveAt never shifts an index still to be visited. The removed
        /// trees are taken off the panel and disposed.
        /// </summary>
        private void RemoveTreeListViews(int newCount)
        {
            for (int i = TreeListViews.Count - 1; i >= newCount; i--)
            {
                var treeListView = TreeListViews[i];
                // Each tree is taken off the panel before it is disposed, and its list entry is
                // removed last.
                panelTree.Controls.Remove(treeListView);
                treeListView.Dispose();
                TreeListViews.RemoveAt(i);
            }
        }

        /// <summary>
        /// The designer layout puts a fixed 40-pixel formula pane above a split area, with the tree
        /// panel on the left and a fixed description pane on the right; tree views are added to
        /// panelTree later, under its empty 10-pixel strip at the top.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelFormula = new System.Windows.Forms.Panel();
            this.richTextBoxFormula = new System.Windows.Forms.RichTextBox();
            this.splitContainerTop = new System.Windows.Forms.SplitContainer();
            this.panelTree = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelParamDescription = new System.Windows.Forms.Panel();
            this.richTextBoxParamDesc = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.barRendererPercent = new BrightIdeasSoftware.BarRenderer();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelFormula.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).BeginInit();
            this.splitContainerTop.Panel1.SuspendLayout();
            this.splitContainerTop.Panel2.SuspendLayout();
            this.splitContainerTop.SuspendLayout();
            this.panelTree.SuspendLayout();
            this.panelParamDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.BackColor = System.Drawing.Color.Gray;
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerMain.Panel1.Controls.Add(this.panelMain);
            this.splitContainerMain.Panel2.Controls.Add(this.splitContainerTop);
            this.splitContainerMain.Size = new System.Drawing.Size(631, 341);
            this.splitContainerMain.SplitterDistance = 40;
            this.splitContainerMain.TabIndex = 14;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.panelFormula);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(631, 40);
            this.panelMain.TabIndex = 9;
            // 
            // panelFormula
            // 
            this.panelFormula.BackColor = System.Drawing.SystemColors.Control;
            this.panelFormula.Controls.Add(this.richTextBoxFormula);
            this.panelFormula.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFormula.Location = new System.Drawing.Point(0, 0);
            this.panelFormula.Name = "panelFormula";
            this.panelFormula.Padding = new System.Windows.Forms.Padding(5);
            this.panelFormula.Size = new System.Drawing.Size(631, 40);
            this.panelFormula.TabIndex = 11;
            // 
            // richTextBoxFormula
            // 
            this.richTextBoxFormula.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxFormula.Location = new System.Drawing.Point(5, 5);
            this.richTextBoxFormula.Name = "richTextBoxFormula";
            this.richTextBoxFormula.Size = new System.Drawing.Size(621, 30);
            this.richTextBoxFormula.TabIndex = 4;
            this.richTextBoxFormula.Text = "";
            // 
            // splitContainerTop
            // 
            this.splitContainerTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTop.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerTop.Location = new System.Drawing.Point(0, 0);
            this.splitContainerTop.Name = "splitContainerTop";
            this.splitContainerTop.Panel1.Controls.Add(this.panelTree);
            this.splitContainerTop.Panel2.Controls.Add(this.panelParamDescription);
            this.splitContainerTop.Size = new System.Drawing.Size(631, 297);
            this.splitContainerTop.SplitterDistance = 428;
            this.splitContainerTop.TabIndex = 0;
            // 
            // panelTree
            // 
            this.panelTree.BackColor = System.Drawing.SystemColors.Control;
            this.panelTree.Controls.Add(this.panel1);
            this.panelTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTree.Location = new System.Drawing.Point(0, 0);
            this.panelTree.Name = "panelTree";
            this.panelTree.Padding = new System.Windows.Forms.Padding(5);
            this.panelTree.Size = new System.Drawing.Size(428, 297);
            this.panelTree.TabIndex = 10;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(418, 10);
            this.panel1.TabIndex = 19;
            // 
            // panelParamDescription
            // 
            this.panelParamDescription.BackColor = System.Drawing.SystemColors.Control;
            this.panelParamDescription.Controls.Add(this.richTextBoxParamDesc);
            this.panelParamDescription.Controls.Add(this.label3);
            this.panelParamDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParamDescription.Location = new System.Drawing.Point(0, 0);
            this.panelParamDescription.Name = "panelParamDescription";
            this.panelParamDescription.Padding = new System.Windows.Forms.Padding(5);
            this.panelParamDescription.Size = new System.Drawing.Size(199, 297);
            this.panelParamDescription.TabIndex = 12;
            // 
            // richTextBoxParamDesc
            // 
            this.richTextBoxParamDesc.BackColor = System.Drawing.SystemColors.ControlLight;
            this.richTextBoxParamDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxParamDesc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxParamDesc.Location = new System.Drawing.Point(5, 28);
            this.richTextBoxParamDesc.Name = "richTextBoxParamDesc";
            this.richTextBoxParamDesc.Size = new System.Drawing.Size(189, 264);
            this.richTextBoxParamDesc.TabIndex = 5;
            this.richTextBoxParamDesc.Text = "";
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Location = new System.Drawing.Point(5, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(189, 23);
            this.label3.TabIndex = 1;
            this.label3.Text = "Description:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // barRendererPercent
            // 
            this.barRendererPercent.BackgroundColor = System.Drawing.Color.Transparent;
            this.barRendererPercent.FillColor = System.Drawing.Color.Transparent;
            this.barRendererPercent.FrameColor = System.Drawing.Color.Transparent;
            this.barRendererPercent.GradientEndColor = System.Drawing.Color.Red;
            this.barRendererPercent.GradientStartColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.barRendererPercent.UseStandardBar = false;
            // 
            // UcFormulaTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMain);
            this.Name = "UcFormulaTree";
            this.Size = new System.Drawing.Size(631, 341);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelFormula.ResumeLayout(false);
            this.splitContainerTop.Panel1.ResumeLayout(false);
            this.splitContainerTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).EndInit();
            this.splitContainerTop.ResumeLayout(false);
            this.panelTree.ResumeLayout(false);
            this.panelParamDescription.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
