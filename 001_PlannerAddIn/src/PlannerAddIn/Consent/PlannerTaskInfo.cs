using System;
using System.Collections.Generic;
using System.Linq;

namespace PlannerAddIn.Consent
{
    /// <summary>A task as the report database holds it (DBInfoUtil), for sharing and the Gantt chart's workbook.</summary>
    public class PlannerTaskInfo
    {
        public string TaskId { get; set; }
        public string Title { get; set; }
        public string PlanId { get; set; }
        public string PlanName { get; set; }
        public string Bucket { get; set; }
        public string AssignedTo { get; set; }
        public string Progress { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string ParentTask { get; set; }
        public string ParentTaskId { get; set; }
        /// <summary>The task's attachments: name to address.</summary>
        public Dictionary<string, string> Attachments { get; set; } = new Dictionary<string, string>();

        /// <summary>The attachments as a task import cell: "name" &lt;address&gt;, ...</summary>
        public string exp_attachments => string.Join(", ", Attachments.Select(a => "\"" + a.Key + "\" <" + a.Value + ">"));
    }
}
