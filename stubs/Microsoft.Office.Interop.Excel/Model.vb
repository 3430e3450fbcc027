' Stand-in for Excel's object model: an application with workbooks, sheets and cells held in
' memory, implementing the interfaces of Interfaces.vb. It is not Excel: it keeps what the add-in
' reads and writes, and computes formula values with the small evaluator of Evaluator.vb.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Globalization
Imports System.Linq
Imports System.Reflection
Imports System.Runtime.InteropServices
Imports Microsoft.Office.Core
Imports Microsoft.Office.Interop.Excel

Namespace ExcelStandIn

    Partial Public Class XlApplication
        Implements Application, CommandBars, LanguageSettings

        Public ReadOnly WorkbookList As New XlWorkbooks(Me)
        Private _activeWorkbook As XlWorkbook
        ''' <summary>
        ''' Window handles are counted up by two from a fixed start and belong to no real window,
        ''' unlike Excel, whose Hwnd properties give actual window handles.
        ''' </summary>
        Private Shared nextHwnd As Integer = &H10000

        Public Property DisplayAlerts As Boolean = True Implements Application.DisplayAlerts
        Public Property EnableEvents As Boolean = True Implements Application.EnableEvents
        Public Property ScreenUpdating As Boolean = True Implements Application.ScreenUpdating
        Public Property Calculation As XlCalculation = XlCalculation.xlCalculationAutomatic Implements Application.Calculation
        Public Property Cursor As XlMousePointer = XlMousePointer.xlDefault Implements Application.Cursor
        Public Property FormulaBarHeight As Integer = 1 Implements Application.FormulaBarHeight
        Public Property UseSystemSeparators As Boolean = True Implements Application.UseSystemSeparators
        Public Property DecimalSeparator As String = "." Implements Application.DecimalSeparator
        Public Property ListSeparator As String = ","
        Public Property Build As Integer = 18227 Implements Application.Build
        ''' <summary>The language of Excel's user interface; 1033 is English (United States).</summary>
        Public Property UILanguage As Integer = 1033
        Public ReadOnly Property Hwnd As Integer = NewHwnd() Implements Application.Hwnd
        ''' <summary>Ribbon commands (idMso) that are greyed out at the moment.</summary>
        Public ReadOnly DisabledMso As New HashSet(Of String)({"PasteFormatting"})

        Friend Shared Function NewHwnd() As Integer
            nextHwnd += 2
            Return nextHwnd
        End Function

        ''' <summary>Adds a workbook with the given sheets and makes it the active one.</summary>
        Public Function AddWorkbook(name As String, ParamArray sheetNames As String()) As XlWorkbook
            Dim book As New XlWorkbook(Me, name)
            For Each sheetName In sheetNames
                book.AddSheet(sheetName)
            Next
            WorkbookList.Items.Add(book)
            _activeWorkbook = book
            Return book
        End Function

        ''' <summary>Nothing while the active workbook's window is hidden, as in Excel.</summary>
        Public ReadOnly Property ActiveWorkbook As Workbook Implements Application.ActiveWorkbook
            Get
                Return If(_activeWorkbook IsNot Nothing AndAlso _activeWorkbook.Window.Visible, _activeWorkbook, Nothing)
            End Get
        End Property

        Friend Sub Activate(book As XlWorkbook)
            _activeWorkbook = book
        End Sub

        Friend Sub Remove(book As XlWorkbook)
            WorkbookList.Items.Remove(book)
            If _activeWorkbook Is book Then _activeWorkbook = WorkbookList.Items.LastOrDefault()
        End Sub

        Public ReadOnly Property ActiveWindow As Window Implements Application.ActiveWindow
            Get
                Return If(_activeWorkbook Is Nothing, Nothing, If(_activeWorkbook.ActiveWindowItem, _activeWorkbook.Window))
            End Get
        End Property

        Public ReadOnly Property ActiveSheet As Object Implements Application.ActiveSheet
            Get
                Return If(_activeWorkbook Is Nothing, Nothing, _activeWorkbook.ActiveSheetItem)
            End Get
        End Property

        Public ReadOnly Property ActiveCell As Range Implements Application.ActiveCell
            Get
                Dim selected = TryCast(Selection, XlRange)
                If selected Is Nothing Then Return Nothing
                ' The active cell is always the top-left cell of the selection's first area, and
                ' it is Nothing while an object is selected. In Excel the active cell can be any
                ' cell of the selection, and it still exists while a shape is selected.
                Dim first = selected.Areas(0)
                Return New XlRange(selected.Sheet, {New Area(first.Row1, first.Col1, first.Row1, first.Col1)})
            End Get
        End Property

        Public ReadOnly Property Selection As Object Implements Application.Selection
            Get
                Dim sheet = TryCast(ActiveSheet, XlWorksheet)
                Return If(sheet Is Nothing, Nothing, If(sheet.SelectedObject, sheet.Selection))
            End Get
        End Property

        Public ReadOnly Property Workbooks As Workbooks Implements Application.Workbooks
            Get
                Return WorkbookList
            End Get
        End Property

        Public ReadOnly Property Worksheets As Sheets Implements Application.Worksheets
            Get
                If _activeWorkbook Is Nothing Then Throw NoSuchThing()
                Return _activeWorkbook.SheetList
            End Get
        End Property

        Public ReadOnly Property International(Optional Index As Object = Nothing) As Object Implements Application.International
            Get
                ' Only the list and decimal separators are answered; any other index throws. Excel
                ' answers every XlApplicationInternational index.
                Select Case CType(Index, XlApplicationInternational)
                    Case XlApplicationInternational.xlListSeparator : Return ListSeparator
                    Case XlApplicationInternational.xlDecimalSeparator : Return DecimalSeparator
                End Select
                Throw NoSuchThing()
            End Get
        End Property

        Public ReadOnly Property LanguageSettings As LanguageSettings Implements Application.LanguageSettings
            Get
                Return Me
            End Get
        End Property

        Public ReadOnly Property LanguageID(Id As MsoAppLanguageID) As Integer Implements LanguageSettings.LanguageID
            Get
                ' Id is ignored, so every kind of language gives the user interface language.
                ' Office reports the install, help and user interface languages separately.
                Return UILanguage
            End Get
        End Property

        Public ReadOnly Property CommandBars As CommandBars Implements Application.CommandBars
            Get
                Return Me
            End Get
        End Property

        Public ReadOnly Property Item(Index As Object) As CommandBar Implements CommandBars.Item
            Get
                ' Only the name "Ribbon" is known here, and any other name or a numeric index
                ' throws. Excel holds many command bars, reachable by name or position.
                If Not "Ribbon".Equals(Index) Then Throw NoSuchThing()
                Return Ribbon
            End Get
        End Property

        Public Function GetEnabledMso(idMso As String) As Boolean Implements CommandBars.GetEnabledMso
            Return Not DisabledMso.Contains(idMso)
        End Function

        Public Sub ExecuteMso(idMso As String) Implements CommandBars.ExecuteMso
            ' An enabled command does nothing here; Excel would carry it out.
            If DisabledMso.Contains(idMso) Then Throw NoSuchThing()
        End Sub

        ''' <summary>A range by address: "A1:B2" on the active sheet, or "Sheet1!A1", "[Book1]Sheet1!A1".</summary>
        Public ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range Implements Application.Range
            Get
                Return ResolveRange(Cell1, Cell2, Nothing)
            End Get
        End Property

        Public Function Union(Arg1 As Range, Arg2 As Range) As Range Implements Application.Union
            Dim first = DirectCast(Arg1, XlRange), second = DirectCast(Arg2, XlRange)
            If first.Sheet IsNot second.Sheet Then Throw NoSuchThing()
            Return New XlRange(first.Sheet, first.Areas.Concat(second.Areas))
        End Function

        Friend Function ResolveRange(cell1 As Object, cell2 As Object, sheet As XlWorksheet) As XlRange
            Dim first = ResolveOne(cell1, sheet)
            If IsMissing(cell2) Then Return first
            Return first.Span(ResolveOne(cell2, sheet))
        End Function

        Private Function ResolveOne(reference As Object, sheet As XlWorksheet) As XlRange
            Dim range = TryCast(reference, XlRange)
            If range IsNot Nothing Then Return range
            Dim text = TryCast(reference, String)
            If text Is Nothing Then Throw NoSuchThing()
            Dim named As XlWorksheet = Nothing
            Dim areas = AddressText.Parse(text, Me, named)
            If areas Is Nothing Then Throw NoSuchThing()
            Return New XlRange(If(named, If(sheet, ActiveSheetOrFail())), areas)
        End Function

        Friend Function ActiveSheetOrFail() As XlWorksheet
            If _activeWorkbook Is Nothing OrElse _activeWorkbook.ActiveSheetItem Is Nothing Then Throw NoSuchThing()
            Return _activeWorkbook.ActiveSheetItem
        End Function

        Public Function FindWorkbook(name As String) As XlWorkbook
            Return WorkbookList.Named(name)
        End Function

        ''' <summary>The error Excel's object model raises for a reference or member it cannot resolve.</summary>
        Friend Shared Function NoSuchThing() As COMException
            Return New COMException("Exception from HRESULT: 0x800A03EC", &H800A03EC)
        End Function

        Friend Shared Function IsMissing(value As Object) As Boolean
            Return value Is Nothing OrElse TypeOf value Is Missing
        End Function

        ''' <summary>Activates the range's sheet and selects the range.</summary>
        Public Sub [Goto](Optional Reference As Object = Nothing) Implements Application.Goto
            ' Only a range object is accepted. A missing Reference fails at the cast or on
            ' Nothing, and a text reference fails at the cast. Excel also takes a reference string
            ' in R1C1 style, and with no argument goes back to the place of the last Goto.
            Dim target = DirectCast(Reference, XlRange)
            target.Sheet.Activate()
            target.Select()
        End Sub

        ''' <summary>The macro bound to each key by OnKey; keys as OnKey writes them, such as "^+{F2}".</summary>
        Public ReadOnly KeyBindings As New Dictionary(Of String, String)(StringComparer.OrdinalIgnoreCase)

        ''' <summary>Runs a macro by name (Application.Run); the add-in loader supplies it.</summary>
        Public MacroRunner As Action(Of String)

        ''' <summary>Binds the key to the macro; a missing procedure gives the key back to Excel.</summary>
        Public Sub OnKey(Key As String, Optional Procedure As Object = Nothing) Implements Application.OnKey
            If IsMissing(Procedure) Then
                KeyBindings.Remove(Key)
            Else
                KeyBindings(Key) = CStr(Procedure)
            End If
        End Sub

        ''' <summary>What pressing a key does: runs the macro bound to it. Gives that macro, or Nothing when none is bound.</summary>
        Public Function PressKey(key As String) As String
            Dim macro As String = Nothing
            If KeyBindings.TryGetValue(key, macro) AndAlso macro <> "" Then MacroRunner(macro)
            Return macro
        End Function
    End Class

    Public Class XlCommandBar
        Implements CommandBar

        Public Property Height As Integer = 150 Implements CommandBar.Height
    End Class

    Public Class XlWorkbooks
        Inherits XlList(Of XlWorkbook)
        Implements Workbooks

        Private ReadOnly app As XlApplication

        Friend Sub New(app As XlApplication)
            MyBase.New(Function(book) book.Name)
            Me.app = app
        End Sub

        Private ReadOnly Property WorkbookCount As Integer Implements Workbooks.Count
            Get
                Return Count
            End Get
        End Property

        Public ReadOnly Property Item(Index As Object) As Workbook Implements Workbooks.Item
            Get
                Return Find(Index)
            End Get
        End Property

        Public Function Add(Optional Template As Object = Nothing) As Workbook Implements Workbooks.Add
            Dim number = 1
            While Named("Book" & number) IsNot Nothing
                number += 1
            End While
            ' Template is ignored, so every new workbook starts with one empty "Sheet1" and takes
            ' the lowest "BookN" name not in use.
            Return app.Created(app.AddWorkbook("Book" & number, "Sheet1"))
        End Function
    End Class

    Public Class XlWorkbook
        Implements Workbook

        Public ReadOnly Application As XlApplication
        Public ReadOnly SheetList As New XlSheets()
        Public ReadOnly Window As XlWindow
        Private _name As String
        Private _fullName As String
        Friend ActiveSheetItem As XlWorksheet

        Friend Sub New(app As XlApplication, name As String)
            Application = app
            _name = name
            _fullName = name
            Window = New XlWindow(Me)
            SheetList.Book = Me
        End Sub

        Public ReadOnly Property Name As String Implements Workbook.Name
            Get
                Return _name
            End Get
        End Property

        Public ReadOnly Property FullName As String Implements Workbook.FullName
            Get
                Return _fullName
            End Get
        End Property

        Public Property Saved As Boolean = True Implements Workbook.Saved

        Public ReadOnly Property Worksheets As Sheets Implements Workbook.Worksheets
            Get
                Return SheetList
            End Get
        End Property

        ''' <summary>The workbook's defined names.</summary>
        Public ReadOnly NameList As New XlNames()

        Public ReadOnly Property Names As Names Implements Workbook.Names
            Get
                Return NameList
            End Get
        End Property

        ''' <summary>Defines a name; refersTo is a formula such as "=Sheet1!$A$1".</summary>
        Public Function AddName(name As String, refersTo As String) As XlName
            Dim defined As New XlName(name, refersTo) With {.Book = Me}
            NameList.Items.Add(defined)
            Return defined
        End Function

        Public ReadOnly Property Windows As Windows Implements Workbook.Windows
            Get
                Return New XlList(Of XlWindow)(Function(w) CStr(w.Caption), {Window}.Concat(MoreWindows))
            End Get
        End Property

        Public Sub Activate() Implements Workbook.Activate
            Application.Activate(Me)
        End Sub

        ''' <summary>Takes the new name and path; the cells stay in memory, no file is written.</summary>
        Public Sub SaveAs(Optional Filename As Object = Nothing, Optional FileFormat As Object = Nothing, Optional Password As Object = Nothing, Optional WriteResPassword As Object = Nothing, Optional ReadOnlyRecommended As Object = Nothing, Optional CreateBackup As Object = Nothing, Optional AccessMode As XlSaveAsAccessMode = XlSaveAsAccessMode.xlNoChange) Implements Workbook.SaveAs
            _fullName = CStr(Filename)
            _name = IO.Path.GetFileName(_fullName)
            Saved = True
        End Sub

        Public Sub Close(Optional SaveChanges As Object = Nothing) Implements Workbook.Close
            ' SaveChanges is ignored and nothing is saved or asked. The workbook is simply
            ' dropped, even when Saved is False. Excel prompts for unsaved changes while
            ' DisplayAlerts is on, or saves them when SaveChanges is True.
            Application.Remove(Me)
        End Sub

        ''' <summary>
        ''' Types entries such as "Sheet1!A1=5" or "B1==A1*2" into the cells, adding the sheets they
        ''' name; an entry without a sheet goes to the sheet of the entry before. Gives the cells.
        ''' </summary>
        Public Function Enter(ParamArray entries As String()) As List(Of XlRange)
            Dim cells As New List(Of XlRange)
            Dim current = SheetList.Items.LastOrDefault()
            For Each entry In entries
                Dim equals = entry.IndexOf("="c)
                Dim address = entry.Substring(0, equals)
                Dim bang = address.LastIndexOf("!"c)
                If bang >= 0 Then
                    Dim sheetName = address.Substring(0, bang)
                    current = If(Sheet(sheetName), AddSheet(sheetName))
                    address = address.Substring(bang + 1)
                End If
                If current Is Nothing Then current = AddSheet("Sheet1")
                Dim cell = current.Book.Application.ResolveRange(address, Nothing, current)
                cell.Value = entry.Substring(equals + 1)
                cells.Add(cell)
            Next
            Return cells
        End Function

        Public Function AddSheet(name As String) As XlWorksheet
            Dim sheet As New XlWorksheet(Me, name)
            SheetList.Items.Add(sheet)
            If ActiveSheetItem Is Nothing Then ActiveSheetItem = sheet
            Return sheet
        End Function

        Public Function Sheet(name As String) As XlWorksheet
            Return SheetList.Named(name)
        End Function
    End Class

    Public Class XlSheets
        Inherits XlSheetList(Of XlWorksheet)

        Friend Sub New()
            MyBase.New(Function(sheet) sheet.Name)
        End Sub
    End Class

    ''' <summary>A workbook's sheets of one kind: its worksheets or its chart sheets.</summary>
    Public MustInherit Class XlSheetList(Of T)
        Inherits XlList(Of T)
        Implements Sheets

        Protected Sub New(nameOfItem As Func(Of T, String))
            MyBase.New(nameOfItem)
        End Sub

        Private ReadOnly Property SheetCount As Integer Implements Sheets.Count
            Get
                Return Count
            End Get
        End Property

        Public ReadOnly Property Item(Index As Object) As Object Implements Sheets.Item
            Get
                Return Find(Index)
            End Get
        End Property

        ''' <summary>Only a workbook's worksheets take new sheets (XlSheets); the example adds chart sheets with AddChartSheet.</summary>
        Public Overridable Function Add() As Object Implements Sheets.Add
            Throw New NotSupportedException()
        End Function
    End Class

    ''' <summary>A collection of Excel's: counted, walked through, and read by 1-based position or by name.</summary>
    Public Class XlList(Of T)
        Implements Windows

        Public ReadOnly Items As New List(Of T)
        Private ReadOnly nameOfItem As Func(Of T, String)

        Public Sub New(nameOfItem As Func(Of T, String), Optional items As IEnumerable(Of T) = Nothing)
            Me.nameOfItem = nameOfItem
            If items IsNot Nothing Then Me.Items.AddRange(items)
        End Sub

        Public ReadOnly Property Count As Integer Implements Windows.Count
            Get
                Return Items.Count
            End Get
        End Property

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return Items.ToList().GetEnumerator()
        End Function

        ''' <summary>The item of that name, ignoring case, or Nothing.</summary>
        Public Function Named(name As String) As T
            Return Items.FirstOrDefault(Function(item) String.Equals(nameOfItem(item), name, StringComparison.OrdinalIgnoreCase))
        End Function

        Protected Function Find(index As Object) As T
            If TypeOf index Is String Then
                Dim found = Named(CStr(index))
                If found Is Nothing Then Throw XlApplication.NoSuchThing()
                Return found
            End If
            Dim position = CInt(index)
            If position < 1 OrElse position > Items.Count Then Throw XlApplication.NoSuchThing()
            Return Items(position - 1)
        End Function
    End Class

    Public Class XlName
        Implements Name

        Private ReadOnly _name As String
        Private ReadOnly _refersTo As String

        Friend Sub New(name As String, refersTo As String)
            _name = name
            _refersTo = refersTo
        End Sub

        Public ReadOnly Property Name As String Implements Name.Name
            Get
                Return _name
            End Get
        End Property

        Public ReadOnly Property NameLocal As String Implements Name.NameLocal
            Get
                Return _name
            End Get
        End Property

        Public ReadOnly Property RefersTo As Object Implements Name.RefersTo
            Get
                Return _refersTo
            End Get
        End Property
    End Class

    ''' <summary>What a cell holds: a formula, or a constant (Double, String, Boolean or XlError).</summary>
    Public Class XlCell
        Public Formula As String
        Public Constant As Object
    End Class

    Public Class XlWorksheet
        Implements Worksheet

        Public ReadOnly Book As XlWorkbook
        Private _name As String
        Public ReadOnly CellMap As New Dictionary(Of (Integer, Integer), XlCell)
        Public Selection As XlRange

        Friend Sub New(book As XlWorkbook, name As String)
            Me.Book = book
            _name = name
            Selection = New XlRange(Me, {New Area(1, 1, 1, 1)})
        End Sub

        Public Property Name As String Implements Worksheet.Name
            Get
                Return _name
            End Get
            Set(value As String)
                _name = value
            End Set
        End Property

        Public ReadOnly Property Parent As Object Implements Worksheet.Parent
            Get
                Return Book
            End Get
        End Property

        Public Property Visible As XlSheetVisibility = XlSheetVisibility.xlSheetVisible Implements Worksheet.Visible

        ''' <summary>Makes this the active sheet of its workbook and the workbook the active one.</summary>
        Public Sub [Select](Optional Replace As Object = Nothing) Implements Worksheet.Select
            If Visible <> XlSheetVisibility.xlSheetVisible Then Throw XlApplication.NoSuchThing()
            Book.ActiveSheetItem = Me
            Book.Activate()
        End Sub

        Public ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range Implements Worksheet.Range
            Get
                Return Book.Application.ResolveRange(Cell1, Cell2, Me)
            End Get
        End Property

        Public ReadOnly Property Cells As Range Implements Worksheet.Cells
            Get
                Return New XlRange(Me, {New Area(1, 1, AddressText.MaxRow, AddressText.MaxColumn)})
            End Get
        End Property

        ''' <summary>Evaluates a formula on this sheet, as if it stood in a cell of it.</summary>
        Public Function Evaluate(Name As Object) As Object Implements Worksheet.Evaluate
            Return Values.ToCom(Evaluator.Evaluate(CStr(Name), Me))
        End Function

        Public Function Cell(row As Integer, column As Integer) As XlCell
            Dim found As XlCell = Nothing
            CellMap.TryGetValue((row, column), found)
            Return found
        End Function

        ''' <summary>Writes what a user would type: "=..." is a formula, a number is a number, TRUE/FALSE are logical.</summary>
        Public Sub SetEntry(row As Integer, column As Integer, entry As Object)
            Dim text = TryCast(entry, String)
            If entry Is Nothing OrElse text = "" Then
                CellMap.Remove((row, column))
            ElseIf text IsNot Nothing AndAlso text.StartsWith("=") AndAlso text.Length > 1 Then
                CellMap((row, column)) = New XlCell With {.Formula = text}
            Else
                CellMap((row, column)) = New XlCell With {.Constant = If(text Is Nothing, entry, Values.FromEntry(text))}
            End If
            Book.Saved = False
        End Sub

        ''' <summary>The value of a cell: its constant, the result of its formula, or Nothing when empty.</summary>
        Public Function CellValue(row As Integer, column As Integer) As Object
            Dim found = Cell(row, column)
            If found Is Nothing Then Return Nothing
            If found.Formula Is Nothing Then Return found.Constant
            Return Evaluator.CellResult(Me, row, column, found.Formula)
        End Function

        ''' <summary>Makes the sheet the active sheet of its workbook, and the workbook the active one.</summary>
        Public Sub Activate() Implements Worksheet.Activate
            ' Unlike Select, this does not check Visible, so a hidden sheet becomes active. Excel
            ' fails to activate a hidden sheet.
            Book.ActiveSheetItem = Me
            Book.Activate()
        End Sub
    End Class

    Public Class XlWindow
        Implements Window

        Private ReadOnly book As XlWorkbook

        ''' <summary>The first row and column that the window shows; it shows 40 rows and 20 columns at 100% zoom.</summary>
        Public ScrollRow As Integer = 1, ScrollColumn As Integer = 1

        Friend Sub New(book As XlWorkbook)
            Me.book = book
        End Sub

        Public ReadOnly Property VisibleRange As Range Implements Window.VisibleRange
            Get
                Return New XlRange(book.ActiveSheetItem, {New Area(ScrollRow, ScrollColumn, ScrollRow + 4000 \ Zoom - 1, ScrollColumn + 2000 \ Zoom - 1)})
            End Get
        End Property

        ''' <summary>The workbook's name; "Book1:2" for its second window while it has more than one.</summary>
        Public ReadOnly Property Caption As Object Implements Window.Caption
            Get
                If book.MoreWindows.Count > 0 Then Return book.Name & ":" & (book.MoreWindows.IndexOf(Me) + 2)
                Return book.Name
            End Get
        End Property

        Public ReadOnly Property Parent As Object Implements Window.Parent
            Get
                Return book
            End Get
        End Property

        Public Property Visible As Boolean = True Implements Window.Visible

        Public ReadOnly Property Hwnd As Integer = XlApplication.NewHwnd() Implements Window.Hwnd
    End Class

    ''' <summary>A rectangle of cells, 1-based and inclusive.</summary>
    Public Structure Area
        Public Row1, Col1, Row2, Col2 As Integer

        Public Sub New(row1 As Integer, col1 As Integer, row2 As Integer, col2 As Integer)
            Me.Row1 = Math.Min(row1, row2) : Me.Row2 = Math.Max(row1, row2)
            Me.Col1 = Math.Min(col1, col2) : Me.Col2 = Math.Max(col1, col2)
        End Sub

        Public ReadOnly Property IsSingleCell As Boolean
            Get
                Return Row1 = Row2 AndAlso Col1 = Col2
            End Get
        End Property
    End Structure

    Public Class XlRange
        Implements Range

        Public ReadOnly Sheet As XlWorksheet
        Public ReadOnly Areas As List(Of Area)

        Public Sub New(sheet As XlWorksheet, areas As IEnumerable(Of Area))
            Me.Sheet = sheet
            Me.Areas = areas.ToList()
        End Sub

        Private ReadOnly Property First As Area
            Get
                Return Areas(0)
            End Get
        End Property

        Public ReadOnly Property Worksheet As Worksheet Implements Range.Worksheet
            Get
                Return Sheet
            End Get
        End Property

        Public ReadOnly Property Row As Integer Implements Range.Row
            Get
                Return First.Row1
            End Get
        End Property

        Public ReadOnly Property Column As Integer Implements Range.Column
            Get
                Return First.Col1
            End Get
        End Property

        Public ReadOnly Property Address(Optional RowAbsolute As Object = Nothing, Optional ColumnAbsolute As Object = Nothing, Optional ReferenceStyle As XlReferenceStyle = XlReferenceStyle.xlA1, Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String Implements Range.Address
            Get
                ' ReferenceStyle and RelativeTo are ignored, so xlR1C1 still gives A1-style text
                ' such as "$B$3". Excel would give "R3C2".
                Dim rows = XlApplication.IsMissing(RowAbsolute) OrElse CBool(RowAbsolute)
                Dim columns = XlApplication.IsMissing(ColumnAbsolute) OrElse CBool(ColumnAbsolute)
                Dim text = String.Join(",", Areas.Select(Function(a) AddressText.Format(a, rows, columns)))
                If XlApplication.IsMissing(External) OrElse Not CBool(External) Then Return text
                Return "[" & Sheet.Book.Name & "]" & Sheet.Name & "!" & text
            End Get
        End Property

        ''' <summary>The cell at a 1-based row and column counted from the range's top-left cell.</summary>
        Public ReadOnly Property Item(RowIndex As Object, Optional ColumnIndex As Object = Nothing) As Object Implements Range.Item
            Get
                ' With one index, the index moves down the first column. For example, Item(2) on
                ' B2:D4 gives B3. Excel counts a single index across each row first, so it would
                ' give C2.
                Dim r = First.Row1 + CInt(RowIndex) - 1
                Dim c = First.Col1 + If(XlApplication.IsMissing(ColumnIndex), 0, CInt(ColumnIndex) - 1)
                Return New XlRange(Sheet, {New Area(r, c, r, c)})
            End Get
        End Property

        ''' <summary>A single cell's value; a 1-based two-dimensional array for a block.</summary>
        Public Property Value(Optional RangeValueDataType As Object = Nothing) As Object Implements Range.Value
            Get
                Return PerCell(Function(r, c) Values.ToCom(Sheet.CellValue(r, c)))
            End Get
            Set(value As Object)
                ' An array is not spread over the cells: every cell receives the same object.
                ' Excel places each element of an array into the matching cell of the range.
                For Each cell In EachCell()
                    Sheet.SetEntry(cell.Item1, cell.Item2, value)
                Next
            End Set
        End Property

        ''' <summary>A single cell's formula, or its constant as text; a 1-based array of those for a block.</summary>
        Public Property Formula As Object Implements Range.Formula
            Get
                Return PerCell(Function(r, c) CellFormula(r, c))
            End Get
            Set(value As Object)
                Dim text = CStr(value)
                If text.StartsWith("=") AndAlso Not Evaluator.IsWellFormed(text) Then Throw XlApplication.NoSuchThing()
                For Each cell In EachCell()
                    Sheet.SetEntry(cell.Item1, cell.Item2, text)
                Next
            End Set
        End Property

        ''' <summary>The formula with the function names of Excel's user interface language.</summary>
        Public Property FormulaLocal As Object Implements Range.FormulaLocal
            Get
                Return LocalFunctionNames.ToLocal(Formula, Sheet.Book.Application.UILanguage)
            End Get
            Set(value As Object)
                ' The text is stored as it comes, with no translation from local function names.
                ' Excel reads FormulaLocal in the user interface language.
                Formula = value
            End Set
        End Property

        ''' <summary>What item gives for the range's cell, or a 1-based array of it for each cell of a block.</summary>
        Private Function PerCell(item As Func(Of Integer, Integer, Object)) As Object
            If First.IsSingleCell Then Return item(First.Row1, First.Col1)
            Dim result = Array.CreateInstance(GetType(Object), {First.Row2 - First.Row1 + 1, First.Col2 - First.Col1 + 1}, {1, 1})
            For r = First.Row1 To First.Row2
                For c = First.Col1 To First.Col2
                    result.SetValue(item(r, c), r - First.Row1 + 1, c - First.Col1 + 1)
                Next
            Next
            Return result
        End Function

        Private Function CellFormula(row As Integer, column As Integer) As String
            Dim found = Sheet.Cell(row, column)
            If found Is Nothing Then Return ""
            Return If(found.Formula, Values.ToText(found.Constant))
        End Function

        Public ReadOnly Property Application As Application Implements Range.Application
            Get
                Return Sheet.Book.Application
            End Get
        End Property

        Public ReadOnly Property Cells As Range Implements Range.Cells
            Get
                Return Me
            End Get
        End Property

        Public ReadOnly Property CountLarge As Object Implements Range.CountLarge
            Get
                Return Areas.Sum(Function(a) CLng(a.Row2 - a.Row1 + 1) * (a.Col2 - a.Col1 + 1))
            End Get
        End Property

        ''' <summary>Throws for a range too large for an Integer, as Excel does.</summary>
        Public ReadOnly Property Count As Integer Implements Range.Count
            Get
                Return CInt(CountLarge)
            End Get
        End Property

        ''' <summary>This Excel has no array formulas.</summary>
        Public ReadOnly Property HasArray As Object Implements Range.HasArray
            Get
                Return False
            End Get
        End Property

        ''' <summary>True when every cell holds a formula, False when none does, Nothing when some do.</summary>
        Public ReadOnly Property HasFormula As Object Implements Range.HasFormula
            Get
                Dim withFormula = EachCell().LongCount(Function(c) Sheet.Cell(c.Item1, c.Item2)?.Formula IsNot Nothing)
                If withFormula = 0 Then Return False
                If withFormula = CLng(CountLarge) Then Return True
                Return Nothing
            End Get
        End Property

        ''' <summary>Selects the range; its sheet must be the active one.</summary>
        Public Sub [Select]() Implements Range.Select
            If Application.ActiveSheet IsNot Sheet Then Throw XlApplication.NoSuchThing()
            Sheet.Selection = Me
            Sheet.SelectedObject = Nothing
        End Sub

        ''' <summary>Scrolls the window of the range's workbook so that the range is in view.</summary>
        Public Sub Show() Implements Range.Show
            Sheet.Book.Window.ScrollRow = First.Row1
            Sheet.Book.Window.ScrollColumn = First.Col1
        End Sub

        Public ReadOnly Property Text As Object Implements Range.Text
            Get
                ' Only the first cell is read, as plain value text with no number format or column
                ' width applied. Excel gives Null when the cells of a range show different texts,
                ' and "####" when the column is too narrow.
                Return Values.ToText(Sheet.CellValue(First.Row1, First.Col1))
            End Get
        End Property

        Friend Iterator Function EachCell() As IEnumerable(Of (Integer, Integer))
            For Each a In Areas
                ' Each area is cut to its first 10000 rows and 1000 columns. For example,
                ' Cells.Value = 0 writes only A1 through the cell at row 10000, column 1000.
                ' HasFormula counts only that part too, so on a larger range it gives Nothing even
                ' where every counted cell holds a formula. Excel acts on every cell.
                For r = a.Row1 To Math.Min(a.Row2, a.Row1 + 9999)
                    For c = a.Col1 To Math.Min(a.Col2, a.Col1 + 999)
                        Yield (r, c)
                    Next
                Next
            Next
        End Function

        ''' <summary>The smallest rectangle that holds both ranges.</summary>
        Friend Function Span(other As XlRange) As XlRange
            Dim a = First, b = other.First
            Return New XlRange(Sheet, {New Area(Math.Min(a.Row1, b.Row1), Math.Min(a.Col1, b.Col1), Math.Max(a.Row2, b.Row2), Math.Max(a.Col2, b.Col2))})
        End Function
    End Class

End Namespace
