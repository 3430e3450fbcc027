/*
 * Searches an Excel Styles collection for the first style whose local name matches, comparing
 * exactly or ignoring case with invariant culture rules, and returns null when none matches.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections;

namespace App.Extensions
{
    internal static class StylesExtensions
    {
        public static Style FindStyleByName(this Styles styles, string name, bool caseSensitive = true)
        {
            // The collection is walked through its non-generic enumerator so it can be disposed in
            // finally, even on an early return.
            IEnumerator enumerator = ((IEnumerable)styles).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Style style = (Style)enumerator.Current;
                    if (caseSensitive)
                    {
                        if (style.NameLocal == name)
                            return style;
                    }
                    else if (style.NameLocal.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return style;
                }
                return null;
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
    }
}
