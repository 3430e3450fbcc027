/*
 * Searches an Excel interop Names collection for the first entry that matches the given text, and
 * returns null when no entry matches.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace App.Extensions
{
    internal static class NameCollectionExtensions
    {
        public static Name FindName(this Names names, string nameToFind, bool exactMatch = true)
        {
            foreach (Name name in names)
            {
                // Exact mode compares Name case-sensitively; otherwise NameLocal is compared
                // ignoring case under the invariant culture.
                if (exactMatch)
                {
                    if (name.Name == nameToFind)
                    {
                        return name;
                    }
                }
                else if (name.NameLocal.Equals(nameToFind, StringComparison.InvariantCultureIgnoreCase))
                {
                    return name;
                }
            }
            return null;
        }
    }
}
