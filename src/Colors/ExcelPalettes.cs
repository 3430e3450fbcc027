/*
 * Supplies a seven-color palette for a given ExcelVersions value: named colors for Excel_2010, one
 * RGB set for Excel_2013, and another RGB set for any other value. The chosen list is kept in a
 * static field and reused.
 */
using System.Collections.Generic;
using System.Drawing;

using JalbeVex.Common.Services.Enums;

namespace Colors {
    internal static class ExcelPalettes {
        /// <summary>
        /// Starts empty so that the first call fills it. After that, the same list instance is
        /// returned to every caller whatever version is passed.
        /// </summary>
        private static List<Color> _colorList = new List<Color>();

        public static List<Color> GetColors(ExcelVersions excelVersions) {
            if (_colorList == null || _colorList.Count == 0) {
                if (excelVersions == ExcelVersions.Excel_2010) {
                    _colorList = new List<Color> {
                        Color.Blue,
                        Color.Green,
                        Color.Purple,
                        Color.Brown,
                        Color.LimeGreen,
                        Color.Orange,
                        Color.DeepPink
                    };
                } else if (excelVersions == ExcelVersions.Excel_2013) {
                    _colorList = new List<Color> {
                        Color.FromArgb(95, 140, 237),
                        Color.FromArgb(235, 94, 96),
                        Color.FromArgb(141, 97, 194),
                        Color.FromArgb(45, 150, 57),
                        Color.FromArgb(191, 76, 145),
                        Color.FromArgb(227, 130, 34),
                        Color.FromArgb(55, 127, 158)
                    };
                } else {
                    // Any version other than the two compared above gets this set.
                    _colorList = new List<Color> {
                        Color.FromArgb(50, 106, 199),
                        Color.FromArgb(192, 53, 62),
                        Color.FromArgb(129, 87, 183),
                        Color.FromArgb(0, 124, 32),
                        Color.FromArgb(189, 62, 154),
                        Color.FromArgb(182, 73, 0),
                        Color.FromArgb(38, 115, 146)
                    };
                }
            }
            // Callers receive the shared list itself, so a change made through one reference is
            // seen by all.
            return _colorList;
        }
    }
}
