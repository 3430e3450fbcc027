/*
 * Checks three helpers: turning column numbers into letter labels, reading typed values from XML
 * settings, and giving each address its own colour from an Excel palette. The settings tests build
 * their XML through the same CreateValueElement helper whose values they read back.
 */
using System;
using System.Drawing;
using System.Xml;
using Addressing;
using Colors;
using JalbeVex.Common.Services.Enums;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class HelperRulesTests
    {
        /// <summary>
        /// Letters count from A = 1 with no zero digit. 27 gives AA, because (27 - 1) / 26 = 1
        /// makes the leading A and the remainder 0 makes the A after it; 702 = 26 × 27 is ZZ and
        /// 703 rolls over to AAA.
        /// </summary>
        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(702, "ZZ")]
        [InlineData(703, "AAA")]
        public void ColumnLabelsCountInBase26WithNoZeroDigit(int column, string label)
        {
            Assert.Equal(label, WindowNativeMethods.ToColumnLabel(column));
        }

        /// <summary>
        /// Builds a Settings root that holds one value element for each name/value pair.
        /// </summary>
        private static XmlElement SettingsWith(params (string name, object value)[] values)
        {
            var document = new XmlDocument();
            var root = document.CreateElement("Settings");
            document.AppendChild(root);
            foreach (var (name, value) in values)
                root.AppendChild(XmlSettingsHelper.CreateValueElement(document, name, value));
            return root;
        }

        [Fact]
        public void BadSettingTextThrowsForBoolAndIntButFallsBackForDate()
        {
            var root = SettingsWith(("Enabled", "yes"), ("Indent", "four"), ("Checked", "04/03/2026"));

            // Assert.Throws matches the exact type, so GetBool and GetInt must throw Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => XmlSettingsHelper.GetBool(root, "Enabled", false));
            Assert.Throws<Exception>(() => XmlSettingsHelper.GetInt(root, "Indent", 0));
            // For a date, unreadable text gives back the default passed in instead of throwing.
            Assert.Equal(DateTime.MinValue, XmlSettingsHelper.GetDateTime(root, "Checked", DateTime.MinValue));
        }

        [Fact]
        public void PaletteGivesEachAddressItsOwnColourInOrderIgnoringCase()
        {
            var palette = new ColorPalette(ExcelVersions.Excel_2016);
            var colours = ExcelPalettes.GetColors(ExcelVersions.Excel_2016);

            Assert.Equal(colours[0], palette.GetColor("Sheet1!A1"));
            Assert.Equal(colours[1], palette.GetColor("B2"));
            // The same address in another case gets the same colour as before, not a new one.
            Assert.Equal(colours[0], palette.GetColor("SHEET1!a1"));
            // Requests colours 2 to Count - 1 with new addresses, using up the list. With 10
            // colours, C2..C9 take indexes 2..9, so the next new address wraps to index 0.
            for (int i = 2; i < colours.Count; i++)
                palette.GetColor("C" + i);
            Assert.Equal(colours[0], palette.GetColor("one past the last colour"));
            // GetBrush returns a SolidBrush in the colour already given to that address, matched
            // ignoring case.
            Assert.Equal(colours[1], ((SolidBrush)palette.GetBrush("b2")).Color);
        }
    }
}
