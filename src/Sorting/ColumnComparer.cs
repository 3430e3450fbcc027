/*
 * Compares two row objects by one named column for non-generic sorting. The comparer reads each
 * item's dictionary of column values, unboxes the entry as the type chosen by ValueKind, and
 * compares the two values. Descending order swaps the operands instead of negating the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ns26;

namespace Sorting {
    /// <summary>
    /// Implements the manual sorting of items by columns.
    /// </summary>
    internal sealed class ColumnComparer : IComparer {
        /// <summary>
        /// Chooses the unboxing type. NoValue treats the column's values as Color.
        /// </summary>
        public enum ValueKind {
            NoValue,
            Text,
            Integer,
            Long,
            Double
        }

        public ColumnComparer(SortOrder sortOrder, ValueKind valueKind, string colname) {
            _sortOrder = sortOrder;
            _valueKind = valueKind;
            _colname = colname;
        }

        /// <summary>
        /// Any order other than Ascending, including None, sorts descending.
        /// </summary>
        private readonly SortOrder _sortOrder;
        private readonly ValueKind _valueKind;
        private readonly string _colname;

        private static Dictionary<string, object> GetValues(object item) {
            // The item must be a Class160 whose method_14 result is a Dictionary<string, object>;
            // otherwise the casts throw InvalidCastException.
            return (Dictionary<string, object>)((Class160)item).method_14();
        }

        public int Compare(object x, object y) {
            switch (_valueKind) {
                case ValueKind.NoValue: {
                        // A missing column key throws KeyNotFoundException. Unboxing needs the
                        // exact type, so a boxed int in a Long column throws.
                        var color1 = (Color)GetValues(x)[_colname];
                        var color2 = (Color)GetValues(y)[_colname];
                        if (_sortOrder == SortOrder.Ascending) {
                            // Colors are compared by packed ARGB int, where full alpha sets the
                            // sign bit. Blue (-16776961) therefore sorts before Red (-65536), and
                            // opaque colors sort before translucent ones.
                            return color1.ToArgb().CompareTo(color2.ToArgb());
                        }
                        return color2.ToArgb().CompareTo(color1.ToArgb());
                    }
                case ValueKind.Text: {
                        var text1 = (string)GetValues(x)[_colname];
                        var text2 = (string)GetValues(y)[_colname];
                        if (_sortOrder == SortOrder.Ascending) {
                            // String.CompareTo is culture-sensitive. A null first value throws,
                            // while a null second value makes the first sort after it.
                            return text1.CompareTo(text2);
                        }
                        return text2.CompareTo(text1);
                    }
                case ValueKind.Integer: {
                        var int1 = (int)GetValues(x)[_colname];
                        var int2 = (int)GetValues(y)[_colname];
                        if (_sortOrder == SortOrder.Ascending) {
                            return int1.CompareTo(int2);
                        }
                        return int2.CompareTo(int1);
                    }
                case ValueKind.Long: {
                        var long1 = (long)GetValues(x)[_colname];
                        var long2 = (long)GetValues(y)[_colname];
                        if (_sortOrder == SortOrder.Ascending) {
                            return long1.CompareTo(long2);
                        }
                        return long2.CompareTo(long1);
                    }
                case ValueKind.Double: {
                        var double1 = (double)GetValues(x)[_colname];
                        var double2 = (double)GetValues(y)[_colname];
                        if (_sortOrder == SortOrder.Ascending) {
                            // double.CompareTo places NaN before every number.
                            return double1.CompareTo(double2);
                        }
                        return double2.CompareTo(double1);
                    }
                default:
                    // Reached only for a ValueKind outside the declared members.
                    throw new Exception("Comnparer not implemented");
            }
        }
    }
}
