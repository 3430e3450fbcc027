/*
 * Builds a tree view that audits the active Excel workbook in five modes: comments, error-check
 * results, external workbook links, data connections and data-validation failures. Populate starts
 * a thread that only marshals PopulateInternal back to the UI thread. There Excel events and
 * screen updating are switched off, the tree is cleared and the work is chosen by DisplayType.
 * Comments, connections, invalid data and plain formula errors become nodes at once. Every other
 * enabled error check is queued per sheet as a BatchJob; backgroundWorker1 hands its ranges back
 * to the UI thread one at a time, and RunWorkerCompleted turns the merged hits into nodes.
 * External links go through a cached object model filled by FillExternalLinkObjects and shown in
 * one of two views, node Tags hold Excel objects for click selection, and the finished tree can be
 * written to a worksheet table.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using ExcelDna.Integration;
using System;
using System.IO;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using App.Extensions;
using HostSupport;

namespace JalbeVex.FormulaSpy.AuditTools.Detective
{
    /// <summary>
    /// All Excel access runs on the thread that owns the control. PopulateInternal and
    /// ProcessBatchOfPossibleErrorCells re-enter themselves through Invoke, so the only code off
    /// that thread is the Populate thread body and the loop in backgroundWorker1_DoWork.
    /// </summary>
    public class CommentsViewer : UserControl
    {
        
        /// <summary>
        /// The order must match the items of comboBoxFind, because the constructor selects the
        /// Errors item by casting this enum to an index. The change handler maps by item text
        /// instead, so renaming an item also needs a change there.
        /// </summary>
        private enum CellDisplayTypes
        {
            Comments,
            Errors,
            ExternalLinks,
            DataConnections,
            InvalidData
        }
        
        /// <summary>
        /// Values are positions in imageList1, whose designer code names the keys in this same
        /// order; HiddenSheet sits at 13 with the same key as Sheet. A new member needs an image at
        /// the matching position.
        /// </summary>
        private enum ImageIndexes
        {
            Sheet = 0,
            Chart = 1,
            Cell = 2,
            Workbook = 3,
            Database = 4,
            Invalid = 5,
            MultipleCells = 6,
            Name = 7,
            ChartSheet = 8,
            Arrow = 9,
            FormulaError = 10,
            FormulaWarning = 11,
            Comment = 12,
            HiddenSheet = 13
        }

        #region Classes

        /// <summary>
        /// One queued error check for one sheet. Text labels the result node, ErrorType selects the
        /// check, SheetNode is where RunWorkerCompleted attaches the result, and CellsWithErrors
        /// gathers the union of hits over the batch's ranges. It has no equality override, so as a
        /// dictionary key it is compared by reference.
        /// </summary>
        private class BatchJob
        {
            public string SheetName { get; set; }
            public string Text { get; set; }
            public XlErrorChecks ErrorType { get; set; }
            public TreeNode SheetNode { get; set; }
            public Range CellsWithErrors { get; set; }
        }
        
        /// <summary>
        /// A local worksheet that uses one linked workbook, holding the formula cells, sheet-scoped
        /// names and embedded charts on it that reference that file. FillExternalLinkObjects
        /// creates one per sheet per file but adds it to the file only when at least one of these
        /// is found.
        /// </summary>
        private class InternalSheet
        {
            public InternalSheet(string sheetName)
            {
                SheetName = sheetName;
                InternalRanges = new List<InternalRange>();
                Names = new HashSet<Name>();
                Charts = new HashSet<JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper>();
            }

            public string SheetName { get; set; }
            public List<InternalRange> InternalRanges { get; set; }
            public HashSet<Name> Names { get; set; }
            public HashSet<JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper> Charts { get; set; }

            /// <summary>
            /// Nested objects are cleared before their collections are emptied. Names are removed
            /// one at a time from the end before the final Clear, and each ChartWrapper is cleared
            /// before the set is emptied.
            /// </summary>
            public void Clear()
            {
                foreach (var ir in InternalRanges)
                    ir.Clear();
                
                for (var i = Names.Count - 1; i >= 0; i--)
                    Names.Remove(Names.ElementAt(i));

                foreach (var cw in Charts)
                    cw.Clear();

                Charts.Clear();
                Names.Clear();
                InternalRanges.Clear();
            }
        }

        /// <summary>
        /// One local formula cell, with the external ranges its formula references keyed as
        /// "Sheet!Address". Several ExternalLinkRange objects can point back to the same instance
        /// through their UsedByRanges.
        /// </summary>
        private class InternalRange
        {
            public InternalRange(Range range, string sheetName)
            {
                Range = range;
                // Address is relative A1 without the sheet name, so cell B3 gives "B3". Both link
                // views match areas of a union back to these objects by comparing this string.
                Address = range.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", "");
                ReferencedExternalRanges = new Dictionary<string, ExternalLinkRange>();
                SheetName = sheetName;
            }

            public string Address { get; set; }
            public string SheetName { get; set; }
            public Range Range { get; set; }
            public Dictionary<string, ExternalLinkRange> ReferencedExternalRanges { get; set; }

            /// <summary>
            /// Drops the Range reference and the dictionary entries but not the ExternalLinkRange
            /// objects themselves, which their ExternalLinkFile clears.
            /// </summary>
            public void Clear()
            {
                Range = null;
                ReferencedExternalRanges.Clear();
            }

            /// <summary>
            /// Returns the keys of ReferencedExternalRanges in dictionary order, e.g. "Data!B3". A
            /// cell whose formula had no reference to the file gives an empty list.
            /// </summary>
            public List<string> ExternalCellAddresses
            {
                get
                {
                    return ReferencedExternalRanges.Select(r => r.Key).ToList();
                }
            }
        }

        /// <summary>
        /// A sheet in the linked workbook. It maps each referenced address, without $ signs, to the
        /// same shared ExternalLinkRange that ExternalLinkFile.ExternalLinkRangeLookups holds under
        /// "Sheet!Address".
        /// </summary>
        private class ExternalSheet
        {
            public ExternalSheet(string sheetName)
            {
                SheetName = sheetName;
                ExternalRanges = new Dictionary<string, ExternalLinkRange>();
            }

            public string SheetName { get; set; }
            public Dictionary<string, ExternalLinkRange> ExternalRanges { get; set; }

            public void Clear()
            {
                foreach (var er in ExternalRanges.Keys)
                    ExternalRanges[er].Clear();
                ExternalRanges.Clear();
            }
        }

        /// <summary>
        /// One referenced range in the linked workbook, shared by every local cell, name and chart
        /// that refers to it. The UsedBy keys keep each user once: "Sheet!Cell" for cells,
        /// "Sheet.Name" or the bare name for names, and "Sheet.Object" or "Workbook.Chart" for
        /// charts.
        /// </summary>
        private class ExternalLinkRange
        {
            public ExternalLinkRange(ExternalLinkFile parentFile, string sheetName, string address)
            {
                SheetName = sheetName;
                Address = address;
                UsedByRanges = new Dictionary<string, InternalRange>();
                UsedByNames = new Dictionary<string, Name>();
                UsedByCharts = new Dictionary<string, JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper>();
                ParentFile = parentFile;
            }

            public string SheetName { get; set; }
            public string Address { get; set; }
            public Dictionary<string, InternalRange> UsedByRanges { get; set; }
            public Dictionary<string, Name> UsedByNames { get; set; }
            public Dictionary<string, JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper> UsedByCharts { get; set; }
            public ExternalLinkFile ParentFile { get; set; }
            
            /// <summary>
            /// Also clears the InternalRange objects it points to. Those objects are shared with
            /// InternalSheet.InternalRanges and with other link ranges used by the same cell, so
            /// their Range becomes null for every holder.
            /// </summary>
            public void Clear()
            {
                foreach (var ir in UsedByRanges.Keys)
                    UsedByRanges[ir].Clear();

                for (var i = UsedByNames.Keys.Count - 1; i >= 0; i--)
                    UsedByNames.Remove(UsedByNames.Keys.ElementAt(i));

                foreach (var cw in UsedByCharts.Keys)
                    UsedByCharts[cw].Clear();

                UsedByCharts.Clear();
                UsedByNames.Clear();
                UsedByRanges.Clear();
            }
        }

        /// <summary>
        /// Root of the link model for one linked workbook, built by FillExternalLinkObjects. It
        /// holds lookups by "Sheet!Address", the local sheets that use the file, and the file's own
        /// sheets with their referenced ranges.
        /// </summary>
        private class ExternalLinkFile
        {
            public ExternalLinkFile(string filePath)
            {
                FilePath = filePath;
                ExternalLinkRangeLookups = new Dictionary<string, ExternalLinkRange>();
                InternalSheets = new List<InternalSheet>();
                ExternalSheets = new Dictionary<string, ExternalSheet>();
            }

            /// <summary>
            /// A rooted path yields its last segment, so "C:\Links\Book2.xlsx" gives "Book2.xlsx";
            /// any other string, such as a bare file name, is returned unchanged. Parsed workbook
            /// names from formulas are compared against this value case-insensitively.
            /// </summary>
            public string FileName
            {
                get
                {
                    if (Path.IsPathRooted(FilePath))
                        return Path.GetFileName(FilePath);
                    else
                        return FilePath;
                }
            }

            public string FilePath { get; set; }
            public Dictionary<string, ExternalLinkRange> ExternalLinkRangeLookups { get; set; }
            public List<InternalSheet> InternalSheets { get; set; }
            public Dictionary<string, ExternalSheet> ExternalSheets { get; set; }

            /// <summary>
            /// Clears every ExternalLinkRange, then every InternalSheet and ExternalSheet, and
            /// finally the three collections. The ranges reached through ExternalSheets are the
            /// same objects as those in the lookup, so the second Clear on them finds empty
            /// dictionaries.
            /// </summary>
            public void Clear()
            {
                foreach(var er in ExternalLinkRangeLookups.Keys)
                    ExternalLinkRangeLookups[er].Clear();
                foreach (var iSheet in InternalSheets)
                    iSheet.Clear();
                foreach (var rng in ExternalSheets.Keys)
                    ExternalSheets[rng].Clear();

                ExternalSheets.Clear();
                InternalSheets.Clear();
                ExternalLinkRangeLookups.Clear();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Passed for each optional interop argument left unspecified, such as the last two
        /// arguments of get_Address and most of Intersect's thirty.
        /// </summary>
        private static readonly object missing = Type.Missing;
        internal ExcelDna.Integration.CustomUI.CustomTaskPane TaskPane;
        /// <summary>
        /// The current mode. It starts as Errors, comboBoxFind_SelectedIndexChanged resets it from
        /// the selected item text, and PopulateInternal branches on it.
        /// </summary>
        private CellDisplayTypes DisplayType = CellDisplayTypes.Errors;
        /// <summary>
        /// Set only by comboBoxFind_SelectedIndexChanged, which both combo boxes trigger.
        /// RangesToSearch reads it.
        /// </summary>
        private Common.Enums.SearchLocations SearchLocation;
        /// <summary>
        /// The cached link model. FillExternalLinkObjects rebuilds it only on a forced refresh or
        /// when it holds no files, so switching between the two link views reuses it.
        /// </summary>
        private List<ExternalLinkFile> ExternalLinkFiles = new List<ExternalLinkFile>();
        /// <summary>
        /// Queued error checks, each with the ranges it still has to check. FindErrorCells fills it
        /// during PopulateInternal, backgroundWorker1_DoWork walks it, and RunWorkerCompleted turns
        /// it into nodes. It must stay unchanged while the worker runs, because DoWork enumerates
        /// it.
        /// </summary>
        private Dictionary<BatchJob, List<Range>> BatchesOfCellsToProcess = new Dictionary<BatchJob, List<Range>>();
        /// <summary>
        /// Set by either cancel handler and checked between sheets by the loop in PopulateInternal.
        /// The worker checks CancellationPending instead.
        /// </summary>
        private bool Cancelled = false;

        #endregion

        #region Constructors and Initialization

        /// <summary>
        /// The search-location index is set before comboBoxFind's. Setting
        /// comboBoxFind.SelectedIndex fires comboBoxFind_SelectedIndexChanged, which reads
        /// comboBoxSearchLocation.SelectedItem. Both indexes rely on enum order matching item
        /// order.
        /// </summary>
        public CommentsViewer()
        {
            InitializeComponent();
            // Appends a blank 1x1 image after the fourteen used by ImageIndexes, leaving their
            // positions unchanged.
            imageList1.Images.Add(new System.Drawing.Bitmap(1, 1));
            // Sets the default node image index past every ImageIndexes value. Nodes that set
            // their own index, as most built nodes do, are unaffected.
            treeView1.ImageIndex = treeView1.SelectedImageIndex = 1000;
            panelOptionsForExternalLinks.Visible = false;
            panelOptionsForErrors.Visible = false;
            panelOptionsForExternalLinks.Dock = DockStyle.Fill;
            panelOptionsForErrors.Dock = DockStyle.Fill;
            comboBoxSearchLocation.SelectedIndex = (int)Common.Enums.SearchLocations.AllSheets;
            comboBoxFind.SelectedIndex = (int)CellDisplayTypes.Errors;
            // The location box shares the find box's handler, so changing either one recomputes
            // both DisplayType and SearchLocation.
            comboBoxSearchLocation.SelectedIndexChanged += comboBoxFind_SelectedIndexChanged;

            // Only the formula-errors box starts checked. These assignments come before
            // InitCheckboxToggles attaches the per-box handlers, so none of them runs
            // UpdateToggle.
            checkBoxErrorsEmptyCellReferences.Checked = false;
            checkBoxErrorsFormulas.Checked = true;
            checkBoxErrorsInconsistentFormulas.Checked = false;
            checkBoxErrorsListDataValidation.Checked = false;
            checkBoxErrorsNumberAsText.Checked = false;
            checkBoxErrorsOmittedCells.Checked = false;
            checkBoxErrorsTextDates.Checked = false;
            checkBoxErrorsUnlockedFormulaCells.Checked = false;
            buttonSaveToSheet.Enabled = false;

            // With one of the eight boxes checked, this leaves the ALL box Indeterminate.
            UpdateToggle();
            InitCheckboxToggles();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases the references held by the link model, by node Tags and by queued batches, and
        /// detaches TaskPane.
        /// </summary>
        internal void Clear()
        {
            ExternalLinkFiles.ForEach(f => f.Clear());
            foreach (TreeNode n in treeView1.GetAllNodes())
                n.Tag = null;
            ClearBatchesOfCellsToProcess();
            TaskPane = null;
        }

        /// <summary>
        /// Replaces the whole tree with a single untagged text node.
        /// </summary>
        internal void ShowMessageInTree(string message)
        {
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(message);
        }

        /// <summary>
        /// Refreshes the TreeView on a separate thread.
        /// If forceRefresh is false, previously gathered external link data is reused.
        /// </summary>
        internal void Populate(bool forceRefresh = false)
        {
            // The thread does no Excel work itself. PopulateInternal immediately Invokes back onto
            // the UI thread, so this thread just blocks until the rebuild is done and logs any
            // exception that Invoke rethrows.
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    PopulateInternal(forceRefresh);
                }
                catch (Exception ex)
                {
                    ServiceRegistry.GetLogger()?.LogError(ex);
                }
            });
            t.Start();
        }

        /// <summary>
        /// Clears the batches of cells to process
        /// </summary>
        private void ClearBatchesOfCellsToProcess()
        {
            // Nulls each batch's result range and empties its range list before the dictionary is
            // cleared, so no Range stays reachable through the keys.
            foreach (var b in BatchesOfCellsToProcess.Keys)
            {
                b.CellsWithErrors = null;
                BatchesOfCellsToProcess[b].Clear();
            }

            BatchesOfCellsToProcess.Clear();
        }
        
        #region Populating the Tree
        
        /// <summary>
        /// Marshals itself onto the UI thread, then rebuilds the tree for DisplayType. For Comments
        /// and Errors it leaves the tree in BeginUpdate and the toolbar hidden;
        /// backgroundWorker1_RunWorkerCompleted undoes both through EnableAfterRun.
        /// </summary>
        internal void PopulateInternal(bool forceRefresh = false)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => PopulateInternal(forceRefresh)));
                return;
            }

            // Throws while the worker is still running, because the batch dictionary cleared next
            // is the one DoWork enumerates.
            if (backgroundWorker1.IsBusy)
                throw new Exception("BackgroundWorker is busy - how did this get called??");

            // Records whether the worker was started. The finally block uses it to decide whether
            // to restore the UI itself or leave that to RunWorkerCompleted.
            var isRunningBackgroundWorker1 = false;
            ClearBatchesOfCellsToProcess();
            Cancelled = false;
            buttonRefresh.Visible = false;
            buttonSaveToSheet.Visible = false;
            pictureBoxCancel.Visible = true;
            buttonExpandAll.Visible = false;
            buttonCollapseAll.Visible = false;
            progressBar1.Visible = true;
            this.Cursor = Cursors.WaitCursor;

            // Saves the event and screen-updating states before they are switched off. The finally
            // block puts them back only when no worker is running.
            var enableEvents = ServiceRegistry.GetAppServices().EnableEvents;
            var screenUpdating = ExcelDnaHelper.Instance.ScreenUpdating;
            
            try
            {
                treeView1.Nodes.Clear();
                treeView1.Nodes.Add("Busy...");
                // Pumps messages so the Busy node paints before the long run below.
                System.Windows.Forms.Application.DoEvents();

                if (ExcelDnaHelper.Instance.EnableEvents)
                    ExcelDnaHelper.Instance.EnableEvents = false;
                if (ExcelDnaHelper.Instance.ScreenUpdating)
                    ExcelDnaHelper.Instance.ScreenUpdating = false;

                // Suspends tree repainting until EndUpdate, which comes from the finally block or
                // from EnableAfterRun once the worker finishes.
                treeView1.BeginUpdate();
                treeView1.Nodes.Clear();

                // The checked radio button picks the external-link view. If neither is checked the
                // run throws, and the finally block still restores the UI.
                if (DisplayType == CellDisplayTypes.ExternalLinks)
                {
                    if (radioButtonExternalLinksView1.Checked)
                        PopulateExternalFiles(forceRefresh);
                    else if (radioButtonExternalLinksView2.Checked)
                        PopulateExternalinks(forceRefresh);
                    else
                        throw new NotImplementedException("Unexpected state");
                }
                else if (DisplayType == CellDisplayTypes.DataConnections)
                    PopulateDataConnections();
                else if (DisplayType == CellDisplayTypes.InvalidData)
                    PopulateInvalidData();
                else
                {
                    // Locks the mode box and the error options, so the batches queued below match
                    // the work the worker does.
                    DisableBeforeRun();

                    // Each entry is one search range on one worksheet. Hidden sheets are still
                    // searched and only get the hidden-sheet icon.
                    foreach (var rngToSearch in RangesToSearch)
                    {
                        var ws = rngToSearch.Worksheet;
                        // Lets a click on the cancel picture run between sheets; that click sets
                        // Cancelled and ends this loop.
                        System.Windows.Forms.Application.DoEvents();
                        if (Cancelled)
                            break;

                        // Any state other than xlSheetVisible, hidden or very hidden, gets the
                        // hidden-sheet icon.
                        var sheetNode = new TreeNode(ws.Name)
                        {
                            SelectedImageIndex = ws.Visible == XlSheetVisibility.xlSheetVisible
                                ? (int)ImageIndexes.Sheet
                                : (int)ImageIndexes.HiddenSheet,
                            ImageIndex = ws.Visible == XlSheetVisibility.xlSheetVisible
                                ? (int)ImageIndexes.Sheet
                                : (int) ImageIndexes.HiddenSheet
                        };

                        if (DisplayType == CellDisplayTypes.Comments)
                        {
                            try
                            {
                                // Comment cells come from SpecialCellsWrapper and are intersected
                                // with the used range. The sheet node is added only when the
                                // wrapper returns cells and the intersection is not null.
                                var commented = rngToSearch.SpecialCellsWrapper(XlCellType.xlCellTypeComments);
                                var visibleRange = commented == null ? null : ServiceRegistry.GetAppServices().App.Intersect(commented, ws.UsedRange);
                                
                                if (visibleRange != null)
                                {
                                    foreach (Range area in visibleRange.Areas)
                                    {
                                        // A one-cell area becomes a leaf labelled "address -
                                        // comment", e.g. "B3 - Check this", tagged with its cell.
                                        // Larger areas get a group node with one child per cell.
                                        if (area.Cells.CellCount() == 1)
                                        {
                                            var rng = area.Cells.ToSingleCell();
                                            var key = string.Format(@"{0} - {1}", rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), 
                                                rng.Comment.Text(missing, missing, missing));
                                            var cell = sheetNode.Nodes.Add(key);
                                            cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.Comment;
                                            cell.Tag = rng;
                                            continue;
                                        }

                                        // The group label is the area address and its size, e.g.
                                        // "B2:B4   (3 cells)".
                                        var text = string.Format(@"{0}   ({1} cells)",
                                            area.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                                            area.Cells.CellCount());

                                        var node = sheetNode.Nodes.Add(text);
                                        node.SelectedImageIndex = node.ImageIndex = (int)ImageIndexes.MultipleCells;

                                        foreach (Range rng in area.Cells)
                                        {
                                            var commentText = "";

                                            // Legacy note text is tried first. Otherwise the
                                            // threaded comment is read through dynamic late
                                            // binding, and a cell with neither keeps an empty
                                            // text.
                                            if (rng.Comment != null)
                                                commentText = rng.Comment.Text(missing, missing, missing);
                                            else
                                            {
                                                dynamic dynamicCell = rng;

                                                if (dynamicCell.CommentThreaded != null)
                                                {
                                                    object threadedComment = dynamicCell.CommentThreaded;
                                                    commentText = (string)((dynamic)threadedComment).Text;
                                                }
                                            }

                                            var key = string.Format(@"{0} - {1}", rng.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), commentText);
                                            var cell = node.Nodes.Add(key);
                                            cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.Comment;
                                            cell.Tag = rng;
                                        }
                                        // Group nodes carry the whole area, so a click selects all
                                        // of it.
                                        node.Tag = area;
                                    }
                                    treeView1.Nodes.Add(sheetNode);
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                        else if (DisplayType == CellDisplayTypes.Errors)
                        {
                            try
                            {
                                // Plain formula errors are found here synchronously, and their
                                // group node is attached only when some error cell is found. Every
                                // other check below is queued for the worker.
                                if (checkBoxErrorsFormulas.Checked)
                                {
                                    var node = new TreeNode(@"Formula Errors");
                                    node.SelectedImageIndex = node.ImageIndex = (int)ImageIndexes.Arrow;
                                    var errorCell = rngToSearch.FindVisibleCellsWithError();

                                    if (errorCell != null)
                                    {
                                        foreach (Range area in errorCell.Areas)
                                        {
                                            if (area.Cells.CellCount() == 1)
                                            {
                                                var rng = area.Cells.ToSingleCell();
                                                // The leaf label is the address and the cell's
                                                // displayed text, e.g. "A1: #DIV/0!".
                                                var key = string.Format(@"{0}: {1}", rng.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), rng.Text);
                                                var cell = node.Nodes.Add(key);
                                                cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaError;
                                                cell.Tag = rng;
                                                continue;
                                            }

                                            var text = string.Format(@"{0}   ({1} cells)",
                                                area.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                                                area.Cells.CellCount());

                                            var tNode = node.Nodes.Add(text);
                                            tNode.SelectedImageIndex = tNode.ImageIndex = (int)ImageIndexes.MultipleCells;

                                            foreach (Range rng in area.Cells)
                                            {
                                                var key = string.Format(@"{0}: {1}", rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), rng.Text);
                                                var cell = tNode.Nodes.Add(key);
                                                cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaError;
                                                cell.Tag = rng;
                                            }

                                            tNode.Tag = area;
                                        }

                                        sheetNode.Nodes.Add(node);
                                    }
                                }
                                
                                Range rangeOutsideTables;
                                // rangeOutsideTables is the search range with list-object table
                                // areas removed; the formula-consistency checks run on it, while
                                // validation, number-as-text and text-date checks use the full
                                // range or its constants.
                                rngToSearch.FilterOutMemberAreasListObjectTable(out rangeOutsideTables);
                                
                                // Each enabled check only queues a BatchJob tied to sheetNode. Its
                                // results arrive later in RunWorkerCompleted, which is why the
                                // sheet node goes into the tree while still possibly empty.
                                if (checkBoxErrorsInconsistentFormulas.Checked)
                                    FindErrorCells(ws.Name, rangeOutsideTables, sheetNode, @"Inconsistent Formulas", XlErrorChecks.xlInconsistentFormula, true);

                                if (checkBoxErrorsEmptyCellReferences.Checked)
                                    FindErrorCells(ws.Name, rangeOutsideTables, sheetNode, @"Empty Cell References", XlErrorChecks.xlEmptyCellReferences, true);

                                if (checkBoxErrorsListDataValidation.Checked)
                                    FindErrorCells(ws.Name, rngToSearch, sheetNode, @"Invalid Data", XlErrorChecks.xlListDataValidation, true);

                                // These two checks search only the constant cells. A null from the
                                // wrapper makes FindErrorCells return without queueing anything.
                                if (checkBoxErrorsNumberAsText.Checked)
                                    FindErrorCells(ws.Name, rngToSearch.SpecialCellsWrapper(XlCellType.xlCellTypeConstants), sheetNode, @"Number As Text", XlErrorChecks.xlNumberAsText, true);

                                if (checkBoxErrorsOmittedCells.Checked)
                                    FindErrorCells(ws.Name, rangeOutsideTables, sheetNode, @"Omitted Cells", XlErrorChecks.xlOmittedCells, true);

                                if (checkBoxErrorsTextDates.Checked)
                                    FindErrorCells(ws.Name, rngToSearch.SpecialCellsWrapper(XlCellType.xlCellTypeConstants), sheetNode, @"Text Dates", XlErrorChecks.xlTextDate, true);

                                if (checkBoxErrorsUnlockedFormulaCells.Checked)
                                    FindErrorCells(ws.Name, rangeOutsideTables, sheetNode, @"Unlocked FormulaCells", XlErrorChecks.xlUnlockedFormulaCells, true);

                                // Added even when empty; RunWorkerCompleted later removes
                                // top-level nodes that end up with no children.
                                treeView1.Nodes.Add(sheetNode);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                    
                    // Progress is counted in cells. Maximum is the total cell count of all queued
                    // ranges, e.g. ranges of 500 and 300 cells give 800, and DoWork reports the
                    // running total.
                    progressBar1.Maximum = (int)BatchesOfCellsToProcess.Values.Sum(l => l.Sum(r => r.CellCount()));
                    progressBar1.Value = 0;
                    // The worker starts in both Comments and Errors mode even with nothing queued,
                    // because its completion handler removes empty sheet nodes and calls
                    // EnableAfterRun.
                    isRunningBackgroundWorker1 = true;
                    backgroundWorker1.RunWorkerAsync();
                }
                
                // Placeholder for an empty result. In worker modes RunWorkerCompleted removes it
                // as a childless node and adds it back if the tree ends up empty.
                if (treeView1.Nodes.Count == 0)
                    treeView1.Nodes.Add("No Cells Found");
            }
            finally
            {
                // Events and screen updating are put back here only when no worker is running;
                // otherwise EnableAfterRun turns both on after the worker completes.
                if (!backgroundWorker1.IsBusy)
                {
                    if (enableEvents)
                        ExcelDnaHelper.Instance.EnableEvents = enableEvents;
                    if (enableEvents)
                        ExcelDnaHelper.Instance.ScreenUpdating = screenUpdating;
                }

                // Without a worker the UI is restored here. With one, this is left to
                // RunWorkerCompleted, so the tree stays in BeginUpdate while batches run.
                if (!isRunningBackgroundWorker1)
                {
                    treeView1.CollapseAll();
                    treeView1.EndUpdate();
                    pictureBoxCancel.Visible = false;
                    buttonRefresh.Visible = true;
                    buttonSaveToSheet.Visible = true;
                    buttonSaveToSheet.Enabled = treeView1.Nodes.Count > 0;
                    progressBar1.Visible = false;
                    buttonExpandAll.Visible = true;
                    buttonCollapseAll.Visible = true;
                    EnableAfterRun();
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Disables the mode selector and the error options. Only Comments and Errors runs call it,
        /// and EnableAfterRun undoes it.
        /// </summary>
        private void DisableBeforeRun()
        {
            comboBoxFind.Enabled = false;
            flowLayoutPanel1.Enabled = false;
        }

        /// <summary>
        /// Called at the end of every run, from PopulateInternal's finally block or from
        /// RunWorkerCompleted. It re-enables the options, collapses the tree, ends its update and
        /// restores the toolbar. It also turns Excel events and screen updating on, whatever their
        /// state was before the run.
        /// </summary>
        private void EnableAfterRun()
        {
            comboBoxFind.Enabled = true;
            flowLayoutPanel1.Enabled = true;

            treeView1.CollapseAll();
            treeView1.EndUpdate();
            pictureBoxCancel.Visible = false;
            buttonRefresh.Visible = true;
            buttonSaveToSheet.Visible = true;
            buttonSaveToSheet.Enabled = treeView1.Nodes.Count > 0;
            progressBar1.Visible = false;
            buttonExpandAll.Visible = true;
            buttonCollapseAll.Visible = true;
            ExcelDnaHelper.Instance.EnableEvents = true;
            ExcelDnaHelper.Instance.ScreenUpdating = true;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Builds the list afresh on each read. Selection adds the selection only if it is a Range,
        /// so a selected chart gives an empty list. CurrentSheet adds the active sheet's used range
        /// only if that sheet is a worksheet. AllSheets adds every worksheet's used range, and any
        /// other value leaves the list empty.
        /// </summary>
        private List<Microsoft.Office.Interop.Excel.Range> RangesToSearch
        {
            get
            {
                var rngsToSearch = new List<Microsoft.Office.Interop.Excel.Range>();

                if (SearchLocation == Common.Enums.SearchLocations.Selection)
                {
                    if (ExcelDnaHelper.Instance.App.Selection is Microsoft.Office.Interop.Excel.Range)
                        rngsToSearch.Add((Microsoft.Office.Interop.Excel.Range)ExcelDnaHelper.Instance.App.Selection);
                }
                else if (SearchLocation == Common.Enums.SearchLocations.CurrentSheet)
                {
                    if (ExcelDnaHelper.Instance.App.ActiveSheet is Worksheet)
                        rngsToSearch.Add(((Worksheet)ExcelDnaHelper.Instance.App.ActiveSheet).UsedRange);
                }
                else if (SearchLocation == Common.Enums.SearchLocations.AllSheets)
                {
                    foreach (var ws in ExcelDnaHelper.Instance.App.GetWorksheets())
                        rngsToSearch.Add(((Worksheet)ws).UsedRange);
                }

                return rngsToSearch;
            }
        }

        /// <summary>
        /// Queues a check instead of running it. A null range returns at once; otherwise a new
        /// BatchJob tied to this sheet node gets the range's areas as work items, and each call
        /// adds its own dictionary entry.
        /// </summary>
        private void FindErrorCells(string sheetName, Microsoft.Office.Interop.Excel.Range range, TreeNode sheetNode, string text, XlErrorChecks errorType, bool mustBatch = true)
        {
            if (range == null)
                return;
            
            var job = new BatchJob()
            {
                SheetName = sheetName,
                Text = text,
                ErrorType = errorType,
                SheetNode = sheetNode
            };

            if (!BatchesOfCellsToProcess.ContainsKey(job))
                BatchesOfCellsToProcess.Add(job, new List<Microsoft.Office.Interop.Excel.Range>());

            if (mustBatch)
            {
                foreach (Microsoft.Office.Interop.Excel.Range area in range.Areas)
                {
                    // Areas above 1000 cells are cut into whole columns or whole rows, whichever
                    // gives fewer pieces. A1:C5000 has 3 columns and 5000 rows, so it becomes
                    // three 5000-cell column slices. Each slice is then one progress step and one
                    // Invoke.
                    if (area.Cells.CellCount() > 1000)
                    {
                        // c and r serve as the area's column and row counts; for a square area the
                        // rows are used.
                        var c = area.Columns.CellCount();
                        var r = area.Rows.CellCount();

                        if (c < r)
                        {
                            for (var column = 1; column <= c; column++)
                                BatchesOfCellsToProcess[job].Add((Microsoft.Office.Interop.Excel.Range)area.Columns[column]);
                        }
                        else
                        {
                            for (var row = 1; row <= r; row++)
                                BatchesOfCellsToProcess[job].Add((Microsoft.Office.Interop.Excel.Range)area.Rows[row]);
                        }

                        continue;
                    }

                    BatchesOfCellsToProcess[job].Add(area);
                }
            }
            else
                BatchesOfCellsToProcess[job].Add(range);
        }
        
        /// <summary>
        /// Runs one check over a range and returns the hits, or null when there are none. List
        /// validation uses its own finder. The inconsistent-formula case merges the plain and
        /// list-formula variants, so either enum value yields both.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range FindErrorCells(Microsoft.Office.Interop.Excel.Range range, XlErrorChecks errorType)
        {
            Microsoft.Office.Interop.Excel.Range rngs = null;

            if (errorType == XlErrorChecks.xlListDataValidation)
            {
                rngs = range.FindVisibleCellsWithListOrformulaDataValidation();
            }
            else
            {
                if (errorType == XlErrorChecks.xlInconsistentFormula
                    || errorType == XlErrorChecks.xlInconsistentListFormula)
                {
                    var inconsistentFormulaCells = range.FindVisibleCellsWithError(XlErrorChecks.xlInconsistentFormula);
                    var inconsistentListFormulaCells = range.FindVisibleCellsWithError(XlErrorChecks.xlInconsistentListFormula);
                    if (inconsistentFormulaCells != null)
                        rngs = inconsistentFormulaCells;
                    if (inconsistentListFormulaCells != null)
                    {
                        // UnionRanges is called only with two non-null ranges; a single set of
                        // hits is returned as it is.
                        if (rngs != null)
                            rngs = ApplicationExtensions.UnionRanges(ExcelDnaHelper.Instance.App, rngs, inconsistentListFormulaCells, false);
                        else
                            rngs = inconsistentListFormulaCells;
                    }
                }
                else
                    rngs = range.FindVisibleCellsWithError(errorType);
            }
            
            return rngs;
        }

        #region External Links

        /// <summary>
        /// Builds ExternalLinkFiles from the active workbook. FindExternallLinkCells maps each
        /// linked file path to the cells, names and chart wrappers that reference it, and
        /// GraphProcessor parses each object's formula to find the exact ranges. For each file it
        /// walks every local sheet for cells, sheet-scoped names and embedded charts, then handles
        /// chart sheets and workbook-scoped names once. Errors are logged and keep whatever was
        /// built up to that point.
        /// </summary>
        private void FillExternalLinkObjects(bool forceRefresh)
        {
            #region Check if Exisiting File(s) Will Suffice

            // Reuses the cached model unless a refresh is forced; a model that came out empty is
            // rebuilt on every call.
            if (!forceRefresh && ExternalLinkFiles.Count > 0)
                return;

            #endregion

            #region Refresh External File Data

            // Replacing the list drops the previous model objects without clearing them.
            ExternalLinkFiles = new List<ExternalLinkFile>();
            Dictionary<string, List<object>> usedInCells = null;

            try
            {
                var sheetNames = ExcelDnaHelper.Instance.GetSheetNames();
                // Passes the Cell formulas, Names and Charts checkbox states, in that order.
                usedInCells = ServiceRegistry.GetAppServices().ActiveWorkbook.FindExternallLinkCells(checkBoxExternalLinksCellFormulas.Checked, checkBoxExternalLinksNames.Checked, checkBoxExternalLinksCharts.Checked);
                var localNames = ServiceRegistry.GetAppServices().NamesLocalLowerCase;
                var workbookNames = ServiceRegistry.GetAppServices().WorkbookNamesLower;
                
                // Files are processed in path order, which is also the order of the top-level
                // nodes in both views.
                foreach (var k in usedInCells.Keys.OrderBy(key => key))
                {
                    var efl = new ExternalLinkFile(k);
                    ExternalLinkFiles.Add(efl);
                    
                    // Every local sheet is visited for every file; sheets with nothing that
                    // references the file are never added to InternalSheets.
                    foreach (var sheetName in sheetNames)
                    {
                        #region Find Ranges Referenced On This Sheet
                        
                        // isheet is added to efl.InternalSheets by whichever of the cell, name or
                        // chart steps finds something first; the Contains checks keep it in the
                        // list once.
                        var isheet = new InternalSheet(sheetName);
                        var iRngsOnSheet = new List<object>();

                        foreach (var o in usedInCells[k])
                        {
                            if (o is Range)
                            {
                                var r = (Range)o;

                                // Sheet names are compared case-sensitively here.
                                if (r.Worksheet.Name.Equals(sheetName))
                                    iRngsOnSheet.Add(r);
                            }
                        }

                        // Copies the matches into a typed list, then nulls and drops the temporary
                        // list's references.
                        var ranges = new List<Range>();

                        foreach (var o in iRngsOnSheet)
                            if (o is Range)
                                ranges.Add((Range)o);

                        for (int i = 0; i < iRngsOnSheet.Count; i++)
                            iRngsOnSheet[i] = null;

                        iRngsOnSheet = null;

                        #endregion

                        #region Process Cells On Sheet

                        try
                        {
                            if (ranges.LongCount() > 0)
                            {
                                if (!efl.InternalSheets.Contains(isheet))
                                    efl.InternalSheets.Add(isheet);
                                
                                foreach (var rng in ranges)
                                {
                                    // The local-language formula is parsed; Refs holds
                                    // the references it contains, with workbook references in the
                                    // "[file]Sheet!A1" form.
                                    var formula = rng.FormulaLocal.ToString();
                                    var pos = -1;
                                    // The parser reads the cell's local-language formula with the
                                    // cell as context; its Refs drive all the steps below.
                                    var gp = new CommonForExcelAddins.Parsers.GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref pos, sheetNames,
                                        rng, localNames, workbookNames, false, null);
                                    // One InternalRange per formula cell, created even when none
                                    // of its references turns out to name this file.
                                    var iRange = new InternalRange(rng, sheetName);
                                    isheet.InternalRanges.Add(iRange);
                                    var refPositions = gp.Refs;
                                    
                                    foreach (var refPosition in refPositions)
                                    {
                                        #region Record External Workbook Reference, If Any
                                        
                                        // A reference names a workbook only when its "]" comes
                                        // after at least one character; in "[Book2.xlsx]Data!$B$3"
                                        // it is at index 11.
                                        var endFileNamePos = refPosition.Address.IndexOf("]");

                                        if (endFileNamePos > 0)
                                        {
                                            // Includes the bracket, so Substring(0, 12) gives
                                            // "[Book2.xlsx]", which becomes "Book2.xlsx" once
                                            // brackets and single quotes are stripped.
                                            endFileNamePos++;
                                            var workbook = refPosition.Address.Substring(0, endFileNamePos).Replace("[", "").Replace("]", "").Trim(new[] { '\'' });
                                            var dir = string.Empty;
                                            var file = string.Empty;

                                            // A rooted path keeps only its file name, so a full
                                            // path and a bare name compare alike against
                                            // efl.FileName.
                                            if (Path.IsPathRooted(workbook))
                                            {
                                                file = Path.IsPathRooted(workbook) ? Path.GetFileName(workbook) : workbook;
                                                dir = Path.GetDirectoryName(workbook);
                                            }
                                            else
                                            {
                                                file = workbook;
                                                dir = string.Empty;
                                            }

                                            // Only references to the file being processed are
                                            // recorded for it.
                                            if (file.ToLowerInvariant().Equals(efl.FileName.ToLowerInvariant()))
                                            {
                                                // The rest after the bracket, "Data!$B$3", splits at
                                                // "!" into sheet "Data", with quotes trimmed, and
                                                // range "B3", giving the key "Data!B3".
                                                var sheetRange = refPosition.Address.Substring(endFileNamePos).Split(new[] { '!' });
                                                var externalSheetName = sheetRange[0].Trim(new[] { '\'' });
                                                var externalRange = sheetRange[1].Replace("$", "");
                                                var refKey = string.Format(@"{0}!{1}", externalSheetName, externalRange);

                                                ExternalLinkRange externalLinkRange = null;

                                                // Each "Sheet!Range" key maps to one shared
                                                // ExternalLinkRange, so two cells that both use
                                                // Data!B3 point at the same object.
                                                if (!efl.ExternalLinkRangeLookups.ContainsKey(refKey))
                                                {
                                                    externalLinkRange = new ExternalLinkRange(efl, externalSheetName, externalRange);
                                                    efl.ExternalLinkRangeLookups.Add(refKey, externalLinkRange);
                                                }
                                                else
                                                    externalLinkRange = efl.ExternalLinkRangeLookups[refKey];

                                                ExternalSheet extSheet = null;

                                                if (!efl.ExternalSheets.ContainsKey(externalSheetName))
                                                {
                                                    extSheet = new ExternalSheet(externalSheetName);
                                                    efl.ExternalSheets.Add(externalSheetName, extSheet);
                                                }
                                                else
                                                    extSheet = efl.ExternalSheets[externalSheetName];

                                                // The same shared object is also indexed under its
                                                // sheet by range alone.
                                                if (!extSheet.ExternalRanges.ContainsKey(externalRange))
                                                    extSheet.ExternalRanges.Add(externalRange, externalLinkRange);

                                                if (!iRange.ReferencedExternalRanges.ContainsKey(refKey))
                                                    iRange.ReferencedExternalRanges.Add(refKey, externalLinkRange);

                                                if (!efl.ExternalLinkRangeLookups.ContainsKey(refKey))
                                                    efl.ExternalLinkRangeLookups.Add(refKey, externalLinkRange);

                                                // The user key is the local "Sheet!Cell", e.g.
                                                // "Summary!C4", so a cell that references the same
                                                // range twice is listed once.
                                                var usedByKey = string.Format(@"{0}!{1}", isheet.SheetName, rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""));
                                                
                                                if (!externalLinkRange.UsedByRanges.ContainsKey(usedByKey))
                                                    externalLinkRange.UsedByRanges.Add(usedByKey, iRange);
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (ranges.Count > 0)
                            {
                                for (int i = 0; i < ranges.Count; i++)
                                    ranges[i] = null;
                            }

                            ranges.Clear();
                            ranges = null;
                        }

                        #endregion

                        #region Process Names On Sheet

                        // Names on this sheet that reference the file, with repeated entries
                        // dropped by Distinct.
                        var names = usedInCells[k].Where(c => c is Name)
                                        .Select(c => (Name)c)
                                        .Where(n => n.Parent is Worksheet)
                                        .Where(n => ((Worksheet)n.Parent).Name.Equals(sheetName) )
                                        .Distinct()
                                        .ToList();
                        
                        if (names.Count > 0)
                        {
                            if (!efl.InternalSheets.Contains(isheet))
                                efl.InternalSheets.Add(isheet);

                            foreach (var n in names)
                            {
                                // Sheet-scoped names are keyed as the sheet name, a dot and the
                                // name's Name property.
                                var addressKey = string.Format(@"{0}.{1}", ((Worksheet)n.Parent).Name, n.Name);
                                var formula = n.RefersTo.ToString();
                                var pos = -1;
                                var gp = new CommonForExcelAddins.Parsers.GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref pos,
                                    sheetNames, null, localNames, workbookNames, false, null);
                                var refPositions = gp.Refs;
                                
                                // Every reference the parser returns for RefersTo is recorded
                                // under this file. The sheet part is cut after any "]", and the
                                // range part after "!" with its $ signs removed.
                                foreach (var rng in refPositions)
                                {
                                    isheet.Names.Add(n);
                                    ExternalLinkRange exLinkRange = null;
                                    var eSheetName = rng.Address.StripRelativeRangePrefix();

                                    if (eSheetName.Contains("]"))
                                        eSheetName = eSheetName.Substring(eSheetName.IndexOf("]") + 1);

                                    var eCellRange = rng.Address.Contains("!")
                                                ? rng.Address.Substring(rng.Address.IndexOf("!") + 1)
                                                : rng.Address;

                                    eCellRange = eCellRange.Replace("$", "");

                                    // A sheet part that contains a space is wrapped in single
                                    // quotes before the key is formed.
                                    if (eSheetName.Contains(" "))
                                        eSheetName = string.Format(@"'{0}'", eSheetName);

                                    var xlRangeKey = string.Format(@"{0}!{1}", eSheetName, eCellRange);

                                    // A new shared range is created with this name as its first
                                    // user; an existing range gains the name only if the key is
                                    // new to it.
                                    if (!efl.ExternalLinkRangeLookups.ContainsKey(xlRangeKey))
                                    {
                                        exLinkRange = new ExternalLinkRange(efl, eSheetName, eCellRange);
                                        exLinkRange.UsedByNames.Add(addressKey, n);
                                        efl.ExternalLinkRangeLookups.Add(xlRangeKey, exLinkRange);
                                    }
                                    else
                                    {
                                        exLinkRange = efl.ExternalLinkRangeLookups[xlRangeKey];

                                        if (!exLinkRange.UsedByNames.ContainsKey(addressKey))
                                            exLinkRange.UsedByNames.Add(addressKey, n);
                                    }

                                    ExternalSheet exSheet = null;

                                    if (!efl.ExternalSheets.ContainsKey(eSheetName))
                                    {
                                        exSheet = new ExternalSheet(eSheetName);
                                        efl.ExternalSheets.Add(eSheetName, exSheet);
                                    }
                                    else
                                        exSheet = efl.ExternalSheets[eSheetName];

                                    if (!exSheet.ExternalRanges.ContainsKey(eCellRange))
                                        exSheet.ExternalRanges.Add(eCellRange, exLinkRange);
                                }
                            }
                        }

                        #endregion

                        #region Process Charts On Sheet

                        // Embedded charts whose ChartObject sits on this sheet. Chart sheets,
                        // whose chart parent is the workbook, are handled once per file after the
                        // sheet loop.
                        var charts = usedInCells[k].Where(c => c is JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper 
                                        && ((_Chart)(((JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)c).GetChart()))
                                        .Parent is Excel.ChartObject)
                                        .Select(c => (JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)c)
                                        .Where(c => ((Worksheet)((Excel.ChartObject)((_Chart)c.GetChart()).Parent).Parent).Name.Equals(sheetName))
                                        .ToList();
                        
                        if (charts.Count > 0)
                        {
                            if (!efl.InternalSheets.Contains(isheet))
                                efl.InternalSheets.Add(isheet);

                            foreach (var c in charts)
                            {
                                // Charts are keyed as the sheet name, a dot and the ChartObject
                                // name. Wrappers on the same chart object therefore share a key
                                // and only the first is kept in UsedByCharts, while isheet.Charts
                                // keeps every wrapper.
                                var addressKey = string.Format(@"{0}.{1}", sheetName, ((Excel.ChartObject)((_Chart)(c.GetChart())).Parent).Name);
                                var formula = c.GetFormula().ToString(); // Must be a local variable to pass as ref to arg
                                var pos = -1;
                                var gp = new CommonForExcelAddins.Parsers.GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref pos, sheetNames, null, localNames, workbookNames, false, null);
                                var refPositions = gp.Refs;
                                
                                foreach (var rng in refPositions)
                                {
                                    // Added once per reference, but the HashSet keeps each wrapper
                                    // once.
                                    isheet.Charts.Add(c);
                                    var eSheetName = rng.Address.StripRelativeRangePrefix();
                                    
                                    if (eSheetName.Contains("]"))
                                        eSheetName = eSheetName.Substring(eSheetName.IndexOf("]") + 1);
                                    
                                    var eCellRange = rng.Address.Contains("!")
                                                ? rng.Address.Substring(rng.Address.IndexOf("!") + 1)
                                                : rng.Address;

                                    eCellRange = eCellRange.Replace("$", "");

                                    if (eSheetName.Contains(" "))
                                        eSheetName = string.Format(@"'{0}'", eSheetName);

                                    var xlRangeKey = string.Format(@"{0}!{1}", eSheetName, eCellRange);
                                    ExternalLinkRange exLinkRange = null;

                                    if (!efl.ExternalLinkRangeLookups.ContainsKey(xlRangeKey))
                                    {
                                        exLinkRange = new ExternalLinkRange(efl, eSheetName, eCellRange);
                                        exLinkRange.UsedByCharts.Add(addressKey, c);
                                        efl.ExternalLinkRangeLookups.Add(xlRangeKey, exLinkRange);
                                    }
                                    else
                                    {
                                        exLinkRange = efl.ExternalLinkRangeLookups[xlRangeKey];

                                        if (!exLinkRange.UsedByCharts.ContainsKey(addressKey))
                                            exLinkRange.UsedByCharts.Add(addressKey, c);
                                    }

                                    ExternalSheet exSheet = null;

                                    if (!efl.ExternalSheets.ContainsKey(eSheetName))
                                    {
                                        exSheet = new ExternalSheet(eSheetName);
                                        efl.ExternalSheets.Add(eSheetName, exSheet);
                                    }
                                    else
                                        exSheet = efl.ExternalSheets[eSheetName];

                                    if (!exSheet.ExternalRanges.ContainsKey(eCellRange))
                                        exSheet.ExternalRanges.Add(eCellRange, exLinkRange);
                                }
                            }
                        }

                        #endregion
                    }

                    #region Process Chart Sheets

                     // Chart-sheet references are matched by their "]" workbook prefix, the same
                     // way as cell references, so only references to this file are recorded.
                     var chartSheets = usedInCells[k].Where(c => c is JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper 
                                     && ((_Chart)(((JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)c).GetChart())).Parent is Excel.Workbook)
                                     .Select(c => (JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)c)
                                     .Distinct()
                                     .ToList();
                        
                        foreach (var c in chartSheets)
                        {
                            var formula = c.GetFormula().ToString(); // Must be a local variable to pass as ref to arg
                            var pos = -1;
                            var gp = new CommonForExcelAddins.Parsers.GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref pos, sheetNames, null, localNames, workbookNames, false, null);
                            var refPositions = gp.Refs;
                            
                            foreach (var rng in refPositions)
                            {
                                var endFileNamePos = rng.Address.IndexOf("]");
                                    
                                if (endFileNamePos > 0)
                                {
                                    endFileNamePos++;
                                    var workbook = rng.Address.Substring(0, endFileNamePos).Replace("[", "").Replace("]", "").Trim(new[] { '\'' });
                                    var dir = string.Empty;
                                    var file = string.Empty;

                                    if (Path.IsPathRooted(workbook))
                                    {
                                        file = Path.IsPathRooted(workbook) ? Path.GetFileName(workbook) : workbook;
                                        dir = Path.GetDirectoryName(workbook);
                                    }
                                    else
                                    {
                                        file = workbook;
                                        dir = string.Empty;
                                    }

                                    if (file.ToLowerInvariant().Equals(efl.FileName.ToLowerInvariant()))
                                    {
                                        var sheetRange = rng.Address.Substring(endFileNamePos).Split(new[] { '!' });
                                        var externalSheetName = sheetRange[0].Trim(new[] { '\'' });
                                        var externalRange = sheetRange[1].Replace("$", "");
                                        var refKey = string.Format(@"{0}!{1}", externalSheetName, externalRange);

                                        ExternalLinkRange externalLinkRange = null;

                                        if (!efl.ExternalLinkRangeLookups.ContainsKey(refKey))
                                        {
                                            externalLinkRange = new ExternalLinkRange(efl, externalSheetName, externalRange);
                                            efl.ExternalLinkRangeLookups.Add(refKey, externalLinkRange);
                                        }
                                        else
                                            externalLinkRange = efl.ExternalLinkRangeLookups[refKey];

                                        ExternalSheet extSheet = null;

                                        if (!efl.ExternalSheets.ContainsKey(externalSheetName))
                                        {
                                            extSheet = new ExternalSheet(externalSheetName);
                                            efl.ExternalSheets.Add(externalSheetName, extSheet);
                                        }
                                        else
                                            extSheet = efl.ExternalSheets[externalSheetName];

                                        if (!extSheet.ExternalRanges.ContainsKey(externalRange))
                                            extSheet.ExternalRanges.Add(externalRange, externalLinkRange);

                                        if (!efl.ExternalLinkRangeLookups.ContainsKey(refKey))
                                            efl.ExternalLinkRangeLookups.Add(refKey, externalLinkRange);

                                        // Chart sheets are keyed by the parent workbook's name and
                                        // the chart name, e.g. "Report.xlsx.Chart1".
                                        var parent = ((_Chart)c.GetChart()).Parent;
                                        var sheetName = parent is Excel.Workbook ? ((Excel.Workbook)((_Chart)c.GetChart()).Parent).Name : ((Worksheet)((_Chart)c.GetChart()).Parent).Name;
                                        var usedByKey = string.Format(@"{0}.{1}", sheetName, ((_Chart)c.GetChart()).Name);
                                        
                                        if (!externalLinkRange.UsedByCharts.ContainsKey(usedByKey))
                                            externalLinkRange.UsedByCharts.Add(usedByKey, c);
                                    }
                                }
                            }
                        }

                    #endregion

                    #region Process Workbook Names (Not On A Sheet)

                    // Workbook-scoped names are keyed by their bare Name, and, as with sheet
                    // names, every reference in RefersTo is recorded.
                    var workbookScopedNames = usedInCells[k].Where(c => c is Name && ((Name)c).Parent is Excel.Workbook)
                        .Select(c => (Name)c)
                        .ToList();
                    
                    foreach (var n in workbookScopedNames)
                    {
                        var formula = n.RefersTo.ToString();
                        var pos = -1;
                        var gp = new CommonForExcelAddins.Parsers.GraphProcessor(ServiceRegistry.GetAppServices(), ref formula, ref pos, sheetNames, null, localNames, workbookNames, false, null);
                        var refPositions = gp.Refs;
                        
                        foreach (var rng in refPositions)
                        {
                            ExternalLinkRange exLinkRange = null;
                            var eSheetName = rng.Address.StripRelativeRangePrefix();

                            if (eSheetName.Contains("]"))
                                eSheetName = eSheetName.Substring(eSheetName.IndexOf("]") + 1);

                            var eCellRange = rng.Address.Contains("!")
                                        ? rng.Address.Substring(rng.Address.IndexOf("!") + 1)
                                        : rng.Address;

                            eCellRange = eCellRange.Replace("$", "");

                            if (eSheetName.Contains(" "))
                                eSheetName = string.Format(@"'{0}'", eSheetName);

                            var xlRangeKey = string.Format(@"{0}!{1}", eSheetName, eCellRange);

                            if (!efl.ExternalLinkRangeLookups.ContainsKey(xlRangeKey))
                            {
                                exLinkRange = new ExternalLinkRange(efl, eSheetName, eCellRange);
                                exLinkRange.UsedByNames.Add(n.Name, n);
                                efl.ExternalLinkRangeLookups.Add(xlRangeKey, exLinkRange);
                            }
                            else
                            {
                                exLinkRange = efl.ExternalLinkRangeLookups[xlRangeKey];

                                if (!exLinkRange.UsedByNames.ContainsKey(n.Name))
                                    exLinkRange.UsedByNames.Add(n.Name, n);
                            }

                            ExternalSheet exSheet = null;

                            if (!efl.ExternalSheets.ContainsKey(eSheetName))
                            {
                                exSheet = new ExternalSheet(eSheetName);
                                efl.ExternalSheets.Add(eSheetName, exSheet);
                            }
                            else
                                exSheet = efl.ExternalSheets[eSheetName];

                            if (!exSheet.ExternalRanges.ContainsKey(eCellRange))
                                exSheet.ExternalRanges.Add(eCellRange, exLinkRange);
                        }
                    }

                    #endregion
                }

                #endregion
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
            finally
            {
                // Runs on success and on failure. Each object list is emptied and dropped, last
                // key first, and then the dictionary is cleared; usedInCells is still null if the
                // failure came before FindExternallLinkCells returned.
                for (var c = (usedInCells?.Keys.Count ?? 0) - 1; c >= 0; c--)
                {
                    var k = usedInCells.Keys.ElementAt(c);

                    for (int i = 0; i < usedInCells[k].Count; i++)
                        usedInCells[k][i] = null;

                    usedInCells[k] = null;
                }

                usedInCells?.Clear();
            }
        }

        #endregion
        
        #region Populate External Links

        /// <summary>
        /// Local mapping view. Each linked file gets one node with a single "Used by:" branch. That
        /// branch lists workbook-scoped names, chart sheets, and then each local sheet with its
        /// names, embedded charts and formula cells.
        /// </summary>
        private void PopulateExternalinks(bool forceRefresh)
        {
            FillExternalLinkObjects(forceRefresh);
            var nodes = new List<TreeNode>();

            foreach (var file in ExternalLinkFiles)
            {
                var fileNode = new TreeNode(file.FileName)
                {
                    SelectedImageIndex = (int)ImageIndexes.Workbook, 
                    ImageIndex = (int) ImageIndexes.Workbook
                };
                
                nodes.Add(fileNode);
                var usedByNode = fileNode.Nodes.Add(@"Used by:");
                usedByNode.SelectedImageIndex = usedByNode.ImageIndex = (int)ImageIndexes.Arrow;
                // Gathers workbook-scoped names from every shared range of the file; a name that
                // refers to several ranges appears once per range.
                var workbookScopedNames = file.ExternalLinkRangeLookups.SelectMany(r => r.Value.UsedByNames).Where(n => n.Value.Parent is Excel.Workbook).ToList(); // where parent is workbook

                if (workbookScopedNames.Count > 0)
                {
                    foreach (var n in workbookScopedNames)
                    {
                        var namesNode = usedByNode.Nodes.Add(n.Value.Name);
                        namesNode.ToolTipText = string.Format(@"[Workbook Scope] {0}", n.Value.RefersTo);
                        namesNode.Tag = n;
                        namesNode.SelectedImageIndex = namesNode.ImageIndex = (int)ImageIndexes.Name;
                    }
                }
                
                var xlCharts = file.ExternalLinkRangeLookups.SelectMany(r => r.Value.UsedByCharts).Where(n => ((_Chart)n.Value.GetChart()).Parent is Excel.Workbook).ToList(); // where parent is workbook

                if (xlCharts.Count > 0)
                {
                    // Chart sheets are grouped by name. The first wrapper creates the node and
                    // tags it; later ones append their formula to its tooltip.
                    var textChartNodes = new Dictionary<string, TreeNode>();

                    foreach (var chart in xlCharts)
                    {
                        var txt = ((_Chart)chart.Value.GetChart()).Name;
                        
                        if (!textChartNodes.ContainsKey(txt))
                        {
                            var chartNode = usedByNode.Nodes.Add(txt);
                            chartNode.ToolTipText = chart.Value.GetFormula();
                            chartNode.Tag = chart;
                            chartNode.SelectedImageIndex = chartNode.ImageIndex = (int)ImageIndexes.ChartSheet;
                            textChartNodes.Add(txt, chartNode);
                        }
                        else
                        {
                            var chartNode = textChartNodes[txt];
                            chartNode.ToolTipText = chartNode.ToolTipText + Environment.NewLine + Environment.NewLine + chart.Value.GetFormula();
                        }
                    }
                }

                foreach (var iSheet in file.InternalSheets)
                {
                    // The count shown is the number of InternalRange objects on the sheet, one per
                    // formula cell, e.g. "Summary   (4 cells)".
                    var iSheetNode = usedByNode.Nodes.Add(string.Format(@"{0}   ({1} cells)", iSheet.SheetName, iSheet.InternalRanges.Count));

                    // Single needs exactly one worksheet with this exact name; its visibility
                    // picks the plain or hidden-sheet icon.
                    iSheetNode.SelectedImageIndex = iSheetNode.ImageIndex = ((Worksheet)ExcelDnaHelper.Instance.App.GetWorksheets().Single(w => w is Worksheet && ((Worksheet)w).Name == iSheet.SheetName)).Visible == XlSheetVisibility.xlSheetVisible
                                                                                ? (int)ImageIndexes.Sheet
                                                                                : (int)ImageIndexes.HiddenSheet;

                    if (iSheet.Names.Count > 0)
                    {
                        foreach (var n in iSheet.Names)
                        {
                            // Removes "Sheet!" from the name text, so "Summary!Rate" shows as
                            // "Rate".
                            var namesNode = iSheetNode.Nodes.Add(n.Name.Replace(string.Concat(iSheet.SheetName, "!"), ""));
                            namesNode.ToolTipText = string.Format(@"[Sheet Scope] {0}", n.RefersTo);
                            namesNode.Tag = n;
                            namesNode.SelectedImageIndex = namesNode.ImageIndex = (int)ImageIndexes.Name;
                        }
                    }

                    if (iSheet.Charts.Count > 0)
                    {
                        var prevChartObjName = string.Empty;
                        TreeNode node = null;

                        // Sorted by chart name. When a wrapper's ChartObject name equals the
                        // previous one, its formula is appended to that node's tooltip and no new
                        // node is added.
                        foreach (var chart in iSheet.Charts.OrderBy(c => ((_Chart)c.GetChart()).Name))
                        {
                            var chartObjName = ((Excel.ChartObject)((_Chart)chart.GetChart()).Parent).Name;

                            if (prevChartObjName == chartObjName)
                                node.ToolTipText = node.ToolTipText + Environment.NewLine + Environment.NewLine + chart.GetFormula();
                            else
                            {
                                var chartObjNode = iSheetNode.Nodes.Add(chartObjName);
                                chartObjNode.ToolTipText = chart.GetFormula();
                                chartObjNode.Tag = chart;
                                chartObjNode.SelectedImageIndex = chartObjNode.ImageIndex = (int)ImageIndexes.Chart;
                                node = chartObjNode;
                                prevChartObjName = chartObjName;
                            }
                        }
                    }

                    if (iSheet.InternalRanges.Count > 0)
                    {
                        Range rngToSearch = null;

                        // Unions the sheet's formula cells, so one area can cover several of them
                        // and areas are listed instead of single cells.
                        foreach (var ir in iSheet.InternalRanges)
                            if (rngToSearch == null)
                                rngToSearch = ir.Range;
                            else
                                rngToSearch = ApplicationExtensions.UnionRanges(ExcelDnaHelper.Instance.App, rngToSearch, ir.Range, false);

                        foreach (Microsoft.Office.Interop.Excel.Range area in rngToSearch.Areas)
                        {
                            TreeNode cellNode = null;

                            if (area.Cells.CellCount() == 1)
                            {
                                // A single-cell area is matched back to its InternalRange by
                                // relative address. Its node tooltips the local formula and lists
                                // each external address under "Formula Usages:" with the bracketed
                                // file name, e.g. "[Book2.xlsx]Data!B3".
                                var internalRange = iSheet.InternalRanges.Where(c => c.Address == area.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", "")).SingleOrDefault();
                                cellNode = new TreeNode(internalRange.Address) { ToolTipText = internalRange.Range.FormulaLocal.ToString(), Tag = internalRange.Range };
                                cellNode.SelectedImageIndex = cellNode.ImageIndex = (int)ImageIndexes.Cell;
                                var argumentsNode = cellNode.Nodes.Add(@"Formula Usages:");
                                argumentsNode.SelectedImageIndex = argumentsNode.ImageIndex = (int)ImageIndexes.Arrow;
                                
                                foreach (var externalAddress in internalRange.ExternalCellAddresses)
                                {
                                    var arg = argumentsNode.Nodes.Add(string.Concat("[", file.FileName, "]", externalAddress));
                                    arg.SelectedImageIndex = arg.ImageIndex = (int)ImageIndexes.Cell;
                                }

                                iSheetNode.Nodes.Add(cellNode);
                                continue;
                            }

                            var text = string.Format(@"{0}   ({1} cells)",
                                area.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                                area.Cells.CellCount());

                            cellNode = iSheetNode.Nodes.Add(text);
                            cellNode.SelectedImageIndex = cellNode.ImageIndex = (int)ImageIndexes.MultipleCells;

                            foreach (Microsoft.Office.Interop.Excel.Range rng in area.Cells)
                            {
                                var cellAddress = rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", "");
                                var internalRange = iSheet.InternalRanges.Where(c => c.Address == cellAddress).SingleOrDefault();
                                var toolTipText = "";

                                // The tooltip lists every external address of the cell and names
                                // the file of its first reference when there is one.
                                if (internalRange.ReferencedExternalRanges.Count > 0)
                                    toolTipText = "Formula uses these cells " + internalRange.ReferencedExternalRanges.First().Value.ParentFile.FileName + @":  " + "\n\n" + string.Join("\n", internalRange.ExternalCellAddresses);
                                else
                                    toolTipText = @"Formula uses these external cells:  " + "\n\n" + string.Join("\n", internalRange.ExternalCellAddresses);

                                var cell = new TreeNode(internalRange.Address) { ToolTipText = toolTipText, Tag = internalRange.Range };
                                cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.Cell;

                                var argumentsNode = cell.Nodes.Add(@"Formula uses external:");

                                foreach (var externalAddress in internalRange.ExternalCellAddresses)
                                {
                                    var arg = argumentsNode.Nodes.Add(externalAddress);
                                    arg.SelectedImageIndex = arg.ImageIndex = (int)ImageIndexes.Cell;
                                }

                                cellNode.Nodes.Add(cell);
                            }
                        }
                    }
                }
            }

            foreach (var n in nodes)
                treeView1.Nodes.Add(n);
        }

        #endregion

        #region Populate External Files

        /// <summary>
        /// External mapping view: file, then each sheet of the linked workbook, then each
        /// referenced range. The range's "Used by:" branch lists workbook-scoped names, chart
        /// sheets, and each local sheet that uses the range with its names, chart objects and
        /// cells.
        /// </summary>
        private void PopulateExternalFiles(bool forceRefresh)
        {
            FillExternalLinkObjects(forceRefresh);
            var nodes = new List<TreeNode>();
            // Local sheets appear under every "Used by:" node in this list's order, and sheets
            // with no user of the range are skipped.
            var allSheetNames = ExcelDnaHelper.Instance.GetSheetNames();

            foreach (var file in ExternalLinkFiles)
            {
                var fileNode = new TreeNode(file.FileName) { SelectedImageIndex = (int)ImageIndexes.Workbook, ImageIndex = (int)ImageIndexes.Workbook };
                nodes.Add(fileNode);

                foreach (var sheet in file.ExternalSheets)
                {
                    var sheetNode = fileNode.Nodes.Add(sheet.Value.SheetName);
                    sheetNode.SelectedImageIndex = sheetNode.ImageIndex = (int)ImageIndexes.Sheet;

                    foreach (var rng in sheet.Value.ExternalRanges)
                    {
                        var rangeNode = sheetNode.Nodes.Add(rng.Value.Address);
                        rangeNode.SelectedImageIndex = rangeNode.ImageIndex = (int)ImageIndexes.MultipleCells;
                        var usedByNode = rangeNode.Nodes.Add(@"Used by:");
                        usedByNode.SelectedImageIndex = usedByNode.ImageIndex = (int)ImageIndexes.Arrow;
                        
                        var workbookScopedNames = rng.Value.UsedByNames.Where(n => n.Value.Parent is Excel.Workbook).ToList();

                        if (workbookScopedNames.Count > 0)
                        {
                            foreach (var n in workbookScopedNames)
                            {
                                // Shows the text after the first "!", so a name carrying a sheet
                                // prefix shows only its own part.
                                var text = n.Value.Name.Contains("!")
                                        ? n.Value.Name.Substring(n.Value.Name.IndexOf("!") + 1)
                                        : n.Value.Name;

                                var namesNode = usedByNode.Nodes.Add(text); 
                                namesNode.ToolTipText = string.Format(@"[Workbook scope] Formula: {0}", n.Value.RefersTo);
                                namesNode.SelectedImageIndex = namesNode.ImageIndex = (int)ImageIndexes.Name;
                            }
                        }

                        var xlCharts = rng.Value.UsedByCharts.Where(c => ((_Chart)c.Value.GetChart()).Parent is Excel.Workbook).ToList(); // where parent is workbook

                        if (xlCharts.Count > 0)
                        {
                            foreach (var c in xlCharts)
                            {
                                var chartName = ((_Chart)c.Value.GetChart()).Name;
                                var chartNode = usedByNode.Nodes.Add(chartName);
                                chartNode.ToolTipText = "Chart sheet formula: " + c.Value.GetFormula();
                                // Tagged with the chart itself, which the click handler selects
                                // directly.
                                chartNode.Tag = c.Value.GetChart();
                                chartNode.SelectedImageIndex = chartNode.ImageIndex = (int)ImageIndexes.ChartSheet;
                            }
                        }
                        
                        foreach (var internalSheetName in allSheetNames)
                        {
                            // Users are split by local sheet: cells by InternalRange.SheetName,
                            // names by their worksheet parent, and charts by the worksheet that
                            // holds their ChartObject.
                            var internalRanges = rng.Value.UsedByRanges.Where(r => r.Value.SheetName == internalSheetName).ToList();
                            var sheetScopedNames = new List<KeyValuePair<string, Excel.Name>>();

                            foreach (var n in rng.Value.UsedByNames)
                            {
                                var parent = n.Value.Parent;
                                if (parent is Excel.Worksheet && ((Worksheet)parent).Name.Equals(internalSheetName))
                                    sheetScopedNames.Add(n);
                            }

                            var charts = rng.Value.UsedByCharts.Where(c => ((_Chart)c.Value.GetChart()).Parent is Excel.ChartObject && ((Worksheet)((Excel.ChartObject)((_Chart)c.Value.GetChart()).Parent).Parent).Name.Equals(internalSheetName)).ToList();

                            if (internalRanges.Count == 0 && sheetScopedNames.Count == 0 && charts.Count == 0)
                                continue;

                            var internalSheetNode = usedByNode.Nodes.Add(internalSheetName);

                            Worksheet worksheet = null;

                            // Finds the worksheet case-insensitively, only to choose its icon.
                            foreach (var s in ExcelDnaHelper.Instance.App.GetWorksheets())
                            {
                                if (s is Worksheet && ((Worksheet)s).Name.Equals(internalSheetName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    worksheet = (Worksheet)s;
                                    break;
                                }
                            }

                            var imageIndex = worksheet.Visible == XlSheetVisibility.xlSheetVisible
                                  ? (int)ImageIndexes.Sheet
                                  : (int)ImageIndexes.HiddenSheet;
                            
                            internalSheetNode.SelectedImageIndex = internalSheetNode.ImageIndex = imageIndex;
                            
                            if (sheetScopedNames.Count > 0)
                            {
                                foreach (var n in sheetScopedNames)
                                {
                                    var text = n.Value.Name.Contains("!")
                                        ? n.Value.Name.Substring(n.Value.Name.IndexOf("!") + 1)
                                        : n.Value.Name;

                                    var namesNode = internalSheetNode.Nodes.Add(text);
                                    namesNode.ToolTipText = string.Format(@"[Sheet scope] Formula: {0}", n.Value.RefersTo);
                                    namesNode.SelectedImageIndex = namesNode.ImageIndex = (int)ImageIndexes.Name;
                                }
                            }

                            if (charts.Count > 0)
                            {
                                foreach (var c in charts)
                                {
                                    var chart = c.Value.GetChart();
                                    var chartObjectName = ((Excel.ChartObject)((_Chart)chart).Parent).Name;
                                    var parentNode = internalSheetNode.Nodes.Add(chartObjectName);
                                    parentNode.ToolTipText = "Formula: " + c.Value.GetFormula();
                                    // Tagged with the ChartObject, so a click activates its sheet
                                    // and then selects the chart object.
                                    parentNode.Tag = ((Excel.ChartObject)((_Chart)c.Value.GetChart()).Parent);
                                    parentNode.SelectedImageIndex = parentNode.ImageIndex = (int)ImageIndexes.Chart;
                                }
                            }

                            if (internalRanges.Count > 0)
                            {
                                // Unions the cells that use this range, so neighbouring ones can
                                // be listed as one area.
                                Range rngToSearch = null;
                                
                                foreach (var ir in internalRanges)
                                    if (rngToSearch == null)
                                        rngToSearch = ir.Value.Range;
                                    else
                                        rngToSearch = ApplicationExtensions.UnionRanges(ExcelDnaHelper.Instance.App, rngToSearch, ir.Value.Range, false);

                                foreach (Microsoft.Office.Interop.Excel.Range area in rngToSearch.Areas)
                                {
                                    TreeNode areaNode = null;

                                    if (area.Cells.CellCount() == 1)
                                    {
                                        var rngAddress = area.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", "");
                                        areaNode = internalSheetNode.Nodes.Add(rngAddress);
                                        // A single-cell area shows its own address and tooltips
                                        // its local formula; both branches then tag the node with
                                        // the area.
                                        areaNode.ToolTipText = string.Format(@"Formula: {0}", area.FormulaLocal);
                                        areaNode.SelectedImageIndex = areaNode.ImageIndex = (int)ImageIndexes.Cell;
                                    }
                                    else
                                    {
                                        var text = string.Format(@"{0}   ({1} cells)",
                                            area.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                                            area.Cells.CellCount());

                                        areaNode = internalSheetNode.Nodes.Add(text);
                                        areaNode.SelectedImageIndex = areaNode.ImageIndex = (int)ImageIndexes.MultipleCells;

                                        // Each cell of a larger area gets its own node, tagged
                                        // with the cell and tooltipped with its local formula.
                                        foreach (Microsoft.Office.Interop.Excel.Range singleCell in area.Cells)
                                        {
                                            var c = areaNode.Nodes.Add(singleCell.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""));
                                            c.Tag = singleCell;
                                            c.ToolTipText = string.Format(@"Formula: {0}", singleCell.FormulaLocal);
                                            c.SelectedImageIndex = c.ImageIndex = (int)ImageIndexes.Cell;
                                        }
                                    }

                                    areaNode.Tag = area;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var n in nodes)
                treeView1.Nodes.Add(n);
        }

        #endregion

        #region Data Connections

        /// <summary>
        /// Lists every connection of the active workbook, titled with its name and type, e.g.
        /// "Sales   [OLEDB]" once the xlConnectionType prefix is dropped. Under each title go those
        /// of its ranges that intersect a current search range.
        /// </summary>
        private void PopulateDataConnections()
        {
            foreach (Excel.WorkbookConnection conn in ServiceRegistry.GetAppServices().ActiveWorkbook.Connections)
            {
                var node = new TreeNode(string.Format(@"{0}   [{1}]", conn.Name, conn.Type.ToString().Replace("xlConnectionType", ""))) { SelectedImageIndex = (int)ImageIndexes.Database, ImageIndex = (int)ImageIndexes.Database };
                treeView1.Nodes.Add(node);
                var toolTip = string.Concat("Connection: ", conn.Description);

                try
                {
                    // Any failure while reading the ODBC details is swallowed and leaves only the
                    // description line in the tooltip.
                    if (conn.ODBCConnection != null)
                    {
                        toolTip += string.Format("\nConnection: {0}", conn.ODBCConnection.Connection);
                        toolTip += string.Format("\n\nQuery: {0}", conn.ODBCConnection.CommandText);
                    }
                }
                catch
                {
                }

                node.ToolTipText = toolTip;

                foreach (Microsoft.Office.Interop.Excel.Range rng in conn.Ranges)
                {
                    bool visible = false;

                    // RangesToSearch is rebuilt for each range of each connection. A range is
                    // shown once any search range intersects it, and a failing Intersect counts as
                    // no match.
                    foreach (var r in RangesToSearch)
                    {
                        try
                        {
                            if (ServiceRegistry.GetAppServices().App.Intersect(r, rng, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing,
                               missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing) != null)
                            {
                                visible = true;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (visible)
                    {
                        // Shows the address only and is tagged with the connection range for
                        // selection.
                        var subNode = new TreeNode(rng.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""));
                        subNode.Tag = rng;
                        subNode.SelectedImageIndex = subNode.ImageIndex = (int)ImageIndexes.MultipleCells;
                        node.Nodes.Add(subNode);
                    }
                }
            }
        }

        #endregion
        
        #region Invalid Data

        /// <summary>
        /// For each search range, collects the cells returned by the validation helper and adds the
        /// sheet node only when there are some. The cells are listed with the warning icon; an
        /// error on one sheet skips that sheet.
        /// </summary>
        private void PopulateInvalidData()
        {
            foreach (var rngToSearch in RangesToSearch)
            {
                var ws = rngToSearch.Worksheet;

                var sheetNode = new TreeNode(ws.Name)
                {
                    SelectedImageIndex = ws.Visible == XlSheetVisibility.xlSheetVisible
                        ? (int)ImageIndexes.Sheet
                        : (int)ImageIndexes.HiddenSheet,
                    ImageIndex = ws.Visible == XlSheetVisibility.xlSheetVisible
                        ? (int)ImageIndexes.Sheet
                        : (int)ImageIndexes.HiddenSheet
                };
                
                try
                {
                    var invalidRngs = rngToSearch.FindVisibleCellsWithListOrformulaDataValidation();

                    if (invalidRngs != null)
                    {
                        Microsoft.Office.Interop.Excel.Range rngs = null;

                        // Iterating a Range yields its single cells, and unioning them back lets
                        // neighbouring cells form the areas listed below.
                        foreach (Microsoft.Office.Interop.Excel.Range rng in invalidRngs)
                            if (rngs == null)
                                rngs = rng;
                            else
                                rngs = ApplicationExtensions.UnionRanges(ExcelDnaHelper.Instance.App, rngs, rng, false);

                        foreach (Microsoft.Office.Interop.Excel.Range area in rngs.Areas)
                        {
                            if (area.Cells.CellCount() == 1)
                            {
                                var rng = area.Cells.ToSingleCell();
                                // The label shows the cell's displayed value, e.g. "D7   Value:
                                // 12".
                                var key = string.Format(@"{0}   Value: {1}", rng.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), rng.Text);
                                var cell = sheetNode.Nodes.Add(key);
                                cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaWarning;
                                cell.Tag = rng;
                                continue;
                            }

                            var text = string.Format(@"{0}   ({1} cells)",
                                area.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                                area.Cells.CellCount());

                            // Group nodes here set no icon index of their own, so they use the
                            // tree default.
                            var node = sheetNode.Nodes.Add(text);
                            node.Tag = area;

                            foreach (Microsoft.Office.Interop.Excel.Range rng in area.Cells)
                            {
                                var key = string.Format(@"{0}   Value: {1}", rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), rng.Text);
                                var cell = node.Nodes.Add(key);
                                cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaWarning;
                                cell.Tag = rng;
                            }
                        }

                        treeView1.Nodes.Add(sheetNode);
                    }
                }
                catch
                {
                }
            }
        }

        #endregion
        
        #endregion

        #endregion

        #region Control event handlers

        /// <summary>
        /// Releases mouse capture, then rebuilds with a forced refresh, so Find always recomputes
        /// the external-link cache.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            buttonRefresh.Capture = false;
            Populate(true);
        }

        /// <summary>
        /// Double-click selects a tagged Range with screen updating and events off. The finally
        /// block restores both, including after the hidden-sheet early return.
        /// </summary>
        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var screenUpdating = ExcelDnaHelper.Instance.ScreenUpdating;
            var eventsEnabled = ExcelDnaHelper.Instance.EnableEvents;
            ExcelDnaHelper.Instance.ScreenUpdating = false;
            ExcelDnaHelper.Instance.EnableEvents = false;

            try
            {
                if (e.Node.Tag is Excel.Range)
                {
                    var rng = (Excel.Range)e.Node.Tag;

                    if (rng.Worksheet.Visible != XlSheetVisibility.xlSheetVisible)
                    {
                        MessageBox.Show(this, "Cannot select range as it is on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);

                        return;
                    }


                    // The sheet is activated first because Range.Select needs its worksheet to be
                    // active.
                    rng.Worksheet.Select();
                    rng.Select();
                }
            }
            finally
            {
                ExcelDnaHelper.Instance.ScreenUpdating = screenUpdating;
                ExcelDnaHelper.Instance.EnableEvents = eventsEnabled;
            }
        }

        /// <summary>
        /// Selects whatever the Tag holds: a Range or ChartObject after activating its visible
        /// sheet, a chart sheet directly, an embedded chart wrapper through the top-left cell of
        /// its object, or a worksheet. Any failure is swallowed.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Node.Tag is Excel.Range)
                {
                    var rng = (Excel.Range)e.Node.Tag;

                    if (rng.Worksheet.Visible != XlSheetVisibility.xlSheetVisible)
                    {
                        MessageBox.Show(this, "Cannot select range as it is on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    rng.Worksheet.Select();
                    rng.Select();
                }
                else if (e.Node.Tag is ChartObject)
                {
                    var ch = (Excel.ChartObject)e.Node.Tag;
                    var ws = (Worksheet)ch.Parent;

                    if (ws.Visible != XlSheetVisibility.xlSheetVisible)
                    {
                        MessageBox.Show(this, "Cannot select chart object as it is on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    ws.Select();
                    ch.Select();
                }
                else if (e.Node.Tag is Excel.Chart)
                ((_Chart)e.Node.Tag).Select();
                else if (e.Node.Tag is JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)
                {
                    var c = (JalbeVex.CommonForExcelAddins.ExtensionMethods.WorkbookExtensions.ChartWrapper)e.Node.Tag;

                    if (((_Chart)c.GetChart()).Parent is Excel.ChartObject)
                    {
                        var o = (Excel.ChartObject)((_Chart)c.GetChart()).Parent;
                        ((Worksheet)o.Parent).Select();
                        o.TopLeftCell.Select();
                    }
                }
                else if (e.Node.Tag is Worksheet)
                {
                    var sheet = (Worksheet)e.Node.Tag;

                    if (sheet.Visible != XlSheetVisibility.xlSheetVisible)
                    {
                        MessageBox.Show(this, "Cannot select range as it is on a hidden worksheet.", "Hidden Worksheet", MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);

                        return;
                    }

                    sheet.Select();
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Shows a hand cursor only over nodes tagged with a Range.
        /// </summary>
        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
            TreeViewHitTestInfo info = treeView1.HitTest(e.Location);

            if (info.Node != null && info.Node.Tag is Excel.Range)
            {
                if (Cursor != Cursors.Hand)
                    Cursor = Cursors.Hand;
            }
            else
            {
                if (Cursor != Cursors.Default)
                    Cursor = Cursors.Default;
            }
        }

        #region Control Option Event Handlers

        /// <summary>
        /// Maps the find box's item text to DisplayType and parses SearchLocation from the other
        /// box's text with spaces removed, e.g. "Current Sheet" becomes CurrentSheet. Item texts
        /// must therefore match the enum names that way; an unknown find text throws.
        /// </summary>
        private void comboBoxFind_SelectedIndexChanged(object sender, EventArgs e)
        {
            var findSelection = comboBoxFind.SelectedItem.ToString();

            if (findSelection == @"Comments")
                DisplayType = CellDisplayTypes.Comments;
            else if (findSelection == @"Data Connections")
                DisplayType = CellDisplayTypes.DataConnections;
            else if (findSelection == @"Errors")
                DisplayType = CellDisplayTypes.Errors;
            else if (findSelection == @"External Links")
                DisplayType = CellDisplayTypes.ExternalLinks;
            else if (findSelection == @"Invalid Data")
                DisplayType = CellDisplayTypes.InvalidData;
            else
                throw new NotImplementedException("DisplayType not handled yet: " + DisplayType.ToString());

            // External-link mode searches the whole workbook, so the location controls are hidden.
            labelLookIn.Visible = comboBoxSearchLocation.Visible = !(DisplayType == CellDisplayTypes.ExternalLinks);
            var locSelection = comboBoxSearchLocation.SelectedItem.ToString().Replace(" ", "");
            SearchLocation = (Common.Enums.SearchLocations)Enum.Parse(typeof(Common.Enums.SearchLocations), locSelection);
            // Only the options panel of the active mode is shown and brought to the front.
            panelOptionsForExternalLinks.Visible = DisplayType == CellDisplayTypes.ExternalLinks;
            panelOptionsForErrors.Visible = DisplayType == CellDisplayTypes.Errors;

            if (panelOptionsForExternalLinks.Visible)
                panelOptionsForExternalLinks.BringToFront();
            else if (panelOptionsForErrors.Visible)
                panelOptionsForErrors.BringToFront();
        }

        /// <summary>
        /// Writes the tree to a worksheet as a table. Each leaf node becomes one row holding the
        /// texts on its path from the top, padded to the deepest level, under headers Column0,
        /// Column1 and so on. The output sheet is reused or created, its used range cleared and any
        /// previous result table deleted.
        /// </summary>
        private void buttonSaveToSheet_Click(object sender, EventArgs e)
        {
            var outputSheetName = "Workbook Detective";
            var sh = ((Worksheet)ExcelDnaHelper.Instance.App.GetWorksheets().SingleOrDefault(s => s is Worksheet && ((Worksheet)s).Name == outputSheetName));

            // A missing output sheet is added and named before screen updating is switched off.
            if (sh == null)
            {
                sh = (Worksheet)ExcelDnaHelper.Instance.App.Worksheets.Add();
                sh.Name = outputSheetName;
            }

            sh.UsedRange.Clear();

            try
            {
                ExcelDnaHelper.Instance.ScreenUpdating = false;
                ExcelDnaHelper.Instance.EnableEvents = false;
                // Deletes the previous result table so the new one can take the same name.
                var t = sh.ListObjects.Cast<ListObject>().SingleOrDefault(l => l.Name == "WorkbookDetectiveResultTable");

                if (t != null)
                    t.Delete();

                var maxDepth = 0;

                // maxDepth counts levels; Sheet1 > Formula Errors > "A1: #DIV/0!" gives 3.
                foreach (TreeNode node in treeView1.Nodes)
                    maxDepth = Math.Max(maxDepth, GetDeepestChildNodeLevel(node));

                var list = new List<List<object>>();

                foreach (TreeNode node in treeView1.Nodes)
                    WriteNodesToSheet(node, ref list);

                // Shorter paths are padded with empty strings, so every row has exactly maxDepth
                // values.
                foreach (var itm in list)
                    while (itm.Count < maxDepth)
                        itm.Add("");

                // Header row; xlYes below marks the first row as headers.
                list.Insert(0, new List<object>());

                for (var i = 0; i < maxDepth; i++)
                    list[0].Add(string.Format(@"Column{0}", i));

                var numRows = list.Count;
                var numCols = maxDepth;
                var values = new object[numRows, numCols];

                // Copies the jagged list into a rectangular array, so the whole block is written
                // with one Value2 assignment.
                for (var row = 1; row <= numRows; row++)
                    for (var col = 1; col <= numCols; col++)
                        values[row - 1, col - 1] = list[row - 1][col - 1];

                var topLeftCell = (Microsoft.Office.Interop.Excel.Range)sh.Cells[1, 1];
                var bottomRightCell = (Microsoft.Office.Interop.Excel.Range)sh.Cells[numRows, numCols];
                var rng = sh.get_Range(topLeftCell, bottomRightCell);
                rng.Value2 = values;
                // The written block becomes a table with a fixed name, which the next save looks
                // for.
                t = sh.ListObjects.Add(XlListObjectSourceType.xlSrcRange,
                        rng, null, XlYesNoGuess.xlYes, missing);
                t.Name = "WorkbookDetectiveResultTable";
            }
            finally
            {
                ExcelDnaHelper.Instance.ScreenUpdating = true;
                ExcelDnaHelper.Instance.EnableEvents = true;
            }

            sh.Activate();
        }

        /// <summary>
        /// A leaf counts 1 and each parent adds one to its deepest child, so a root with one
        /// grandchild gives 3.
        /// </summary>
        private int GetDeepestChildNodeLevel(TreeNode node)
        {
            var list = node.Nodes.Cast<TreeNode>().Select(subNode => GetDeepestChildNodeLevel(subNode));
            return (list.Count() > 0) ? list.Max() + 1 : 1;
        }

        /// <summary>
        /// Depth-first, so rows come out in tree order. Parents add no row of their own; a
        /// top-level node without children is itself a leaf and yields a one-cell row.
        /// </summary>
        private void WriteNodesToSheet(TreeNode node, ref List<List<object>> values)
        {
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode subNode in node.Nodes)
                    WriteNodesToSheet(subNode, ref values);

                return;
            }

            var list = new List<object>();
            values.Add(list);
            list.Add(node.Text);
            var n = node.Parent;

            while (n != null)
            {
                list.Insert(0, n.Text);
                n = n.Parent;
            }
        }

        /// <summary>
        /// Switching views unchecks one radio and checks the other, and only the newly checked one
        /// repopulates, reusing the cached link model.
        /// </summary>
        private void radioButtonExternalLinksView2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonExternalLinksView2.Checked)
                Populate();
        }

        /// <summary>
        /// Same as the other view's handler; no forced refresh, so the cached link model is reused.
        /// </summary>
        private void radioButtonExternalLinksView1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonExternalLinksView1.Checked)
                Populate();
        }

        private void buttonCollapseAll_Click(object sender, EventArgs e)
        {
            treeView1.CollapseAll();
        }

        private void buttonExpandAll_Click(object sender, EventArgs e)
        {
            treeView1.ExpandAll();
        }

        /// <summary>
        /// Same as clicking the cancel picture: asks the worker to stop and ends the sheet loop in
        /// PopulateInternal.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            backgroundWorker1.CancelAsync();
            Cancelled = true;
        }

        #endregion

        #region BackgroundWorker event handlers

        /// <summary>
        /// Runs on the worker thread but does no Excel work here. Each range goes to
        /// ProcessBatchOfPossibleErrorCells, which Invokes onto the UI thread, so ranges are
        /// checked one at a time and the UI can paint progress in between.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                long i = 0;
                
                foreach (var key in BatchesOfCellsToProcess.Keys)
                {
                    // Each batch starts with no hits, so a rerun never merges into earlier
                    // results.
                    key.CellsWithErrors = null;

                    foreach (var rng in BatchesOfCellsToProcess[key])
                    {
                        // Reports the cells already done before this range. Ranges of 500 then 300
                        // cells report 0 and then 500, which stays below the Maximum of 800.
                        backgroundWorker1.ReportProgress((int)i);

                        // On cancel the loop returns and RunWorkerCompleted still runs, showing
                        // only the hits found so far.
                        if (backgroundWorker1.CancellationPending)
                            return;
                        ProcessBatchOfPossibleErrorCells(key.SheetName, rng, key);
                        i += rng.CellCount();
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogError(ex);
            }
        }

        /// <summary>
        /// ProgressPercentage carries the raw cell count, matching the cell-based Maximum set in
        /// PopulateInternal.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread. It builds one node for each batch that found anything and
        /// attaches it under that batch's sheet node, removes top-level nodes left with no
        /// children, and ends the run through EnableAfterRun.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                ServiceRegistry.GetLogger()?.LogError(e.Error);

            foreach (var batch in BatchesOfCellsToProcess.Keys)
            {
                var text = string.Format(@"{0}", batch.Text);
                var batchNode = new TreeNode(text) { SelectedImageIndex = (int)ImageIndexes.Arrow, ImageIndex = (int)ImageIndexes.Arrow };
                var rngs = batch.CellsWithErrors;
                
                if (rngs == null)
                    continue;

                // Areas and Cells are 1-based COM collections. One-cell areas become leaves, and
                // larger ones become a group node with a child per cell, reached by linear index.
                for (var i = 1; i <= rngs.Areas.Count; i++)
                {
                    var rng = rngs.Areas[i];

                    if (rng.Cells.CellCount() == 1)
                    {
                        var singleCell = rng.Cells.ToSingleCell();
                        // The leaf text is the address and the cell's displayed text, and the leaf
                        // is tagged with the cell for selection.
                        var key = string.Format(@"{0}: {1}", singleCell.get_Address(false, false, Excel.XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), singleCell.Text.ToString());
                        var cell = batchNode.Nodes.Add(key);
                        cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaWarning;
                        cell.Tag = singleCell;
                        singleCell = null;
                        continue;
                    }

                    var t = string.Format(@"{0}   ({1} cells)",
                        rng.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""),
                        rng.Cells.CellCount());

                    var node = batchNode.Nodes.Add(t);
                    node.SelectedImageIndex = node.ImageIndex = (int)ImageIndexes.MultipleCells;

                    for (var ii = 1; ii <= rng.Cells.CellCount(); ii++)
                    {
                        var rngC = (Excel.Range)rng.Cells[ii, missing];
                        var key = string.Format(@"{0}: {1}", rngC.get_Address(false, false, XlReferenceStyle.xlA1, missing, missing).Replace("$", ""), rngC.Text.ToString());
                        var cell = node.Nodes.Add(key);
                        cell.SelectedImageIndex = cell.ImageIndex = (int)ImageIndexes.FormulaWarning;
                        cell.Tag = rngC;
                        rngC = null;
                    }

                    node.Tag = rng;
                }

                // Attached to the sheet node captured when the batch was queued; that node is
                // already in the tree.
                batch.SheetNode.Nodes.Add(batchNode);
                rngs = null;

            }

            #region Remove Empty Nodes 

            // Walks backwards so removing a node does not shift the ones still to visit. This also
            // drops the "No Cells Found" placeholder added earlier.
            for (var i = treeView1.Nodes.Count - 1; i >= 0; i--)
            {
                var nd = treeView1.Nodes[i];
                
                if (nd.Nodes.Count == 0)
                    nd.Remove();
            }

            if (treeView1.Nodes.Count == 0)
                treeView1.Nodes.Add("No Cells Found");

            #endregion

            EnableAfterRun();
        }

        #endregion
        
        /// <summary>
        /// Re-enters itself on the UI thread, then folds this range's hits into the batch. The
        /// first call sets CellsWithErrors directly, even to null, and later calls union only
        /// non-null hits.
        /// </summary>
        private void ProcessBatchOfPossibleErrorCells(string sheetName, Microsoft.Office.Interop.Excel.Range range, BatchJob batchJob)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => ProcessBatchOfPossibleErrorCells(sheetName, range, batchJob)));
                return;
            }

            if (batchJob.CellsWithErrors == null)
                batchJob.CellsWithErrors = FindErrorCells(range, batchJob.ErrorType);
            else
            {
                var errorCells = FindErrorCells(range, batchJob.ErrorType);

                if (errorCells != null)
                    batchJob.CellsWithErrors = ApplicationExtensions.UnionRanges(ExcelDnaHelper.Instance.App, batchJob.CellsWithErrors, errorCells, false);
            }
        }
        
        private void flowLayoutPanel2_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Sets both cancel signals: CancelAsync for the worker and Cancelled for the sheet loop.
        /// </summary>
        private void pictureBoxCancel_Click(object sender, EventArgs e)
        {
            backgroundWorker1.CancelAsync();
            Cancelled = true;
        }

        #endregion

        #region Select Deselect All Checkbox

        /// <summary>
        /// Guards against re-entry: while it is true, changes made in code to the ALL box or to the
        /// eight boxes skip their handlers' logic.
        /// </summary>
        private bool IsSettingToggleCheckboxes = false;

        /// <summary>
        /// A three-state box cycles Unchecked, Checked, Indeterminate on clicks. Checked sets all
        /// eight boxes, any other state clears them, and a clicked Indeterminate state is turned
        /// into Unchecked to match.
        /// </summary>
        private void checkBoxSelectAll_CheckStateChanged(object sender, EventArgs e)
        {
            if (IsSettingToggleCheckboxes)
                return;

            IsSettingToggleCheckboxes = true;
            var check = checkBoxSelectAll.CheckState == CheckState.Checked;

            foreach (var cb in ToggleCheckboxes)
                cb.Checked = check;

            if (checkBoxSelectAll.CheckState == CheckState.Indeterminate)
                checkBoxSelectAll.CheckState = CheckState.Unchecked;

            IsSettingToggleCheckboxes = false;
        }

        /// <summary>
        /// Each of the eight boxes refreshes the ALL box when changed, except while the flag shows
        /// the ALL box is driving the change.
        /// </summary>
        private void InitCheckboxToggles()
        {
            foreach (var cb in ToggleCheckboxes)
                cb.CheckedChanged += delegate
                {
                    if (IsSettingToggleCheckboxes)
                        return;
                    UpdateToggle();
                };
        }

        /// <summary>
        /// Saves and restores the flag instead of clearing it, so a call made while the flag is
        /// already set leaves it set. If all eight boxes are equal, the ALL box takes their value;
        /// any mix makes it Indeterminate.
        /// </summary>
        private void UpdateToggle()
        {
            var x = IsSettingToggleCheckboxes;
            IsSettingToggleCheckboxes = true;
            var firstValue = ToggleCheckboxes[0].Checked;

            if (ToggleCheckboxes.Any(t => t.Checked != firstValue))
                checkBoxSelectAll.CheckState = CheckState.Indeterminate;
            else
                checkBoxSelectAll.Checked = firstValue;

            IsSettingToggleCheckboxes = x;
        }

        /// <summary>
        /// Builds a new list on every read. Index 0 is the empty-cell-references box, which
        /// UpdateToggle compares the others against.
        /// </summary>
        private List<System.Windows.Forms.CheckBox> ToggleCheckboxes
        {
            get
            {
                return new List<System.Windows.Forms.CheckBox>()
                {
                    checkBoxErrorsEmptyCellReferences,
                    checkBoxErrorsFormulas,
                    checkBoxErrorsInconsistentFormulas,
                    checkBoxErrorsListDataValidation,
                    checkBoxErrorsNumberAsText,
                    checkBoxErrorsOmittedCells,
                    checkBoxErrorsTextDates,
                    checkBoxErrorsUnlockedFormulaCells,
                };
            }
        }
        
        #endregion

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// components holds imageList1 and toolTip1, which are disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.Windows.Forms.Panel panel1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Populate methods tag nodes with Range, ChartObject, Chart, ChartWrapper or name and
        /// chart key-value pairs; the click handler acts on Range, ChartObject, Chart, ChartWrapper
        /// and Worksheet tags.
        /// </summary>
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Label labelFindCellsWith;
        private System.Windows.Forms.ComboBox comboBoxFind;
        private System.Windows.Forms.Panel panelOptionsForExternalLinks;
        /// <summary>
        /// Checked by default; selects the external mapping view built by PopulateExternalFiles.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonExternalLinksView1;
        /// <summary>
        /// Selects the local mapping view built by PopulateExternalinks.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonExternalLinksView2;
        private System.Windows.Forms.Panel panelOptionsForErrors;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panelOptions;
        private System.Windows.Forms.ComboBox comboBoxSearchLocation;
        private System.Windows.Forms.Label labelLookIn;
        private System.Windows.Forms.Button buttonSaveToSheet;
        private System.Windows.Forms.CheckBox checkBoxExternalLinksNames;
        private System.Windows.Forms.CheckBox checkBoxExternalLinksCellFormulas;
        private System.Windows.Forms.CheckBox checkBoxExternalLinksCharts;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button buttonExpandAll;
        private System.Windows.Forms.Button buttonCollapseAll;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Reports progress and supports cancellation; DoWork walks BatchesOfCellsToProcess.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.PictureBox pictureBoxCancel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.CheckBox checkBoxErrorsFormulas;
        private System.Windows.Forms.CheckBox checkBoxErrorsInconsistentFormulas;
        private System.Windows.Forms.CheckBox checkBoxErrorsEmptyCellReferences;
        private System.Windows.Forms.CheckBox checkBoxErrorsListDataValidation;
        private System.Windows.Forms.CheckBox checkBoxErrorsNumberAsText;
        private System.Windows.Forms.CheckBox checkBoxErrorsOmittedCells;
        private System.Windows.Forms.CheckBox checkBoxErrorsTextDates;
        private System.Windows.Forms.CheckBox checkBoxErrorsUnlockedFormulaCells;
        /// <summary>
        /// Three-state ALL box over the eight error-check boxes.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxSelectAll;

        /// <summary>
        /// Lays out the top panel with the mode and location combo boxes, the options panels and
        /// the Find and Save buttons, and lets the tree fill the rest. The constructor relies on
        /// the item order in both combo boxes. The default view radio is checked before its handler
        /// is attached, so loading does not start a populate.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JalbeVex.FormulaSpy.AuditTools.Detective.CommentsViewer));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonExpandAll = new System.Windows.Forms.Button();
            this.pictureBoxCancel = new System.Windows.Forms.PictureBox();
            this.buttonCollapseAll = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonSaveToSheet = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.labelFindCellsWith = new System.Windows.Forms.Label();
            this.comboBoxFind = new System.Windows.Forms.ComboBox();
            this.labelLookIn = new System.Windows.Forms.Label();
            this.comboBoxSearchLocation = new System.Windows.Forms.ComboBox();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.panelOptionsForExternalLinks = new System.Windows.Forms.Panel();
            this.checkBoxExternalLinksCharts = new System.Windows.Forms.CheckBox();
            this.checkBoxExternalLinksNames = new System.Windows.Forms.CheckBox();
            this.checkBoxExternalLinksCellFormulas = new System.Windows.Forms.CheckBox();
            this.radioButtonExternalLinksView2 = new System.Windows.Forms.RadioButton();
            this.radioButtonExternalLinksView1 = new System.Windows.Forms.RadioButton();
            this.panelOptionsForErrors = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.checkBoxSelectAll = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsFormulas = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsInconsistentFormulas = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsEmptyCellReferences = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsListDataValidation = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsNumberAsText = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsOmittedCells = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsTextDates = new System.Windows.Forms.CheckBox();
            this.checkBoxErrorsUnlockedFormulaCells = new System.Windows.Forms.CheckBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCancel)).BeginInit();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panelOptions.SuspendLayout();
            this.panelOptionsForExternalLinks.SuspendLayout();
            this.panelOptionsForErrors.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.flowLayoutPanel3);
            this.panel1.Controls.Add(this.flowLayoutPanel2);
            this.panel1.Controls.Add(this.panelOptions);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(766, 236);
            this.panel1.TabIndex = 0;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.buttonExpandAll);
            this.panel2.Controls.Add(this.pictureBoxCancel);
            this.panel2.Controls.Add(this.buttonCollapseAll);
            this.panel2.Controls.Add(this.progressBar1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 209);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(766, 27);
            this.panel2.TabIndex = 21;
            // 
            // buttonExpandAll
            // 
            this.buttonExpandAll.Image = ((System.Drawing.Image)(resources.GetObject("buttonExpandAll.Image")));
            this.buttonExpandAll.Location = new System.Drawing.Point(28, 2);
            this.buttonExpandAll.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.buttonExpandAll.Name = "buttonExpandAll";
            this.buttonExpandAll.Size = new System.Drawing.Size(19, 20);
            this.buttonExpandAll.TabIndex = 16;
            this.buttonExpandAll.Text = "+";
            this.toolTip1.SetToolTip(this.buttonExpandAll, "Expand all nodes in the tree");
            this.buttonExpandAll.UseVisualStyleBackColor = true;
            this.buttonExpandAll.Click += new System.EventHandler(this.buttonExpandAll_Click);
            // 
            // pictureBoxCancel
            // 
            this.pictureBoxCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxCancel.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxCancel.Image")));
            this.pictureBoxCancel.Location = new System.Drawing.Point(747, 2);
            this.pictureBoxCancel.Name = "pictureBoxCancel";
            this.pictureBoxCancel.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxCancel.TabIndex = 21;
            this.pictureBoxCancel.TabStop = false;
            this.pictureBoxCancel.Click += new System.EventHandler(this.pictureBoxCancel_Click);
            // 
            // buttonCollapseAll
            // 
            this.buttonCollapseAll.Image = ((System.Drawing.Image)(resources.GetObject("buttonCollapseAll.Image")));
            this.buttonCollapseAll.Location = new System.Drawing.Point(5, 2);
            this.buttonCollapseAll.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.buttonCollapseAll.Name = "buttonCollapseAll";
            this.buttonCollapseAll.Size = new System.Drawing.Size(19, 20);
            this.buttonCollapseAll.TabIndex = 15;
            this.buttonCollapseAll.Text = "-";
            this.toolTip1.SetToolTip(this.buttonCollapseAll, "Collapse the tree");
            this.buttonCollapseAll.UseVisualStyleBackColor = true;
            this.buttonCollapseAll.Click += new System.EventHandler(this.buttonCollapseAll_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(51, 0);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(691, 20);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 17;
            this.progressBar1.Visible = false;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.Controls.Add(this.buttonRefresh);
            this.flowLayoutPanel3.Controls.Add(this.buttonSaveToSheet);
            this.flowLayoutPanel3.Location = new System.Drawing.Point(587, 169);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(176, 34);
            this.flowLayoutPanel3.TabIndex = 20;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.AutoSize = true;
            this.buttonRefresh.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("buttonRefresh.Image")));
            this.buttonRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonRefresh.Location = new System.Drawing.Point(2, 2);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(61, 30);
            this.buttonRefresh.TabIndex = 0;
            this.buttonRefresh.Text = "        Find";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonSaveToSheet
            // 
            this.buttonSaveToSheet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSaveToSheet.AutoSize = true;
            this.buttonSaveToSheet.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSaveToSheet.Image = ((System.Drawing.Image)(resources.GetObject("buttonSaveToSheet.Image")));
            this.buttonSaveToSheet.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSaveToSheet.Location = new System.Drawing.Point(67, 2);
            this.buttonSaveToSheet.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.buttonSaveToSheet.Name = "buttonSaveToSheet";
            this.buttonSaveToSheet.Size = new System.Drawing.Size(107, 30);
            this.buttonSaveToSheet.TabIndex = 14;
            this.buttonSaveToSheet.Text = "        Save to sheet";
            this.buttonSaveToSheet.UseVisualStyleBackColor = true;
            this.buttonSaveToSheet.Click += new System.EventHandler(this.buttonSaveToSheet_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.BackColor = System.Drawing.Color.LightGray;
            this.flowLayoutPanel2.Controls.Add(this.labelFindCellsWith);
            this.flowLayoutPanel2.Controls.Add(this.comboBoxFind);
            this.flowLayoutPanel2.Controls.Add(this.labelLookIn);
            this.flowLayoutPanel2.Controls.Add(this.comboBoxSearchLocation);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(766, 29);
            this.flowLayoutPanel2.TabIndex = 19;
            this.flowLayoutPanel2.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanel2_Paint);
            // 
            // labelFindCellsWith
            // 
            this.labelFindCellsWith.AutoSize = true;
            this.labelFindCellsWith.Location = new System.Drawing.Point(2, 5);
            this.labelFindCellsWith.Margin = new System.Windows.Forms.Padding(2, 5, 2, 0);
            this.labelFindCellsWith.Name = "labelFindCellsWith";
            this.labelFindCellsWith.Size = new System.Drawing.Size(76, 13);
            this.labelFindCellsWith.TabIndex = 3;
            this.labelFindCellsWith.Text = "Find cells with:";
            // 
            // comboBoxFind
            // 
            this.comboBoxFind.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFind.FormattingEnabled = true;
            this.comboBoxFind.Items.AddRange(new object[] {
            "Comments",
            "Errors",
            "External Links",
            "Data Connections",
            "Invalid Data"});
            this.comboBoxFind.Location = new System.Drawing.Point(82, 2);
            this.comboBoxFind.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.comboBoxFind.Name = "comboBoxFind";
            this.comboBoxFind.Size = new System.Drawing.Size(128, 21);
            this.comboBoxFind.TabIndex = 8;
            this.comboBoxFind.SelectedIndexChanged += new System.EventHandler(this.comboBoxFind_SelectedIndexChanged);
            // 
            // labelLookIn
            // 
            this.labelLookIn.AutoSize = true;
            this.labelLookIn.Location = new System.Drawing.Point(214, 5);
            this.labelLookIn.Margin = new System.Windows.Forms.Padding(2, 5, 2, 0);
            this.labelLookIn.Name = "labelLookIn";
            this.labelLookIn.Size = new System.Drawing.Size(45, 13);
            this.labelLookIn.TabIndex = 12;
            this.labelLookIn.Text = "Look in:";
            // 
            // comboBoxSearchLocation
            // 
            this.comboBoxSearchLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSearchLocation.FormattingEnabled = true;
            this.comboBoxSearchLocation.Items.AddRange(new object[] {
            "Selection",
            "Current Sheet",
            "All Sheets"});
            this.comboBoxSearchLocation.Location = new System.Drawing.Point(263, 2);
            this.comboBoxSearchLocation.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.comboBoxSearchLocation.Name = "comboBoxSearchLocation";
            this.comboBoxSearchLocation.Size = new System.Drawing.Size(128, 21);
            this.comboBoxSearchLocation.TabIndex = 13;
            // 
            // panelOptions
            // 
            this.panelOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelOptions.Controls.Add(this.panelOptionsForExternalLinks);
            this.panelOptions.Controls.Add(this.panelOptionsForErrors);
            this.panelOptions.Location = new System.Drawing.Point(2, 32);
            this.panelOptions.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(762, 133);
            this.panelOptions.TabIndex = 11;
            // 
            // panelOptionsForExternalLinks
            // 
            this.panelOptionsForExternalLinks.BackColor = System.Drawing.Color.LightGray;
            this.panelOptionsForExternalLinks.Controls.Add(this.checkBoxExternalLinksCharts);
            this.panelOptionsForExternalLinks.Controls.Add(this.checkBoxExternalLinksNames);
            this.panelOptionsForExternalLinks.Controls.Add(this.checkBoxExternalLinksCellFormulas);
            this.panelOptionsForExternalLinks.Controls.Add(this.radioButtonExternalLinksView2);
            this.panelOptionsForExternalLinks.Controls.Add(this.radioButtonExternalLinksView1);
            this.panelOptionsForExternalLinks.Location = new System.Drawing.Point(326, 15);
            this.panelOptionsForExternalLinks.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.panelOptionsForExternalLinks.Name = "panelOptionsForExternalLinks";
            this.panelOptionsForExternalLinks.Size = new System.Drawing.Size(289, 116);
            this.panelOptionsForExternalLinks.TabIndex = 9;
            // 
            // checkBoxExternalLinksCharts
            // 
            this.checkBoxExternalLinksCharts.AutoSize = true;
            this.checkBoxExternalLinksCharts.Checked = true;
            this.checkBoxExternalLinksCharts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExternalLinksCharts.Location = new System.Drawing.Point(7, 71);
            this.checkBoxExternalLinksCharts.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.checkBoxExternalLinksCharts.Name = "checkBoxExternalLinksCharts";
            this.checkBoxExternalLinksCharts.Size = new System.Drawing.Size(56, 17);
            this.checkBoxExternalLinksCharts.TabIndex = 5;
            this.checkBoxExternalLinksCharts.Text = "Charts";
            this.checkBoxExternalLinksCharts.UseVisualStyleBackColor = true;
            // 
            // checkBoxExternalLinksNames
            // 
            this.checkBoxExternalLinksNames.AutoSize = true;
            this.checkBoxExternalLinksNames.Checked = true;
            this.checkBoxExternalLinksNames.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExternalLinksNames.Location = new System.Drawing.Point(7, 47);
            this.checkBoxExternalLinksNames.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.checkBoxExternalLinksNames.Name = "checkBoxExternalLinksNames";
            this.checkBoxExternalLinksNames.Size = new System.Drawing.Size(59, 17);
            this.checkBoxExternalLinksNames.TabIndex = 3;
            this.checkBoxExternalLinksNames.Text = "Names";
            this.checkBoxExternalLinksNames.UseVisualStyleBackColor = true;
            // 
            // checkBoxExternalLinksCellFormulas
            // 
            this.checkBoxExternalLinksCellFormulas.AutoSize = true;
            this.checkBoxExternalLinksCellFormulas.Checked = true;
            this.checkBoxExternalLinksCellFormulas.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExternalLinksCellFormulas.Location = new System.Drawing.Point(7, 25);
            this.checkBoxExternalLinksCellFormulas.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.checkBoxExternalLinksCellFormulas.Name = "checkBoxExternalLinksCellFormulas";
            this.checkBoxExternalLinksCellFormulas.Size = new System.Drawing.Size(85, 17);
            this.checkBoxExternalLinksCellFormulas.TabIndex = 2;
            this.checkBoxExternalLinksCellFormulas.Text = "Cell formulas";
            this.checkBoxExternalLinksCellFormulas.UseVisualStyleBackColor = true;
            // 
            // radioButtonExternalLinksView2
            // 
            this.radioButtonExternalLinksView2.AutoSize = true;
            this.radioButtonExternalLinksView2.Location = new System.Drawing.Point(143, 2);
            this.radioButtonExternalLinksView2.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.radioButtonExternalLinksView2.Name = "radioButtonExternalLinksView2";
            this.radioButtonExternalLinksView2.Size = new System.Drawing.Size(119, 17);
            this.radioButtonExternalLinksView2.TabIndex = 1;
            this.radioButtonExternalLinksView2.Text = "Local mapping view";
            this.radioButtonExternalLinksView2.UseVisualStyleBackColor = true;
            this.radioButtonExternalLinksView2.CheckedChanged += new System.EventHandler(this.radioButtonExternalLinksView2_CheckedChanged);
            // 
            // radioButtonExternalLinksView1
            // 
            this.radioButtonExternalLinksView1.AutoSize = true;
            this.radioButtonExternalLinksView1.Checked = true;
            this.radioButtonExternalLinksView1.Location = new System.Drawing.Point(7, 2);
            this.radioButtonExternalLinksView1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.radioButtonExternalLinksView1.Name = "radioButtonExternalLinksView1";
            this.radioButtonExternalLinksView1.Size = new System.Drawing.Size(131, 17);
            this.radioButtonExternalLinksView1.TabIndex = 0;
            this.radioButtonExternalLinksView1.TabStop = true;
            this.radioButtonExternalLinksView1.Text = "External mapping view";
            this.radioButtonExternalLinksView1.UseVisualStyleBackColor = true;
            this.radioButtonExternalLinksView1.CheckedChanged += new System.EventHandler(this.radioButtonExternalLinksView1_CheckedChanged);
            // 
            // panelOptionsForErrors
            // 
            this.panelOptionsForErrors.Controls.Add(this.flowLayoutPanel1);
            this.panelOptionsForErrors.Location = new System.Drawing.Point(10, 15);
            this.panelOptionsForErrors.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.panelOptionsForErrors.Name = "panelOptionsForErrors";
            this.panelOptionsForErrors.Size = new System.Drawing.Size(301, 116);
            this.panelOptionsForErrors.TabIndex = 10;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.LightGray;
            this.flowLayoutPanel1.Controls.Add(this.checkBoxSelectAll);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsFormulas);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsInconsistentFormulas);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsEmptyCellReferences);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsListDataValidation);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsNumberAsText);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsOmittedCells);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsTextDates);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxErrorsUnlockedFormulaCells);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(301, 116);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // checkBoxSelectAll
            // 
            this.checkBoxSelectAll.AutoSize = true;
            this.checkBoxSelectAll.Location = new System.Drawing.Point(3, 3);
            this.checkBoxSelectAll.Name = "checkBoxSelectAll";
            this.checkBoxSelectAll.Size = new System.Drawing.Size(45, 17);
            this.checkBoxSelectAll.TabIndex = 28;
            this.checkBoxSelectAll.Text = "ALL";
            this.checkBoxSelectAll.ThreeState = true;
            this.checkBoxSelectAll.UseVisualStyleBackColor = true;
            this.checkBoxSelectAll.CheckStateChanged += new System.EventHandler(this.checkBoxSelectAll_CheckStateChanged);
            // 
            // checkBoxErrorsFormulas
            // 
            this.checkBoxErrorsFormulas.AutoSize = true;
            this.checkBoxErrorsFormulas.Location = new System.Drawing.Point(3, 26);
            this.checkBoxErrorsFormulas.Name = "checkBoxErrorsFormulas";
            this.checkBoxErrorsFormulas.Size = new System.Drawing.Size(92, 17);
            this.checkBoxErrorsFormulas.TabIndex = 20;
            this.checkBoxErrorsFormulas.Text = "Formula errors";
            this.checkBoxErrorsFormulas.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsInconsistentFormulas
            // 
            this.checkBoxErrorsInconsistentFormulas.AutoSize = true;
            this.checkBoxErrorsInconsistentFormulas.Location = new System.Drawing.Point(3, 49);
            this.checkBoxErrorsInconsistentFormulas.Name = "checkBoxErrorsInconsistentFormulas";
            this.checkBoxErrorsInconsistentFormulas.Size = new System.Drawing.Size(125, 17);
            this.checkBoxErrorsInconsistentFormulas.TabIndex = 21;
            this.checkBoxErrorsInconsistentFormulas.Text = "Inconsistent formulas";
            this.checkBoxErrorsInconsistentFormulas.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsEmptyCellReferences
            // 
            this.checkBoxErrorsEmptyCellReferences.AutoSize = true;
            this.checkBoxErrorsEmptyCellReferences.Location = new System.Drawing.Point(3, 72);
            this.checkBoxErrorsEmptyCellReferences.Name = "checkBoxErrorsEmptyCellReferences";
            this.checkBoxErrorsEmptyCellReferences.Size = new System.Drawing.Size(127, 17);
            this.checkBoxErrorsEmptyCellReferences.TabIndex = 22;
            this.checkBoxErrorsEmptyCellReferences.Text = "Empty cell references";
            this.checkBoxErrorsEmptyCellReferences.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsListDataValidation
            // 
            this.checkBoxErrorsListDataValidation.AutoSize = true;
            this.checkBoxErrorsListDataValidation.Location = new System.Drawing.Point(3, 95);
            this.checkBoxErrorsListDataValidation.Name = "checkBoxErrorsListDataValidation";
            this.checkBoxErrorsListDataValidation.Size = new System.Drawing.Size(135, 17);
            this.checkBoxErrorsListDataValidation.TabIndex = 23;
            this.checkBoxErrorsListDataValidation.Text = "Invalid data (validation)";
            this.checkBoxErrorsListDataValidation.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsNumberAsText
            // 
            this.checkBoxErrorsNumberAsText.AutoSize = true;
            this.checkBoxErrorsNumberAsText.Location = new System.Drawing.Point(144, 3);
            this.checkBoxErrorsNumberAsText.Name = "checkBoxErrorsNumberAsText";
            this.checkBoxErrorsNumberAsText.Size = new System.Drawing.Size(102, 17);
            this.checkBoxErrorsNumberAsText.TabIndex = 24;
            this.checkBoxErrorsNumberAsText.Text = "Numbers as text";
            this.checkBoxErrorsNumberAsText.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsOmittedCells
            // 
            this.checkBoxErrorsOmittedCells.AutoSize = true;
            this.checkBoxErrorsOmittedCells.Location = new System.Drawing.Point(144, 26);
            this.checkBoxErrorsOmittedCells.Name = "checkBoxErrorsOmittedCells";
            this.checkBoxErrorsOmittedCells.Size = new System.Drawing.Size(151, 17);
            this.checkBoxErrorsOmittedCells.TabIndex = 25;
            this.checkBoxErrorsOmittedCells.Text = "Formulas with omitted cells";
            this.checkBoxErrorsOmittedCells.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsTextDates
            // 
            this.checkBoxErrorsTextDates.AutoSize = true;
            this.checkBoxErrorsTextDates.Location = new System.Drawing.Point(144, 49);
            this.checkBoxErrorsTextDates.Name = "checkBoxErrorsTextDates";
            this.checkBoxErrorsTextDates.Size = new System.Drawing.Size(152, 17);
            this.checkBoxErrorsTextDates.TabIndex = 26;
            this.checkBoxErrorsTextDates.Text = "Text dates with 2-digit year";
            this.checkBoxErrorsTextDates.UseVisualStyleBackColor = true;
            // 
            // checkBoxErrorsUnlockedFormulaCells
            // 
            this.checkBoxErrorsUnlockedFormulaCells.AutoSize = true;
            this.checkBoxErrorsUnlockedFormulaCells.Location = new System.Drawing.Point(144, 72);
            this.checkBoxErrorsUnlockedFormulaCells.Name = "checkBoxErrorsUnlockedFormulaCells";
            this.checkBoxErrorsUnlockedFormulaCells.Size = new System.Drawing.Size(133, 17);
            this.checkBoxErrorsUnlockedFormulaCells.TabIndex = 27;
            this.checkBoxErrorsUnlockedFormulaCells.Text = "Unlocked formula cells";
            this.checkBoxErrorsUnlockedFormulaCells.UseVisualStyleBackColor = true;
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(0, 236);
            this.treeView1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowNodeToolTips = true;
            this.treeView1.Size = new System.Drawing.Size(766, 176);
            this.treeView1.TabIndex = 1;
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseDoubleClick);
            this.treeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            // The .resx holds no image stream; 14 blank images, one per ImageIndexes member, fill the list.
            for (var i = 0; i < 14; i++)
                this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "sheet.png");
            this.imageList1.Images.SetKeyName(1, "charts_color.png");
            this.imageList1.Images.SetKeyName(2, "cell.png");
            this.imageList1.Images.SetKeyName(3, "document_spreadsheet.png");
            this.imageList1.Images.SetKeyName(4, "db16.png");
            this.imageList1.Images.SetKeyName(5, "warning.png");
            this.imageList1.Images.SetKeyName(6, "cells_merge.png");
            this.imageList1.Images.SetKeyName(7, "format_text.png");
            this.imageList1.Images.SetKeyName(8, "charts-table.png");
            this.imageList1.Images.SetKeyName(9, "ov_import.png");
            this.imageList1.Images.SetKeyName(10, "function-error.png");
            this.imageList1.Images.SetKeyName(11, "function-warn.png");
            this.imageList1.Images.SetKeyName(12, "review_comments.png");
            this.imageList1.Images.SetKeyName(13, "sheet.png");
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // CommentsViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.panel1);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "CommentsViewer";
            this.Size = new System.Drawing.Size(766, 412);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCancel)).EndInit();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.panelOptions.ResumeLayout(false);
            this.panelOptionsForExternalLinks.ResumeLayout(false);
            this.panelOptionsForExternalLinks.PerformLayout();
            this.panelOptionsForErrors.ResumeLayout(false);
            this.panelOptionsForErrors.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
