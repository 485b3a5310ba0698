/*
 * Opens the object picker as a modal dialog and turns the DataTable it returns into simpler lists
 * for callers. Each method shows the picker and copies values out of SelectedObject only when the
 * dialog ends with true. Otherwise it returns an empty list. The methods differ only in which
 * columns they read from each row and in the shape they return.
 */
using GingerEx.ExchAudit;
using GingerEx.Settings;
using ValtaDex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace ValtaDex.UtilityUI
{
    public class ObjectPickerUtil
    {
        public static List<string> GetObjects(ScopeConfig scope, ObjectPickerSettings settings)
        {
            return BrowseObjects(scope, settings.Target, settings.ReturnColumn, settings.SearchColumn, settings.isMultiSelect);
        }

        public static List<object> SelectObjects(ScopeConfig scope, string target,string retutnCol, List<string> searchColumns, bool isMultiSelect)
        {
            var results = new List<object>();

            foreach (var item in BrowseObjects(scope, target, retutnCol, searchColumns, isMultiSelect))
            {
                results.Add(item);
            }

            return results;
        }


        public static List<string> BrowseObjects(ScopeConfig scope, string target,string retutnCol, List<string> searchColumns, bool isMultiSelect)
        {
            List<string> results = new List<string>();

            // The return column is appended to the caller's own list when no entry matches it
            // ignoring case, so the picker is asked for it. For example, ["Name"] with "Path"
            // becomes ["Name","Path"], while an existing "PATH" adds nothing.
            if (!searchColumns.Any(a => a.Equals(retutnCol, StringComparison.OrdinalIgnoreCase)))
            {
                searchColumns.Add(retutnCol);
            }

            var objectPicker = new ObjectPickerUI(scope, target, searchColumns, isMultiSelect);
            objectPicker.Title = "Search Objects";
            
            // ShowDialog returns a nullable bool, and false from Cancel skips reading the table,
            // leaving the result empty.
            if (objectPicker.ShowDialog().Value)
            {                
                DataTable dt = objectPicker.SelectedObject;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // One string per selected row is returned in table order, read by the return
                    // column's name.
                    results.Add(dt.Rows[i][retutnCol].ToString());
                }
            }
            return results;
        }





        public static List<KeyValuePair<string,string>> GetSelectedObjectsWithTarget(ScopeConfig scope, string target, string retutnCol, List<string> searchColumns, bool isMultiSelect)
        {
            List<KeyValuePair<string, string>> results = new List<KeyValuePair<string, string>>();

            if (!searchColumns.Any(a => a.Equals(retutnCol, StringComparison.OrdinalIgnoreCase)))
            {
                searchColumns.Add(retutnCol);
            }

            var objectPicker = new ObjectPickerUI(scope, target, searchColumns, isMultiSelect);
           
            if (objectPicker.ShowDialog().Value)
            {
                DataTable dt = objectPicker.SelectedObject;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each pair is keyed by the row's Name value and holds the return column's
                    // value, so the table must contain a Name column or the indexer throws.
                    results.Add(new KeyValuePair<string, string>(dt.Rows[i]["Name"].ToString(), dt.Rows[i][retutnCol].ToString()));
                }
            }
            
            return results;
        }


        public static List<Dictionary<string, string>> GetSelectedObjectsWithTargetLocation(ScopeConfig scope, string target, string retutnCol, List<string> searchColumns, bool isMultiSelect)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();

            if (!searchColumns.Any(a => a.Equals(retutnCol, StringComparison.OrdinalIgnoreCase)))
            {
                searchColumns.Add(retutnCol);
            }

            var objectPicker = new ObjectPickerUI(scope, target, searchColumns, isMultiSelect);

            if (objectPicker.ShowDialog().Value)
            {
                DataTable dt = objectPicker.SelectedObject;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    // The return column's value is stored under the fixed key Location, beside the
                    // Name and Folders values, so the table needs all three columns.
                    values.Add("Location", dt.Rows[i][retutnCol].ToString());
                    values.Add("Name", dt.Rows[i]["Name"].ToString()); ;
                    values.Add("Folders", dt.Rows[i]["Folders"].ToString()); ;
                    results.Add(values);
                }
            }

            return results;
        }





        public static List<Dictionary<string, string>> GetSelectedObjectsWithSearchColumn(ScopeConfig scope, string target, List<string> retutnCol, List<string> searchColumns, bool isMultiSelect = true)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            // AddRange changes the caller's list, while Distinct builds a new, case-sensitive
            // local one. For example, ["Name","Type"] plus ["Path","Name"] leaves the caller with
            // four entries, and the picker gets ["Name","Type","Path"].
            searchColumns.AddRange(retutnCol);
            searchColumns = searchColumns.Distinct().ToList();

            var objectPicker = new ObjectPickerUI(scope, target, searchColumns, isMultiSelect);
            objectPicker.Title = "Search Objects";

            if (objectPicker.ShowDialog().Value)
            {
                DataTable dt = objectPicker.SelectedObject;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Keys ignore case, so a return column called "name" overwrites the Name
                    // entry.
                    Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // Name starts as the first return column's value, so retutnCol needs at least
                    // one entry once rows come back. For example, ["Path","Size"] gives Name equal
                    // to Path, plus Size.
                    dict.Add("Name", dt.Rows[i][retutnCol[0]].ToString());

                    foreach (var s in retutnCol)
                    {
                        if (dt.Columns.Contains(s))
                        {
                            dict[s] = dt.Rows[i][s].ToString();
                        }
                    }
                    results.Add(dict);
                }
            }

            return results;
        }
    }
}
