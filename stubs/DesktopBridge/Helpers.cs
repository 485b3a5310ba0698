// Stand-in for the Desktop Bridge helpers (DesktopBridge.Helpers), which tell whether the program runs
// as a packaged (Windows Store) app: on Windows a process has a package identity when
// GetCurrentPackageFullName finds one; elsewhere no process is packaged.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DesktopBridge
{
    public class Helpers
    {
        const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        public bool IsRunningAsUwp()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version < new Version(6, 2))
                return false;
            int length = 0;
            return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
        }
    }
}
