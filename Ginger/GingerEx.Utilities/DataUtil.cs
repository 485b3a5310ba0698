using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerEx.Utilities
{
    public static class DataUtil
    {
        /// <summary>The rows as a table: a column per key that any row has, in the order met; keys a row lacks stay empty.</summary>
        public static DataTable GetDataAsDataTable<T>(List<Dictionary<string, T>> rows)
        {
            DataTable table = new DataTable();
            foreach (string column in rows.SelectMany(r => r.Keys).Distinct())
            {
                table.Columns.Add(column);
            }
            foreach (Dictionary<string, T> row in rows)
            {
                DataRow dataRow = table.NewRow();
                foreach (KeyValuePair<string, T> value in row)
                {
                    dataRow[value.Key] = value.Value?.ToString();
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>The items in parts of at most size items, in order (e.g. ids for one query each).</summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> items, int size)
        {
            return items.Select((item, index) => new { item, index }).GroupBy(x => x.index / size, x => x.item);
        }
    }
}
