/*
 * Names a group and holds its observable collection of columns.
 */
using System.Collections.ObjectModel;

namespace ValtaDex.Planner.UtilityUI
{
    public class GroupItem
    {
        public string Name { get; set; }
        public ObservableCollection<MyColumn> Items { get; set; }
    }
}
