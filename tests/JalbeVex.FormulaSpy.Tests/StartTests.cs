/*
 * Tests the add-in's start and stop: what the registered services report once the add-in is
 * loaded, how the list separator is chosen, which workbook counts as active, and how the settings
 * file persists. The first three tests load the add-in inside AddInDomain.Run and return one
 * string that is compared whole. The last test uses a settings section named with a fresh GUID and
 * deletes its folder afterward, so it leaves the add-in's own settings alone.
 */
using System;
using System.IO;
using ExcelDna.Integration;
using HostSupport;
using JalbeVex.Common.Services;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingBindsTheServicesToExcelAndUnloadingReleasesThem()
        {
            string seen = AddInDomain.Run(() =>
            {
                // Two sheets in one workbook, which the loader names Book1.
                AddInDomain.LoadInto("Summary!A1=1", "Data!A1=2");
                IAppServices services = ServiceRegistry.GetAppServices();
                string loaded = services.ActiveWorkbook.Name + " " + string.Join(",", services.GetSheetNames()) + " " + services.IsEnglish;
                // The helper is taken before Unload so its shutdown flag can still be read once
                // the registry has let go of the services.
                ExcelDnaHelper helper = ExcelDnaHelper.Instance;
                AddInHost.Unload();
                // After Unload the registry returns null for the services, and the helper reports
                // Excel as shutting down.
                return loaded + " " + (ServiceRegistry.GetAppServices() == null) + " " + helper.ExcelIsShuttingDown;
            });

            Assert.Equal("Book1 Data,Summary True True True", seen);
        }

        [Theory]
        [InlineData(true, ",", ":")]
        [InlineData(false, ".", ":")]
        [InlineData(false, ",", ";")]
        public void ListSeparatorIsASemicolonOnlyWhenCustomSeparatorsMakeTheDecimalAComma(bool systemSeparators, string decimalSeparator, string expected)
        {
            string seen = AddInDomain.Run(() =>
            {
                // The theory's values reach the add-in's domain as strings, so the bool is parsed
                // back there.
                var separators = AddInDomain.Values;
                // The list separator starts as a colon, so the result shows whether it was kept;
                // the expected values give a semicolon only when custom separators are used and
                // the decimal separator is a comma.
                var excel = new ExcelStandIn.XlApplication { ListSeparator = ":", UseSystemSeparators = bool.Parse(separators[0]), DecimalSeparator = separators[1] };
                excel.AddWorkbook("Book1", "Sheet1");
                AddInHost.Load(typeof(DnaStartup).Assembly, excel);
                // Joins the separator and its string form, hence the doubled expected value.
                return ServiceRegistry.GetAppServices().ListSeparator + ServiceRegistry.GetAppServices().ListSeparatorString;
            }, systemSeparators.ToString(), decimalSeparator);

            Assert.Equal(expected + expected, seen);
        }

        [Fact]
        public void ActiveWorkbookFallsBackToTheOnlyOneThenToTheLastSeen()
        {
            string seen = AddInDomain.Run(() =>
            {
                var excel = AddInDomain.LoadInto("Sheet1!A1=1");
                var helper = ExcelDnaHelper.Instance;
                var book1 = excel.FindWorkbook("Book1");
                // With Book1's only window hidden no workbook is visible, yet Book1 is still
                // reported as active because it is the only workbook.
                book1.Window.Visible = false;
                string only = helper.ActiveWorkbook?.Name;
                var book2 = excel.AddWorkbook("Book2", "Sheet1");
                string visible = helper.ActiveWorkbook?.Name;
                book2.Window.Visible = false;
                // With both workbooks hidden, Book2, the last one seen as active, is kept.
                string lastSeen = helper.ActiveWorkbook?.Name;
                book1.Close();
                book2.Close();
                return only + " " + visible + " " + lastSeen + " " + (helper.ActiveWorkbook == null);
            });

            Assert.Equal("Book1 Book2 Book2 True", seen);
        }

        [Fact]
        public void SettingsSurviveARestartAndAnUnreadableFileGivesTheDefaults()
        {
            // A fresh section for each run, so the first load really is a first run.
            string section = "Tests-" + Guid.NewGuid().ToString("N");
            var first = new SettingsDataAccess(section);
            try
            {
                Assert.True(first.IsFirstRun);
                Assert.True(first.TryUpdateSetting("FormulaBarIndentSize", "2"));
                // Stored along with the indent size to check that a date survives the round trip.
                first.LastUpdateCheck = new DateTime(2026, 5, 6);

                var second = new SettingsDataAccess(section);
                Assert.False(second.IsFirstRun);
                Assert.Equal(2, second.FormulaBarIndentSize);
                Assert.Equal(new DateTime(2026, 5, 6), second.LastUpdateCheck);

                // A cut-off XML file: the next load falls back to the defaults, indent 4 and an
                // empty update address, yet IsFirstRun stays false.
                File.WriteAllText(Path.Combine(first.Folder, "settings.xml"), "<Settings><FormulaBarIndentSize>2");
                var third = new SettingsDataAccess(section);
                Assert.False(third.IsFirstRun);
                Assert.Equal(4, third.FormulaBarIndentSize);
                Assert.Equal("", third.UpdateAddress);
            }
            finally
            {
                // Removes the whole section folder, even when an assert fails.
                Directory.Delete(first.Folder, true);
            }
        }
    }
}
