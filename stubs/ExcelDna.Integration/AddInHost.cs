// Stand-in for Excel-DNA's loader: loads an add-in assembly into the in-memory Excel
// (ExcelStandIn) as Excel-DNA loads it into Excel: it registers the worksheet functions and the
// commands under their Excel names and opens the add-in; it unloads it as Excel does when it closes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExcelStandIn;

namespace ExcelDna.Integration
{
    public static class AddInHost
    {
        private static readonly List<IExcelAddIn> addIns = new List<IExcelAddIn>();

        private static readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        internal static readonly List<ExcelComAddIn> ComAddIns = new List<ExcelComAddIn>();

        /// <summary>The Excel the add-in is loaded in.</summary>
        public static XlApplication Excel { get; private set; }

        /// <summary>
        /// On Excel's thread: registers the [ExcelFunction] and [ExcelCommand] methods, builds each
        /// IExcelAddIn class of the assembly and calls AutoOpen.
        /// </summary>
        public static void Load(Assembly addIn, XlApplication excel)
        {
            Excel = excel;
            ExcelAsyncUtil.Bind();
            foreach (MethodInfo method in addIn.GetExportedTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                var function = method.GetCustomAttribute<ExcelFunctionAttribute>();
                if (function != null)
                    functions[function.Name ?? method.Name] = method;
                var command = method.GetCustomAttribute<ExcelCommandAttribute>();
                if (command != null)
                    commands[command.Name ?? method.Name] = method;
            }
            excel.MacroRunner = Run;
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
            functions.Clear();
            commands.Clear();
            ExcelAsyncUtil.Unbind();
            Excel = null;
        }

        /// <summary>
        /// A reference to cells of the in-memory Excel, such as "Sheet1!A1" or "B2:C3" on the
        /// active sheet; null when the text is no address.
        /// </summary>
        public static ExcelReference Reference(string address)
        {
            XlRange range;
            try
            {
                range = (XlRange)((Microsoft.Office.Interop.Excel.Application)Excel).Range[address];
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
            Area area = range.Areas[0];
            return new ExcelReference(area.Row1 - 1, area.Row2 - 1, area.Col1 - 1, area.Col2 - 1, range.Sheet);
        }

        /// <summary>
        /// Calls a worksheet function by its Excel name, as Excel does: a reference goes to an
        /// argument that allows references and is read as its value for any other; values are
        /// converted to the parameter's type; a missing argument takes the parameter's default, or
        /// the missing-argument marker where an object parameter has none.
        /// </summary>
        public static object Call(string name, params object[] args)
        {
            MethodInfo method;
            if (!functions.TryGetValue(name, out method))
                return ExcelError.ExcelErrorName;
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object arg = i < args.Length ? args[i] : Type.Missing;
                bool allowReference = parameters[i].GetCustomAttribute<ExcelArgumentAttribute>()?.AllowReference == true;
                if (arg is ExcelReference reference && !allowReference)
                    arg = reference.GetValue();
                if (arg == Type.Missing)
                    values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (parameters[i].ParameterType == typeof(object) ? ExcelMissing.Value : null);
                else if (parameters[i].ParameterType == typeof(object))
                    values[i] = arg;
                else
                {
                    try
                    {
                        values[i] = Convert.ChangeType(arg, parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        return ExcelError.ExcelErrorValue;
                    }
                }
            }
            return method.Invoke(null, values);
        }

        /// <summary>
        /// Runs a command by its Excel name, as Application.Run and a key bound by OnKey do; Excel
        /// fails so for a name no add-in has registered.
        /// </summary>
        public static void Run(string name)
        {
            MethodInfo command;
            if (!commands.TryGetValue(name, out command))
                throw new System.Runtime.InteropServices.COMException("Cannot run the macro '" + name + "'.", unchecked((int)0x800A03EC));
            command.Invoke(null, null);
        }

        /// <summary>
        /// A returned value as Excel shows it: errors as #N/A and the like, an array as the cells
        /// it spills into, a tab between cells and a line break between rows.
        /// </summary>
        public static string Show(object value)
        {
            switch (value)
            {
                case ExcelError error:
                    return ExcelErrors.Text(error);
                case object[,] block:
                    return string.Join(Environment.NewLine, Enumerable.Range(0, block.GetLength(0)).Select(r =>
                        string.Join("\t", Enumerable.Range(0, block.GetLength(1)).Select(c => Show(block[r, c])))));
                case object[] row:
                    return string.Join("\t", row.Select(Show));
                default:
                    return Values.ToText(value is IConvertible && !(value is string) && !(value is bool) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : value);
            }
        }
    }
}
