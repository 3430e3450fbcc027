' Stand-in for Excel's object model: the application events the add-in listens to (a workbook
' opened, a new workbook), and the state of Excel's screen that the add-in watches: windows, zoom,
' the ribbon's height, and the function names of a German Excel's formulas.
Imports System.Collections.Generic
Imports System.Runtime.InteropServices
Imports System.Text.RegularExpressions
Imports Microsoft.Office.Interop.Excel

Namespace Microsoft.Office.Interop.Excel

    Public Delegate Sub AppEvents_WorkbookOpenEventHandler(Wb As Workbook)

    Public Delegate Sub AppEvents_NewWorkbookEventHandler(Wb As Workbook)

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000010")>
    Public Interface AppEvents_Event
        Event WorkbookOpen As AppEvents_WorkbookOpenEventHandler
        Event NewWorkbook As AppEvents_NewWorkbookEventHandler
    End Interface

End Namespace

Namespace ExcelStandIn

    Partial Public Class XlApplication
        Public Event WorkbookOpen As AppEvents_WorkbookOpenEventHandler Implements AppEvents_Event.WorkbookOpen
        Public Event NewWorkbook As AppEvents_NewWorkbookEventHandler Implements AppEvents_Event.NewWorkbook

        ''' <summary>The ribbon; its height changes when the user collapses or expands it.</summary>
        Public ReadOnly Ribbon As New XlCommandBar()

        ''' <summary>What File > Open does: the workbook comes in as the active one, and Excel tells its listeners.</summary>
        Public Function OpenWorkbook(name As String, ParamArray sheetNames As String()) As XlWorkbook
            Dim book = AddWorkbook(name, sheetNames)
            If EnableEvents Then RaiseEvent WorkbookOpen(book)
            Return book
        End Function

        ''' <summary>A workbook made by Workbooks.Add: Excel tells its listeners, unless events are off.</summary>
        Friend Function Created(book As XlWorkbook) As XlWorkbook
            If EnableEvents Then RaiseEvent NewWorkbook(book)
            Return book
        End Function
    End Class

    Partial Public Class XlWorkbook
        ''' <summary>The workbook's windows after the first one.</summary>
        Public ReadOnly MoreWindows As New List(Of XlWindow)
        Friend ActiveWindowItem As XlWindow

        ''' <summary>What View > New Window does: another window on the workbook, which becomes the active one.</summary>
        Public Function NewWindow() As XlWindow
            Dim added As New XlWindow(Me)
            MoreWindows.Add(added)
            ActiveWindowItem = added
            Activate()
            Return added
        End Function
    End Class

    Partial Public Class XlWindow
        ''' <summary>The zoom in percent: at 100 the window shows 40 rows and 20 columns, at 200 half as many.</summary>
        Public Zoom As Integer = 100
    End Class

    ''' <summary>A formula as a German Excel shows it (FormulaLocal): its function names in German.</summary>
    Public Module LocalFunctionNames
        Private ReadOnly German As New Dictionary(Of String, String)(StringComparer.OrdinalIgnoreCase) From {
            {"SUM", "SUMME"}, {"IF", "WENN"}, {"SQRT", "WURZEL"}, {"SQRTPI", "WURZELPI"}, {"PRODUCT", "PRODUKT"},
            {"FLOOR.MATH", "UNTERGRENZE.MATHEMATIK"}, {"CEILING.MATH", "OBERGRENZE.MATHEMATIK"}, {"FACT", "FAKULTÄT"},
            {"FACTDOUBLE", "ZWEIFAKULTÄT"}, {"ROUND", "RUNDEN"}, {"DEGREES", "GRAD"}, {"RADIANS", "BOGENMASS"}, {"POWER", "POTENZ"}}

        ''' <summary>The formula in the language of Excel's user interface; 1031 is German, any other stays English.</summary>
        Public Function ToLocal(formula As Object, language As Integer) As Object
            Dim text = TryCast(formula, String)
            If language <> 1031 OrElse text Is Nothing Then Return formula
            Return Regex.Replace(text, "[A-Za-z][A-Za-z0-9.]*(?=\()", Function(m) If(German.ContainsKey(m.Value), German(m.Value), m.Value.ToUpperInvariant()))
        End Function
    End Module

End Namespace
