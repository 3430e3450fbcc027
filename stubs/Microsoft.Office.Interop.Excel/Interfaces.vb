' Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the interfaces the add-in
' calls, declared as COM interfaces so that C# accepts their parameterized properties. The classes
' in Model.vb implement them over a workbook held in memory. Only the members the add-in calls.
Imports System.Collections
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000001")>
    Public Interface Application
        ReadOnly Property ActiveWorkbook As Workbook
        ReadOnly Property ActiveWindow As Window
        ReadOnly Property Workbooks As Workbooks
        ReadOnly Property Worksheets As Sheets
        Property DisplayAlerts As Boolean
        Property EnableEvents As Boolean
        ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range
        Function Union(Arg1 As Range, Arg2 As Range) As Range
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000002")>
    Public Interface Workbooks
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000003")>
    Public Interface Workbook
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000004")>
    Public Interface Sheets
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000005")>
    Public Interface Worksheet
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000006")>
    Public Interface Range
        ReadOnly Property Worksheet As Worksheet
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000007")>
    Public Interface Window
        ReadOnly Property VisibleRange As Range
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000008")>
    Public Interface Chart
        ReadOnly Property Name As String
        ReadOnly Property Parent As Object
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-000000000009")>
    Public Interface Names
        Inherits IEnumerable
    End Interface

    <ComImport, Guid("6A1C1E20-1D4B-4C5E-9D0A-00000000000A")>
    Public Interface Name
        ReadOnly Property Name As String
        ReadOnly Property NameLocal As String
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
