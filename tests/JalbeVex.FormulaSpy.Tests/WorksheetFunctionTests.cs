/*
 * Tests the add-in's worksheet functions by calling them through AddInHost in a freshly loaded
 * workbook: the result shapes and errors of JsonQuery, the recalculation counters, the cell-change
 * check, and two timing functions. Call passes the function name and its arguments as strings into
 * the add-in's domain, where arguments that start with @ become cell references. It returns the
 * result's type name along with the text Excel shows, so one string checks both.
 */
using System;
using System.Linq;
using System.IO;
using ExcelDna.Integration;
using JalbeVex.FormulaSpy.UDF;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class WorksheetFunctionTests
    {
        /// <summary>
        /// A1 holds the JSON that the queries read.
        /// </summary>
        private const string People = "Sheet1!A1={\"people\":[{\"name\":\"Ann\",\"age\":31},{\"name\":\"Bo\",\"age\":27}]}";

        /// <summary>
        /// Calls the function by its Excel name in a workbook holding People, with "@B2" standing
        /// for a reference to that cell; gives the result as Excel shows it, after its type.
        /// </summary>
        private static string Call(string function, params string[] arguments)
        {
            return AddInDomain.Run(() =>
            {
                // B1 holds a number and B2 text that is not JSON, both on Sheet1, for the #N/A
                // cases.
                AddInDomain.LoadInto(People, "B1=12", "B2=not json");
                string[] values = AddInDomain.Values;
                // values[0] is the function name and the rest are its arguments, so the argument
                // array is one shorter.
                object[] args = new object[values.Length - 1];
                for (int i = 1; i < values.Length; i++)
                    args[i - 1] = values[i].StartsWith("@") ? AddInHost.Reference(values[i].Substring(1)) : (object)values[i];
                object result = AddInHost.Call(values[0], args);
                return result.GetType().Name + ":" + AddInHost.Show(result);
            }, new[] { function }.Concat(arguments).ToArray());
        }

        /// <summary>
        /// Style 1 joins items with a comma and a space, 2 gives JSON text, 3 a one-row array, and
        /// 4 a one-column array; 0 and 5 fall back to the joined text.
        /// </summary>
        [Theory]
        [InlineData(1, "String:Ann, Bo")]
        [InlineData(2, "String:[\"Ann\",\"Bo\"]")]
        [InlineData(3, "Object[]:Ann\tBo")]
        [InlineData(4, "Object[,]:Ann\r\nBo")]
        [InlineData(0, "String:Ann, Bo")]
        [InlineData(5, "String:Ann, Bo")]
        public void JsonQueryReturnsAnArrayInTheChosenStyle(int style, string expected)
        {
            // The expected row break is turned into Environment.NewLine so it matches how the
            // shown text separates rows on this platform.
            Assert.Equal(expected.Replace("\r\n", Environment.NewLine), Call("JsonQuery", "@Sheet1!A1", "people[*].name", style.ToString()));
        }

        [Fact]
        public void JsonQueryReturnsTypedScalarsUnquotedTextObjectsAsJsonAndArraysWithNulls()
        {
            // A whole number comes back as an Int32 and text comes back without its JSON quotes.
            Assert.Equal("Int32:31", Call("JsonQuery", "@Sheet1!A1", "people[0].age"));
            Assert.Equal("String:Ann", Call("JsonQuery", "@Sheet1!A1", "people[0].name"));
            // A filter that returns objects gives JSON text even when style 3 is asked for.
            Assert.Equal("String:[{\"name\":\"Bo\",\"age\":27}]", Call("JsonQuery", "@Sheet1!A1", "people[?age < `30`]", "3"));
            // JSON can also be passed directly as text instead of a reference; 2.5 comes back as a
            // Double.
            Assert.Equal("Double:2.5", Call("JsonQuery", "{\"a\":2.5}", "a"));
            // A null in an array shows as an empty item between the commas.
            Assert.Equal("String:x, , 2", Call("JsonQuery", "{\"a\":[\"x\",null,2]}", "a"));
        }

        [Theory]
        [InlineData("@Sheet1!B1", "a")]
        [InlineData("@Sheet1!B2", "a")]
        public void JsonQueryGivesNaForANonTextCellOrBadJson(string json, string query)
        {
            // Both a numeric cell and text that does not parse give #N/A rather than an exception.
            Assert.Equal("ExcelError:#N/A", Call("JsonQuery", json, query));
        }

        [Fact]
        public void RecalculationsAreCountedPerCellClearedAndWrittenToDisk()
        {
            string file = Path.GetTempFileName();
            string seen = AddInDomain.Run(() =>
            {
                AddInDomain.LoadInto("Sheet1!B1=12", "B2=text");
                ExcelReference b1 = AddInHost.Reference("B1"), b2 = AddInHost.Reference("B2");
                // B1 is counted twice and B2 once; each reply gives the cell's value and its count
                // before that call, so B1's second call reports 1 and the first call after
                // clearing reports 0.
                AddInHost.Call("FD.Internal.CountOfRecalculations", b1, "Sheet1");
                AddInHost.Call("FD.Internal.CountOfRecalculations", b2, "Sheet1");
                string counted = (string)AddInHost.Call("FD.Internal.CountOfRecalculations", b1, "Sheet1");
                // The file gets one line per counted cell: B1 as Sheet1,1,0 with count 1 and B2 as
                // Sheet1,1,1 with count 0.
                AddInHost.Call("FD.Internal.WriteCalculationCountersToDisk", AddInDomain.Values[0]);
                string cleared = (string)AddInHost.Call("FD.Internal.ClearCalculationCounters");
                string afterClear = (string)AddInHost.Call("FD.Internal.CountOfRecalculations", b1, "Sheet1");
                // Keeps the clear message only up to its first period, which names the two cleared
                // counters.
                return counted + "|" + cleared.Substring(0, cleared.IndexOf('.') + 1) + "|" + afterClear;
            }, file);

            Assert.Equal("12, count: 1|2 CalculationCounters cleared.|12, count: 0", seen);
            Assert.Equal(new[] { "Sheet1,1,0|1", "Sheet1,1,1|0" }, File.ReadAllLines(file));
            File.Delete(file);
        }

        [Fact]
        public void CheckIfCellChangedReportsTheCellAddressUnlessMonitoringIsBeingSet()
        {
            string seen = AddInDomain.Run(() =>
            {
                AddInDomain.LoadInto("Sheet1!B2=1");
                string reported = "";
                // The reported addresses name the workbook and the sheet, which the address
                // arguments do not, so they are built from the reference.
                VolatilityHelperFunctions.RangeValueChangedEvent += address => reported += address + ";";
                AddInHost.Call("FD.Internal.CheckIfCellChanged", AddInHost.Reference("B2"), "B2");
                AddInHost.Call("FD.Internal.CheckIfCellChanged", AddInHost.Reference("B2:C3"), "B2:C3");
                AddInHost.Call("FD.Internal.CheckIfCellChanged", 5.0, "B2");
                AddInHost.Call("FD.Internal.CheckIfCellChanged", AddInHost.Reference("B2"));
                // While this flag is set, the check reports nothing, so this last call adds no
                // entry.
                VolatilityHelperFunctions.BusySettingRangesToMonitorForChanges = true;
                AddInHost.Call("FD.Internal.CheckIfCellChanged", AddInHost.Reference("B2"), "B2");
                return reported;
            });

            Assert.Equal("'[Book1]Sheet1'!B2;'[Book1]Sheet1'!B2:C3;'[Book1]Sheet1'!B2;", seen);
        }

        [Fact]
        public void TimingFunctionsAreRegisteredAndTimeTheCall()
        {
            Assert.StartsWith("Int64:", Call("GetCalcTicks", "@Sheet1!B1"));
            // The volatile counter must be digits only, so it is never negative.
            Assert.Matches("^Int64:[0-9]+$", Call("FD.Internal.GetVolatileCounter", "@Sheet1!B1"));
        }
    }
}
