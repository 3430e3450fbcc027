/*
 * Extension method that reports whether an integer appears in an array, using LINQ Contains.
 */
using System;
using System.Linq;

namespace App.Extensions
{
    internal static class IntArrayExtensions
    {
        public static bool ContainsValue(this int value, int[] values)
        {
            return values.Contains(value);
        }
    }
}
