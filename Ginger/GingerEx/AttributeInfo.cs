using GingerEx.Database;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx
{
    /// <summary>A column of a target's data, as the column lists show it.</summary>
    public class AttributeInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsVisible { get; set; } = true;

        /// <summary>The columns of the target's table (none for an unknown target).</summary>
        public static List<AttributeInfo> GetColumnInfoForThisTarget(string target)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(target, null);
            return targetDetail == null ? new List<AttributeInfo>() : targetDetail.Columns.Keys.Select(c => new AttributeInfo { Name = c, DisplayName = c }).ToList();
        }

        /// <summary>The columns a report shows: the user's choice, else the report's own list, else all of its target's.</summary>
        public static List<string> GetReportColumns(string reportId, string target)
        {
            List<string> columns = UserReportColumn.GetSavedColumns(reportId);
            if (columns.Count == 0)
            {
                columns = GingerExReport.GetReport(reportId)?.ColumnstoLoad ?? new List<string>();
            }
            return columns.Count > 0 ? columns : GetColumnInfoForThisTarget(target).Where(c => c.IsVisible).Select(c => c.DisplayName).ToList();
        }
    }
}
