namespace JalbeVex.FormulaSpy
{
    /// <summary>
    /// Whether text reads as a number of a type, exactly as that type's Parse reads it.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsInteger(this string value) => int.TryParse(value, out _);

        public static bool IsLong(this string value) => long.TryParse(value, out _);

        public static bool IsDouble(this string value) => double.TryParse(value, out _);

        /// <summary>
        /// The sheet part of a reference, unquoted: 'C:\d\[a.xlsx]My S'!$A$1 gives C:\d\[a.xlsx]My S;
        /// empty for a reference without one.
        /// </summary>
        public static string StripRelativeRangePrefix(this string address)
        {
            int bang = address.LastIndexOf('!');
            return bang < 0 ? "" : address.Substring(0, bang).Trim('\'');
        }
    }
}
