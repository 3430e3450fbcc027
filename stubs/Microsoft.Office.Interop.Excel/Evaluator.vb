' Stand-in for Excel's object model: a small formula evaluator, so that formula cells of the
' in-memory workbook have values. It knows constants, references and ranges, arithmetic, "&",
' comparisons and the functions SUM, IF and TEXT; any other name gives #NAME?. It is not Excel's
' calculation engine.
Imports System.Collections.Generic
Imports System.Globalization
Imports System.Linq
Imports System.Text.RegularExpressions

Namespace ExcelStandIn

    ''' <summary>An Excel error value such as #NAME?.</summary>
    Public Structure XlError
        Public ReadOnly Text As String

        Public Sub New(text As String)
            Me.Text = text
        End Sub

        Public Overrides Function ToString() As String
            Return Text
        End Function
    End Structure

    Public Module Values
        Public ReadOnly ErrorCodes As New Dictionary(Of String, Integer) From {
            {"#NULL!", -2146826288}, {"#DIV/0!", -2146826281}, {"#VALUE!", -2146826273}, {"#REF!", -2146826265},
            {"#NAME?", -2146826259}, {"#NUM!", -2146826252}, {"#N/A", -2146826246}}

        ''' <summary>What a typed entry means: a number, TRUE/FALSE, an error value, or text ('12 is the text 12).</summary>
        Public Function FromEntry(text As String) As Object
            If text.StartsWith("'") Then Return text.Substring(1)
            Dim number As Double
            ' Only invariant-culture numbers are recognised, so entries such as "5%", "1,234",
            ' currency amounts or dates stay text here, where Excel converts them when they are
            ' typed.
            If Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, number) Then Return number
            If text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) Then Return True
            If text.Equals("FALSE", StringComparison.OrdinalIgnoreCase) Then Return False
            If ErrorCodes.ContainsKey(text.ToUpperInvariant()) Then Return New XlError(text.ToUpperInvariant())
            Return text
        End Function

        ''' <summary>As Excel's object model hands a value out: errors become their Int32 codes.</summary>
        Public Function ToCom(value As Object) As Object
            If TypeOf value Is XlError Then Return ErrorCodes(DirectCast(value, XlError).Text)
            Return value
        End Function

        ''' <summary>A value as a cell in the General format shows it.</summary>
        Public Function ToText(value As Object) As String
            If value Is Nothing Then Return ""
            If TypeOf value Is Boolean Then Return If(CBool(value), "TRUE", "FALSE")
            ' Numbers get up to nine decimals and never scientific notation, whereas Excel's
            ' General format switches to scientific notation for numbers with too many digits to
            ' show.
            If TypeOf value Is Double Then Return CDbl(value).ToString("0.#########", CultureInfo.InvariantCulture)
            Return value.ToString()
        End Function
    End Module

    Public Module Evaluator
        ''' <summary>A reference inside an expression, before it is read as a value.</summary>
        Private Class Reference
            Public Sheet As XlWorksheet
            Public Area As Area
        End Class

        <ThreadStatic> Private busy As HashSet(Of (XlWorksheet, Integer, Integer))

        Private ReadOnly TokenPattern As New Regex(
            "\G\s*(?:(?<num>[0-9]+(\.[0-9]*)?([eE][+-]?[0-9]+)?|\.[0-9]+)|(?<str>""([^""]|"""")*"")|(?<err>#NULL!|#DIV/0!|#VALUE!|#REF!|#NAME\?|#NUM!|#N/A)" &
            "|(?<ref>(('([^']|'')+'|(\[[^\]]+\])?[A-Za-z_][A-Za-z0-9_.]*)!)?\$?[A-Za-z]{1,3}\$?[0-9]+(:\$?[A-Za-z]{1,3}\$?[0-9]+)?(?![A-Za-z0-9_.(!]))" &
            "|(?<name>[A-Za-z_\\][A-Za-z0-9_.]*)|(?<op><>|<=|>=|[-+*/^&=<>%(),:]))", RegexOptions.Compiled)

        ''' <summary>The value of a formula cell; a cell that depends on itself gives 0.</summary>
        Public Function CellResult(sheet As XlWorksheet, row As Integer, column As Integer, formula As String) As Object
            If busy Is Nothing Then busy = New HashSet(Of (XlWorksheet, Integer, Integer))
            If Not busy.Add((sheet, row, column)) Then Return 0.0
            Try
                Return Evaluate(formula, sheet)
            Finally
                busy.Remove((sheet, row, column))
            End Try
        End Function

        ''' <summary>Evaluates "=..." on a sheet: a number, text, TRUE/FALSE, an XlError, or Nothing.</summary>
        Public Function Evaluate(formula As String, sheet As XlWorksheet) As Object
            Dim parsed = Parse(formula, sheet)
            ' A formula that does not parse gives #NAME? here, where Excel refuses to take such a
            ' formula into a cell at all.
            If parsed Is Nothing Then Return New XlError("#NAME?")
            Return Scalar(parsed())
        End Function

        Public Function IsWellFormed(formula As String) As Boolean
            Return Parse(formula, Nothing) IsNot Nothing
        End Function

        Private Function Parse(formula As String, sheet As XlWorksheet) As Func(Of Object)
            Dim tokens As New List(Of (Kind As String, Text As String))
            Dim text = formula.TrimStart("="c)
            Dim position = 0
            While position < text.Length
                Dim m = TokenPattern.Match(text, position)
                If Not m.Success OrElse m.Length = 0 Then
                    If text.Substring(position).Trim() = "" Then Exit While
                    Return Nothing
                End If
                For Each kind In {"num", "str", "err", "ref", "name", "op"}
                    If m.Groups(kind).Success Then tokens.Add((kind, m.Groups(kind).Value)) : Exit For
                Next
                position += m.Length
            End While
            Dim parser As New Parser With {.Tokens = tokens, .Sheet = sheet}
            Try
                Dim result = parser.Comparison()
                Return If(parser.Index = tokens.Count, result, Nothing)
            Catch ex As FormatException
                Return Nothing
            End Try
        End Function

        Private Class Parser
            Public Tokens As List(Of (Kind As String, Text As String))
            Public Sheet As XlWorksheet
            Public Index As Integer

            Private Function Peek() As String
                Return If(Index < Tokens.Count AndAlso Tokens(Index).Kind = "op", Tokens(Index).Text, Nothing)
            End Function

            Private Sub Expect(op As String)
                If Peek() <> op Then Throw New FormatException()
                Index += 1
            End Sub

            Public Function Comparison() As Func(Of Object)
                Return Binary({"=", "<>", "<", ">", "<=", ">="}, AddressOf Concatenation, Function(op, l, r) Compare(op, Scalar(l), Scalar(r)))
            End Function

            Private Function Concatenation() As Func(Of Object)
                Return Binary({"&"}, AddressOf Additive, Function(op, l, r) Join(Scalar(l), Scalar(r)))
            End Function

            Private Function Additive() As Func(Of Object)
                Return Binary({"+", "-"}, AddressOf Multiplicative, AddressOf Arithmetic)
            End Function

            Private Function Multiplicative() As Func(Of Object)
                Return Binary({"*", "/"}, AddressOf Power, AddressOf Arithmetic)
            End Function

            Private Function Power() As Func(Of Object)
                Return Binary({"^"}, AddressOf Unary, AddressOf Arithmetic)
            End Function

            ''' <summary>Operands joined left to right by the operators of one precedence level.</summary>
            Private Function Binary(operators As String(), operand As Func(Of Func(Of Object)), combine As Func(Of String, Object, Object, Object)) As Func(Of Object)
                Dim left = operand()
                While operators.Contains(Peek())
                    Dim op = Peek() : Index += 1
                    Dim l = left, r = operand()
                    left = Function() combine(op, l(), r())
                End While
                Return left
            End Function

            Private Function Unary() As Func(Of Object)
                If Peek() = "-" Then
                    Index += 1
                    Dim operand = Unary()
                    Return Function() Arithmetic("-", 0.0, operand())
                End If
                If Peek() = "+" Then Index += 1 : Return Unary()
                Dim value = Primary()
                While Peek() = "%"
                    Index += 1
                    Dim v = value
                    value = Function() Arithmetic("/", v(), 100.0)
                End While
                Return value
            End Function

            Private Function Primary() As Func(Of Object)
                If Index >= Tokens.Count Then Throw New FormatException()
                Dim token = Tokens(Index)
                Index += 1
                Select Case token.Kind
                    Case "num"
                        Dim number = Double.Parse(token.Text, CultureInfo.InvariantCulture)
                        Return Function() number
                    Case "str"
                        Dim text = token.Text.Substring(1, token.Text.Length - 2).Replace("""""", """")
                        Return Function() text
                    Case "err"
                        Return Function() New XlError(token.Text)
                    Case "ref"
                        Dim target = Sheet
                        Return Function() ReadReference(token.Text, target)
                    Case "name"
                        If Peek() = "(" Then Return FunctionCall(token.Text.ToUpperInvariant())
                        Dim upper = token.Text.ToUpperInvariant()
                        If upper = "TRUE" OrElse upper = "FALSE" Then Return Function() upper = "TRUE"
                        ' Any other bare name gives #NAME? even when the workbook defines that
                        ' name, where Excel would use the defined name's value.
                        Return Function() New XlError("#NAME?")
                    Case Else
                        If token.Text <> "(" Then Throw New FormatException()
                        Dim inner = Comparison()
                        Expect(")")
                        Return inner
                End Select
            End Function

            Private Function FunctionCall(name As String) As Func(Of Object)
                Expect("(")
                Dim args As New List(Of Func(Of Object))
                If Peek() <> ")" Then
                    args.Add(Comparison())
                    While Peek() = ","
                        Index += 1
                        args.Add(Comparison())
                    End While
                End If
                Expect(")")
                Select Case name
                    Case "SUM" : Return Function() Sum(args.Select(Function(a) a()))
                    Case "IF"
                        If args.Count < 2 OrElse args.Count > 3 Then Throw New FormatException()
                        Return Function() Condition(args)
                    Case "TEXT"
                        If args.Count <> 2 Then Throw New FormatException()
                        Return Function() FormatText(Scalar(args(0)()), Scalar(args(1)()))
                    Case Else : Return Function() New XlError("#NAME?")
                End Select
            End Function
        End Class

        Private Function ReadReference(text As String, sheet As XlWorksheet) As Object
            If sheet Is Nothing Then Return New XlError("#REF!")
            Dim target As XlWorksheet = Nothing
            Dim areas = AddressText.Parse(text, sheet.Book.Application, target)
            If areas Is Nothing Then Return New XlError("#REF!")
            If target Is Nothing Then target = sheet
            Return New Reference With {.Sheet = target, .Area = areas(0)}
        End Function

        ''' <summary>A reference read as one value: a single cell's value; a block gives #VALUE!.</summary>
        Private Function Scalar(value As Object) As Object
            Dim reference = TryCast(value, Reference)
            If reference Is Nothing Then Return value
            ' Excel would instead use implicit intersection with the formula's row or column, or
            ' spill the block, rather than always giving #VALUE!.
            If Not reference.Area.IsSingleCell Then Return New XlError("#VALUE!")
            Return reference.Sheet.CellValue(reference.Area.Row1, reference.Area.Col1)
        End Function

        Private Function ToNumber(value As Object, ByRef number As Double) As Boolean
            If value Is Nothing Then number = 0 : Return True
            If TypeOf value Is Double Then number = CDbl(value) : Return True
            If TypeOf value Is Boolean Then number = If(CBool(value), 1, 0) : Return True
            Return TypeOf value Is String AndAlso Double.TryParse(CStr(value), NumberStyles.Float, CultureInfo.InvariantCulture, number)
        End Function

        Private Function Arithmetic(op As String, left As Object, right As Object) As Object
            left = Scalar(left) : right = Scalar(right)
            If TypeOf left Is XlError Then Return left
            If TypeOf right Is XlError Then Return right
            Dim a, b As Double
            If Not ToNumber(left, a) OrElse Not ToNumber(right, b) Then Return New XlError("#VALUE!")
            Select Case op
                Case "+" : Return a + b
                Case "-" : Return a - b
                Case "*" : Return a * b
                Case "/" : Return If(b = 0, CObj(New XlError("#DIV/0!")), a / b)
                Case Else : Return Math.Pow(a, b)
            End Select
        End Function

        Private Function Join(left As Object, right As Object) As Object
            If TypeOf left Is XlError Then Return left
            If TypeOf right Is XlError Then Return right
            ' Numbers are joined with at most nine decimals through ToText, so 1/3 & "" gives
            ' "0.333333333", where Excel keeps fifteen significant digits.
            Return ToText(left) & ToText(right)
        End Function

        ''' <summary>Numbers sort before text and text before logical values; text ignores case.</summary>
        Private Function Compare(op As String, left As Object, right As Object) As Object
            If TypeOf left Is XlError Then Return left
            If TypeOf right Is XlError Then Return right
            If left Is Nothing Then left = If(TypeOf right Is String, CObj(""), If(TypeOf right Is Boolean, CObj(False), 0.0))
            If right Is Nothing Then right = If(TypeOf left Is String, CObj(""), If(TypeOf left Is Boolean, CObj(False), 0.0))
            Dim rank = Function(v As Object) If(TypeOf v Is Double, 0, If(TypeOf v Is String, 1, 2))
            Dim order As Integer
            If rank(left) <> rank(right) Then
                order = rank(left).CompareTo(rank(right))
            ElseIf TypeOf left Is String Then
                ' Text is compared ordinally without case, which can order punctuation and
                ' accented letters differently from Excel's own collation.
                order = String.Compare(CStr(left), CStr(right), StringComparison.OrdinalIgnoreCase)
            Else
                order = CDbl(If(TypeOf left Is Boolean, If(CBool(left), 1, 0), left)).CompareTo(CDbl(If(TypeOf right Is Boolean, If(CBool(right), 1, 0), right)))
            End If
            Select Case op
                Case "=" : Return order = 0
                Case "<>" : Return order <> 0
                Case "<" : Return order < 0
                Case ">" : Return order > 0
                Case "<=" : Return order <= 0
                Case Else : Return order >= 0
            End Select
        End Function

        ''' <summary>SUM: numbers in ranges count, text and empty cells there are skipped.</summary>
        Private Function Sum(args As IEnumerable(Of Object)) As Object
            Dim total = 0.0
            For Each arg In args
                Dim reference = TryCast(arg, Reference)
                If reference Is Nothing Then
                    If TypeOf arg Is XlError Then Return arg
                    Dim number As Double
                    If Not ToNumber(arg, number) Then Return New XlError("#VALUE!")
                    total += number
                    Continue For
                End If
                Dim a = reference.Area
                For Each key In reference.Sheet.CellMap.Keys.ToList()
                    If key.Item1 < a.Row1 OrElse key.Item1 > a.Row2 OrElse key.Item2 < a.Col1 OrElse key.Item2 > a.Col2 Then Continue For
                    Dim value = reference.Sheet.CellValue(key.Item1, key.Item2)
                    If TypeOf value Is XlError Then Return value
                    If TypeOf value Is Double Then total += CDbl(value)
                Next
            Next
            Return total
        End Function

        Private Function Condition(args As List(Of Func(Of Object))) As Object
            Dim test = Scalar(args(0)())
            If TypeOf test Is XlError Then Return test
            Dim number As Double
            If Not ToNumber(test, number) Then Return New XlError("#VALUE!")
            If number <> 0 Then Return Scalar(args(1)())
            Return If(args.Count = 3, Scalar(args(2)()), CObj(False))
        End Function

        ''' <summary>TEXT(value, format) for number formats that .NET reads the same way, such as "0.0".</summary>
        Private Function FormatText(value As Object, format As Object) As Object
            If TypeOf value Is XlError Then Return value
            If TypeOf format Is XlError Then Return format
            Dim number As Double
            If Not ToNumber(value, number) Then Return ToText(value)
            Return number.ToString(ToText(format), CultureInfo.InvariantCulture)
        End Function
    End Module

End Namespace
