using System;
using System.Collections.Generic;
using Microsoft.Graph;
using PlannerAddIn.Consent;
using PlannerLib.BE;

namespace PlannerAddIn.BE
{
    /// <summary>Receives the rows (or a progress message) of a running action.</summary>
    public delegate void ActionUpdateDelegate(ActionResultInfo actionResultInfo);

    public class ActionCallBackInfo
    {
        public ActionUpdateDelegate ActionUpdateDelegate { get; set; }
        public string JobId { get; set; }
        /// <summary>Set by the caller to stop the action before its next task.</summary>
        public bool IsProcessStopped { get; set; }
    }

    public class ActionResultInfo
    {
        public List<Dictionary<string, object>> ResultInfo { get; set; }
        public string JobId { get; set; }
        public bool IsProgressMsg { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Receives the progress messages of a long Graph read.</summary>
    public delegate void StatusUpdateDelegate(StatusInfo statusInfo);

    public class StatusCallBackInfo
    {
        public object ReportControl { get; set; }
        public StatusUpdateDelegate StatusUpdateDelegate { get; set; }
        /// <summary>Handed back unchanged in each StatusInfo.</summary>
        public object CallBackSource { get; set; }
    }

    public class StatusInfo
    {
        public string StatusMessage { get; set; }
        public object CallBackSource { get; set; }
    }

    /// <summary>New start and due dates: a date other than MinValue is set, else the Plus days shift the task's own date.</summary>
    public class TaskPeriodInfo
    {
        public DateTime? StartDate { get; set; } = DateTime.MinValue;
        public DateTime? DueDate { get; set; } = DateTime.MinValue;
        public int PlusStartDate { get; set; }
        public int PlusDueDate { get; set; }
    }

    /// <summary>An inline edit of one task in a report grid.</summary>
    public class TaskChangeInfo
    {
        public string PlanId { get; set; }
        public string TaskId { get; set; }
        /// <summary>Empty when the title is unchanged.</summary>
        public string Title { get; set; }
        /// <summary>The new percent complete, or -1 when it is unchanged.</summary>
        public int Progress { get; set; } = -1;
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>Whether anything is to be sent: a title, a progress or a date.</summary>
        public bool IsChanged => !string.IsNullOrEmpty(Title) || Progress != -1 || StartDate.HasValue || DueDate.HasValue;
    }

    /// <summary>What is known of one plan while its tasks are resolved or copied.</summary>
    public class PlanDetail
    {
        public string PlanID { get; set; }
        public string DisplayName { get; set; }
        public string GroupID { get; set; }
        public List<PlannerBucket> Buckets { get; set; } = new List<PlannerBucket>();
        public PlannerPlanDetails ProjectDetail { get; set; }
        public List<CustomField> CustomFields { get; set; } = new List<CustomField>();
        public List<PlannerTask2> AllTasks { get; set; } = new List<PlannerTask2>();
        public List<PlannerTaskDetails> AllTaskDetails { get; set; } = new List<PlannerTaskDetails>();
    }

    /// <summary>
    /// A licence of one user for one component as stored by ProductSetting. LicenseKey is the key
    /// the licence registration service issued; LicenseDeatil holds what the key states, and is
    /// empty while the key cannot be read (this build has no reader for the service's keys, so
    /// no stored key validates).
    /// </summary>
    public class LicenseInfo
    {
        public string UserId { get; set; }
        public string Component { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseMessage { get; set; }
        public bool IsTrialLicense { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, object> LicenseDeatil { get; } = new Dictionary<string, object>();
    }
}
