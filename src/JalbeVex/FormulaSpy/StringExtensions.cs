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
    }
}
