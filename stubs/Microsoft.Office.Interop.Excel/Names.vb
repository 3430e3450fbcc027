' Stand-in for Excel's object model: a workbook's defined names (Names.Add) and the application's
' Names, which are those of the active workbook.
Imports Microsoft.Office.Interop.Excel

Namespace ExcelStandIn

    Partial Public Class XlApplication
        Public ReadOnly Property Names As Names Implements Application.Names
            Get
                If _activeWorkbook Is Nothing Then Throw NoSuchThing()
                Return _activeWorkbook.NameList
            End Get
        End Property
    End Class

    Public Class XlNames
        Inherits XlList(Of XlName)
        Implements Names

        Friend Sub New()
            MyBase.New(Function(name) name.Name)
        End Sub

        ''' <summary>
        ''' Defines a workbook-level name; a name defined before is defined anew. This Excel speaks
        ''' English, so the local formula is the formula.
        ''' </summary>
        Public Function Add(Optional Name As Object = Nothing, Optional RefersTo As Object = Nothing, Optional Visible As Object = Nothing, Optional MacroType As Object = Nothing, Optional ShortcutKey As Object = Nothing, Optional Category As Object = Nothing, Optional NameLocal As Object = Nothing, Optional RefersToLocal As Object = Nothing, Optional CategoryLocal As Object = Nothing, Optional RefersToR1C1 As Object = Nothing, Optional RefersToR1C1Local As Object = Nothing) As Name Implements Names.Add
            Dim text = CStr(If(XlApplication.IsMissing(RefersTo), RefersToLocal, RefersTo))
            Items.RemoveAll(Function(item) String.Equals(item.Name, CStr(Name), StringComparison.OrdinalIgnoreCase))
            Dim defined As New XlName(CStr(Name), text)
            Items.Add(defined)
            Return defined
        End Function
    End Class

End Namespace
