// Stand-in for Excel-DNA's loader: loads an add-in assembly into the in-memory Excel
// (ExcelStandIn) as Excel-DNA loads it into Excel, and unloads it as Excel does when it closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExcelStandIn;

namespace ExcelDna.Integration
{
    public static class AddInHost
    {
        private static readonly List<IExcelAddIn> addIns = new List<IExcelAddIn>();

        internal static readonly List<ExcelComAddIn> ComAddIns = new List<ExcelComAddIn>();

        /// <summary>The Excel the add-in is loaded in.</summary>
        public static XlApplication Excel { get; private set; }

        /// <summary>
        /// On Excel's thread: builds each IExcelAddIn class of the assembly and calls AutoOpen.
        /// </summary>
        public static void Load(Assembly addIn, XlApplication excel)
        {
            Excel = excel;
            ExcelAsyncUtil.Bind();
            foreach (Type type in addIn.GetTypes().Where(t => typeof(IExcelAddIn).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                addIns.Add((IExcelAddIn)Activator.CreateInstance(type));
            foreach (IExcelAddIn loaded in addIns)
                loaded.AutoOpen();
        }

        /// <summary>
        /// What Excel does when it closes: it tells the COM add-ins it is shutting down, then the
        /// add-ins are closed.
        /// </summary>
        public static void Unload()
        {
            Array custom = new object[0];
            foreach (ExcelComAddIn comAddIn in ComAddIns.ToList())
                comAddIn.OnBeginShutdown(ref custom);
            foreach (IExcelAddIn loaded in addIns)
                loaded.AutoClose();
            addIns.Clear();
            ComAddIns.Clear();
            ExcelAsyncUtil.Unbind();
            Excel = null;
        }
    }
}
