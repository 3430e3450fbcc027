/*
 * Catalogues the styles an Excel range uses and the cells that carry each one. For each area of
 * the range, ReadStylesFromRange asks Excel for the area as XML Spreadsheet markup and parses it.
 * ReadStyles then adds each style not yet known to a dictionary keyed by style id, ReadWorkSheets
 * files each cell address under its style's id, and UpdateCellAddreses folds those cell lists into
 * block addresses. The dictionary is shared across areas and calls, so a style read once is
 * skipped later. Styles must be read before cells, because cell filing indexes the dictionary by
 * id and throws KeyNotFoundException for an id it lacks.
 */
using App.Extensions;
using CellReferences;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using HostSupport;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
    /// <summary>
    /// Holds no state of its own; everything it builds goes into the dictionary the caller passes
    /// in.
    /// </summary>
    public static class StyleHelper
    {
        #region Public Methods

        /// <summary>
        /// onlyConstants and onlyFormulas filter which cells are filed, forcedVirtualRelations
        /// pairs a style id with names to give it, useGridMode files every position of an area
        /// rather than only styled cells, and mode is compared with the SheetScopes strings.
        /// </summary>
        public static void ReadStylesFromRange(bool onlyConstants, bool onlyFormulas, Range workbookRange, Dictionary<string, GfhStyle> stylesDict, List<KeyValuePair<string, string>> forcedVirtualRelations, bool useGridMode, string mode)
        {
            foreach (Range areaRange in workbookRange.Areas)
            {
                Worksheet workSheet = areaRange.Worksheet;
                int rowIndex = areaRange.Row;
                int columnIndex = areaRange.Column;
                int rowCount = areaRange.RowCount();
                int columnCount = areaRange.ColumnCount();
                // The xlRangeValueXMLSpreadsheet form returns the whole area, styles and cells, as
                // one XML document string; an area that yields blank text is skipped.
                var objXmlSpreadsheet = (string)areaRange.get_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet);
                if (String.IsNullOrWhiteSpace(objXmlSpreadsheet))
                    continue;
                XmlNamespaceManager xmlNamespaceManager;
                XmlElement xmlElement;
                ReadWorkbookXmlData(objXmlSpreadsheet, out xmlNamespaceManager, out xmlElement);
                ReadStyles(xmlNamespaceManager, xmlElement, stylesDict, forcedVirtualRelations);
                // rowIndex and columnIndex are lowered by one inside ReadWorkSheets, but they are
                // re-read from each area at the top of the loop, so the shift never carries into
                // the next area.
                ReadWorkSheets(workSheet.Name, ref rowIndex, ref columnIndex, columnCount, onlyConstants, onlyFormulas, xmlNamespaceManager, xmlElement, stylesDict, useGridMode, mode);
                // Runs once per area and re-consolidates every address already filed for this
                // sheet; area addresses go into sets, so blocks found again are not stored twice.
                UpdateCellAddreses(workSheet, stylesDict);
            }
        }

        /// <summary>
        /// Registers the prefix "ss" for the XML Spreadsheet namespace, which every XPath query
        /// below depends on; without it the "ss:" queries would not resolve.
        /// </summary>
        private static void ReadWorkbookXmlData(string xmlSpreadsheet, out XmlNamespaceManager xmlNamespaceManager, out XmlElement xmlElement)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlSpreadsheet);
            xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            xmlNamespaceManager.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            xmlElement = xmlDocument.DocumentElement;
        }

        #endregion Public Methods

        /// <summary>
        /// Builds one GfhStyle per new style element, links it to its parent and, for unnamed
        /// styles, records how its properties differ from the named parent.
        /// </summary>
        private static void ReadStyles(XmlNamespaceManager xmlNamespaceManager, XmlElement xmlElement, Dictionary<string, GfhStyle> stylesDict, List<KeyValuePair<string, string>> forcedVirtualRelations)
        {
            foreach (XmlNode styleNode in xmlElement.SelectNodes(@"ss:Styles/ss:Style", xmlNamespaceManager))
            {
                string styleId = styleNode.Attributes["ss:ID"].Value;

                // The first reading of an id wins; a later area carrying the same id is ignored
                // even if its attributes differ.
                if (!stylesDict.ContainsKey(styleId))
                {
                    var parentId = styleNode.Attributes["ss:Parent"] == null ? null : styleNode.Attributes["ss:Parent"].Value;
                    var name = styleNode.Attributes["ss:Name"] == null ? null : styleNode.Attributes["ss:Name"].Value;
                    // Forced relations give a style a name and, when it has no parent, a virtual
                    // parent created under its own id plus " (virtual)".
                    var forcedParentIds = forcedVirtualRelations.Where(kv => kv.Key == styleId);
                    if (forcedParentIds.Count() > 0)
                    {
                        if (parentId == null)
                        {
                            // For a style "s21" with forced entries and no parent, this creates
                            // "s21 (virtual)", carrying the style's own name and marked as not
                            // named.
                            var virtualParetnId = styleId + " (virtual)";
                            if (!stylesDict.ContainsKey(virtualParetnId)) stylesDict.Add(virtualParetnId, new GfhStyle(virtualParetnId, name, parentId, false));
                            parentId = virtualParetnId;
                        }
                        // Forced values "Heading" and "Total" give the name "Heading, Total",
                        // which makes the style count as named.
                        name = String.Join(", ", forcedParentIds.Select(kv => kv.Value));
                    }
                    // A style with neither parent nor name hangs under "Default", so the "Default"
                    // style must already be in the dictionary when such a style arrives.
                    if (parentId == null && name == null) parentId = "Default";
                    bool isNamedStyle = name != null;
                    var gfhStyle = new GfhStyle(styleId, name, parentId, isNamedStyle);
                    foreach (XmlNode styleChildNode in styleNode.ChildNodes)
                    {
                        // Each attribute of a child element becomes "Element.Attribute" with the
                        // prefix dropped: Font with ss:Bold="1" gives key "Font.Bold" and value
                        // "1".
                        foreach (XmlAttribute attribute in styleChildNode.Attributes)
                            gfhStyle.Properties.Add(styleChildNode.Name + "." + attribute.Name.Replace("ss:", ""), attribute.Value);
                        if (styleChildNode.ChildNodes.Count > 0)
                        {
                            // A child with nested elements, such as Borders, gets a header key
                            // with an empty value, then one indented key per nested element
                            // numbered from 1: the second Border with Position Top gives "
                            // Border2:" with "Position: Top".
                            gfhStyle.Properties.Add(styleChildNode.Name + ":", "");
                            for (int i = 0; i < styleChildNode.ChildNodes.Count; i++)
                            {
                                var border = styleChildNode.ChildNodes[i];
                                var propertyChanges = new List<string>();
                                foreach (XmlAttribute attribute in border.Attributes)
                                    propertyChanges.Add(attribute.Name.Replace("ss:", "") + ": " + attribute.Value);
                                gfhStyle.Properties.Add(String.Format("    {0}{1}:", border.Name, i + 1), String.Join(", ", propertyChanges));
                            }
                        }
                    }
                    stylesDict.Add(styleId, gfhStyle);

                    if (parentId != null)
                    {
                        // this pice of code is here due to a style that has an inexistent parent style because it is a virtual style
                        var virtualParentId = parentId + " (virtual)";
                        GfhStyle parentStyle = null;
                        GfhStyle namedParentStyle = null;
                        // When a virtual counterpart of the parent exists, the child attaches to
                        // it, but properties are compared against the real style stored under the
                        // plain id.
                        if (stylesDict.ContainsKey(virtualParentId))
                        {
                            parentId = virtualParentId;
                            gfhStyle.ParentId = virtualParentId;
                            parentStyle = stylesDict[virtualParentId];
                            namedParentStyle = stylesDict[virtualParentId.Replace(" (virtual)", "").Trim()];
                        }
                        else
                        {
                            // The parent must already be in the dictionary, so parent styles have
                            // to appear before their children in the markup or in an earlier area.
                            parentStyle = stylesDict[parentId];
                            namedParentStyle = parentStyle;
                        }

                        parentStyle.ChildIds.Add(styleId);

                        if (name == null)
                        {
                            // The number comes from the parent's child count after this add,
                            // counted over every area read so far: the parent's third child
                            // becomes "Variant 3".
                            gfhStyle.Name = String.Format("Variant {0}", parentStyle.ChildIds.Count);

                            foreach (string propertyName in gfhStyle.Properties.Keys)
                            {
                                string propertyValue = gfhStyle.Properties[propertyName];
                                // Only unnamed variants get a diff; a key missing from the named
                                // parent counts as added, and a key with a different value counts
                                // as modified.
                                if (!namedParentStyle.Properties.ContainsKey(propertyName)) gfhStyle.AddedProperties.Add(propertyName, gfhStyle.Properties[propertyName]);
                                else if (namedParentStyle.Properties[propertyName] != propertyValue) gfhStyle.ModifiedProperties.Add(propertyName, propertyValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks rows and cells of the area markup, turning their relative positions into sheet
        /// addresses and filing each under the style it carries.
        /// </summary>
        private static void ReadWorkSheets(string currentWorksheetName, ref int rowIndex, ref int columnIndex, int columnCount, bool onlyConstants, bool onlyFormulas, XmlNamespaceManager xmlNamespaceManager, XmlElement xmlElement, Dictionary<string, GfhStyle> stylesDict, bool useGridMode, string mode)
        {
            XmlNodeList rowNodeList = xmlElement.SelectNodes(@"ss:Worksheet/ss:Table/ss:Row", xmlNamespaceManager);

            // Row and cell ss:Index values are 1-based within the area, so after this shift the
            // sheet row is ss:Index + rowIndex: for an area starting at row 5, ss:Index="3" is row
            // 7.
            rowIndex -= 1;
            columnIndex -= 1;

            int actualRowIndex = rowIndex;
            // Taken only when the markup lists no rows, the scope is the selection and exactly one
            // style was read; the cells then come from the current selection instead of the
            // markup.
            if (rowNodeList.Count == 0 && mode == SheetScopes.Selection && stylesDict.Count == 1)
            {
                var range = ServiceRegistry.GetAppServices().App.Selection as Range;
                if (range != null)
                {
                    // With onlyConstants only blank cells are kept here, and with onlyFormulas
                    // both constants and formulas are kept. If neither filter returns cells, the
                    // selection is left as it is; with onlyConstants and no blank cells nothing is
                    // recorded.
                    if (onlyConstants) range = range.FilterCells(XlCellType.xlCellTypeBlanks);
                    else if (onlyFormulas)
                    {
                        var constantCellsRange = range.FilterCells(XlCellType.xlCellTypeConstants);
                        var formulaCellsRange = range.FilterCells(XlCellType.xlCellTypeFormulas);
                        if (constantCellsRange != null && formulaCellsRange != null) range = ServiceRegistry.GetAppServices().App.GetRealUnion(constantCellsRange, formulaCellsRange, false);
                        else if (constantCellsRange != null) range = constantCellsRange;
                        else if (formulaCellsRange != null) range = formulaCellsRange;
                    }
                    if (range == null) return;
                    // Addresses from get_Address() with default arguments are absolute, such as
                    // "$B$3", unlike the relative ones built below.
                    foreach (Range cellRange in range.Cells)
                        stylesDict.Values.First().AddCellAddress(currentWorksheetName, cellRange.get_Address());
                }
            }
            else
            {
                foreach (XmlNode rowNode in rowNodeList)
                {
                    XmlAttribute indexAttribute = rowNode.Attributes["ss:Index"];
                    if (indexAttribute == null)
                    {
                        // A row without ss:Index directly follows the previous one.
                        actualRowIndex += 1;
                    }
                    else
                    {
                        var actualRowIndexPlus = actualRowIndex + 1;
                        actualRowIndex = Int32.Parse(indexAttribute.Value) + rowIndex;
                        // When ss:Index jumps, the skipped rows are filed under "Default":
                        // previous row 7 and a new row 10 fill rows 8 and 9 across every column of
                        // the area.
                        if (useGridMode && actualRowIndex > actualRowIndexPlus)
                        {
                            // Column numbers run over the area's columns, columnIndex + 1 through
                            // columnIndex + columnCount.
                            for (int actualRow = actualRowIndexPlus; actualRow < actualRowIndex; actualRow++)
                                for (int columnNumber = columnIndex + 1; columnNumber <= columnIndex + columnCount; columnNumber++)
                                {
                                    var columnLetter = columnNumber.GetColumnLetterFromColumnNumber();
                                    // Builds an A1-style address such as "C8" from the column
                                    // letter and sheet row.
                                    string cellAddressR1C1 = String.Format("{0}{1}", columnLetter, actualRow);
                                    stylesDict["Default"].AddCellAddress(currentWorksheetName, cellAddressR1C1);
                                }
                        }
                    }
                    int actualColumnIndex = columnIndex;
                    XmlNodeList cellNodeList = rowNode.SelectNodes(@"ss:Cell", xmlNamespaceManager);
                    string parentStyleIdFromRow = string.Empty;
                    // A row's own style is recorded in that style's Rows list, and its cells
                    // without a StyleID inherit it; with no row style they fall back to "Default".
                    XmlAttribute styleIdAttribute = rowNode.Attributes["ss:StyleID"];
                    if (styleIdAttribute == null) parentStyleIdFromRow = "Default";
                    else
                    {
                        parentStyleIdFromRow = styleIdAttribute.Value;
                        // The row's style id must already be in the dictionary.
                        stylesDict[parentStyleIdFromRow].Rows.Add(actualRowIndex);
                    }
                    int cellNodeListCount = cellNodeList.Count;
                    for (int cellNumber = 0; cellNumber < cellNodeListCount; cellNumber++)
                    {
                        var cellNode = cellNodeList[cellNumber] as XmlElement;
                        XmlAttribute indexAttributeCell = cellNode.Attributes["ss:Index"];
                        if (indexAttributeCell == null)
                        {
                            actualColumnIndex += 1;
                        }
                        else
                        {
                            var actualColumnIndexPlus = actualColumnIndex + 1;
                            // Cell ss:Index values are relative to the area just like row indexes,
                            // and in grid mode the skipped columns of this row are filed under
                            // "Default".
                            actualColumnIndex = Int32.Parse(indexAttributeCell.Value) + columnIndex;
                            if (useGridMode)
                            {
                                for (int actualColumn = actualColumnIndexPlus; actualColumn < actualColumnIndex; actualColumn++)
                                {
                                    var actualColumnLetter = actualColumn.GetColumnLetterFromColumnNumber();
                                    string cellAddressR1C1 = String.Format("{0}{1}", actualColumnLetter, actualRowIndex);
                                    stylesDict["Default"].AddCellAddress(currentWorksheetName, cellAddressR1C1);
                                }
                            }
                        }
                        // Set by the presence of an ss:Data child, so any cell whose markup holds
                        // a value counts here.
                        bool isFormula = cellNode.SelectSingleNode(@"ss:Data", xmlNamespaceManager) != null;
                        // onlyConstants keeps only cells without ss:Data, onlyFormulas only cells
                        // with it; skipped cells still advanced the column position above.
                        if ((onlyConstants && isFormula) || (onlyFormulas && !isFormula)) continue;
                        var columnLetter = actualColumnIndex.GetColumnLetterFromColumnNumber();
                        string styleIdFromCell = string.Empty;
                        XmlAttribute styleIdAttributeFromCell = cellNode.Attributes["ss:StyleID"];
                        if (styleIdAttributeFromCell == null) styleIdFromCell = parentStyleIdFromRow;
                        else styleIdFromCell = styleIdAttributeFromCell.Value;
                        // Outside grid mode, cells styled "Default" are not recorded, so only
                        // cells with other styles get addresses.
                        if (!useGridMode && styleIdFromCell == "Default") continue;
                        string cellAddress = String.Format("{0}{1}", columnLetter, actualRowIndex);
                        stylesDict[styleIdFromCell].AddCellAddress(currentWorksheetName, cellAddress);
                    }

                    // The cells after the row's last one, up to the area's last sheet column
                    // (columnIndex + columnCount), are filed under "Default".
                    if (useGridMode && actualColumnIndex < columnIndex + columnCount)
                    {
                        // Starts one past the last cell: for an area over columns B to E
                        // (columnIndex 1, columnCount 4) whose last cell is column C, columns D
                        // and E are filled.
                        actualColumnIndex += 1;
                        for (int columnNumber = actualColumnIndex; columnNumber <= columnIndex + columnCount; columnNumber++)
                        {
                            var columnLetter = columnNumber.GetColumnLetterFromColumnNumber();
                            string cellAddressR1C1 = String.Format("{0}{1}", columnLetter, actualRowIndex);
                            stylesDict["Default"].AddCellAddress(currentWorksheetName, cellAddressR1C1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each style's cell addresses on this sheet into the address of each contiguous
        /// block Excel reports for them.
        /// </summary>
        private static void UpdateCellAddreses(Worksheet workSheet, Dictionary<string, GfhStyle> stylesDict)
        {
            string currentWorksheetName = workSheet.Name;
            foreach (GfhStyle style in stylesDict.Values)
                if (style.CellAddresses.Count > 0 && style.CellAddresses.ContainsKey(currentWorksheetName))
                {
                    var cellAdresses = style.CellAddresses[currentWorksheetName];
                    if (cellAdresses.Count > 0)
                    {
                        // Addresses are joined with the list separator from app services, for
                        // example "A1,A2,B1" where that separator is a comma.
                        string addresses = String.Join(ServiceRegistry.GetAppServices().ListSeparatorString, cellAdresses);
                        var bigRange = workSheet.SafeGetRange(addresses, false);
                        // The areas of the union of the range with itself are the blocks stored
                        // below.
                        var areas = ServiceRegistry.GetAppServices().App.GetRealUnion(bigRange, bigRange, false).Areas;
                        var areasCount = areas.Count;
                        for (int areaNumber = 1; areaNumber <= areasCount; areaNumber++)
                        {
                            // "$" is stripped, so block addresses are stored in relative form such
                            // as "A1:B2".
                            string areaAdress = areas[areaNumber].get_Address().Replace("$", "");
                            style.AddAreaAddress(currentWorksheetName, areaAdress);
                        }
                    }
                }
        }

        /// <summary>
        /// A node for a style tree: wraps one GfhStyle and starts with empty children, per-key
        /// address lists and tags, all exposed as the live collections so callers fill them in
        /// place.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name} CellCount: {CellCount}")]
        public sealed class StyleNode
        {
            #region Private Fields

            private readonly GfhStyle gfhStyle;
            private readonly List<StyleNode> children;
            private readonly Dictionary<string, List<string>> nameAddressDict;
            private readonly List<String> properties;

            #endregion Private Fields

            #region Public Constructors

            public StyleNode(GfhStyle gfhStyle)
            {
                this.gfhStyle = gfhStyle;
                this.children = new List<StyleNode>();
                this.properties = new List<String>();
                this.nameAddressDict = new Dictionary<String, List<String>>();
            }

            #endregion Public Constructors

            #region Public Properties

            public GfhStyle Style { get { return gfhStyle; } }
            public string StyleId { get { return Style.Id; } }
            public List<StyleNode> Children { get { return children; } }
            public Dictionary<string, List<string>> AddressesByArea { get { return nameAddressDict; } }
            public List<string> Tags { get { return properties; } }

            #endregion Public Properties
        }

        #region Public Classes

        /// <summary>
        /// Fixed strings that the mode argument is compared with by value; in this code only
        /// Selection is checked, in ReadWorkSheets.
        /// </summary>
        public static class SheetScopes
        {
            #region Public Properties

            public static string AllSheets { get { return "all sheets"; } }
            public static string CurrentSheet { get { return "current sheet"; } }
            public static string Selection { get { return "selection"; } }

            #endregion Public Properties
        }

        /// <summary>
        /// Holds one style read from the markup: its id, name and parent link, its property entries
        /// and the diff against its named parent, plus the cells, rows and blocks that use it on
        /// each sheet.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public sealed class GfhStyle
        {
            #region Private Fields

            private string id;
            private string name;
            private string parentId;
            private bool isNamedStyle;
            /// <summary>
            /// Sheet row numbers of rows whose markup carries this style's id.
            /// </summary>
            private readonly List<long> rows = new List<long>();
            private readonly List<String> childIds = new List<String>();
            /// <summary>
            /// Sets per sheet, so adding the same address twice keeps one copy.
            /// </summary>
            private readonly Dictionary<string, HashSet<string>> cellAddresses = new Dictionary<string, HashSet<string>>();
            private readonly Dictionary<string, HashSet<string>> areaAddresses = new Dictionary<string, HashSet<string>>();
            /// <summary>
            /// Keys follow the "Element.Attribute" and indented nested-element forms built by
            /// ReadStyles.
            /// </summary>
            private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
            /// <summary>
            /// Filled only by ReadStyles for unnamed variants, relative to the named parent's
            /// properties.
            /// </summary>
            private readonly Dictionary<string, string> addedProperties = new Dictionary<string, string>();
            private readonly Dictionary<string, string> removedProperties = new Dictionary<string, string>();
            private readonly Dictionary<string, string> modifiedProperties = new Dictionary<string, string>();

            #endregion Private Fields

            #region Public Constructors

            /// <summary>
            /// Takes id, name, parent and the named flag as given; every collection starts empty.
            /// </summary>
            public GfhStyle(string id, string name, string parentId, bool isNamedStyle)
            {
                this.Id = id;
                this.name = name;
                this.parentId = parentId;
                this.isNamedStyle = isNamedStyle;
            }

            #endregion Public Constructors

            #region Public Properties

            public string Id { get { return id; } set { id = value; } }

            public string Name { get { return name; } set { name = value; } }

            public string ParentId { get { return parentId; } set { parentId = value; } }

            /// <summary>
            /// Child style ids
            /// </summary>
            public List<String> ChildIds { get { return childIds; } }

            public bool IsNamedStyle { get { return isNamedStyle; } set { isNamedStyle = value; } }

            /// <summary>
            /// Dictionary WorksheetName => CellAddresses
            /// </summary>
            public Dictionary<string, HashSet<string>> CellAddresses { get { return cellAddresses; } }

            /// <summary>
            /// Total number of cell addresses found on all sheets for the current style
            /// </summary>
            public long CellCount
            {
                get
                {
                    // Sums the set sizes of all sheets, so the same address on two sheets counts
                    // twice.
                    return CellAddresses.SelectMany(kv => kv.Value).Count();
                }
            }

            public List<Int64> Rows { get { return rows; } }

            /// <summary>
            /// Dictionary WorksheetName => AreaAddresses
            /// </summary>
            public Dictionary<string, HashSet<string>> AreaAddresses { get { return areaAddresses; } }

            public Dictionary<string, string> Properties { get { return properties; } }

            public Dictionary<string, string> AddedProperties { get { return addedProperties; } }

            public Dictionary<string, string> RemovedProperties { get { return removedProperties; } }

            public Dictionary<string, string> ModifiedProperties { get { return modifiedProperties; } }

            #endregion Public Properties

            /// <summary>
            /// Creates the sheet's set on first use, then adds the address; a repeated address
            /// leaves the count unchanged.
            /// </summary>
            public void AddCellAddress(string worksheetName, string cellAddress)
            {
                if (!CellAddresses.ContainsKey(worksheetName)) CellAddresses.Add(worksheetName, new HashSet<string>());
                CellAddresses[worksheetName].Add(cellAddress);
            }

            public void AddAreaAddress(string worksheetName, string areaAddress)
            {
                if (!AreaAddresses.ContainsKey(worksheetName)) AreaAddresses.Add(worksheetName, new HashSet<string>());
                AreaAddresses[worksheetName].Add(areaAddress);
            }

            /// <summary>
            /// Unions the other style's block addresses into this one, sheet by sheet, creating
            /// missing sheet entries; the other style is only read.
            /// </summary>
            public void MergeAreaAddresses(GfhStyle gfhStyle)
            {
                foreach (string worksheetName in gfhStyle.AreaAddresses.Keys)
                {
                    if (!this.AreaAddresses.ContainsKey(worksheetName)) this.AreaAddresses.Add(worksheetName, new HashSet<string>());
                    foreach (var areaAddress in gfhStyle.AreaAddresses[worksheetName]) this.AreaAddresses[worksheetName].Add(areaAddress);
                }
            }

            /// <summary>
            /// Same union as MergeAreaAddresses, applied to cell addresses.
            /// </summary>
            public void MergeCellAddresses(GfhStyle gfhStyle)
            {
                foreach (string worksheetName in gfhStyle.CellAddresses.Keys)
                {
                    if (!this.CellAddresses.ContainsKey(worksheetName)) this.CellAddresses.Add(worksheetName, new HashSet<string>());
                    foreach (var cellAddress in gfhStyle.CellAddresses[worksheetName]) this.CellAddresses[worksheetName].Add(cellAddress);
                }
            }
        }

        #endregion Public Classes
    }
}
