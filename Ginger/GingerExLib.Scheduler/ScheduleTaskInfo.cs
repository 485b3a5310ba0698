using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// A maintenance task that the service repeats every Interval IntervalUnit, and the store of
    /// all such tasks, shared by the service and the desktop app.
    /// </summary>
    public class ScheduleTaskInfo
    {
        private const string FileName = "ScheduleTasks.json";

        public string TaskId { get; set; }
        /// <summary>Which task runs: one of the ScheduleTaskType names.</summary>
        public string TaskName { get; set; }
        public string DomainName { get; set; }
        /// <summary>The task's own settings as JSON, e.g. a OneDriveScheduleDetail.</summary>
        public string Configuration { get; set; }
        public long Interval { get; set; }
        public TimeFormat IntervalUnit { get; set; }
        /// <summary>A new task is enabled; the service and the app create tasks without setting it.</summary>
        public bool IsEnabled { get; set; } = true;
        public DateTime? NextRunTime { get; set; }
        public DateTime? LastRunTime { get; set; }
        public string Status { get; set; }

        public static List<ScheduleTaskInfo> Load()
        {
            lock (typeof(ScheduleTaskInfo))
            {
                return JsonStore.Load<ScheduleTaskInfo>(FileName);
            }
        }

        /// <summary>The task with this id, or null.</summary>
        public static ScheduleTaskInfo GetScheduleTask(string taskId)
        {
            return Load().FirstOrDefault(t => t.TaskId == taskId);
        }

        /// <summary>Adds the task or replaces the stored one with the same id.</summary>
        public static void Save(ScheduleTaskInfo task)
        {
            JsonStore.AddOrReplace(FileName, task, t => t.TaskId == task.TaskId);
        }

        public static void UpdateIsEnable(string taskId, bool isEnabled)
        {
            Update(taskId, task => task.IsEnabled = isEnabled);
        }

        /// <summary>Records the outcome of a run, stamped with the time of the run.</summary>
        public static void UpdateStatus(string taskId, string status)
        {
            Update(taskId, task =>
            {
                task.Status = status;
                task.LastRunTime = DateTime.Now;
            });
        }

        private static void Update(string taskId, Action<ScheduleTaskInfo> change)
        {
            lock (typeof(ScheduleTaskInfo))
            {
                List<ScheduleTaskInfo> tasks = JsonStore.Load<ScheduleTaskInfo>(FileName);
                foreach (ScheduleTaskInfo task in tasks.Where(t => t.TaskId == taskId))
                {
                    change(task);
                }
                JsonStore.Save(FileName, tasks);
            }
        }
    }
}
