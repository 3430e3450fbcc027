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
        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(28, "AB")]
        [InlineData(702, "ZZ")]
        [InlineData(703, "AAA")]
        [InlineData(16384, "XFD")]
        public void ColumnLabelsCountInBase26WithNoZeroDigit(int column, string label)
        {
            Assert.Equal(label, WindowNativeMethods.ToColumnLabel(column));
        }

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
        public void SettingsRoundTripEveryKindOfValue()
        {
            var root = SettingsWith(("Colour", Color.FromArgb(255, 50, 106, 199)), ("Checked", new DateTime(2026, 3, 4, 17, 30, 0)),
                ("Indent", 4), ("Enabled", true), ("Email", "ann@example.com"), ("Empty", null));

            Assert.Equal(Color.FromArgb(255, 50, 106, 199), XmlSettingsHelper.GetColor(root, "Colour", Color.Empty));
            Assert.Equal(new DateTime(2026, 3, 4), XmlSettingsHelper.GetDateTime(root, "Checked", DateTime.MinValue));
            Assert.Equal(4, XmlSettingsHelper.GetInt(root, "Indent", 0));
            Assert.True(XmlSettingsHelper.GetBool(root, "Enabled", false));
            Assert.Equal("ann@example.com", XmlSettingsHelper.GetString(root, "Email", null));
            Assert.Equal("", XmlSettingsHelper.GetString(root, "Empty", null));
            Assert.Equal("fallback", XmlSettingsHelper.GetString(root, "Missing", "fallback"));
            Assert.Equal(7, XmlSettingsHelper.GetInt(root, "Missing", 7));
        }

        [Fact]
        public void BadSettingTextThrowsForBoolAndIntButFallsBackForDateAndColour()
        {
            var root = SettingsWith(("Enabled", "yes"), ("Indent", "four"), ("Checked", "04/03/2026"),
                ("Rgb", "50,106,199"), ("Named", "Red"), ("Html", "#326AC7"), ("OutOfRange", "255,300,0,0"));

            Assert.Throws<Exception>(() => XmlSettingsHelper.GetBool(root, "Enabled", false));
            Assert.Throws<Exception>(() => XmlSettingsHelper.GetInt(root, "Indent", 0));
            Assert.Equal(DateTime.MinValue, XmlSettingsHelper.GetDateTime(root, "Checked", DateTime.MinValue));
            Assert.Equal(Color.Black, XmlSettingsHelper.GetColor(root, "Rgb", Color.Black));
            Assert.Equal(Color.Black, XmlSettingsHelper.GetColor(root, "Named", Color.Black));
            Assert.Equal(Color.Black, XmlSettingsHelper.GetColor(root, "OutOfRange", Color.Black));
            Assert.Equal(Color.FromArgb(0x32, 0x6A, 0xC7).ToArgb(), XmlSettingsHelper.GetColor(root, "Html", Color.Black).ToArgb());
        }

        [Fact]
        public void PaletteGivesEachAddressItsOwnColourInOrderIgnoringCase()
        {
            var palette = new ColorPalette(ExcelVersions.Excel_2016);
            var colours = ExcelPalettes.GetColors(ExcelVersions.Excel_2016);

            Assert.Equal(colours[0], palette.GetColor("Sheet1!A1"));
            Assert.Equal(colours[1], palette.GetColor("B2"));
            Assert.Equal(colours[0], palette.GetColor("SHEET1!a1"));
            for (int i = 2; i < colours.Count; i++)
                palette.GetColor("C" + i);
            Assert.Equal(colours[0], palette.GetColor("one past the last colour"));
            Assert.Equal(colours[1], ((SolidBrush)palette.GetBrush("b2")).Color);
        }
    }
}
