using System;
using System.Collections.Generic;
using Microsoft.Graph;

namespace PlannerAddIn.Consent
{
    /// <summary>
    /// A plan as the lists and pickers show it: the plan id, the id of the group that owns it and
    /// its title.
    /// </summary>
    public class Plan
    {
        public string PlanId { get; set; }
        public string GroupId { get; set; }
        public string DisplayName { get; set; }
        public string Title => DisplayName;
        public bool IsSelected { get; set; }
    }

    /// <summary>A plan chosen in Manage Plans, stored per organisation in PM_Settings.</summary>
    public class PlanInfo
    {
        public string PlanName { get; set; }
        public string PlanId { get; set; }
        public string GroupId { get; set; }
        public string OrganizationName { get; set; }
    }

    /// <summary>A Graph planner task; its applied categories hold all 25 labels.</summary>
    public class PlannerTask2 : PlannerTask
    {
        /// <summary>The task's description (it is kept in the task details, which hold it for Graph).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string CreatedByObjectId => CreatedBy?.User?.Id;
    }

    public class PlannerAppliedCategories2 : PlannerAppliedCategories
    {
    }

    public class PlannerCategoryDescriptions2 : PlannerCategoryDescriptions
    {
    }

    /// <summary>Plan details with the names of all 25 labels.</summary>
    public class PlannerPlanDetails2 : PlannerPlanDetails
    {
    }

    /// <summary>A group member with the flag the assignee pickers set.</summary>
    public class UserWrapper : User
    {
        public UserWrapper()
        {
        }

        public UserWrapper(User user)
        {
            Id = user.Id;
            DisplayName = user.DisplayName;
            GivenName = user.GivenName;
            Surname = user.Surname;
            Mail = user.Mail;
            MailNickname = user.MailNickname;
            UserPrincipalName = user.UserPrincipalName;
            JobTitle = user.JobTitle;
            Assigned = (user as UserWrapper)?.Assigned ?? false;
        }

        public bool Assigned { get; set; }

        public string UserId => Id;
    }

    /// <summary>Progress as the task reports show it: 0, 1 to 99 and 100 percent.</summary>
    public enum Status
    {
        NotStarted,
        InProgress,
        Completed
    }

    /// <summary>Priority bands of the Planner priority number (1, 3, 5 and 9).</summary>
    public enum Priority
    {
        Urgent,
        Important,
        Medium,
        Low
    }

    /// <summary>A task of the cookie-session planning service (TaskApi), kept for the sync comparisons.</summary>
    public class TaskWrapper
    {
        public string id { get; set; }
        public string title { get; set; }
        public string planId { get; set; }
        public string bucketId { get; set; }
        public string orderHint { get; set; }
        public string assigneePriority { get; set; }
        public int? percentComplete { get; set; }
        public DateTime? startDateTime { get; set; }
        public DateTime? dueDateTime { get; set; }
        public DateTime? createdDateTime { get; set; }
        public DateTime? completedDateTime { get; set; }
        public DateTime? assignedDateTime { get; set; }
        public string createdBy { get; set; }
        public string assignedBy { get; set; }
        public List<string> AssignedToUserIds { get; set; }
        public Dictionary<string, bool> appliedCategories { get; set; }
        public string conversationThreadId { get; set; }
        public bool? hasDescription { get; set; }
        public int? previewType { get; set; }
        public string Etag { get; set; }
        public string Version { get; set; }
        public string CreatedInService { get; set; }
        public string CurrentUserRights { get; set; }
        public DateTime? LastReadTime { get; set; }
        public string ModifiedByUserId { get; set; }
        public bool? OnTimeline { get; set; }
        public string Ordinal { get; set; }
        public string SubOrdinal { get; set; }
        public string TemporaryId { get; set; }
    }

    /// <summary>A user of the cookie-session planning service.</summary>
    public class UserDetails
    {
        public string Id { get; set; }
    }

    /// <summary>Task details of the cookie-session planning service: the assignee ids.</summary>
    public class TaskDetails
    {
        public List<string> AssignedToUserIds { get; set; }
        public List<string> AssignedTo { get; set; }
    }

    public class ChangeList
    {
        public string ItemVersion { get; set; }
    }

    /// <summary>The answer of the cookie-session planning service to a task change.</summary>
    public class AddTaskResult
    {
        public TaskWrapper CurrentItem { get; set; }
        public ChangeList ChangeList { get; set; }
        public TaskDetails CurrentDetailsItem { get; set; }
    }
}
