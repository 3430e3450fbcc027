' Stand-in for Excel's object model: reads and writes A1-style addresses for the in-memory
' workbook of Model.vb.
Imports System.Collections.Generic
Imports System.Text.RegularExpressions

Namespace ExcelStandIn

    Public Module AddressText
        Public Const MaxRow As Integer = 1048576
        Public Const MaxColumn As Integer = 16384

        Private ReadOnly CellPattern As New Regex("^\$?([A-Za-z]{1,3})?\$?([0-9]{1,7})?$")

        ''' <summary>1 gives A, 28 gives AB.</summary>
        Public Function ColumnLetters(column As Integer) As String
            Dim text = ""
            While column > 0
                column -= 1
                text = ChrW(65 + column Mod 26) & text
                column \= 26
            End While
            Return text
        End Function

        Public Function ColumnNumber(letters As String) As Integer
            Dim number = 0
            For Each c In letters.ToUpperInvariant()
                number = number * 26 + (AscW(c) - 64)
            Next
            Return number
        End Function

        ''' <summary>
        ''' Reads "A1", "$A$1:B2", "A:B", "1:3", a comma list of those, each optionally behind
        ''' "Sheet1!", "'My Sheet'!" or "[Book1]Sheet1!". Gives Nothing for text that is no address;
        ''' sheet is set when the text names one.
        ''' </summary>
        Public Function Parse(text As String, app As XlApplication, ByRef sheet As XlWorksheet) As List(Of Area)
            Dim areas As New List(Of Area)
            For Each part In SplitTopLevel(text.Trim(), ","c)
                Dim refText = part.Trim()
                Dim bang = refText.LastIndexOf("!"c)
                If bang >= 0 Then
                    Dim named = FindSheet(refText.Substring(0, bang), app)
                    If named Is Nothing Then Return Nothing
                    sheet = named
                    refText = refText.Substring(bang + 1)
                End If
                Dim area As Area
                If Not TryParseArea(refText, area) Then Return Nothing
                areas.Add(area)
            Next
            Return If(areas.Count = 0, Nothing, areas)
        End Function

        Public Function TryParseArea(text As String, ByRef area As Area) As Boolean
            Dim ends = text.Split(":"c)
            If ends.Length > 2 Then Return False
            Dim r1, c1, r2, c2 As Integer
            If Not TryParseEnd(ends(0), r1, c1) Then Return False
            If ends.Length = 1 Then
                If r1 = 0 OrElse c1 = 0 Then Return False
                area = New Area(r1, c1, r1, c1)
                Return True
            End If
            If Not TryParseEnd(ends(1), r2, c2) Then Return False
            If (r1 = 0) <> (r2 = 0) OrElse (c1 = 0) <> (c2 = 0) Then Return False
            If r1 = 0 Then r1 = 1 : r2 = MaxRow
            If c1 = 0 Then c1 = 1 : c2 = MaxColumn
            area = New Area(r1, c1, r2, c2)
            Return True
        End Function

        Private Function TryParseEnd(text As String, ByRef row As Integer, ByRef column As Integer) As Boolean
            Dim m = CellPattern.Match(text)
            If Not m.Success OrElse text = "" OrElse text = "$" Then Return False
            column = If(m.Groups(1).Success, ColumnNumber(m.Groups(1).Value), 0)
            row = If(m.Groups(2).Success, Integer.Parse(m.Groups(2).Value), 0)
            Return column <= MaxColumn AndAlso row <= MaxRow AndAlso (row > 0 OrElse column > 0) AndAlso (m.Groups(2).Success OrElse Not text.EndsWith("$"))
        End Function

        ''' <summary>"Sheet1", "'My Sheet'", "[Book1]Sheet1" or "'[Book 1]My Sheet'" to the sheet.</summary>
        Public Function FindSheet(text As String, app As XlApplication) As XlWorksheet
            Dim name = text
            If name.StartsWith("'") AndAlso name.EndsWith("'") AndAlso name.Length >= 2 Then name = name.Substring(1, name.Length - 2).Replace("''", "'")
            Dim book = TryCast(app.ActiveWorkbook, XlWorkbook)
            Dim close = name.IndexOf("]"c)
            If name.StartsWith("[") AndAlso close > 0 Then
                book = app.FindWorkbook(name.Substring(1, close - 1))
                name = name.Substring(close + 1)
            End If
            Return If(book Is Nothing, Nothing, book.Sheet(name))
        End Function

        ''' <summary>Splits at separators that are not inside quotes.</summary>
        Public Function SplitTopLevel(text As String, separator As Char) As List(Of String)
            Dim parts As New List(Of String)
            Dim start = 0, quoted = False
            For i = 0 To text.Length - 1
                If text(i) = "'"c Then quoted = Not quoted
                If text(i) = separator AndAlso Not quoted Then
                    parts.Add(text.Substring(start, i - start))
                    start = i + 1
                End If
            Next
            parts.Add(text.Substring(start))
            Return parts
        End Function

        ''' <summary>An area as "$A$1:$B$2", "A1" and so on.</summary>
        Public Function Format(area As Area, rowAbsolute As Boolean, columnAbsolute As Boolean) As String
            Dim r = If(rowAbsolute, "$", ""), c = If(columnAbsolute, "$", "")
            Dim first = c & ColumnLetters(area.Col1) & r & area.Row1
            If area.Row1 = area.Row2 AndAlso area.Col1 = area.Col2 Then Return first
            ' Whole columns and whole rows come out with both row and column numbers here, so the
            ' area read from "A:B" gives "$A$1:$B$1048576", where Excel's Range.Address gives
            ' "$A:$B".
            Return first & ":" & c & ColumnLetters(area.Col2) & r & area.Row2
        End Function
    End Module

End Namespace
