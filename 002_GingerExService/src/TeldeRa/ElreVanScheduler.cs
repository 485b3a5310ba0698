using Quartz;
using Quartz.Impl;
using System;
using System.Linq;

namespace TeldeRa
{
    /// <summary>
    /// Static entry point. A default StdSchedulerFactory returns the same named scheduler from
    /// Quartz's repository, so every call here works on one shared scheduler.
    /// </summary>
    public class ElreVanScheduler
    {
        /// <summary>
        /// Add new Job Schedule
        /// </summary>
        /// <param name="jobId">Any Id, for associating jobs with groups and triggers</param>
        /// <param name="jobType">to create a new instance from defined derived class from SchedulerJob</param>
        /// <param name="trigger">Trigger task</param>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, MonthlyTrigger trigger)
        {
            // The type is checked before any scheduling, so a bad type throws with nothing
            // changed.
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Add new Job Schedule
        /// </summary>
        /// <param name="jobId">Any Id, for associating jobs with groups and triggers</param>
        /// <param name="jobType">to create a new instance from defined derived class from SchedulerJob</param>
        /// <param name="trigger">Trigger task</param>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, WeeklyTrigger trigger)
        {
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Add new Job Schedule
        /// </summary>
        /// <param name="jobId">Any Id, for associating jobs with groups and triggers</param>
        /// <param name="jobType">to create a new instance from defined derived class from SchedulerJob</param>
        /// <param name="trigger">Trigger task</param>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, DailyTrigger trigger)
        {
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Add new Job Schedule
        /// </summary>
        /// <param name="jobId">Any Id, for associating jobs with groups and triggers</param>
        /// <param name="jobType">to create a new instance from defined derived class from SchedulerJob</param>
        /// <param name="trigger">Trigger task</param>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, OnceTrigger trigger)
        {
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }


        /// <summary>
        /// Add new Job schedule every n hour n min n second
        /// </summary>
        /// <param name="jobId">Any Id, for associating jobs with groups and triggers</param>
        /// <param name="jobType">to create a new instance from defined derived class from SchedulerJob</param>
        /// <param name="trigger">Trigger task</param>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, TimelyTrigger trigger)
        {
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Add new Job schedule to run on custom repeat within start time and expiry time
        /// </summary>
        public static DateTimeOffset? AddSchedule(string jobId, Type jobType, CustomTrigger trigger)
        {
            ValidateType(jobType);
            return trigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, MonthlyTrigger newTrigger)
        {
            // Old triggers are removed before the new one is set. Quartz deletes a non-durable job
            // once it has no triggers, so SetTrigger can register the same job key again. If the
            // new trigger schedules nothing, the job is left with no schedule.
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, WeeklyTrigger newTrigger)
        {
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, DailyTrigger newTrigger)
        {
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, OnceTrigger newTrigger)
        {
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, TimelyTrigger newTrigger)
        {
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Update the schedule trigger
        /// </summary>
        /// <param name="jobId">Existing Job Id</param>
        /// <param name="jobType">Existing Job Type</param>
        /// <param name="newTrigger">Update the new trigger</param>
        public static DateTimeOffset? UpdateSchedule(string jobId, Type jobType, CustomTrigger newTrigger)
        {
            ValidateType(jobType);
            UnscheduleJobTriggers(jobId);
            return newTrigger.SetTrigger(jobId, jobType);
        }

        /// <summary>
        /// Remove schedule trigger
        /// </summary>
        /// <param name="jobId">Existing ScheduleId</param>
        public static void RemoveSchedule(string jobId)
        {
            // Quartz also deletes the job itself once its last trigger is gone, because the job
            // details created here are not durable.
            UnscheduleJobTriggers(jobId);
        }


        /// <summary>
        /// Get next run time for jobId
        /// </summary>
        /// <param name="jobId">set desired job id</param>
        public static DateTimeOffset? GetNextRunTime(string jobId)
        {
            // With an unknown jobId there are no triggers and the result stays null.
            DateTimeOffset? result = null;

            string groupId = string.Format(Properties.Resources.JOBTRIGGERGROUPID, jobId);
            string jobName = string.Format(Properties.Resources.JOBTRIGGERNAMEID, jobId);

            // Same job key as the one built in each trigger's SetTrigger.
            var trigList = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult().GetTriggersOfJob(new JobKey(jobName, groupId)).GetAwaiter().GetResult();
            System.Collections.Generic.List<DateTimeOffset> list = new System.Collections.Generic.List<DateTimeOffset>();
            foreach (var trigger in trigList)
            {
                result = trigger.GetNextFireTimeUtc();
                if (result.HasValue)
                {
                    if (result.Value.ToLocalTime() > DateTimeOffset.Now)
                    {
                        // Fire times at or before now are skipped. The earliest remaining one is
                        // returned, converted to local time.
                        list.Add(result.Value.ToLocalTime());
                    }
                }

            }
            // If no trigger has a future fire time, the result is whatever the last enumerated
            // trigger returned, which may be null.
            if (list.Count > 0) result = list.Min();
            return result;
        }

        private static void ValidateType(Type jobType)
        {
            // Only direct subclasses pass: a class that derives from a subclass of SchedulerJob is
            // rejected. A null jobType throws before the check.
            if (jobType.BaseType != typeof(SchedulerJob))
            {
                throw new ArgumentException(Properties.Resources.INHERITERABLEERROR, nameof(jobType));
            }
        }

        private static void UnscheduleJobTriggers(string jobId)
        {
            string groupId = string.Format(Properties.Resources.JOBTRIGGERGROUPID, jobId);
            string jobName = string.Format(Properties.Resources.JOBTRIGGERNAMEID, jobId);

            var scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            // If one trigger fails to unschedule, the exception leaves triggers already removed in
            // this loop removed.
            foreach (var oldTrigger in scheduler.GetTriggersOfJob(new JobKey(jobName, groupId)).GetAwaiter().GetResult())
            {
                // UnscheduleJob returns false when the trigger is no longer found.
                if (!scheduler.UnscheduleJob(oldTrigger.Key).GetAwaiter().GetResult())
                {
                    throw new Exception(string.Format(Properties.Resources.COULDNOTUNSCHEDULE,
                        oldTrigger.Key.Name));
                }
            }
        }

    }
}
