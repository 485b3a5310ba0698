using GingerExLib.Scheduler;
using GingerExService.Scheduler;
using GingerEx.Utilities;
using ElreVan.Utilities;
using TeldeRa;
using PlannerLib.BE;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using GingerEx.Settings;
using GingerEx.Reports;
using System.Net.Http;
using PlannerLib.UI.Utility;
using Ionic.Zip;
using PlannerLib;
using PlannerLib.Consent;
using GingerExLib.GExManagement;
using GingerEx.Database;
using GingerEx;
using GingerExLib;
using GingerExLib.Policy;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using ElreVan.Reports;

namespace GingerExService.Controller
{
    /// <summary>
    /// Web endpoints for schedules and schedule tasks. Adding or updating a schedule or a schedule
    /// task logs an exception and rethrows it, so the caller gets an error status; the others log
    /// exceptions and return normally, so callers see no error.
    /// </summary>
    public class SchedulerController : ApiController
    {
        /// <summary>Gets all schedulers.</summary>
        /// <returns>The all schedulers.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public List<GExScheduleInfo> AllSchedules()
        {
            Tracer.LogEntrace();
            List<GExScheduleInfo> schedules = SchedulerSettings.GetAllSchedulerDetails();
            Tracer.LogExit(schedules.Count);
            return schedules;
        }

        /// <summary>Gets the schedulebyname.</summary>
        /// <param name="scheduleName">Name of the schedule.</param>
        /// <returns>The schedulebyname.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public GExScheduleInfo GetSchedulebyName(string scheduleName)
        {
            Tracer.LogEntrace();
            // The result is dereferenced for logging before it is returned.
            GExScheduleInfo obj = SchedulerSettings.Load(scheduleName);
            Tracer.LogExit(obj.ScheduleName);
            return obj;
        }

        /// <summary>Addors the update schedule.</summary>
        /// <param name="schedule">The schedule.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public void AddorUpdateSchedule(GExScheduleInfo schedule)
        {
            Tracer.LogEntrace(schedule.ScheduleName);
            try
            {
                SchedulerHelper.AddorUpdateScheduler(schedule);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                throw;
            }
            Tracer.LogExit();
        }

        /// <summary>Removes the specified schedule name.</summary>
        /// <param name="scheduleName">Name of the schedule.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public void Remove(string scheduleName)
        {
            Tracer.LogEntrace(scheduleName);
            try
            {
                // The job is keyed by the schedule's id, which differs from its name once the
                // schedule is renamed.
                ElreVanScheduler.RemoveSchedule(SchedulerSettings.Load(scheduleName)?.ScheduleId ?? scheduleName);
                // The stored schedule goes too: AllSchedules lists the stored ones (the Scheduler
                // window's Remove) and a start registers each of them again.
                SchedulerHelper.RemoveScheduler(scheduleName);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        /// <summary>Runs the schedule now.</summary>
        /// <param name="scheduleName">Name of the schedule.</param>
        /// <returns>true if Schedule successfully triggered; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public bool RunScheduleNow(string scheduleName)
        {
            Tracer.LogEntrace();
            bool status = SchedulerHelper.RunScheduleNow(scheduleName);
            Tracer.LogExit(status);
            return status;
        }

        /// <summary>Gets the shedule summary.</summary>
        /// <param name="policyid">The policyid.</param>
        /// <returns>The shedule summary.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public List<PolicyDetail> GetSheduleSummary(string policyid)
        {
            Tracer.LogEntrace();
            // Policy ids are matched ignoring case.
            List<PolicyDetail> policySummary = (from a in SummaryViewer.Load().policyDetail_List
                                                where a.policyID.Equals(policyid, StringComparison.OrdinalIgnoreCase)
                                                select a).ToList();
            Tracer.LogExit(policySummary.Count);
            return policySummary;
        }

        /// <summary>Gets the summary path.</summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The summary path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public string GetSummaryPath(string fileName)
        {
            Tracer.LogEntrace();
            // The caller passes the name without extension. ".html" is appended and the file is
            // looked for in a "summary" folder under the executing path.
            string summaryPath = Path.Combine(StringResolver.ExecutingPath, Path.Combine("summary", fileName + ".html"));
            Tracer.LogExit(summaryPath);
            return summaryPath;
        }

        /// <summary>Addors the update schedule task.</summary>
        /// <param name="taskInfo">The task information.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public void AddorUpdateScheduleTask(ScheduleTaskInfo taskInfo)
        {
            Tracer.LogEntrace(taskInfo.TaskName, taskInfo.Interval, taskInfo.IntervalUnit);
            try
            {
                // Only the scheduler entry is changed here. Enabled tasks are registered with
                // their interval, and disabled ones are removed from the scheduler.
                if (taskInfo.IsEnabled)
                {
                    if (!ScheduleTaskHelper.UpdateElreVanScheduler(taskInfo.TaskId, taskInfo.IntervalUnit, taskInfo.Interval))
                    {
                        throw new InvalidOperationException("Error in scheduling task: " + taskInfo.TaskId);
                    }
                }
                else
                {
                    ElreVanScheduler.RemoveSchedule(taskInfo.TaskId);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                throw;
            }
            Tracer.LogExit();
        }

        /// <summary>Gets the schedule task by identifier.</summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>The schedule task by identifier.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ScheduleTaskInfo GetScheduleTaskById(string taskId)
        {
            Tracer.LogEntrace();
            ScheduleTaskInfo obj = ScheduleTaskInfo.GetScheduleTask(taskId);
            // NextRunTime stays null when the scheduler has no next run for this id. A task not
            // stored yet gives null (the app's windows then show their defaults).
            if (obj != null)
                obj.NextRunTime = ElreVanScheduler.GetNextRunTime(taskId)?.DateTime;
            return obj;
        }

        /// <summary>Runs the schedule task now.</summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>The schedule task now.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ScheduleTaskInfo RunScheduleTaskNow(string taskId)
        {
            Tracer.LogEntrace();
            // The task runs synchronously within the request, so the response waits for the sync,
            // export or backup to finish.
            ScheduleTaskUtil.RunThisTask(taskId);
            // The task is reloaded after the run to return the status and enabled flag that the
            // run wrote.
            ScheduleTaskInfo taskInfo = ScheduleTaskInfo.GetScheduleTask(taskId);
            // The task is re-registered with its stored interval after the manual run, and the
            // next run time is read back only after that.
            ScheduleTaskHelper.UpdateElreVanScheduler(taskId, taskInfo.IntervalUnit, taskInfo.Interval);
            taskInfo.NextRunTime = ElreVanScheduler.GetNextRunTime(taskId)?.DateTime;
            Tracer.LogExit(taskInfo.NextRunTime);
            return taskInfo;
        }
    }

    public class TestC
    {
        public int A { get; set; }

        public string B { get; set; }
    }
}
