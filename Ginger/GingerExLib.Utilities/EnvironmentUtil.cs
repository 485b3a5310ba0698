using GingerEx.Utilities;
using System;
using System.IO;

namespace GingerExLib.Utilities
{
    public static class EnvironmentUtil
    {
        /// <summary>
        /// A 32-bit process loads the SQLite engine shipped in the program's x86 folder: it is
        /// copied beside the program when it is there and not copied yet.
        /// </summary>
        public static void CopySQLiteInteropIfX86()
        {
            string source = Path.Combine(StringResolver.ExecutingPath, "x86", "SQLite.Interop.dll");
            string target = Path.Combine(StringResolver.ExecutingPath, "SQLite.Interop.dll");
            if (!Environment.Is64BitProcess && File.Exists(source) && !File.Exists(target))
            {
                File.Copy(source, target);
            }
        }
    }
}
