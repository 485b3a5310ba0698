/*
 * Entry point with two modes. With a command-line argument, it treats the first argument as the
 * path to a JSON list of schedules and runs each enabled schedule once, right away, in the
 * foreground. Without arguments, it hands control to the Windows service host. The private helpers
 * build sample schedules or update a named task through the scheduler helpers and the settings
 * store.
 */
using System;
using System.ServiceProcess;
using ElreVan.Utilities;
using GingerExService.Scheduler;
using GingerEx.Utilities;
using GingerExService.Startup;
using Newtonsoft.Json;
using GingerExLib.Scheduler;
using GingerEx;
using System.Collections.Generic;
using GExService.Scheduler;
using System.Linq;
using System.Runtime.CompilerServices;
using PlannerLib.BE;

namespace GingerExService
{
    class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Main(string[] args)
        {
            // Initialized before the try so the catch below can already log.
            Tracer.InitializeTracer();
            try
            {
                PMUtil.IsServiceProcess = true;
                if (args.Count() > 0)
                {
                    // A failure in any schedule ends the whole run, because the only catch wraps
                    // the loop; later schedules in the file are then skipped.
                    var groups = JsonConvert.DeserializeObject<List<GExScheduleInfo>>(System.IO.File.ReadAllText(args[0]));
                    foreach (GExScheduleInfo scheduleInfo in groups)
                    {
                        if (scheduleInfo.Enable)
                        {
                            SchdedulerRunNow schdedulerRunNow = new SchdedulerRunNow(scheduleInfo, scheduleInfo.ScheduleName);
                            schdedulerRunNow.GenerateReports();
                            schdedulerRunNow.SendReports(scheduleInfo.ScheduleName);
                            schdedulerRunNow.StoreReports();
                            schdedulerRunNow.SendPath(scheduleInfo.ScheduleName);
                            schdedulerRunNow.UpdateScheduleStatus(scheduleInfo.ScheduleName);
                            // Status and LastRunTime are set only on the deserialized objects,
                            // after all five steps have returned.
                            scheduleInfo.Status = "COMPLETED";
                            scheduleInfo.LastRunTime = DateTime.Now;
                        }
                        else
                        {
                            scheduleInfo.Status = "DISABLED";
                        }
                    }
                }
                else
                {
                    // Blocks until the service stops; this is the path taken when the service
                    // control manager starts the program.
                    ServiceBase.Run(new GExService());
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunScheduleJob()
        {
            // Builds a one-time schedule that starts one minute from now in UTC and expires ten
            // days later, then passes it to AddorUpdateScheduler.
            GExScheduleInfo info = new GExScheduleInfo();
            info.ScheduleName = "Schdedulejob_OneDay";
            info.description = "Will trigger ElreVan scheduler once";

            info.TriggerDetail = new GingerEx.Utilities.GExScheduleTrigger();
            info.TriggerDetail.scheduleType = GingerEx.Utilities.ScheduleType.ScheduleOnTime;
            info.TriggerDetail.startTimeUTC = DateTime.UtcNow.AddMinutes(1);
            info.TriggerDetail.scheduleForEveryNdays = 1;
            info.TriggerDetail.expireTimeUTC = DateTime.UtcNow.AddDays(10);
           
            SchedulerHelper.AddorUpdateScheduler(info);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunScheduleTask()
        {
            // Passes the task name together with a minute unit and the value 50.
            ScheduleTaskHelper.UpdateElreVanScheduler("GingerEx_Weekly_together_draft", TimeFormat.minute, 50);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TestWork()
        {
            GExScheduleInfo schedulerInfo = new GExScheduleInfo { ScheduleName ="untested_but_simplied", description = "untested_but_simplied" };

            GExScheduleTrigger schedulerTrigger = new GExScheduleTrigger
            {
                scheduleType = ScheduleType.scheduleForEveryNdays,
                scheduleForEveryNInterval = 30,
                intervalUnit= GingerEx.Utilities.TimeFormat.minute
            };
            schedulerInfo.TriggerDetail = schedulerTrigger;

            // Needs a report named ElreVanReports, matched ignoring case; when none exists, the
            // lookup yields null and reading its ReportID throws.
            GingerEx.GingerExReport gingerExReport = GingerEx.GingerExReport.Load().Where(report => report.ReportName.Equals("ElreVanReports", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            GExScheduleDetail scheduleExecutionDetails= new GExScheduleDetail
            {
                fileType = GingerEx.Utilities.FileType.WordDocument,
                IsSendEmail =true,
                isSendReportInEmailBody=true,
                SendEmailNotificationAddress = new List<string> { "prasenr@zenberio.com" },
                sendReportPlainText="Sample Test Content" ,
                sendReportSubject = "Sample Test Content",
                isSendReportInHTML =false
                
            };
            GingerEx.Utilities.ReportInfo reportInfo = new ReportInfo();
            reportInfo.Name = "ElreVanReports";
            reportInfo.ReportID = gingerExReport.ReportID;
            reportInfo.ReportName = gingerExReport.ReportName;
            reportInfo.Category ="General";
            reportInfo.Scope = "Public";
            scheduleExecutionDetails.SelectedReports.Add(reportInfo);
            
            schedulerInfo.ScheduleDetail = scheduleExecutionDetails;
            
            // The finished schedule, with a 30-minute interval and one report mailed as a Word
            // document, goes to SchedulerSettings.Save.
            SchedulerSettings.Save(schedulerInfo);
        }

    }
}
