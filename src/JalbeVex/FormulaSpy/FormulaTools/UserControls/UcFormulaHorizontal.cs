/*
 * Displays the formula of one Excel cell as a tree of expandable text blocks inside a WinForms
 * user control, and lets the user jump to the ranges it references. Assigning Cell reads the
 * cell's array and spill flags and its sheet name, then calls SetFormula. SetFormula parses the
 * formula with GraphProcessor and TextBlockProcessor into a RolledBlock, which it hands to the
 * last UcTextBox in a stack of drilldown levels. Clicking a range block raises OnCellSelected,
 * selects the range in Excel and brings Excel to the front between OnDrilldownStart and
 * OnDrilldownEnd; hovering over a range block shows its value in a tooltip. The constructor
 * registers the control with LiveCheckerQueue and Dispose unregisters it, so the two must stay
 * paired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Extensions;
using BlockPainters;
using CellReferences;
using JalbeVex.Common.Forms.UserControls;
using JalbeVex.Common.Models;
using JalbeVex.Common.Models.BuildingBlockText;
using JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.FormulaSpy.Models;
using JalbeVex.FormulaSpy.Services;
using HostSupport;
using TextBoxBehaviors;
using Excel = Microsoft.Office.Interop.Excel;

namespace JalbeVex.FormulaSpy.FormulaTools.UserControls
{
    /// <summary>
    /// Adds its own disposed flag and registration id on top of UserControl, so disposal can be
    /// driven both by WinForms and by LiveCheckerQueue.
    /// </summary>
    public class UcFormulaHorizontal : UserControl, IDisposable, IDisposableEx
    {
        #region Initialization

        /// <summary>
        /// The setter ignores Guid.Empty, so once a non-empty id is set it can only be replaced by
        /// another non-empty id.
        /// </summary>
        public Guid DisposableId
        {
            get
            {
                return _DisposableId;
            }
            set
            {
                if (value == Guid.Empty) return;
                _DisposableId = value;
            }
        }
        private Guid _DisposableId;
        /// <summary>
        /// Push and Pop form a pair: the constructor pushes at runtime and Dispose pops, so a
        /// control built in design mode is never pushed.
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
        /// Set only inside Dispose, before any cleanup runs, so a second call to Dispose finds it
        /// true and does nothing.
        /// </summary>
        public bool IsDisposedEx
        {
            get
            {
                return IsDisposedEx_;
            }
            private set
            {
                IsDisposedEx_ = value;
            }
        }
        private bool IsDisposedEx_;

        /// <summary>
        /// True when LicenseManager reports design time or the host executable path contains
        /// devenv.exe, compared case-insensitively; the constructor uses it to skip all runtime
        /// setup.
        /// </summary>
        private bool InDesignMode
        {
            get
            {
                return LicenseManager.UsageMode == LicenseUsageMode.Designtime || (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1);
            }
        }

        /// <summary>
        /// Created once in the constructor and passed to every UcTextBox that AddTextBox makes; in
        /// design mode it stays null.
        /// </summary>
        public BlockSettings BlockSettings
        {
            get
            {
                return CurrentBlockSettings;
            }
        }
        private readonly BlockSettings CurrentBlockSettings;
        #endregion Initialization

        #region Events

        #region Managed Events

        /// <summary>
        /// These are public delegate fields, not events, so assigning one replaces any handler
        /// already stored there; every one is null-checked before it is invoked.
        /// </summary>
        public delegate void RangeAction(RangeData data);
        public RangeAction OnCellSelected;

        public ExcelInfoServiceEvents.EmptyEvent OnNavigateStart;
        public ExcelInfoServiceEvents.EmptyEvent OnNavigateEnd;

        /// <summary>
        /// Raised around each navigation triggered by a click or double-click on a range block,
        /// start before Excel is touched and end after the window switch.
        /// </summary>
        public UcTextBox.TextBoxClickedEvent OnDrilldownStart;
        public UcTextBox.TextBoxClickedEvent OnDrilldownEnd;
        #endregion

        #region Native Events

        /// <summary>
        /// Hides Component.Dispose. The order matters: the flag is set first so a re-entry through
        /// Dispose(bool) with disposing true returns at once, then the queue entry is popped, the
        /// blocks and text boxes are released, and only then is the base control disposed.
        /// </summary>
        public new void Dispose()
        {
            if (!IsDisposed && !IsDisposedEx)
            {
                IsDisposedEx = true;
                LiveCheckerQueuePop();
                DisposeManagedResources();
                DisposeNativeResources();
                GC.SuppressFinalize(this); // Remove from finalizer queue
            }
        }
        #endregion
        #endregion Events
        #region CodeArea

        #region Private Vars
        /// <summary>
        /// Returns the opening of an HTML page: a stylesheet in which a checked caption reveals the
        /// div that follows it and error captions get their own colours, followed by an open body
        /// div that POST_HTML closes.
        /// </summary>
        private string PRE_HTML
        {
            get
            {
                return @"<html>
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

<body><div style=""width:*;"">"; }
        }
        private string POST_HTML = "</div></body>\r\n</html>";
        /// <summary>
        /// Replaced by a new empty dictionary on each successful SetFormula.
        /// </summary>
        private Dictionary<long, string> IdLookups = new Dictionary<long, string>();
        #endregion Private Vars
        #region Public Vars


        /// <summary>
        /// Read by TextBlockProcessor during SetFormula, so a change only shows after Cell is
        /// assigned again.
        /// </summary>
        public bool IncludeLeadingEquals = true;

        /// <summary>
        /// When false, a click still raises OnCellSelected but no selection, drilldown events or
        /// window switching follow.
        /// </summary>
        public bool IsOnClickCellNavigationEnabled = true;
        public bool IsTooltipsEnabled = true;

        /// <summary>
        /// Assigning null stores it and returns without refreshing, so the previous blocks stay on
        /// screen. Otherwise the flags are reset first, HasArray is read, and HasSpill and
        /// SpillParent are read through dynamic, so a Range that lacks them throws and the empty
        /// catch keeps false and null. SetFormula runs last because it relies on the new cell.
        /// </summary>
        public Excel.Range Cell
        {
            get
            {
                return _Cell;
            }
            set
            {
                _Cell = value;

                if (_Cell == null)
                {
                    return;
                }

                IsArrayFormula = false;
                IsSpill = false;

                SpillParent = null;

                try
                {
                    IsArrayFormula = (bool) _Cell.HasArray;
                }
                catch
                {
                }

                try
                {
                    IsSpill = (bool)((dynamic)_Cell).HasSpill;
                    SpillParent = (Excel.Range)((dynamic)_Cell).SpillParent;
                }
                catch
                {
                }

                ActiveSheetName = _Cell.GetWorksheetName();

                SetFormula();
            }
        }
        private Excel.Range _Cell;
        private Excel.Range SpillParent;
        private bool IsArrayFormula;
        private bool IsSpill;
        private string ActiveSheetName;
        #endregion Public Vars

        #region Constructor
        /// <summary>
        /// In design mode it returns right after InitializeComponent, leaving no settings, no queue
        /// entry and no text box. At runtime the 10-pixel top panel is hidden and the first
        /// drilldown level is created.
        /// </summary>
        public UcFormulaHorizontal()
        {
            InitializeComponent();

            if (InDesignMode) return;

            panelTop.Visible = false;

            LiveCheckerQueuePush();

            // Instantiate the settings object for this block with Formula Viewer settings
            CurrentBlockSettings = new BlockSettings
            {
                IsFormulaViewerRangesColored = Settings.Instance.IsFormulaViewerRangesColored
            };

            // Create initial textbox
            AddTextBox();
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Lowest Bottom among all child controls, hidden ones included, plus the horizontal
        /// scrollbar height; for example, a text box at y 10 with height 100 gives 110, plus 17 if
        /// that is the scrollbar height. panelTop is always a child, so Max never sees an empty
        /// sequence.
        /// </summary>
        public int RequiredHeight
        {
            get
            {
                return Controls.Cast<Control>().Max(c => c.Bottom) + SystemInformation.HorizontalScrollBarHeight;
            }
        }
        #endregion Properties


        /// <summary>
        /// Calls the base Dispose(false) directly, not the override below, and returns when the
        /// control is already disposed.
        /// </summary>
        public void DisposeNativeResources()
        {
            if (IsDisposed) return;
            base.Dispose(false);
        }

        #region Public Methods
        /// <summary>
        /// Reading ActiveTextBox creates a box when none exist, so with zero boxes one is made and
        /// then removed again by ClearTextboxes(0).
        /// </summary>
        public void DisposeManagedResources()
        {
            if (ActiveTextBox.BaseBlock != null && !ActiveTextBox.BaseBlock.IsDisposed) ActiveTextBox.BaseBlock.Dispose();
            ClearTextboxes(0);
        }
        #endregion Public Methods

        #region Text Boxes
        /// <summary>
        /// The getter reads only the first box and gives false when there are none; the setter
        /// changes existing boxes only, so boxes added later keep UcTextBox's own default.
        /// </summary>
        public bool IncludeBreakdownView
        {
            get
            {
                return TextBoxes.Count == 0 ? false : TextBoxes[0].IncludeBreakdownView;
            }
            set
            {
                foreach (var tb in TextBoxes)
                {
                    tb.IncludeBreakdownView = value;
                }
            }
        }
        /// <summary>
        /// The last box in the list is the deepest drilldown level; one is created on demand so
        /// callers always get a box.
        /// </summary>
        private UcTextBox ActiveTextBox
        {
            get
            {
                if (TextBoxes.Count == 0) AddTextBox();
                return TextBoxes[TextBoxes.Count - 1];
            }
        }

        /// <summary>
        /// The box sits at y 10, under the 10-pixel top panel, and gets a fresh Font built from
        /// this control's family and size. It is added to TextBoxes and Controls together, so list
        /// order matches drilldown order.
        /// </summary>
        private UcTextBox AddTextBox()
        {
            var tb = new UcTextBox(ServiceRegistry.GetAppServices().ExcelVersion, BlockSettings)
            {
                AutoScroll = true,
                BackColor = Color.White,
                Location = new Point(0, 10),
                Margin = new Padding(0),
                Padding = new Padding(0),
                Font = new Font(Font.FontFamily, Font.Size),
            };

            tb.OnRangeBoxClicked += textBox_OnRangeBoxClicked;
            tb.OnRangeBoxDoubleClicked += textBox_OnRangeBoxDoubleClicked;
            tb.OnTextboxHoverStart += textBox_OnTextboxHoverStart;
            tb.OnTextboxHoverEnd += textBox_OnTextboxHoverEnd;

            TextBoxes.Add(tb);
            Controls.Add(tb);
            return tb;
        }
        private List<UcTextBox> TextBoxes = new List<UcTextBox>();

        /// <summary>
        /// Levels are 1-based and at most one box is added per call: with one box, level 2 adds a
        /// second and shows only it, hiding the first. A lower level trims the list, and level 0
        /// removes every box and shows none.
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

            for (var i = 0; i < TextBoxes.Count; i++)
            {
                var tb = TextBoxes[i];
                if (i == (level - 1))
                {
                    tb.Visible = true;
                    tb.BringToFront();
                }
                else
                {
                    tb.Visible = false;
                }
            }
        }
        /// <summary>
        /// Works from the end down to index newCount, so a newCount at or above the count does
        /// nothing. Each box loses its click handlers, leaves Controls and is disposed through
        /// LiveCheckerQueue before it is dropped from the list.
        /// </summary>
        private void ClearTextboxes(int newCount)
        {
            for (var i = TextBoxes.Count - 1; i >= newCount; i--)
            {
                var tb = TextBoxes[i];
                tb.OnRangeBoxClicked -= textBox_OnRangeBoxClicked;
                tb.OnRangeBoxDoubleClicked -= textBox_OnRangeBoxDoubleClicked;
                Controls.Remove(tb);
                LiveCheckerQueue.DisposeItem(tb);
                TextBoxes.RemoveAt(i);
            }
        }
        #endregion Text Boxes

        #region Private Methods

        /// <summary>
        /// Saves the calculation mode and the two workbook-event ignore flags, turns Excel events
        /// off and switches manual calculation to automatic while the formula is read and
        /// evaluated. The finally block restores the mode and flags on every path, including the
        /// early returns, and sets EnableEvents to true whatever it was before.
        /// </summary>
        private void SetFormula()
        {
            bool wasManualCalc = ServiceRegistry.GetAppServices().App.IsManualCalc();

            bool prevIgnoreWorkbookActivationEvent = ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent;
            bool prevIgnoreWorkbookDeactivateEvent = ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent;

            try
            {
                ServiceRegistry.GetAppServices().EnableEvents = false;

                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = true;
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = true;

                if (wasManualCalc) ServiceRegistry.GetAppServices().App.SetManualCalc(false);

                string parsedFormula = "";
                string value = "";

                bool isSingleCellTable = false;
                //This is so we can tell for shared/copied formulas that we need to get the formula from the block, not the selected cell
                if ((long)Cell.Cells.CountLarge > 1)
                {
                    // Assignment inside the condition: the flag is kept for the value branch
                    // below.
                    if (isSingleCellTable = Cell.IsSingleCellTableFormula())
                    {
                        //Just get the first cell in a string collection
                        var formula = ((dynamic)Cell.FormulaLocal)[1, 1] as string;
                        if (formula != null && formula.StartsWith("="))
                            parsedFormula = formula;
                        else
                            value = formula;
                    }
                    else
                    {
                        // Any other multi-cell selection shows a fixed placeholder block instead
                        // of a formula.
                        if (ActiveTextBox.BaseBlock != null && !ActiveTextBox.BaseBlock.IsDisposed) 
                            ActiveTextBox.BaseBlock.Dispose();
                        ActiveTextBox.BaseBlock = new RolledBlock("Multiple cells selected", null, null);
                        ActiveTextBox.Invalidate();
                        return;
                    }
                }

                // Reached for a single cell without a formula, or a single-cell table whose first
                // entry is not a formula; a null cell value is shown as an empty string.
                if (string.IsNullOrEmpty(parsedFormula) && !(bool)Cell.HasFormula)
                {
                    if (ActiveTextBox.BaseBlock != null && !ActiveTextBox.BaseBlock.IsDisposed) ActiveTextBox.BaseBlock.Dispose();
                    string valueText;
                    if (isSingleCellTable)
                    {
                        valueText = value;
                    }
                    else
                    {
                        object cellValue = Cell.Value;
                        valueText = (cellValue == null ? null : cellValue.ToString()) ?? "";
                    }
                    ActiveTextBox.BaseBlock = new RolledBlock(valueText, null, null);
                    ActiveTextBox.Invalidate();
                    return;
                }

                // FormulaLocal gives the formula in the user's locale, which is the text the
                // parser works on.
                var formulaForParsing = isSingleCellTable ? parsedFormula : Cell.FormulaLocal as string;

                // Force activate the workbook when none is active
                if (ServiceRegistry.GetAppServices().ActiveWorkbook == null) ((Excel._Workbook) Cell.Worksheet.GetParentWorkbook()).Activate();

                // Starts at 0; the parser and GetTextBlocksNew both advance it through the ref
                // argument.
                var readUpTo = 0;

                // Worksheet names cannot be read while Excel is in cell edit mode
                var sheetNames = ExcelDnaHelper.Instance.IsExcelInEditMode ? new List<string>() : ExcelDnaHelper.Instance.GetSheetNames();

                // readUpTo is passed by reference and advanced by the parser; the same variable is
                // then handed to GetTextBlocksNew so both continue from one position.
                var formulaParser = new GraphProcessor(ServiceRegistry.GetAppServices(), ref formulaForParsing, ref readUpTo, sheetNames, Cell, ServiceRegistry.GetAppServices().NamesLocalLowerCase, ServiceRegistry.GetAppServices().WorkbookNamesLower, false, null);
                // Built inside the using scope but used after it, so the result must not depend on
                // the disposed token graph or processor.
                RolledBlock baseBlock;


                using (var rootToken = formulaParser.GetAllTokensGraph(false, true))
                using (var textBlockProcessor = new TextBlockProcessor(rootToken, formulaParser.ExcelFormulaParserFlatList, formulaForParsing, false, IncludeLeadingEquals, Cell))
                {
                    // Results are evaluated and references linked so range blocks can be clicked,
                    // names are not evaluated and whitespace is kept as typed.
                    bool evaluateResults = true;
                    bool linkReferences = true;
                    bool evaluateNames = false;
                    bool keepWhitespace = true;

                    baseBlock = textBlockProcessor.GetTextBlocksNew(ref readUpTo,
                                                                    evaluateResults,
                                                                    linkReferences,
                                                                    evaluateNames,
                                                                    keepWhitespace,
                                                                    out _,
                                                                    Cell.Worksheet.Name,
                                                                    BlockSettings);
                }

                // Opens the root so its top-level children show at once.
                baseBlock.IsExpanded = true;

                IdLookups = new Dictionary<long, string>();

                // The old block is disposed only after the new one is built, so an exception while
                // parsing leaves the previous display in place.
                if (ActiveTextBox.BaseBlock != null && !ActiveTextBox.BaseBlock.IsDisposed) ActiveTextBox.BaseBlock.Dispose();

                ActiveTextBox.BaseBlock = baseBlock;
                ActiveTextBox.Invalidate();
            }
            finally
            {
                // Set back only when it differs from the saved state.
                if (ServiceRegistry.GetAppServices().App.IsManualCalc() != wasManualCalc)
                {
                    ServiceRegistry.GetAppServices().App.SetManualCalc(wasManualCalc);
                }

                ServiceRegistry.GetAppServices().IgnoreWorkbookActivationEvent = prevIgnoreWorkbookActivationEvent;
                ServiceRegistry.GetAppServices().IgnoreWorkbookDeactivateEvent = prevIgnoreWorkbookDeactivateEvent;
                

                ServiceRegistry.GetAppServices().EnableEvents = true;
            }
        }

        private void WriteErrorNode(Token token, RolledBlock parentBlock)
        {
            WriteErrorNode(token, null, parentBlock);
        }
        /// <summary>
        /// Wraps the token's text in a TaggedBlock whose id is the token's note and appends it to
        /// the parent block.
        /// </summary>
        private void WriteErrorNode(Token token, string extraCssClass, RolledBlock parentBlock)
        {
            string id = token.ExcelToken.GetNote();
            BaseBlock block = new TaggedBlock(token.ExcelToken.Value, id, token);

            parentBlock.AddChild(block);
        }

        #region TextBox Events
        /// <summary>
        /// OnCellSelected fires for every click, carrying the block's error colour and the clicked
        /// address, before the navigation flag is checked. An address containing "!" is resolved on
        /// the application so it can name another sheet or workbook; otherwise it is resolved on
        /// the cell's own sheet.
        /// </summary>
        private void textBox_OnRangeBoxClicked(BaseBlock block, MouseButtons e, string address, bool flatBlockClicked)
        {
            // Notify listeners of the selected range
            if(OnCellSelected != null)
                OnCellSelected(new RangeData(block.GetErrorColor()) { AddressFull = address });

            if (!IsOnClickCellNavigationEnabled) return;

            Excel.Range rngToSelect = null;

            try
            {
                if (address.Contains("!"))
                    rngToSelect = Cell.Application.Range[address];
                else
                    rngToSelect = Cell.Worksheet.Range[address];
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A COM error whose message contains this code ends the click silently; any other
                // COM error propagates to the caller.
                if (ex.Message.Contains("0x800A03EC"))
                    return;
                else
                    throw;
            }

            if(rngToSelect == null) return;

            // Both hidden and very hidden sheets stop navigation here, before OnDrilldownStart
            // fires, so listeners never see a start without a matching end.
            if (rngToSelect.Worksheet.Visible != Excel.XlSheetVisibility.xlSheetVisible)
            {
                MessageBox.Show(this, "The cell cannot be selected as it's on a hidden worksheet.", "Hidden Worksheet",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }
            // Trigger OnDrilldownStart
            if (OnDrilldownStart != null)
                OnDrilldownStart(block, e, flatBlockClicked);

            if (rngToSelect.Worksheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
            {
                rngToSelect.Worksheet.Select();
                rngToSelect.Select();
            }

            // The parent form is made TopMost while Excel is forced to the foreground, then set
            // back to its saved state; without a parent form this step is skipped.
            var parentFormExists = ParentForm != null;
            var formInitialTopMostState = true;

            //Activate the parent form
            if (parentFormExists)
            {
                formInitialTopMostState = ParentForm.TopMost;

                if (!formInitialTopMostState)
                {
                    ParentForm.TopMost = true;
                }
            }

            // Excel reports its window handle as an integer, which the native window calls need as
            // an IntPtr.
            var excelHwnd = new IntPtr(ServiceRegistry.GetAppServices().App.Hwnd);

            //If the Excel window is minimised then restore
            if (NativeWindowMethods.IsIconic(excelHwnd))
            {
                // A minimised Excel window must be restored before it can come to the foreground.
                NativeWindowMethods.ShowWindow(excelHwnd, NativeWindowMethods.WindowShowStyle.Restore);
            }

            NativeWindowMethods.ForceForegroundWindow(excelHwnd, false);

            //Restore TopMost state back to original
            if (parentFormExists && ParentForm.TopMost != formInitialTopMostState)
            {
                ParentForm.TopMost = formInitialTopMostState;
            }

            // Trigger OnDrilldownEnd
            if (OnDrilldownEnd != null)
                OnDrilldownEnd(block, e, flatBlockClicked);
        }

        /// <summary>
        /// Any block other than a RangeReferenceBlock hides the tooltip. For a sheet-qualified
        /// address that cannot be resolved, only an external workbook path is checked: the text
        /// before the first "]" loses its "[" and quote characters, so
        /// "'C:\Data\[Book.xlsx]Sheet1'!A1" gives "C:\Data\Book.xlsx".
        /// </summary>
        private void textBox_OnTextboxHoverStart(BaseBlock block, bool isFlatBlock)
        {
            var rangeBlock = block as RangeReferenceBlock;
            if (rangeBlock == null)
            {
                HideTooltip();
                return;
            }

            var address = rangeBlock.Address;
            Excel.Range rng = null;

            if (address.Contains("!"))
            {
                rng = Cell.Application.GetRangeByReference(address);
                if (rng == null)
                {
                    //Check the file exists
                    if (address.Contains("]"))
                    {
                        //Get the file from the address
                        var fileName = address.Substring(0, address.IndexOf("]")).Replace("[", "").Replace("'", "");

                        //Only relevant for UNC or drive paths
                        if (fileName.StartsWith(@"\\") || fileName.IndexOf(":") == 1)
                        {
                            //Check it actually exists
                            if (!System.IO.File.Exists(fileName))
                            {
                                ShowTooltip(isFlatBlock, rangeBlock, address, "File not found: [" + fileName + "]");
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
                    return;
                }
            }
            else
            {
                // An address without "!" is looked up on the formula cell's own worksheet.
                rng = Cell.Worksheet.GetSheetRange(address);
            }

            if (rng == null)
            {
                HideTooltip();
                return;
            }


            // Get the value; if no value, use ""
            var val = rng.Value is object[,] values ? string.Join(", ", values.Cast<object>()) : rng.Value ?? "";

            // Target range address and value
            var tooltipText = String.Format("{0}:   {1}", address, val);

            // Check if the range is named and prepend the name if it is
            string rangeName;
            // A named range is put first, so the tooltip reads like "(Rate)  Sheet1!A1:   5".
            if (rng.IsNamedRange(out rangeName) && !string.IsNullOrWhiteSpace(rangeName)) tooltipText = "(" + rangeName + ")  " + tooltipText;

            ShowTooltip(isFlatBlock, rangeBlock, address, tooltipText);
        }

        /// <summary>
        /// Flat blocks use their nested bounds and others their own bounds; the point is moved up
        /// 15 pixels and the tip is shown relative to this control for 5000 ms. Nothing is shown
        /// when tooltips are disabled.
        /// </summary>
        private void ShowTooltip(bool isFlatBlock, RangeReferenceBlock rangeBlock, string address, string text)
        {
            if (!IsTooltipsEnabled)
                return;

            // Work out where the block sits so we can locate the tooltip correctly
            var location = isFlatBlock ? rangeBlock.GetBoundsNested().Location : rangeBlock.GetBounds().Location;
            location.Offset(0, -15);

            toolTip1.Show(text, this, location, 5000);
        }

        private void textBox_OnTextboxHoverEnd(BaseBlock block, MouseButtons e, bool flatBlockClicked)
        {
            HideTooltip();
        }

        /// <summary>
        /// Does nothing while the ToolTip component is inactive.
        /// </summary>
        private void HideTooltip()
        {            
            if (!toolTip1.Active) return;

            // Hide targets the window Show showed the tip for.
            toolTip1.Hide(this);
        }

        /// <summary>
        /// Unlike the single click, it raises no OnCellSelected, ignores
        /// IsOnClickCellNavigationEnabled and makes no hidden-sheet check; Range.Show scrolls the
        /// target into view before the sheet and cell are selected.
        /// </summary>
        private void textBox_OnRangeBoxDoubleClicked(BaseBlock block, MouseButtons e, string address, bool flatBlockClicked)
        {
            Excel.Range cell = null;

            if (address.Contains("!"))
                cell = Cell.Application.Range[address];
            else
                cell = Cell.Worksheet.Range[address];

            if (cell == null) return;

            if (OnDrilldownStart != null)
                OnDrilldownStart(block, e, flatBlockClicked);

            cell.Show();
            cell.Worksheet.Select();
            cell.Select();

            // Make parent form TopMost while Excel is brought to the foreground
            bool wasTopMost = ParentForm.TopMost;
            if (!wasTopMost) ParentForm.TopMost = true;

            var excelHwnd = new IntPtr(ServiceRegistry.GetAppServices().App.Hwnd);

            //If the Excel window is minimised then restore
            if (NativeWindowMethods.IsIconic(excelHwnd))
            {
                NativeWindowMethods.ShowWindow(excelHwnd, NativeWindowMethods.WindowShowStyle.Restore);
            }

            NativeWindowMethods.ForceForegroundWindow(excelHwnd, false);

            //Restore TopMost state back to original
            if (ParentForm.TopMost != wasTopMost) ParentForm.TopMost = wasTopMost;

            if (OnDrilldownEnd != null)
                OnDrilldownEnd(block, e, flatBlockClicked);
        }

        /// <summary>
        /// Expands every RolledBlock child of the root and everything under it, then repaints; the
        /// root's own state is left alone.
        /// </summary>
        public void Expand()
        {
            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.NestedBlocks.Count >= 1)
            {
                foreach (var child in ActiveTextBox.BaseBlock.NestedBlocks)
                {
                    if (child is RolledBlock)
                    {
                        ((RolledBlock)child).ExpandAll();
                    }
                }
                ActiveTextBox.Invalidate();
            }
        }

        /// <summary>
        /// Collapses every RolledBlock child of the root and everything under it; the root stays
        /// expanded, as SetFormula left it, so the top-level children remain listed.
        /// </summary>
        public void Collapse()
        {
            if (ActiveTextBox.BaseBlock != null && ActiveTextBox.BaseBlock.NestedBlocks.Count >= 1)
            {
                foreach (var child in ActiveTextBox.BaseBlock.NestedBlocks)
                {
                    if (child is RolledBlock)
                    {
                        ((RolledBlock)child).CollapseAll();
                    }
                }
                ActiveTextBox.Invalidate();
            }
        }
        #endregion TextBox Events

        #endregion Private Methods
        #endregion CodeArea

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing routes to the public Dispose with its guard; the finalizer path only
            // disposes the base control and takes it off the finalizer queue.
            if (disposing) Dispose();
            else
            {
                DisposeNativeResources();
                GC.SuppressFinalize(this);
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panelTop = new Panel();
            toolTip1 = new ToolTip(components);
            SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Dock = DockStyle.Top;
            panelTop.Location = new Point(0, 0);
            panelTop.Name = "panelTop";
            panelTop.Size = new Size(520, 10);
            panelTop.TabIndex = 1;
            // 
            // UcFormulaHorizontal
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            Controls.Add(panelTop);
            MinimumSize = new Size(20, 20);
            Name = "UcFormulaHorizontal";
            Size = new Size(520, 174);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// A 10-pixel strip docked at the top; it is hidden at runtime, and text boxes are still
        /// placed 10 pixels down.
        /// </summary>
        private Panel panelTop;
        /// <summary>
        /// Owned by the components container, and used by ShowTooltip and HideTooltip.
        /// </summary>
        private ToolTip toolTip1;



        /// <summary>
        /// Reports the WinForms disposed flag, which is separate from IsDisposedEx set by Dispose.
        /// </summary>
        bool IDisposableEx.IsDisposed
        {
            get
            {
                return base.IsDisposed;
            }
        }
    }
}
