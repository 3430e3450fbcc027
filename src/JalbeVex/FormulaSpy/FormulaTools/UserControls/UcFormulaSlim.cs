/*
 * Shows one Excel cell's formula as a tree of nested, collapsible text blocks inside a stack of
 * UcTextBox controls, where the last box in the stack is the active one. SetFormula parses the
 * formula through GraphProcessor and TextBlockProcessor and hands the resulting RolledBlock to the
 * active box. SetDrilldownLevel grows or trims the stack and shows only the box for the current
 * level. Clicks and hovers raised by each box come back here: range references are resolved
 * against the stored Cell to select the target in Excel or to show its value in a tooltip, and
 * clicks that act are bracketed by OnDrilldownStart and OnDrilldownEnd. The control registers with
 * LiveCheckerQueue when built and unregisters in Dispose, which also disposes the active block and
 * removes every text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JalbeVex.Common.Forms.UserControls;
using JalbeVex.Common.Models;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.CommonForExcelAddins.Services;
using JalbeVex.FormulaSpy.Services;
using Application = System.Windows.Forms.Application;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using Microsoft.Office.Interop.Excel;
using Point = System.Drawing.Point;
using Excel = Microsoft.Office.Interop.Excel;
using TextBoxBehaviors;
using BlockPainters;
using HostSupport;
using CellReferences;
using App.Extensions;

namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    public partial class UcFormulaSlim : UserControl, IDisposable, IDisposableEx
    {
        private string PRE_HTML
        {
            get { return @"<html>
<head>
  <style>
  
  	*
	{
		vertical-align: top;
	}

	/*div:hover
	{
		background-color: yellow;
		outline: 1px solid red;
	}*/

	div.logic
	{
		/*border: -1px solid black;*/
		/*outline: 1px solid red;*/
		/*box-shadow: -1px 0px 0px 0px black, 1px 0px 1px 0px red;*/
		width: auto;
		display: inline-block;
	}

    caption
    {
        background: GreenYellow;
        color: Black;
        behavior: check;
        width: auto;
    }

    caption.error
    {
        background: Red;
        color: White;
        width: auto;
    }
    
    caption + div
    {
      visibility: collapse;
      height: 0dip;
      background-color: white;
      color: white;
      /*padding: 4dip;*/
      vertical-align: top;
      transition: height 0.3, background-color 0.3s, color 0.3s;
	  width: 0px;

	  border: 0;
    }
    
    caption:checked
    {
        color: red;
		/*
        border-top: 1px solid DarkGreen;
		border-left: 1px solid DarkGreen;
		border-right: 1px solid DarkGreen;
        */
    }
    
    caption:checked + div
    {
		visibility: visible;    
		height: min-content;
		background-color: #EEE;
		color: #000;
		width: auto;

        /*
		border-left: 1px solid LightGrey;
		border-right: 1px solid LightGrey;
        */
    }

    caption.error:checked
    {
        color: red;
        background: Orange;
		/*
        border-top: 1px solid DarkGreen;
		border-left: 1px solid DarkGreen;
		border-right: 1px solid DarkGreen;
        */
    }

    caption.error:checked + div
    {
		visibility: visible;    
		height: min-content;
		background-color: #EEE;
		color: #000;
		width: auto;

        /*
		border-left: 1px solid LightGrey;
		border-right: 1px solid LightGrey;
        */
    }
        
    div:animating
    {
      visibility: visible; // while animating it still should be visible
      overflow-y: hidden;  // and clip content
    }

	func
	{
		font-weight: bold;
	}

	paren
	{
		color: blue;
		font-weight: bold;
	}

  </style>  

  <script type=""text/tiscript""></script>  

</head>

<body><div style=""width:*;"">";
            }
        }
        private string POST_HTML { get; set; } = "</div></body>\r\n</html>";
        private Guid _DisposableId = Guid.Empty;
        /// <summary>
        /// An empty Guid is ignored by the setter, so once an id is set it can only be replaced by
        /// another non-empty id.
        /// </summary>
        public Guid DisposableId
        {
            get { return _DisposableId; }
            set
            {
                if (value == Guid.Empty)
                {
                    return;
                }

                _DisposableId = value;
            }
        }




        /// <summary>
        /// Registers this control with LiveCheckerQueue; the constructor calls it once outside
        /// design mode, and Dispose undoes it through LiveCheckerQueuePop.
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
        /// Backing field for Cell, whose setter also derives IsArrayFormula and ActiveSheetName
        /// from the range.
        /// </summary>
        private Range _Cell = null;
        private string Formula;
        public bool IncludeLeadingEquals = true;
        private bool IsArrayFormula;
        private string ActiveSheetName;
        public ExcelInfoServiceEvents.EmptyEvent OnNavigateStart;
        public ExcelInfoServiceEvents.EmptyEvent OnNavigateEnd;
        /// <summary>
        /// Raised whenever any text box changes size, so a host can re-read RequiredHeight.
        /// </summary>
        public ExcelInfoServiceEvents.EmptyEvent OnRequiredHeightChanged;
        private Dictionary<long, string> IdLookups = new Dictionary<long, string>();
        public UcTextBox.TextBoxClickedEvent OnDrilldownStart;
        public UcTextBox.TextBoxClickedEvent OnDrilldownEnd;
        /// <summary>
        /// Stack of drill-down boxes; index 0 is level 1, and the last entry is always the one
        /// ActiveTextBox returns.
        /// </summary>
        private List<UcTextBox> TextBoxes = new List<UcTextBox>();

        public UcFormulaSlim()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so there is no queue registration,
            // BlockSettings stays null and no text box exists.
            if (InDesignMode) { return; }

            LiveCheckerQueuePush();

            // BlockSettings must be set before AddTextBox, because every new UcTextBox is built
            // with it.
            BlockSettings = new BlockSettings()
            {
                IsFormulaViewerRangesColored = Settings.Instance.IsFormulaViewerRangesColored
            };

            AddTextBox();
        }
        public bool IsDisposedEx { get; private set; } = false;
        /// <summary>
        /// IsDisposedEx is set before any other step, so a second call, or a call coming back
        /// through Dispose(bool), returns without doing the work again. The managed step runs
        /// before the native one because DisposeNativeResources ends in base.Dispose(false).
        /// </summary>
        public void Dispose()
        {
            if (this.IsDisposed == false && IsDisposedEx == false)
            {
                IsDisposedEx = true;
                LiveCheckerQueuePop();
                DisposeManagedResources();
                DisposeNativeResources();
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// With disposing true, all work goes through Dispose(); with false, only the native part
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Dispose();
            }
            else
            {
                DisposeNativeResources();
                GC.SuppressFinalize(this);
            }
        }
        public void DisposeNativeResources()
        {
            // Control.IsDisposed guards the base call, so repeated calls after disposal do
            // nothing.
            if (IsDisposed) { return; }
            base.Dispose(false);
        }     
        public void DisposeManagedResources()
        {
            // Reading ActiveTextBox creates a box when the stack is empty; ClearTextboxes(0) then
            // removes that box together with all the others.
            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.IsDisposed == false)
            {
                ActiveTextBox.BaseBlock.Dispose();
            }
            ClearTextboxes(0);
        }
        bool IDisposableEx.IsDisposed => this.IsDisposed;
        /// <summary>
        /// True when the license manager reports design time, or when the process running this code
        /// is devenv.exe.
        /// </summary>
        private bool InDesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime || Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1;

        private bool _IsDrawTextOnly = false;
        /// <summary>
        /// The setter pushes the new value to every existing box and repaints each one; boxes added
        /// later copy the value in AddTextBox.
        /// </summary>
        public bool IsDrawTextOnly
        {
            get { return _IsDrawTextOnly; }
            set
            {
                _IsDrawTextOnly = value;
                foreach (var textbox in TextBoxes)
                {
                    textbox.IsDrawTextOnly = _IsDrawTextOnly;
                    textbox.Invalidate();
                }
            }
        }
        /// <summary>
        /// Never empty: with no boxes, one is created first, so callers can always use the returned
        /// box.
        /// </summary>
        public UcTextBox ActiveTextBox
        {
            get
            {
                if (TextBoxes.Count == 0)
                {
                    AddTextBox();
                }

                return TextBoxes[TextBoxes.Count - 1];
            }
        }

        /// <summary>
        /// A new box goes to the end of TextBoxes and so becomes the active box; all of its click,
        /// hover and size events are routed to this control's handlers.
        /// </summary>
        private UcTextBox AddTextBox()
        {
            var textBox = new UcTextBox(ServiceRegistry.GetAppServices().ExcelVersion, BlockSettings)
            {
                AutoScroll = true,
                BackColor = Color.White,
                Location = new System.Drawing.Point(0, 10),
                IsSlimMode = true,
                IsDrawTextOnly = IsDrawTextOnly,
            };
            textBox.OnRangeBoxClicked += textBox_OnRangeBoxClicked;
            textBox.OnRangeBoxDoubleClicked += textBox_OnRangeBoxDoubleClicked;
            textBox.OnNonRangeRolledBlockClicked += textBox_OnNonRangeRolledBlockClicked;
            textBox.OnNonRangeRolledBlockDoubleClicked += textBox_OnNonRangeRolledBlockDoubleClicked;
            textBox.OnTextboxClicked += textBox_OnTextBoxClicked;
            textBox.OnTextboxHoverStart += textBox_OnTextboxHoverStart;
            textBox.OnTextboxHoverEnd += textBox_OnTextboxHoverEnd;
            textBox.SizeChanged += TextBox_SizeChanged;
            TextBoxes.Add(textBox);

            this.Controls.Add(textBox);

            return textBox;
        }

        private void TextBox_SizeChanged(object sender, EventArgs e)
        {
            OnRequiredHeightChanged?.Invoke();
        }

        /// <summary>
        /// Takes the lowest Bottom over every box, hidden ones included, plus one horizontal scroll
        /// bar. For example, bottoms of 40 and 120 with a 17-pixel bar give 137. Max needs at least
        /// one box, because it throws on an empty list.
        /// </summary>
        public int RequiredHeight
        {
            get
            {
                return TextBoxes.Max(c => c.Bottom) + SystemInformation.HorizontalScrollBarHeight;
            }
        }

        /// <summary>
        /// Level is 1-based, and a call adds at most one box. For example, with 3 boxes and level
        /// 2, index 2 is removed, index 1 is shown and brought to front, and index 0 is hidden.
        /// With 1 box and level 2, one box is added and index 1 is shown. Level 0 removes every
        /// box.
        /// </summary>
        internal void SetDrilldownLevel(int level)
        {
            if (level > TextBoxes.Count)
            {
                AddTextBox();
            }
            else if (level < TextBoxes.Count)
            {
                ClearTextboxes(level);
            }

            for (var index = 0; index < TextBoxes.Count; index++)
            {
                var box = TextBoxes[index];
                if (index == (level - 1))
                {
                    box.Visible = true;
                    box.BringToFront();
                }
                else
                {
                    box.Visible = false;
                }
            }
        }

        /// <summary>
        /// Walks from the end so that RemoveAt never shifts an index the loop has still to visit; a
        /// newCount of 0 removes all boxes, and a newCount at or above Count removes none. Each
        /// removed box is taken off the form and disposed through LiveCheckerQueue.
        /// </summary>
        private void ClearTextboxes(int newCount)
        {
            for (var index = TextBoxes.Count - 1; index >= newCount; index--)
            {
                var box = TextBoxes[index];
                box.OnRangeBoxClicked -= textBox_OnRangeBoxClicked;
                box.OnRangeBoxDoubleClicked -= textBox_OnRangeBoxDoubleClicked;
                this.Controls.Remove(box);
                LiveCheckerQueue.DisposeItem(box);
                TextBoxes.RemoveAt(index);
            }
        }

        public BlockSettings BlockSettings { get; }


        private Range Cell
        {
            get { return _Cell; }
            set
            {
                // A null range is stored but returns early, so IsArrayFormula and ActiveSheetName
                // keep their earlier values.
                _Cell = value;
                if (_Cell == null)
                {
                    return;
                }

                // HasArray is null for a range only partly in an array formula, which counts as none.
                IsArrayFormula = _Cell.HasArray is true;
                ActiveSheetName = RangeExtensions.GetWorksheetName(_Cell);
            }
        }
        /// <summary>
        /// Cell and placeHolderNames must be non-null, because both are used without checks. The
        /// previous block of the active box is disposed before it is replaced in each outcome: a
        /// message block for a multi-cell range, an empty block for a cell without a formula, or
        /// the parsed formula tree.
        /// </summary>
        public void SetFormula(string formula, Range cell, bool forRefactor, List<string> placeHolderNames)
        {
            Formula = formula;
            Cell = cell;

            // Each placeholder name is compared in lower case and removed from the names
            // collection that app services return, so it is absent from the list given to
            // GraphProcessor below.
            var namesLocalLowerCase = ServiceRegistry.GetAppServices().NamesLocalLowerCase;
            foreach (var name in placeHolderNames.Select(v => v.ToLowerInvariant()))
            {
                if (namesLocalLowerCase.Contains(name))
                {
                    namesLocalLowerCase.Remove(name);
                }
            }

            if (Cell.Cells.Count > 1)
            {
                if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.IsDisposed == false) { ActiveTextBox.BaseBlock.Dispose(); }
                ActiveTextBox.BaseBlock = new RolledBlock("Multiple cells selected", null, null);
                ActiveTextBox.Invalidate();
                return;
            }

            // Any HasFormula value other than true, including null, leads to an empty block.
            if (Cell.HasFormula != true)
            {
                if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.IsDisposed == false) { ActiveTextBox.BaseBlock.Dispose(); }
                ActiveTextBox.BaseBlock = new RolledBlock("", null, null);
                ActiveTextBox.Invalidate();
                return;
            }




            // The formula text and read position go by ref into GraphProcessor and then into
            // GetTextBlocksNew, so the text given to TextBlockProcessor is whatever the parser
            // left in formulaMutable.
            var formulaMutable = Formula;
            int readUpTo = 0;

            // While Excel is in edit mode, the sheet names are not fetched and an empty list is
            // passed instead.
            var sheetNames = ExcelDnaHelper.Instance.IsExcelInEditMode ? new List<string>() : ExcelDnaHelper.Instance.GetSheetNames();
            var graph = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formulaMutable, ref readUpTo, sheetNames, Cell, namesLocalLowerCase, ServiceRegistry.GetAppServices().WorkbookNamesLower, false, placeHolderNames);

            RolledBlock finalBaseBlockRoll = null;

            // The token graph and the processor are disposed once the block tree is built; only
            // finalBaseBlockRoll outlives these using blocks.
            using (Token rootToken = graph.GetAllTokensGraph(forRefactor, true))
            {
                using (TextBlockProcessor textBlockProcessor = new TextBlockProcessor(rootToken, graph.ExcelFormulaParserFlatList, formulaMutable, false, IncludeLeadingEquals, Cell))
                {
                    var evaluateResults = true;
                    var linkReferences = true;

                    bool evaluateNames = false;
                    bool keepWhitespace = true;

                    finalBaseBlockRoll = textBlockProcessor.GetTextBlocksNew(ref readUpTo, evaluateResults, linkReferences, evaluateNames, keepWhitespace, out _, Cell.Worksheet.Name, BlockSettings);
                }
            }

            // Only blocks whose token wraps an Excel operand token are chosen, and a null Token
            // skips a block. Of those, just the ColoredTextBlock2 instances get a gradient.
            foreach (var baseBlock in finalBaseBlockRoll.GetFlattenedBlocks().Where(b => b.Token?.ExcelToken != null && b.Token.ExcelToken.Type == ExcelFormulaTokenType.Operand))
            {
                if (baseBlock is ColoredTextBlock2 coloredBlock)
                {
                    coloredBlock.hasGradient = true;
                }
            }

            // The root is expanded so that its first level shows at once; Expand and Collapse
            // change only the root's children.
            finalBaseBlockRoll.IsExpanded = true;

            IdLookups = new Dictionary<long, string>();


            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.IsDisposed == false) { ActiveTextBox.BaseBlock.Dispose(); }
            ActiveTextBox.BaseBlock = finalBaseBlockRoll;
            ActiveTextBox.Invalidate();
        }

        private void WriteErrorNode(Token token, RolledBlock parentBlock)
        {
            WriteErrorNode(token, null, parentBlock);
        }
        private void WriteErrorNode(Token token, string extraCssClass, RolledBlock parentBlock)
        {
            string id = token.ExcelToken.GetNote();
            TaggedBlock block = new TaggedBlock(token.ExcelToken.Value, id, token);

            parentBlock.AddChild(block);
        }
        /// <summary>
        /// The handler does no work between raising OnDrilldownStart and OnDrilldownEnd, so a
        /// listener sees the two events back to back.
        /// </summary>
        private void textBox_OnNonRangeRolledBlockClicked(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {
            OnDrilldownStart?.Invoke(block, e, flatBlockClicked);

            // This happens syncronously so can end straight away
            OnDrilldownEnd?.Invoke(block, e, flatBlockClicked);
        }

        private void textBox_OnNonRangeRolledBlockDoubleClicked(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {

            OnDrilldownStart?.Invoke(block, e, flatBlockClicked);

            // This happens syncronously so can end straight away
            OnDrilldownEnd?.Invoke(block, e, flatBlockClicked);
        }

        private void textBox_OnTextBoxClicked(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {

            OnDrilldownStart?.Invoke(block, e, flatBlockClicked);

            // This happens syncronously so can end straight away
            OnDrilldownEnd?.Invoke(block, e, flatBlockClicked);
        }

        /// <summary>
        /// An address containing '!' is resolved through the Excel application, and any other
        /// address is resolved on the worksheet of the current cell. A COM error whose message
        /// holds the listed code ends the click silently, and other COM errors are rethrown. A
        /// hidden sheet shows a warning and returns before OnDrilldownStart, so neither drill-down
        /// event is raised.
        /// </summary>
        private void textBox_OnRangeBoxClicked(BaseBlock block, MouseButtons e, string address, bool flatBlockClicked)
        {
            Microsoft.Office.Interop.Excel.Range sheetRange = null;
            try
            {
                if (address.Contains("!"))
                {
                    sheetRange = Cell.Application.Range[address];
                }
                else
                {
                    sheetRange = Cell.Worksheet.Range[address];
                }
                if (sheetRange == null)
                {
                    return;
                }
            }
            catch (COMException comEx)
            {
                if (comEx.Message.Contains("0x800A03EC"))
                {
                    return;
                }
                throw;
            }




            if (sheetRange.Worksheet.Visible != XlSheetVisibility.xlSheetVisible)
            {
                System.Windows.Forms.MessageBox.Show(this, "The cell cannot be selected as it's on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            OnDrilldownStart?.Invoke(block, e, flatBlockClicked);

            if (sheetRange.Worksheet.Visible == XlSheetVisibility.xlSheetVisible)
            {
                // The sheet is selected before the range, because Excel selects a range only on
                // the active sheet.
                sheetRange.Worksheet.Select(Type.Missing);
                sheetRange.Select();
            }

            // The parent form is held TopMost while Excel is forced to the foreground, so the form
            // stays above Excel. Its earlier TopMost value is then restored, and a form that was
            // already TopMost is not touched.
            var parentForm = this.ParentForm;

            var hasParentForm = parentForm != null;
            bool wasTopMost = hasParentForm && parentForm.TopMost;
            if (hasParentForm && wasTopMost != true)
                parentForm.TopMost = true;
            var excelHwnd = new IntPtr(ServiceRegistry.GetAppServices().App.Hwnd);
            // A minimised Excel window is restored before it is activated.
            if (NativeWindowMethods.IsIconic(excelHwnd))
                NativeWindowMethods.ShowWindow(excelHwnd, NativeWindowMethods.WindowShowStyle.Restore);
            NativeWindowMethods.ForceForegroundWindow(excelHwnd, false);
            if (hasParentForm && parentForm.TopMost != wasTopMost)
                parentForm.TopMost = wasTopMost;


            OnDrilldownEnd?.Invoke(block, e, flatBlockClicked);
        }






        #region Tooltip

        /// <summary>
        /// A hover over anything other than a range reference hides any open tooltip.
        /// </summary>
        private void textBox_OnTextboxHoverStart(BaseBlock block, bool isFlatBlock)
        {
            if (!(block is RangeReferenceBlock rangeBlock))
            {
                HideTooltip();
                return;
            }

            string address = rangeBlock.Address;
            Microsoft.Office.Interop.Excel.Range range = null;
            if (address.Contains("!"))
            {
                try
                {
                    range = Cell.Application.Range[address];
                }
                catch
                {
                    // When a sheet-qualified address fails, the text before ']' is stripped of '['
                    // and quotes and treated as a workbook path. For example,
                    // 'C:\Data\[Book.xlsx]Sheet1'!A1 gives C:\Data\Book.xlsx, which has ':' at
                    // index 1 and so is checked on disk. Only a UNC path or a drive path that does
                    // not exist produces the tooltip, and an existing file leaves the tooltip as
                    // it was. Errors here are swallowed, and the method always returns after this
                    // block.
                    try
                    {
                        if (address.Contains("]"))
                        {
                            var workbookPath = address.Substring(0, address.IndexOf("]")).Replace("[", "").Replace("'", "");
                            if (workbookPath.StartsWith("\\\\") || workbookPath.IndexOf(":") == 1)
                            {
                                if (!File.Exists(workbookPath))
                                {
                                    ShowTooltip(isFlatBlock, rangeBlock, address, $"File not found: [{workbookPath}]");
                                }
                            }
                            else
                            {
                                HideTooltip();
                            }
                        }
                        else
                        {
                            HideTooltip();
                        }
                    }
                    catch
                    {
                    }
                    return;
                }
            }
            else
            {
                range = WorksheetHelper.GetSheetRange(Cell.Worksheet, address);
            }

            if (range == null)
            {
                HideTooltip();
                return;
            }

            // A multi-cell value is a 2-D array, whose elements are joined row by row. For
            // example, A1:B1 holding 1 and 2 gives "A1:B1:   1, 2". A single empty cell shows an
            // empty value.
            var value = range.Value is object[,] values ? string.Join(", ", values.Cast<object>()) : range.Value ?? "";
            var tooltipText = $"{address}:   {value}";

            // The tooltip is prefixed with the range's defined name only when it has one that is
            // not blank.
            if (RangeExtensions.IsNamedRange(range, out var rangeName) && string.IsNullOrWhiteSpace(rangeName) == false)
            {
                tooltipText = $"({rangeName})  {tooltipText}";
            }

            ShowTooltip(isFlatBlock, rangeBlock, address, tooltipText);
        }

        /// <summary>
        /// A flat block is placed by its nested bounds and any other block by its own bounds. The
        /// point is raised 15 pixels, and the tooltip is shown relative to this control for 5
        /// seconds.
        /// </summary>
        private void ShowTooltip(bool isFlatBlock, RangeReferenceBlock rangeBlock, string address, string text)
        {
            var loc = isFlatBlock ? rangeBlock.GetBoundsNested().Location : rangeBlock.GetBounds().Location;
            loc.Offset(0, -15);
            toolTip1.Show(text, this, loc, 5000);
        }

        private void textBox_OnTextboxHoverEnd(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {
            HideTooltip();
        }

        /// <summary>
        /// Hide is called only while the tooltip reports itself active.
        /// </summary>
        private void HideTooltip()
        {
            if (toolTip1.Active)
            {
                toolTip1.Hide(this);
            }
        }

        #endregion

        /// <summary>
        /// This handler does not catch COM errors, so an address that cannot be resolved throws
        /// here. Show scrolls the cell into view before the sheet and the cell are selected. A
        /// cell on a hidden sheet cannot be selected and is left alone: the click before the
        /// double click has warned of it.
        /// </summary>
        private void textBox_OnRangeBoxDoubleClicked(BaseBlock block, MouseButtons e, string address, bool flatBlockClicked)
        {
            Microsoft.Office.Interop.Excel.Range cell = null;
            if (address.Contains("!"))
            {
                cell = Cell.Application.Range[address];
            }
            else
            {
                cell = Cell.Worksheet.Range[address];
            }
            // A null range or a range on a hidden sheet returns before OnDrilldownStart, with no
            // message.
            if (cell == null || cell.Worksheet.Visible != XlSheetVisibility.xlSheetVisible) { return; }

            OnDrilldownStart?.Invoke(block, e, flatBlockClicked);

            cell.Show();
            cell.Worksheet.Select(Type.Missing);
            cell.Select();



            // The TopMost hold and restore here matches the single-click handler.
            var parentForm = this.ParentForm;
            var hasParentForm = parentForm != null;
            bool wasTopMost = hasParentForm && parentForm.TopMost;
            if (hasParentForm && wasTopMost != true)
                parentForm.TopMost = true;
            var excelHwnd = new IntPtr(ServiceRegistry.GetAppServices().App.Hwnd);
            if (NativeWindowMethods.IsIconic(excelHwnd))
                NativeWindowMethods.ShowWindow(excelHwnd, NativeWindowMethods.WindowShowStyle.Restore);
            NativeWindowMethods.ForceForegroundWindow(excelHwnd, false);
            if (hasParentForm && parentForm.TopMost != wasTopMost)
                parentForm.TopMost = wasTopMost;


            OnDrilldownEnd?.Invoke(block, e, flatBlockClicked);
        }

        /// <summary>
        /// Only the direct children of the root that are RolledBlock are expanded, each with its
        /// whole subtree; the root's own expanded state is left as it is. Without a block or its
        /// children, nothing is repainted.
        /// </summary>
        public void Expand()
        {
            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.NestedBlocks.Count >= 1)
            {
                foreach (var childBlock in ActiveTextBox.BaseBlock.NestedBlocks)
                {
                    if (childBlock is RolledBlock rolled) rolled.ExpandAll();
                }

                ActiveTextBox.Invalidate();
            }
        }

        /// <summary>
        /// Mirrors Expand by collapsing each rolled child's subtree, so only the root's first level
        /// stays open.
        /// </summary>
        public void Collapse()
        {
            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.NestedBlocks.Count >= 1)
            {
                foreach (var childBlock in ActiveTextBox.BaseBlock.NestedBlocks)
                {
                    if (childBlock is RolledBlock rolled) rolled.CollapseAll();
                }

                ActiveTextBox.Invalidate();
            }
        }

        private void UcFormulaSlim_SizeChanged(object sender, EventArgs e)
        {


        }
    }
}
