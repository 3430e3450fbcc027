' Stand-in for Excel's object model: what the workbook inspector reads besides values and formulas
' (comments, data validation, Excel's background error checks, special cells, the used range,
' tables, workbook connections, embedded charts and chart sheets), declared as COM interfaces
' and implemented over the in-memory workbook of Model.vb.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Globalization
Imports System.Linq
Imports System.Runtime.InteropServices
Imports System.Text.RegularExpressions
Imports Microsoft.Office.Interop.Excel

Namespace Microsoft.Office.Interop.Excel

    Public Enum XlErrorChecks
        xlEvaluateToError = 1
        xlTextDate = 2
        xlNumberAsText = 3
        xlInconsistentFormula = 4
        xlOmittedCells = 5
        xlUnlockedFormulaCells = 6
        xlEmptyCellReferences = 7
        xlListDataValidation = 8
        xlInconsistentListFormula = 9
    End Enum

    ''' <summary>
    ''' Only four of Excel's XlCellType members are declared, so formulas, blanks or the last cell
    ''' cannot be asked for by name.
    ''' </summary>
    Public Enum XlCellType
        xlCellTypeConstants = 2
        xlCellTypeVisible = 12
        xlCellTypeComments = -4144
        xlCellTypeAllValidation = -4174
    End Enum

    Public Enum XlDVType
        xlValidateList = 3
        xlValidateCustom = 7
    End Enum

    Public Enum XlConnectionType
        xlConnectionTypeOLEDB = 1
        xlConnectionTypeODBC = 2
        xlConnectionTypeXMLMAP = 3
        xlConnectionTypeTEXT = 4
        xlConnectionTypeWEB = 5
        xlConnectionTypeDATAFEED = 6
        xlConnectionTypeMODEL = 7
        xlConnectionTypeWORKSHEET = 8
        xlConnectionTypeNOSOURCE = 9
    End Enum

    Public Enum XlListObjectSourceType
        xlSrcRange = 1
    End Enum

    ''' <summary>
    ''' Only xlYes is declared; Excel's enumeration also has xlNo and xlGuess.
    ''' </summary>
    Public Enum XlYesNoGuess
        xlYes = 1
    End Enum

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000201")>
    Public Interface Areas
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Integer) As Range
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000202")>
    Public Interface Comment
        ''' <summary>
        ''' Of Excel's Comment members only Text is declared; there is no Author, Visible or Delete.
        ''' </summary>
        Function Text(Optional NewText As Object = Nothing, Optional Start As Object = Nothing, Optional Overwrite As Object = Nothing) As String
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000203")>
    Public Interface Errors
        Default ReadOnly Property Item(Index As Object) As [Error]
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000204")>
    Public Interface [Error]
        ReadOnly Property Value As Boolean
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000205")>
    Public Interface Validation
        ReadOnly Property [Type] As Integer
        ReadOnly Property Value As Boolean
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000206")>
    Public Interface ListObjects
        Inherits IEnumerable
        Function Add(Optional SourceType As XlListObjectSourceType = XlListObjectSourceType.xlSrcRange, Optional Source As Object = Nothing, Optional LinkSource As Object = Nothing, Optional XlListObjectHasHeaders As XlYesNoGuess = XlYesNoGuess.xlYes, Optional Destination As Object = Nothing) As ListObject
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000207")>
    Public Interface ListObject
        Property Name As String
        ReadOnly Property Range As Range
        Sub Delete()
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000208")>
    Public Interface Connections
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000209")>
    Public Interface WorkbookConnection
        ReadOnly Property Name As String
        ReadOnly Property [Type] As XlConnectionType
        ReadOnly Property Description As String
        ReadOnly Property ODBCConnection As ODBCConnection
        ReadOnly Property Ranges As Ranges
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020A")>
    Public Interface ODBCConnection
        ReadOnly Property Connection As Object
        ReadOnly Property CommandText As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020B")>
    Public Interface Ranges
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020C")>
    Public Interface _Chart
        ReadOnly Property Name As String
        ReadOnly Property Parent As Object
        Sub [Select](Optional Replace As Object = Nothing)
        Function SeriesCollection() As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020D")>
    Public Interface SeriesCollection
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020E")>
    Public Interface Series
        ReadOnly Property Formula As String
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000020F")>
    Public Interface ChartObjects
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000210")>
    Public Interface ChartObject
        ReadOnly Property Name As String
        ReadOnly Property Parent As Object
        ReadOnly Property TopLeftCell As Range
        ReadOnly Property Chart As Chart
        Sub [Select](Optional Replace As Object = Nothing)
    End Interface

End Namespace

Namespace ExcelStandIn

    Partial Public Class XlApplication
        ''' <summary>The active workbook's sheets: its worksheets, then its chart sheets.</summary>
        Public ReadOnly Property Sheets As Sheets Implements Application.Sheets
            Get
                If _activeWorkbook Is Nothing Then Throw NoSuchThing()
                ' Worksheets always come first and chart sheets after them, whatever their tab
                ' order, whereas Excel's Sheets follows the order of the tabs.
                Return New XlAllSheets(_activeWorkbook)
            End Get
        End Property

        ''' <summary>The cells that all the ranges have in common, or Nothing; they must be on one sheet.</summary>
        Public Function Intersect(Arg1 As Range, Arg2 As Range, Optional Arg3 As Object = Nothing, Optional Arg4 As Object = Nothing, Optional Arg5 As Object = Nothing, Optional Arg6 As Object = Nothing, Optional Arg7 As Object = Nothing, Optional Arg8 As Object = Nothing, Optional Arg9 As Object = Nothing, Optional Arg10 As Object = Nothing, Optional Arg11 As Object = Nothing, Optional Arg12 As Object = Nothing, Optional Arg13 As Object = Nothing, Optional Arg14 As Object = Nothing, Optional Arg15 As Object = Nothing, Optional Arg16 As Object = Nothing, Optional Arg17 As Object = Nothing, Optional Arg18 As Object = Nothing, Optional Arg19 As Object = Nothing, Optional Arg20 As Object = Nothing, Optional Arg21 As Object = Nothing, Optional Arg22 As Object = Nothing, Optional Arg23 As Object = Nothing, Optional Arg24 As Object = Nothing, Optional Arg25 As Object = Nothing, Optional Arg26 As Object = Nothing, Optional Arg27 As Object = Nothing, Optional Arg28 As Object = Nothing, Optional Arg29 As Object = Nothing, Optional Arg30 As Object = Nothing) As Range Implements Application.Intersect
            If Arg1 Is Nothing OrElse Arg2 Is Nothing Then Throw NoSuchThing()
            Dim result = DirectCast(Arg1, XlRange)
            For Each other In New Object() {Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30}.Where(Function(a) Not IsMissing(a)).Cast(Of XlRange)()
                If other.Sheet IsNot result.Sheet Then Throw NoSuchThing()
                Dim common = result.Areas.SelectMany(Function(a) other.Areas.Select(Function(b) (Math.Max(a.Row1, b.Row1), Math.Max(a.Col1, b.Col1), Math.Min(a.Row2, b.Row2), Math.Min(a.Col2, b.Col2)))) _
                    .Where(Function(x) x.Item1 <= x.Item3 AndAlso x.Item2 <= x.Item4).Select(Function(x) New Area(x.Item1, x.Item2, x.Item3, x.Item4)).ToList()
                If common.Count = 0 Then Return Nothing
                result = New XlRange(result.Sheet, common)
            Next
            Return result
        End Function
    End Class

    Partial Public Class XlWorkbook
        Public ReadOnly ConnectionList As New XlList(Of XlConnection)(Function(c) c.Name)

        Public ReadOnly Property Connections As Connections Implements Workbook.Connections
            Get
                Return ConnectionList
            End Get
        End Property

        Public ReadOnly ChartSheets As New XlChartSheets()

        Public ReadOnly Property Charts As Sheets Implements Workbook.Charts
            Get
                Return ChartSheets
            End Get
        End Property

        ''' <summary>Adds a chart sheet with one series of that formula.</summary>
        Public Function AddChartSheet(name As String, seriesFormula As String) As XlChart
            Dim chart As New XlChart(Me, name, seriesFormula)
            ChartSheets.Items.Add(chart)
            Return chart
        End Function
    End Class

    ''' <summary>The workbook's chart sheets.</summary>
    Public Class XlChartSheets
        Inherits XlSheetList(Of XlChart)

        Friend Sub New()
            MyBase.New(Function(chart) chart.Name)
        End Sub
    End Class

    ''' <summary>A workbook's worksheets and chart sheets together.</summary>
    Public Class XlAllSheets
        Inherits XlSheetList(Of Object)

        Friend Sub New(book As XlWorkbook)
            MyBase.New(Function(sheet) If(TypeOf sheet Is XlChart, DirectCast(sheet, XlChart).Name, DirectCast(sheet, XlWorksheet).Name))
            Items.AddRange(book.SheetList.Items)
            Items.AddRange(book.ChartSheets.Items)
        End Sub
    End Class

    Partial Public Class XlSheets
        Friend Book As XlWorkbook

        ''' <summary>Adds a worksheet before the active one and makes it the active one, as Excel does.</summary>
        Public Overrides Function Add() As Object
            Dim number = Count + 1
            While Named("Sheet" & number) IsNot Nothing
                number += 1
            End While
            Dim sheet As New XlWorksheet(Book, "Sheet" & number)
            Items.Insert(Math.Max(0, Items.IndexOf(Book.ActiveSheetItem)), sheet)
            Book.ActiveSheetItem = sheet
            Return sheet
        End Function
    End Class

    Partial Public Class XlList(Of T)
        Implements Connections, Ranges, ChartObjects, SeriesCollection
    End Class

    Partial Public Class XlName
        Friend Book As XlWorkbook

        ''' <summary>The sheet of a name that belongs to one ("Sheet1!Rate"), otherwise the workbook.</summary>
        Public ReadOnly Property Parent As Object Implements Name.Parent
            Get
                Dim bang = Name.LastIndexOf("!"c)
                If bang < 0 Then Return Book
                Return Book.Sheet(Name.Substring(0, bang).Trim("'"c))
            End Get
        End Property
    End Class

    Partial Public Class XlWorksheet
        ''' <summary>The comments (notes) by cell.</summary>
        Public ReadOnly Comments As New Dictionary(Of (Integer, Integer), String)
        ''' <summary>The validation rules by cell: a list ("Yes,No" or "=$A$1:$A$3") or a custom formula.</summary>
        Public ReadOnly Rules As New Dictionary(Of (Integer, Integer), (Type As XlDVType, Formula As String))
        Public ReadOnly Tables As New XlListObjects(Me)
        Public ReadOnly ChartList As New XlList(Of XlChartObject)(Function(c) c.Name)
        ''' <summary>A selected chart, which Application.Selection gives in place of the selected cells.</summary>
        Friend SelectedObject As Object

        ''' <summary>From the first to the last cell that holds something; A1 on an empty sheet.</summary>
        Public ReadOnly Property UsedRange As Range Implements Worksheet.UsedRange
            Get
                Dim used = CellMap.Keys.Concat(Comments.Keys).Concat(Rules.Keys).ToList()
                If used.Count = 0 Then Return New XlRange(Me, {New Area(1, 1, 1, 1)})
                Return New XlRange(Me, {New Area(used.Min(Function(k) k.Item1), used.Min(Function(k) k.Item2), used.Max(Function(k) k.Item1), used.Max(Function(k) k.Item2))})
            End Get
        End Property

        Public ReadOnly Property ListObjects As ListObjects Implements Worksheet.ListObjects
            Get
                Return Tables
            End Get
        End Property

        ''' <summary>
        ''' Takes no index and always gives the whole list, unlike Excel's ChartObjects(Index),
        ''' which can give one chart object.
        ''' </summary>
        Public Function ChartObjects() As Object Implements Worksheet.ChartObjects
            Return ChartList
        End Function

        ''' <summary>Adds a chart whose top-left corner is on the cell, with one series of that formula.</summary>
        Public Function AddChart(topLeft As XlRange, seriesFormula As String) As XlChartObject
            Dim chart As New XlChartObject(Me, "Chart " & (ChartList.Count + 1), topLeft, seriesFormula)
            ChartList.Items.Add(chart)
            Return chart
        End Function
    End Class

    Partial Public Class XlRange
        Private Shared ReadOnly StringPattern As New Regex("""([^""]|"""")*""")
        Private Shared ReadOnly CellPattern As New Regex("(?<![\w.$])(\$?)([A-Za-z]{1,3})(\$?)([0-9]+)(?![\w.(])")
        Private Shared ReadOnly ReferencePattern As New Regex("(?<![\w.$])(('([^']|'')+'|\[[^\]]+\][\w.]+|[A-Za-z_][\w.]*)!)?\$?[A-Za-z]{1,3}\$?[0-9]+(:\$?[A-Za-z]{1,3}\$?[0-9]+)?(?![\w.(!])")
        Private Shared ReadOnly TextDatePattern As New Regex("^[0-9]{1,2}[/.-][0-9]{1,2}[/.-][0-9]{2}$")

        Friend ReadOnly Property FirstCell As (Integer, Integer)
            Get
                Return (Areas(0).Row1, Areas(0).Col1)
            End Get
        End Property

        ''' <summary>The cells, row by row, area by area.</summary>
        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return EachCell().Select(Function(c) New XlRange(Sheet, {New Area(c.Item1, c.Item2, c.Item1, c.Item2)})).GetEnumerator()
        End Function

        Public ReadOnly Property AreaList As Areas Implements Range.Areas
            Get
                Return New XlAreas(Me)
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Range.Columns
            Get
                Return New XlLines(Sheet, Areas, True)
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Range.Rows
            Get
                Return New XlLines(Sheet, Areas, False)
            End Get
        End Property

        ''' <summary>The comment of the first cell, or Nothing.</summary>
        Public ReadOnly Property Comment As Comment Implements Range.Comment
            Get
                Return If(Sheet.Comments.ContainsKey(FirstCell), New XlComment(Me), Nothing)
            End Get
        End Property

        Public Function AddComment(text As String) As Comment
            ' An existing comment is overwritten here, whereas Excel raises an error when
            ' AddComment is called on a cell that already has one.
            Sheet.Comments(FirstCell) = text
            Return Comment
        End Function

        ''' <summary>Gives the cells a list rule ("Yes,No" or "=$A$1:$A$3") or a custom formula rule.</summary>
        Public Sub Validate(type As XlDVType, formula As String)
            For Each cell In EachCell()
                Sheet.Rules(cell) = (type, formula)
            Next
        End Sub

        Public ReadOnly Property Errors As Errors Implements Range.Errors
            Get
                Return New XlErrors(Me, Nothing)
            End Get
        End Property

        Public ReadOnly Property Validation As Validation Implements Range.Validation
            Get
                Return New XlValidation(Me)
            End Get
        End Property

        ''' <summary>The cells of one kind, an area each; throws when there are none, as Excel does.</summary>
        Public Function SpecialCells(Type As XlCellType) As Range Implements Range.SpecialCells
            If Type = XlCellType.xlCellTypeVisible Then Return Me ' nothing is hidden in this Excel
            Dim kind As IEnumerable(Of (Integer, Integer))
            Select Case Type
                Case XlCellType.xlCellTypeComments : kind = Sheet.Comments.Keys
                Case XlCellType.xlCellTypeAllValidation : kind = Sheet.Rules.Keys
                ' Any type other than the three handled above is read as constants here, so a
                ' request for formulas or blanks silently gives constant cells.
                Case Else : kind = Sheet.CellMap.Where(Function(p) p.Value.Formula Is Nothing).Select(Function(p) p.Key)
            End Select
            ' Each found cell becomes its own single-cell area, where Excel merges neighbouring
            ' cells into rectangular areas; and when the range is one cell, Excel searches the
            ' sheet's used range, but here only that cell is searched.
            Dim found = kind.Where(AddressOf Holds).OrderBy(Function(k) k.Item1).ThenBy(Function(k) k.Item2).Select(Function(k) New Area(k.Item1, k.Item2, k.Item1, k.Item2)).ToList()
            If found.Count = 0 Then Throw New COMException("No cells were found.", &H800A03EC)
            Return New XlRange(Sheet, found)
        End Function

        Private Function Holds(cell As (Integer, Integer)) As Boolean
            Return Areas.Any(Function(a) a.Row1 <= cell.Item1 AndAlso cell.Item1 <= a.Row2 AndAlso a.Col1 <= cell.Item2 AndAlso cell.Item2 <= a.Col2)
        End Function

        ''' <summary>Clears values, formulas and comments.</summary>
        Public Function Clear() As Object Implements Range.Clear
            For Each cell In Sheet.CellMap.Keys.Concat(Sheet.Comments.Keys).Where(AddressOf Holds).ToList()
                Sheet.CellMap.Remove(cell)
                Sheet.Comments.Remove(cell)
            Next
            Return Nothing
        End Function

        ''' <summary>As Value (this Excel has no currency or date values); an array fills the block from the top-left cell.</summary>
        Public Property Value2 As Object Implements Range.Value2
            Get
                Return Value
            End Get
            Set(newValue As Object)
                Dim block = TryCast(newValue, Array)
                If block Is Nothing Then
                    Value = newValue
                    Return
                End If
                ' The block written is the array's size, starting at the top-left cell, whatever
                ' the range's size; Excel clips the array to the range and puts #N/A where the
                ' array runs short.
                For i = 0 To block.GetLength(0) - 1
                    For j = 0 To block.GetLength(1) - 1
                        Sheet.SetEntry(Row + i, Column + j, block.GetValue(i + block.GetLowerBound(0), j + block.GetLowerBound(1)))
                    Next
                Next
            End Set
        End Property

        ''' <summary>What Excel's background error checking says of the first cell, for one check.</summary>
        Friend Function Flags(check As XlErrorChecks) As Boolean
            Dim r = Row, c = Column
            Dim cell = Sheet.Cell(r, c)
            Dim text = TryCast(cell?.Constant, String)
            Select Case check
                Case XlErrorChecks.xlEvaluateToError
                    Return cell?.Formula IsNot Nothing AndAlso TypeOf Sheet.CellValue(r, c) Is XlError
                Case XlErrorChecks.xlNumberAsText
                    Return text IsNot Nothing AndAlso Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, Nothing)
                Case XlErrorChecks.xlTextDate
                    Return text IsNot Nothing AndAlso TextDatePattern.IsMatch(text)
                Case XlErrorChecks.xlInconsistentFormula
                    ' The formula differs from those on both sides of it, which agree with each other.
                    Dim own = Relative(r, c)
                    Return own IsNot Nothing AndAlso {(0, 1), (1, 0)}.Any(Function(d) Relative(r - d.Item1, c - d.Item2) IsNot Nothing AndAlso
                        Relative(r - d.Item1, c - d.Item2) = Relative(r + d.Item1, c + d.Item2) AndAlso Relative(r - d.Item1, c - d.Item2) <> own)
                Case XlErrorChecks.xlEmptyCellReferences
                    Return References(r, c).Any(Function(x) x.Area.IsSingleCell AndAlso x.Sheet.Cell(x.Area.Row1, x.Area.Col1) Is Nothing)
                Case XlErrorChecks.xlOmittedCells
                    Return References(r, c).Any(Function(x) Omits(x.Sheet, x.Area, (r, c)))
                Case XlErrorChecks.xlListDataValidation
                    Return Not Validation.Value
                Case Else
                    ' Unlocked formula cells, inconsistent table formulas: every cell of this Excel
                    ' is locked, and its tables have no calculated columns.
                    Return False
            End Select
        End Function

        ''' <summary>The formula with its references written relative to its cell, as R1C1 does; Nothing without a formula.</summary>
        Private Function Relative(r As Integer, c As Integer) As String
            Dim formula = If(r < 1 OrElse c < 1, Nothing, Sheet.Cell(r, c)?.Formula)
            If formula Is Nothing Then Return Nothing
            Return CellPattern.Replace(StringPattern.Replace(formula, """"""), Function(m) _
                If(m.Groups(3).Value = "", "R[" & (Integer.Parse(m.Groups(4).Value) - r) & "]", "R" & m.Groups(4).Value) &
                If(m.Groups(1).Value = "", "C[" & (AddressText.ColumnNumber(m.Groups(2).Value) - c) & "]", "C" & AddressText.ColumnNumber(m.Groups(2).Value)))
        End Function

        ''' <summary>The references of the cell's formula that are in this Excel.</summary>
        Private Iterator Function References(r As Integer, c As Integer) As IEnumerable(Of (Sheet As XlWorksheet, Area As Area))
            Dim formula = Sheet.Cell(r, c)?.Formula
            If formula Is Nothing Then Return
            For Each m As Match In ReferencePattern.Matches(StringPattern.Replace(formula, """"""))
                Dim target As XlWorksheet = Nothing
                Dim found = AddressText.Parse(m.Value, Sheet.Book.Application, target)
                If found IsNot Nothing Then Yield (If(target, Sheet), found(0))
            Next
        End Function

        ''' <summary>Whether a block one row or one column wide leaves out a number just past either end (the formula's own cell aside).</summary>
        Private Shared Function Omits(target As XlWorksheet, a As Area, own As (Integer, Integer)) As Boolean
            If a.IsSingleCell OrElse (a.Row1 <> a.Row2 AndAlso a.Col1 <> a.Col2) Then Return False
            Dim down = If(a.Col1 = a.Col2, 1, 0), right = 1 - down
            Return {(a.Row1 - down, a.Col1 - right), (a.Row2 + down, a.Col2 + right)}.Any(Function(n) _
                Not (target Is Nothing OrElse n.Equals(own)) AndAlso TypeOf target.CellValue(n.Item1, n.Item2) Is Double)
        End Function
    End Class

    ''' <summary>A range's Columns or Rows: counted and indexed by the whole columns or rows of its first area.</summary>
    Public Class XlLines
        Inherits XlRange
        Implements Range

        Private ReadOnly byColumns As Boolean

        Friend Sub New(sheet As XlWorksheet, areas As IEnumerable(Of Area), byColumns As Boolean)
            MyBase.New(sheet, areas)
            Me.byColumns = byColumns
        End Sub

        Public Shadows ReadOnly Property CountLarge As Object Implements Range.CountLarge
            Get
                Dim a = Areas(0)
                Return CLng(If(byColumns, a.Col2 - a.Col1, a.Row2 - a.Row1) + 1)
            End Get
        End Property

        Public Shadows ReadOnly Property Count As Integer Implements Range.Count
            Get
                Return CInt(CountLarge)
            End Get
        End Property

        Public Shadows ReadOnly Property Item(RowIndex As Object, Optional ColumnIndex As Object = Nothing) As Object Implements Range.Item
            Get
                Dim a = Areas(0), i = CInt(RowIndex) - 1
                Return New XlRange(Sheet, {If(byColumns, New Area(a.Row1, a.Col1 + i, a.Row2, a.Col1 + i), New Area(a.Row1 + i, a.Col1, a.Row1 + i, a.Col2))})
            End Get
        End Property
    End Class

    Public Class XlAreas
        Implements Areas

        Private ReadOnly owner As XlRange

        Friend Sub New(owner As XlRange)
            Me.owner = owner
        End Sub

        Public ReadOnly Property Count As Integer Implements Areas.Count
            Get
                Return owner.Areas.Count
            End Get
        End Property

        Public ReadOnly Property Item(Index As Integer) As Range Implements Areas.Item
            Get
                Return New XlRange(owner.Sheet, {owner.Areas(Index - 1)})
            End Get
        End Property

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return owner.Areas.Select(Function(a) New XlRange(owner.Sheet, {a})).GetEnumerator()
        End Function
    End Class

    Public Class XlComment
        Implements Comment

        Private ReadOnly cell As XlRange

        Friend Sub New(cell As XlRange)
            Me.cell = cell
        End Sub

        ''' <summary>The comment's text; a given text replaces it.</summary>
        Public Function CommentText(Optional Text As Object = Nothing, Optional Start As Object = Nothing, Optional Overwrite As Object = Nothing) As String Implements Comment.Text
            ' Start and Overwrite are ignored, so a given text always replaces the whole comment;
            ' Excel uses them to insert or overwrite from a character position.
            If Not XlApplication.IsMissing(Text) Then cell.Sheet.Comments(cell.FirstCell) = CStr(Text)
            Return cell.Sheet.Comments(cell.FirstCell)
        End Function
    End Class

    ''' <summary>Range.Errors, and Errors(check) with its Value.</summary>
    Public Class XlErrors
        Implements Errors, [Error]

        Private ReadOnly cell As XlRange
        Private ReadOnly check As XlErrorChecks

        Friend Sub New(cell As XlRange, check As XlErrorChecks)
            Me.cell = cell
            Me.check = check
        End Sub

        Public ReadOnly Property Item(Index As Object) As [Error] Implements Errors.Item
            Get
                Return New XlErrors(cell, CType(Index, XlErrorChecks))
            End Get
        End Property

        Public ReadOnly Property Value As Boolean Implements [Error].Value
            Get
                Return cell.Flags(check)
            End Get
        End Property
    End Class

    Public Class XlValidation
        Implements Validation

        Private ReadOnly cell As XlRange

        Friend Sub New(cell As XlRange)
            Me.cell = cell
        End Sub

        ''' <summary>The rule's XlDVType; throws for a cell without one, as Excel does.</summary>
        Public ReadOnly Property Type As Integer Implements Validation.Type
            Get
                If Not cell.Sheet.Rules.ContainsKey(cell.FirstCell) Then Throw XlApplication.NoSuchThing()
                Return cell.Sheet.Rules(cell.FirstCell).Type
            End Get
        End Property

        ''' <summary>Whether the value passes the rule: one of the list's items, or a custom formula giving TRUE. Empty cells pass.</summary>
        Public ReadOnly Property Value As Boolean Implements Validation.Value
            Get
                Dim rule As (Type As XlDVType, Formula As String) = Nothing
                ' Only the first cell is checked, whereas Excel's Validation.Value tells whether
                ' every cell of the range passes.
                Dim entered = cell.Sheet.CellValue(cell.Row, cell.Column)
                If entered Is Nothing OrElse Not cell.Sheet.Rules.TryGetValue(cell.FirstCell, rule) Then Return True
                If rule.Type = XlDVType.xlValidateCustom Then Return True.Equals(cell.Sheet.Evaluate(rule.Formula))
                Dim items = If(rule.Formula.StartsWith("="), cell.Sheet.Book.Application.ResolveRange(rule.Formula.Substring(1), Nothing, cell.Sheet).Cast(Of XlRange)().Select(Function(i) CStr(i.Text)), rule.Formula.Split(","c))
                Return items.Contains(Values.ToText(entered), StringComparer.OrdinalIgnoreCase)
            End Get
        End Property
    End Class

    Public Class XlListObjects
        Inherits XlList(Of XlListObject)
        Implements ListObjects

        Private ReadOnly sheet As XlWorksheet

        Friend Sub New(sheet As XlWorksheet)
            MyBase.New(Function(t) t.Name)
            Me.sheet = sheet
        End Sub

        ''' <summary>Makes a table of the range (its first row the headers), named Table1, Table2, ... in the workbook.</summary>
        Public Function Add(Optional SourceType As XlListObjectSourceType = XlListObjectSourceType.xlSrcRange, Optional Source As Object = Nothing, Optional LinkSource As Object = Nothing, Optional XlListObjectHasHeaders As XlYesNoGuess = XlYesNoGuess.xlYes, Optional Destination As Object = Nothing) As ListObject Implements ListObjects.Add
            ' Only Source is read: the headers option and the other arguments are ignored, so the
            ' first row is always taken as headers, and there is no check that the new table
            ' overlaps an existing one, which Excel refuses.
            Dim number = 1
            While sheet.Book.SheetList.Items.Any(Function(s) s.Tables.Named("Table" & number) IsNot Nothing)
                number += 1
            End While
            Dim table As New XlListObject(sheet, "Table" & number, DirectCast(Source, XlRange))
            Items.Add(table)
            Return table
        End Function
    End Class

    Public Class XlListObject
        Implements ListObject

        Private ReadOnly sheet As XlWorksheet
        Private ReadOnly cells As XlRange

        Friend Sub New(sheet As XlWorksheet, name As String, cells As XlRange)
            Me.sheet = sheet
            Me.Name = name
            Me.cells = cells
        End Sub

        Public Property Name As String Implements ListObject.Name

        Public ReadOnly Property Range As Range Implements ListObject.Range
            Get
                Return cells
            End Get
        End Property

        ''' <summary>Removes the table and clears its cells, as Excel does.</summary>
        Public Sub Delete() Implements ListObject.Delete
            cells.Clear()
            sheet.Tables.Items.Remove(Me)
        End Sub
    End Class

    ''' <summary>A workbook connection; an ODBC one is also its own ODBCConnection.</summary>
    Public Class XlConnection
        Implements WorkbookConnection, ODBCConnection

        Private ReadOnly _name As String, kind As XlConnectionType, source As String, query As String, target As XlRange

        Public Sub New(name As String, type As XlConnectionType, connection As String, commandText As String, range As XlRange)
            _name = name
            kind = type
            source = connection
            query = commandText
            target = range
        End Sub

        Public ReadOnly Property Name As String Implements WorkbookConnection.Name
            Get
                Return _name
            End Get
        End Property

        Public ReadOnly Property Type As XlConnectionType Implements WorkbookConnection.Type
            Get
                Return kind
            End Get
        End Property

        Public Property Description As String = "" Implements WorkbookConnection.Description

        ''' <summary>Throws for a connection of another type, as Excel does.</summary>
        Public ReadOnly Property ODBCConnection As ODBCConnection Implements WorkbookConnection.ODBCConnection
            Get
                If kind <> XlConnectionType.xlConnectionTypeODBC Then Throw XlApplication.NoSuchThing()
                Return Me
            End Get
        End Property

        Public ReadOnly Property Connection As Object Implements ODBCConnection.Connection
            Get
                Return "ODBC;" & source
            End Get
        End Property

        Public ReadOnly Property CommandText As Object Implements ODBCConnection.CommandText
            Get
                Return query
            End Get
        End Property

        ''' <summary>The cells the connection fills.</summary>
        Public ReadOnly Property Ranges As Ranges Implements WorkbookConnection.Ranges
            Get
                Return New XlList(Of XlRange)(Function(r) r.Address(), {target})
            End Get
        End Property
    End Class

    Public Class XlChartObject
        Implements ChartObject

        Public ReadOnly Sheet As XlWorksheet
        Private ReadOnly _name As String
        Private ReadOnly topLeft As XlRange
        Private ReadOnly _chart As XlChart

        Friend Sub New(sheet As XlWorksheet, name As String, topLeft As XlRange, seriesFormula As String)
            Me.Sheet = sheet
            _name = name
            Me.topLeft = topLeft
            _chart = New XlChart(Me, seriesFormula)
        End Sub

        Public ReadOnly Property Name As String Implements ChartObject.Name
            Get
                Return _name
            End Get
        End Property

        Public ReadOnly Property Parent As Object Implements ChartObject.Parent
            Get
                Return Sheet
            End Get
        End Property

        Public ReadOnly Property TopLeftCell As Range Implements ChartObject.TopLeftCell
            Get
                Return topLeft
            End Get
        End Property

        Public ReadOnly Property Chart As Chart Implements ChartObject.Chart
            Get
                Return _chart
            End Get
        End Property

        ''' <summary>Selects the chart; its sheet must be the active one.</summary>
        Public Sub [Select](Optional Replace As Object = Nothing) Implements ChartObject.Select
            If Sheet.Book.Application.ActiveSheet IsNot Sheet Then Throw XlApplication.NoSuchThing()
            Sheet.SelectedObject = Me
        End Sub
    End Class

    ''' <summary>The chart of a chart object, or a chart sheet of a workbook, with its series.</summary>
    Public Class XlChart
        Implements Chart, Series

        Private ReadOnly owner As XlChartObject
        Private ReadOnly book As XlWorkbook
        Private ReadOnly sheetName As String
        Private ReadOnly seriesFormula As String

        Friend Sub New(owner As XlChartObject, seriesFormula As String)
            Me.owner = owner
            Me.seriesFormula = seriesFormula
        End Sub

        Friend Sub New(book As XlWorkbook, sheetName As String, seriesFormula As String)
            Me.book = book
            Me.sheetName = sheetName
            Me.seriesFormula = seriesFormula
        End Sub

        ''' <summary>"Sheet1 Chart 1", as Excel names an embedded chart; a chart sheet's own name.</summary>
        Public ReadOnly Property Name As String Implements _Chart.Name
            Get
                Return If(owner Is Nothing, sheetName, owner.Sheet.Name & " " & owner.Name)
            End Get
        End Property

        ''' <summary>The chart object, or the workbook of a chart sheet.</summary>
        Public ReadOnly Property Parent As Object Implements _Chart.Parent
            Get
                Return If(owner, CObj(book))
            End Get
        End Property

        ''' <summary>
        ''' Selects the chart object; a chart sheet's workbook is activated and Application.Selection
        ''' gives the chart sheet.
        ''' </summary>
        Public Sub [Select](Optional Replace As Object = Nothing) Implements _Chart.Select
            If owner IsNot Nothing Then
                owner.Select()
                Return
            End If
            ' The active worksheet stays active and only gets the chart as its selected object,
            ' whereas in Excel selecting a chart sheet makes that chart sheet the active sheet.
            book.Activate()
            book.ActiveSheetItem.SelectedObject = Me
        End Sub

        ''' <summary>The chart has one series: itself.</summary>
        Public Function SeriesCollection() As Object Implements _Chart.SeriesCollection
            ' Takes no index and always gives a one-item list, unlike Excel's
            ' SeriesCollection(Index), which can give one series.
            Return New XlList(Of XlChart)(Function(s) s.Name, {Me})
        End Function

        Public ReadOnly Property Formula As String Implements Series.Formula
            Get
                Return seriesFormula
            End Get
        End Property
    End Class

End Namespace
