' Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the interfaces the add-in
' calls, declared as COM interfaces so that C# accepts their parameterized properties. The classes
' in Model.vb implement them over a workbook held in memory. Only the members the add-in calls.
Imports System.Collections
Imports System.Runtime.InteropServices
Imports Microsoft.Office.Core

Namespace Microsoft.Office.Interop.Excel

    ''' <summary>
    ''' Each enum here holds only the members the add-in uses, with Excel's numeric values; Excel's
    ''' own enums have many more members.
    ''' </summary>
    Public Enum XlMousePointer
        xlDefault = -4143
        xlWait = 2
    End Enum

    Public Enum XlFileFormat
        xlOpenXMLWorkbook = 51
    End Enum

    Public Enum XlSaveAsAccessMode
        xlNoChange = 1
    End Enum

    Public Enum XlReferenceStyle
        xlA1 = 1
        xlR1C1 = -4150
    End Enum

    Public Enum XlSheetVisibility
        xlSheetVisible = -1
        xlSheetHidden = 0
        xlSheetVeryHidden = 2
    End Enum

    Public Enum XlCalculation
        xlCalculationAutomatic = -4105
        xlCalculationManual = -4135
    End Enum

    Public Enum XlApplicationInternational
        xlListSeparator = 5
        xlDecimalSeparator = 3
    End Enum

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000001")>
    Public Interface Application
        Inherits AppEvents_Event
        ReadOnly Property ActiveWorkbook As Workbook
        ReadOnly Property ActiveWindow As Window
        ReadOnly Property ActiveSheet As Object
        ReadOnly Property ActiveCell As Range
        ReadOnly Property Selection As Object
        ReadOnly Property Workbooks As Workbooks
        ReadOnly Property Worksheets As Sheets
        ReadOnly Property Sheets As Sheets
        Property DisplayAlerts As Boolean
        Property EnableEvents As Boolean
        Property ScreenUpdating As Boolean
        Property Calculation As XlCalculation
        Property Cursor As XlMousePointer
        Property FormulaBarHeight As Integer
        ReadOnly Property Hwnd As Integer
        ReadOnly Property Build As Integer
        ReadOnly Property International(Optional Index As Object = Nothing) As Object
        Property UseSystemSeparators As Boolean
        Property DecimalSeparator As String
        ReadOnly Property LanguageSettings As LanguageSettings
        ReadOnly Property CommandBars As CommandBars
        ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range
        ''' <summary>
        ''' Union takes only two ranges here; Excel's Union accepts up to thirty, as Intersect below
        ''' does.
        ''' </summary>
        Function Union(Arg1 As Range, Arg2 As Range) As Range
        ''' <summary>
        ''' Goto here has no Scroll argument, which Excel's Goto accepts as a second optional
        ''' parameter.
        ''' </summary>
        Sub [Goto](Optional Reference As Object = Nothing)
        Sub OnKey(Key As String, Optional Procedure As Object = Nothing)
        Function Intersect(Arg1 As Range, Arg2 As Range, Optional Arg3 As Object = Nothing, Optional Arg4 As Object = Nothing, Optional Arg5 As Object = Nothing, Optional Arg6 As Object = Nothing, Optional Arg7 As Object = Nothing, Optional Arg8 As Object = Nothing, Optional Arg9 As Object = Nothing, Optional Arg10 As Object = Nothing, Optional Arg11 As Object = Nothing, Optional Arg12 As Object = Nothing, Optional Arg13 As Object = Nothing, Optional Arg14 As Object = Nothing, Optional Arg15 As Object = Nothing, Optional Arg16 As Object = Nothing, Optional Arg17 As Object = Nothing, Optional Arg18 As Object = Nothing, Optional Arg19 As Object = Nothing, Optional Arg20 As Object = Nothing, Optional Arg21 As Object = Nothing, Optional Arg22 As Object = Nothing, Optional Arg23 As Object = Nothing, Optional Arg24 As Object = Nothing, Optional Arg25 As Object = Nothing, Optional Arg26 As Object = Nothing, Optional Arg27 As Object = Nothing, Optional Arg28 As Object = Nothing, Optional Arg29 As Object = Nothing, Optional Arg30 As Object = Nothing) As Range
        ReadOnly Property Names As Names
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000002")>
    Public Interface Workbooks
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Object) As Workbook
        Function Add(Optional Template As Object = Nothing) As Workbook
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000003")>
    Public Interface Workbook
        Inherits _Workbook
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000E")>
    Public Interface _Workbook
        ReadOnly Property Name As String
        ReadOnly Property FullName As String
        Property Saved As Boolean
        ReadOnly Property Worksheets As Sheets
        ReadOnly Property Windows As Windows
        ReadOnly Property Names As Names
        Sub Activate()
        Sub SaveAs(Optional Filename As Object = Nothing, Optional FileFormat As Object = Nothing, Optional Password As Object = Nothing, Optional WriteResPassword As Object = Nothing, Optional ReadOnlyRecommended As Object = Nothing, Optional CreateBackup As Object = Nothing, Optional AccessMode As XlSaveAsAccessMode = XlSaveAsAccessMode.xlNoChange)
        ''' <summary>
        ''' Close takes only SaveChanges here; Excel's also accepts Filename and RouteWorkbook.
        ''' </summary>
        Sub Close(Optional SaveChanges As Object = Nothing)
        ReadOnly Property Connections As Connections
        ReadOnly Property Charts As Sheets
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000004")>
    Public Interface Sheets
        Inherits IEnumerable
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(Index As Object) As Object
        ''' <summary>
        ''' Add takes no arguments here, while Excel's Sheets.Add accepts Before, After, Count and
        ''' Type.
        ''' </summary>
        Function Add() As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000005")>
    Public Interface Worksheet
        Property Name As String
        ReadOnly Property Parent As Object
        Property Visible As XlSheetVisibility
        Sub [Select](Optional Replace As Object = Nothing)
        ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range
        ReadOnly Property Cells As Range
        Function Evaluate(Name As Object) As Object
        ReadOnly Property UsedRange As Range
        Sub Activate()
        ReadOnly Property ListObjects As ListObjects
        ''' <summary>
        ''' ChartObjects takes no Index here; Excel's accepts one to return a single chart object.
        ''' </summary>
        Function ChartObjects() As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000006")>
    Public Interface Range
        Inherits IEnumerable
        ReadOnly Property Worksheet As Worksheet
        ReadOnly Property Address(Optional RowAbsolute As Object = Nothing, Optional ColumnAbsolute As Object = Nothing, Optional ReferenceStyle As XlReferenceStyle = XlReferenceStyle.xlA1, Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String
        Default ReadOnly Property Item(RowIndex As Object, Optional ColumnIndex As Object = Nothing) As Object
        Property Value(Optional RangeValueDataType As Object = Nothing) As Object
        Property Formula As Object
        Property FormulaLocal As Object
        ReadOnly Property Text As Object
        ReadOnly Property Row As Integer
        ReadOnly Property Column As Integer
        ReadOnly Property Application As Application
        ReadOnly Property Cells As Range
        ReadOnly Property Count As Integer
        ReadOnly Property CountLarge As Object
        ReadOnly Property HasArray As Object
        ''' <summary>Typed dynamic, as Excel's VARIANT properties are in embedded interop types.</summary>
        <System.Runtime.CompilerServices.Dynamic> ReadOnly Property HasFormula As <System.Runtime.CompilerServices.Dynamic> Object
        ''' <summary>
        ''' Select and Show are Subs here; in Excel they are functions returning Object.
        ''' </summary>
        Sub [Select]()
        Sub Show()
        ReadOnly Property Areas As Areas
        ReadOnly Property Columns As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Comment As Comment
        ReadOnly Property Errors As Errors
        ReadOnly Property Validation As Validation
        ''' <summary>
        ''' SpecialCells here lacks Excel's optional Value argument.
        ''' </summary>
        Function SpecialCells(Type As XlCellType) As Range
        Function Clear() As Object
        Property Value2 As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000007")>
    Public Interface Window
        ReadOnly Property VisibleRange As Range
        ''' <summary>
        ''' Caption is read-only here, though Excel lets it be set.
        ''' </summary>
        ReadOnly Property Caption As Object
        ReadOnly Property Parent As Object
        Property Visible As Boolean
        ReadOnly Property Hwnd As Integer
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000D")>
    Public Interface Windows
        Inherits IEnumerable
        ''' <summary>
        ''' Windows offers only Count and enumeration here; Excel's collection also has an indexer.
        ''' </summary>
        ReadOnly Property Count As Integer
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000008")>
    Public Interface Chart
        Inherits _Chart
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000009")>
    Public Interface Names
        Inherits IEnumerable
        ''' <summary>
        ''' Names offers only Add and enumeration here; Excel's also has Count and Item.
        ''' </summary>
        Function Add(Optional Name As Object = Nothing, Optional RefersTo As Object = Nothing, Optional Visible As Object = Nothing, Optional MacroType As Object = Nothing, Optional ShortcutKey As Object = Nothing, Optional Category As Object = Nothing, Optional NameLocal As Object = Nothing, Optional RefersToLocal As Object = Nothing, Optional CategoryLocal As Object = Nothing, Optional RefersToR1C1 As Object = Nothing, Optional RefersToR1C1Local As Object = Nothing) As Name
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000A")>
    Public Interface Name
        ReadOnly Property Name As String
        ReadOnly Property NameLocal As String
        ReadOnly Property RefersTo As Object
        ReadOnly Property Parent As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000B")>
    Public Interface Styles
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000C")>
    Public Interface Style
        ReadOnly Property NameLocal As String
    End Interface

End Namespace

Namespace Microsoft.Office.Core

    Public Enum MsoAppLanguageID
        msoLanguageIDInstall = 1
        msoLanguageIDUI = 2
    End Enum

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000101")>
    Public Interface CommandBars
        Default ReadOnly Property Item(Index As Object) As CommandBar
        Function GetEnabledMso(idMso As String) As Boolean
        Sub ExecuteMso(idMso As String)
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000102")>
    Public Interface CommandBar
        ReadOnly Property Height As Integer
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000103")>
    Public Interface LanguageSettings
        ReadOnly Property LanguageID(Id As MsoAppLanguageID) As Integer
    End Interface

End Namespace
