' Stand-in for Excel's object model: what the precedents and dependents explorer asks of Excel
' besides Model.vb: the used range of a sheet and the cells two ranges share.
Imports System.Linq
Imports Microsoft.Office.Interop.Excel

Namespace ExcelStandIn

    Partial Public Class XlApplication
        ''' <summary>The cells that the first two ranges share, or Nothing; they must be on one sheet.</summary>
        Public Function Intersect(Arg1 As Range, Arg2 As Range, Optional Arg3 As Object = Nothing, Optional Arg4 As Object = Nothing, Optional Arg5 As Object = Nothing, Optional Arg6 As Object = Nothing, Optional Arg7 As Object = Nothing, Optional Arg8 As Object = Nothing, Optional Arg9 As Object = Nothing, Optional Arg10 As Object = Nothing, Optional Arg11 As Object = Nothing, Optional Arg12 As Object = Nothing, Optional Arg13 As Object = Nothing, Optional Arg14 As Object = Nothing, Optional Arg15 As Object = Nothing, Optional Arg16 As Object = Nothing, Optional Arg17 As Object = Nothing, Optional Arg18 As Object = Nothing, Optional Arg19 As Object = Nothing, Optional Arg20 As Object = Nothing, Optional Arg21 As Object = Nothing, Optional Arg22 As Object = Nothing, Optional Arg23 As Object = Nothing, Optional Arg24 As Object = Nothing, Optional Arg25 As Object = Nothing, Optional Arg26 As Object = Nothing, Optional Arg27 As Object = Nothing, Optional Arg28 As Object = Nothing, Optional Arg29 As Object = Nothing, Optional Arg30 As Object = Nothing) As Range Implements Application.Intersect
            Dim first = DirectCast(Arg1, XlRange), second = DirectCast(Arg2, XlRange)
            If first.Sheet IsNot second.Sheet Then Throw NoSuchThing()
            Dim common = (From a In first.Areas From b In second.Areas
                          Where a.Row1 <= b.Row2 AndAlso b.Row1 <= a.Row2 AndAlso a.Col1 <= b.Col2 AndAlso b.Col1 <= a.Col2
                          Select New Area(Math.Max(a.Row1, b.Row1), Math.Max(a.Col1, b.Col1), Math.Min(a.Row2, b.Row2), Math.Min(a.Col2, b.Col2))).ToList()
            Return If(common.Count = 0, Nothing, New XlRange(first.Sheet, common))
        End Function
    End Class

    Partial Public Class XlWorksheet
        ''' <summary>From the first to the last cell that holds something; A1 on an empty sheet.</summary>
        Public ReadOnly Property UsedRange As Range Implements Worksheet.UsedRange
            Get
                If CellMap.Count = 0 Then Return New XlRange(Me, {New Area(1, 1, 1, 1)})
                Return New XlRange(Me, {New Area(CellMap.Keys.Min(Function(k) k.Item1), CellMap.Keys.Min(Function(k) k.Item2), CellMap.Keys.Max(Function(k) k.Item1), CellMap.Keys.Max(Function(k) k.Item2))})
            End Get
        End Property
    End Class

End Namespace
