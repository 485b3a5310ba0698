using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerEx.Utilities
{
    public static class DataGridViewHelper
    {
        /// <summary>The rows (column name to text) as a table of text columns, in the first row's column order.</summary>
        public static DataTable GetDataAsDataTable(List<Dictionary<string, string>> rows)
        {
            DataTable table = new DataTable();
            foreach (string column in rows.SelectMany(row => row.Keys).Distinct())
            {
                table.Columns.Add(column);
            }
            foreach (Dictionary<string, string> row in rows)
            {
                DataRow dataRow = table.NewRow();
                foreach (KeyValuePair<string, string> cell in row)
                {
                    dataRow[cell.Key] = cell.Value;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
