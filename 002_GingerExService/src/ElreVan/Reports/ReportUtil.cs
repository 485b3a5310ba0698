using System;
using System.Collections.Generic;
using System.Data;

namespace ElreVan.Reports
{
    /// <summary>Writes report data to a file. Written with the scheduled-reports work.</summary>
    public static class ReportUtil
    {
        public static void Export(DataTable data, string filePath, string reportName, List<string> description, object header, object footer) => throw new NotImplementedException();
    }
}
