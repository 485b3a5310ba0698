using GingerExLib.Scheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Principal;
using System.Text;

namespace GingerEx.Utilities
{
    /// <summary>
    /// The desktop app's client of the schedules service (GingerExService): its Web API at the
    /// appSettings key "baseAddress", and the Windows service itself (Common.ServiceName), which
    /// is installed, started and removed through the service control manager's command line
    /// (appSettings "ServiceControlPath", sc.exe by default: beside the app, else Windows' own).
    /// </summary>
    public static class SchedulerApi
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        private static string BaseAddress => PlannerAddIn.BE.Common.GetSetting("baseAddress", "http://127.0.0.1:9393/").TrimEnd('/') + "/";

        /// <summary>The stored maintenance task with its next run time, or null when there is none.</summary>
        public static ScheduleTaskInfo GetScheduleTaskById(string taskId)
        {
            return Get<ScheduleTaskInfo>("Scheduler/GetScheduleTaskById?taskId=" + Uri.EscapeDataString(taskId));
        }

        /// <summary>Runs the task at once (the call returns when it has run) and gives it with its new status.</summary>
        public static ScheduleTaskInfo RunScheduleTaskNow(string taskId)
        {
            return Get<ScheduleTaskInfo>("Scheduler/RunScheduleTaskNow?taskId=" + Uri.EscapeDataString(taskId));
        }

        /// <summary>Stores the task (the store the service shares) and has the service schedule it, or stop it when disabled.</summary>
        public static void Save(ScheduleTaskInfo taskInfo)
        {
            ScheduleTaskInfo.Save(taskInfo);
            Post("Scheduler/AddorUpdateScheduleTask", JsonConvert.SerializeObject(taskInfo, settings));
        }

        /// <summary>The report schedules the service keeps, with their state.</summary>
        public static List<GExScheduleInfo> AllSchedules()
        {
            return Get<List<GExScheduleInfo>>("Scheduler/AllSchedules");
        }

        /// <summary>Has the service store the report schedule (a new one, or the one of the same id) and run it on its trigger.</summary>
        public static void AddorUpdateSchedule(GExScheduleInfo schedule)
        {
            Post("Scheduler/AddorUpdateSchedule", JsonConvert.SerializeObject(schedule, settings));
        }

        /// <summary>Has the service stop and remove the report schedule.</summary>
        public static void RemoveSchedule(string scheduleName)
        {
            Post("Scheduler/Remove?scheduleName=" + Uri.EscapeDataString(scheduleName), string.Empty);
        }

        /// <summary>Runs the report schedule at once (the call returns when it has run); false when it did not run.</summary>
        public static bool RunScheduleNow(string scheduleName)
        {
            return Get<bool>("Scheduler/RunScheduleNow?scheduleName=" + Uri.EscapeDataString(scheduleName));
        }

        /// <summary>Makes sure the service runs: installs it when it is missing, starts it when it is stopped.</summary>
        public static void CheckServiceStatus()
        {
            if (!ServiceUtility.IsServiceInstalled(Common.ServiceName))
            {
                if (CheckUAC("install"))
                {
                    InstallService();
                }
            }
            else if (!ServiceUtility.IsServiceRunning(Common.ServiceName) && CheckUAC("start"))
            {
                StartService();
            }
        }

        /// <summary>
        /// Whether this process may install, start or remove the service (it runs as an
        /// administrator). Otherwise the app is run again as an administrator to do the action
        /// ("--sssservice_install", "--sssservice_netstart", "--sssservice_uninstall"), and false
        /// is returned once that run ends.
        /// </summary>
        public static bool CheckUAC(string action)
        {
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }
            string argument = "--sssservice_" + (action == "start" ? "netstart" : action);
            using (Process process = Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, argument) { Verb = "runas", UseShellExecute = true }))
            {
                process.WaitForExit();
            }
            return false;
        }

        /// <summary>Installs the service program (appSettings "ServicePath", GingerExService.exe beside the app) to start with the machine, and starts it.</summary>
        public static void InstallService()
        {
            string servicePath = PlannerAddIn.BE.Common.GetSetting("ServicePath", Path.Combine(StringResolver.ExecutingPath, "GingerExService.exe"));
            ServiceUtility.RunServiceControl("create " + Common.ServiceName + " binPath= \"" + servicePath + "\" DisplayName= \"" + Common.ServiceDisplayName + "\" start= auto");
            StartService();
        }

        /// <summary>Starts the service; one that already runs is left as it is.</summary>
        public static void StartService()
        {
            if (!ServiceUtility.IsServiceRunning(Common.ServiceName))
            {
                ServiceUtility.RunServiceControl("start " + Common.ServiceName);
            }
        }

        /// <summary>Stops the service when it runs and removes it.</summary>
        public static void UnInstallService()
        {
            if (ServiceUtility.IsServiceRunning(Common.ServiceName))
            {
                ServiceUtility.RunServiceControl("stop " + Common.ServiceName);
            }
            ServiceUtility.RunServiceControl("delete " + Common.ServiceName);
        }

        private static void Post(string route, string json)
        {
            using (HttpResponseMessage response = client.PostAsync(BaseAddress + route, new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
            }
        }

        private static T Get<T>(string route)
        {
            return JsonConvert.DeserializeObject<T>(client.GetStringAsync(BaseAddress + route).GetAwaiter().GetResult(), settings);
        }
    }

    /// <summary>The Windows services of this machine, through the service control manager's command line.</summary>
    public static class ServiceUtility
    {
        public static bool IsServiceInstalled(string serviceName)
        {
            return Query(serviceName) != null;
        }

        public static bool IsServiceRunning(string serviceName)
        {
            return Query(serviceName)?.Contains("RUNNING") == true;
        }

        /// <summary>"sc query": the service's state, or null when it is not installed (error 1060).</summary>
        private static string Query(string serviceName)
        {
            int exitCode;
            string output = Run("query " + serviceName, out exitCode);
            return output.Contains("FAILED 1060") ? null : output;
        }

        /// <summary>Runs an sc command; throws with its output when it fails.</summary>
        internal static void RunServiceControl(string arguments)
        {
            int exitCode;
            string output = Run(arguments, out exitCode);
            if (exitCode != 0)
            {
                throw new InvalidOperationException("sc " + arguments + ": " + output);
            }
        }

        private static string Run(string arguments, out int exitCode)
        {
            // A program of that name beside the app goes first, else the one on the path.
            string serviceControl = PlannerAddIn.BE.Common.GetSetting("ServiceControlPath", "sc.exe");
            serviceControl = File.Exists(Path.Combine(StringResolver.ExecutingPath, serviceControl)) ? Path.Combine(StringResolver.ExecutingPath, serviceControl) : serviceControl;
            ProcessStartInfo startInfo = new ProcessStartInfo(serviceControl, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
