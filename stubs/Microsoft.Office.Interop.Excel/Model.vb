' Stand-in for Excel's object model: an application with workbooks, sheets and cells held in
' memory, implementing the interfaces of Interfaces.vb. It is not Excel: it keeps what the add-in
' reads and writes and computes only what the add-in's jobs need.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices
Imports Microsoft.Office.Interop.Excel

Namespace ExcelStandIn

    Public Class XlApplication
        Implements Application

        Public ReadOnly WorkbookList As New XlWorkbooks(Me)
        Private _activeWorkbook As XlWorkbook

        Public Property DisplayAlerts As Boolean = True Implements Application.DisplayAlerts
        Public Property EnableEvents As Boolean = True Implements Application.EnableEvents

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

        Public ReadOnly Property ActiveWorkbook As Workbook Implements Application.ActiveWorkbook
            Get
                Return _activeWorkbook
            End Get
        End Property

        Friend Sub Activate(book As XlWorkbook)
            _activeWorkbook = book
        End Sub

        Public ReadOnly Property ActiveWindow As Window Implements Application.ActiveWindow
            Get
                Return If(_activeWorkbook Is Nothing, Nothing, _activeWorkbook.Window)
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

        ''' <summary>A range by address: "A1:B2" on the active sheet, or "Sheet1!A1", "[Book1]Sheet1!A1".</summary>
        Public ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range Implements Application.Range
            Get
                Dim first = ResolveRange(Cell1)
                If Cell2 Is Nothing Then Return first
                Return first.Span(ResolveRange(Cell2))
            End Get
        End Property

        Public Function Union(Arg1 As Range, Arg2 As Range) As Range Implements Application.Union
            Dim first = DirectCast(Arg1, XlRange), second = DirectCast(Arg2, XlRange)
            If first.Sheet IsNot second.Sheet Then Throw NoSuchThing()
            Return New XlRange(first.Sheet, first.Areas.Concat(second.Areas))
        End Function

        Friend Function ResolveRange(reference As Object) As XlRange
            Dim range = TryCast(reference, XlRange)
            If range IsNot Nothing Then Return range
            Dim text = TryCast(reference, String)
            If text Is Nothing Then Throw NoSuchThing()
            Dim sheet As XlWorksheet = Nothing
            Dim areas = AddressText.Parse(text, Me, sheet)
            If areas Is Nothing Then Throw NoSuchThing()
            If sheet Is Nothing Then sheet = ActiveSheetOrFail()
            Return New XlRange(sheet, areas)
        End Function

        Friend Function ActiveSheetOrFail() As XlWorksheet
            If _activeWorkbook Is Nothing OrElse _activeWorkbook.ActiveSheetItem Is Nothing Then Throw NoSuchThing()
            Return _activeWorkbook.ActiveSheetItem
        End Function

        Public Function FindWorkbook(name As String) As XlWorkbook
            Return WorkbookList.Items.FirstOrDefault(Function(b) String.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
        End Function

        ''' <summary>The error Excel's object model raises for a reference or member it cannot resolve.</summary>
        Friend Shared Function NoSuchThing() As COMException
            Return New COMException("Exception from HRESULT: 0x800A03EC", &H800A03EC)
        End Function
    End Class

    Public Class XlWorkbooks
        Implements Workbooks

        Friend ReadOnly Items As New List(Of XlWorkbook)
        Private ReadOnly app As XlApplication

        Friend Sub New(app As XlApplication)
            Me.app = app
        End Sub

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return Items.ToList().GetEnumerator()
        End Function
    End Class

    Public Class XlWorkbook
        Implements Workbook

        Public ReadOnly Application As XlApplication
        Public ReadOnly SheetList As New XlSheets()
        Public ReadOnly Window As XlWindow
        Private _name As String
        Friend ActiveSheetItem As XlWorksheet

        Friend Sub New(app As XlApplication, name As String)
            Application = app
            _name = name
            Window = New XlWindow(Me)
        End Sub

        Public ReadOnly Property Name As String Implements Workbook.Name
            Get
                Return _name
            End Get
        End Property

        Public Function AddSheet(name As String) As XlWorksheet
            Dim sheet As New XlWorksheet(Me, name)
            SheetList.Items.Add(sheet)
            If ActiveSheetItem Is Nothing Then ActiveSheetItem = sheet
            Return sheet
        End Function

        Public Function Sheet(name As String) As XlWorksheet
            Return SheetList.Items.FirstOrDefault(Function(s) String.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
        End Function
    End Class

    Public Class XlSheets
        Implements Sheets

        Friend ReadOnly Items As New List(Of XlWorksheet)

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return Items.ToList().GetEnumerator()
        End Function
    End Class

    Public Class XlWorksheet
        Implements Worksheet

        Public ReadOnly Book As XlWorkbook
        Private _name As String

        Friend Sub New(book As XlWorkbook, name As String)
            Me.Book = book
            _name = name
        End Sub

        Public ReadOnly Property Name As String Implements Worksheet.Name
            Get
                Return _name
            End Get
        End Property
    End Class

    Public Class XlWindow
        Implements Window

        Private ReadOnly book As XlWorkbook

        ''' <summary>The first row and column that the window shows; it shows 40 rows and 20 columns.</summary>
        Public ScrollRow As Integer = 1, ScrollColumn As Integer = 1

        Friend Sub New(book As XlWorkbook)
            Me.book = book
        End Sub

        Public ReadOnly Property VisibleRange As Range Implements Window.VisibleRange
            Get
                Return New XlRange(book.ActiveSheetItem, {New Area(ScrollRow, ScrollColumn, ScrollRow + 39, ScrollColumn + 19)})
            End Get
        End Property
    End Class

    ''' <summary>A rectangle of cells, 1-based and inclusive.</summary>
    Public Structure Area
        Public Row1, Col1, Row2, Col2 As Integer

        Public Sub New(row1 As Integer, col1 As Integer, row2 As Integer, col2 As Integer)
            Me.Row1 = Math.Min(row1, row2) : Me.Row2 = Math.Max(row1, row2)
            Me.Col1 = Math.Min(col1, col2) : Me.Col2 = Math.Max(col1, col2)
        End Sub
    End Structure

    Public Class XlRange
        Implements Range

        Public ReadOnly Sheet As XlWorksheet
        Public ReadOnly Areas As List(Of Area)

        Public Sub New(sheet As XlWorksheet, areas As IEnumerable(Of Area))
            Me.Sheet = sheet
            Me.Areas = areas.ToList()
        End Sub

        Public ReadOnly Property Worksheet As Worksheet Implements Range.Worksheet
            Get
                Return Sheet
            End Get
        End Property

        ''' <summary>The smallest rectangle that holds both ranges.</summary>
        Friend Function Span(other As XlRange) As XlRange
            Dim a = Areas(0), b = other.Areas(0)
            Return New XlRange(Sheet, {New Area(Math.Min(a.Row1, b.Row1), Math.Min(a.Col1, b.Col1), Math.Max(a.Row2, b.Row2), Math.Max(a.Col2, b.Col2))})
        End Function
    End Class

End Namespace
