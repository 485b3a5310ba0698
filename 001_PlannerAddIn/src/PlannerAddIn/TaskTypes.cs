using System;
using PlannerAddIn.Consent;

namespace PlannerAddIn
{
    /// <summary>Raised by the task window when the title, categories or task id change.</summary>
    public delegate void StringChanged(string value);

    /// <summary>Raised by the task window when the start or due date changes.</summary>
    public delegate void DateChanged(DateTime value);

    /// <summary>Raised by the task window when the progress or priority changes.</summary>
    public delegate void IntChanged(int value);

    public delegate void TaskWrapperChanged(PlannerTask2 task);

    /// <summary>Raised by the new-task window when a task has been added.</summary>
    public delegate void PlannerTaskAddDelegate();

    /// <summary>One comment of the task's conversation as the task window lists it.</summary>
    public class TaskPost
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public DateTime LastModifiedTime { get; set; }
        /// <summary>The sort key of the comment list: when the comment was posted.</summary>
        public DateTime Created => LastModifiedTime;
    }

    /// <summary>What the comment box posts: a note, a link or an appointment.</summary>
    public enum TaskPostType
    {
        Note,
        Link,
        Appointment
    }

    /// <summary>A link to another task: its parent, or one of its sub-tasks.</summary>
    public enum AttachmentType
    {
        Parent,
        SubTask
    }
}
