using System;
using System.IO;
using System.Reflection;

namespace Helpers
{
    internal static class AssemblyInfoReader
    {
        /// <summary>
        /// The assembly's file. An assembly loaded from bytes has no location; then the file is
        /// the one the application domain started from.
        /// </summary>
        public static string GetAssemblyFile(Assembly assembly)
        {
            if (!string.IsNullOrEmpty(assembly.Location))
                return assembly.Location;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly.GetName().Name + ".dll");
        }

        /// <summary>
        /// The build date: when the assembly's file was written, as yyyy-MM-dd.
        /// </summary>
        public static string GetBuildDate(Assembly assembly)
        {
            return File.GetLastWriteTimeUtc(GetAssemblyFile(assembly)).ToString("yyyy-MM-dd");
        }
    }
}
