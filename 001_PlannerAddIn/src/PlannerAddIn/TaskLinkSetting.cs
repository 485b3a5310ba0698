using System.Collections.Generic;
using System.Linq;
using PlannerAddIn.BE;

namespace PlannerAddIn
{
    /// <summary>A task of a tree of sub-task links, with the tasks linked under it.</summary>
    public class SubTaskDetails
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<SubTaskDetails> ChildTasks { get; set; } = new List<SubTaskDetails>();
    }

    /// <summary>Where a task stands in one of its plan's trees of sub-task links (settings file PM_TaskLinks.json).</summary>
    public class LinkSetting
    {
        internal const string FileName = "PM_TaskLinks.json";

        public string PlanId { get; set; }
        public string TaskId { get; set; }
        public string TreeId { get; set; }
        public string ParentTaskId { get; set; }

        internal static List<LinkSetting> Load() => Common.ReadSettings<List<LinkSetting>>(FileName) ?? new List<LinkSetting>();

        /// <summary>The task's link in the plan, or null when the task is linked in no tree.</summary>
        public static LinkSetting Get(string planId, string taskId)
        {
            return Load().FirstOrDefault(l => l.PlanId == planId && l.TaskId == taskId);
        }
    }

    public static class TreeLinkSetting
    {
        /// <summary>Removes the task's link under its parent from the plan's tree, and the links of the tasks under it.</summary>
        public static void DeleteTreeLinkSetting(string planId, string treeId, string parentTaskId, string taskId)
        {
            List<LinkSetting> links = LinkSetting.Load();
            List<LinkSetting> tree = links.Where(l => l.PlanId == planId && l.TreeId == treeId).ToList();
            var removed = tree.Where(l => l.TaskId == taskId && l.ParentTaskId == parentTaskId).ToList();
            for (int i = 0; i < removed.Count; i++)
                removed.AddRange(tree.Where(l => l.ParentTaskId == removed[i].TaskId && !removed.Contains(l)));
            links.RemoveAll(removed.Contains);
            Common.WriteSettings(LinkSetting.FileName, links);
        }
    }
}
