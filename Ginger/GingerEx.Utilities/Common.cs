using System;
using System.IO;

namespace GingerEx.Utilities
{
    public static class Common
    {
        /// <summary>A folder for files that live only until they are handed on.</summary>
        public static string GetAppsProTempStoragePath()
        {
            return Directory.CreateDirectory(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Temp")).FullName;
        }

        /// <summary>The message of the exception and of each inner exception, one per line.</summary>
        public static string GetDetailedMsg(Exception ex)
        {
            return PlannerAddIn.BE.Common.GetDetailedMsg(ex);
        }
    }
}
