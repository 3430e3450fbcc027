using System;
using ExcelDna.Integration;
using ExcelStandIn;

namespace JalbeVex.FormulaSpy.Tests
{
    /// <summary>
    /// Runs a test body in an application domain of its own, as Excel-DNA gives each add-in one,
    /// so every load of the add-in starts afresh. The body runs on the test's thread and reports
    /// what it saw as text; the test asserts on that text.
    /// </summary>
    internal static class AddInDomain
    {
        /// <summary>
        /// The body reads the given values through Values.
        /// </summary>
        public static string Run(Func<string> body, params string[] values)
        {
            AppDomain domain = AppDomain.CreateDomain("add-in", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("body", body);
                domain.SetData("values", values);
                domain.DoCallBack(RunBody);
                return (string)domain.GetData("observed");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static string[] Values => (string[])AppDomain.CurrentDomain.GetData("values");

        private static void RunBody()
        {
            var body = (Func<string>)AppDomain.CurrentDomain.GetData("body");
            AppDomain.CurrentDomain.SetData("observed", body());
        }

        /// <summary>
        /// Enters the cells into Book1 of a new Excel and loads the add-in into it.
        /// </summary>
        public static XlApplication LoadInto(params string[] entries)
        {
            var excel = new XlApplication();
            excel.AddWorkbook("Book1").Enter(entries);
            AddInHost.Load(typeof(DnaStartup).Assembly, excel);
            return excel;
        }
    }
}
