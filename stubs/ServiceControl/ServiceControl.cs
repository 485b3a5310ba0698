// Stand-in for Windows' service control manager command line (sc.exe), which does not run under
// Mono: "sc create NAME binPath= PATH [DisplayName= TEXT] [start= auto]", "sc start NAME",
// "sc stop NAME", "sc delete NAME" and "sc query NAME", with Windows' exit codes (1060: no such
// service, 1056: already running, 1062: not running). A service is a .NET service program run by
// Mono's mono-service; the installed services and the lock files of the running ones (holding
// their process ids) are kept in the machine's common application data folder, "ServiceControl".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ServiceControl
{
    public static class Program
    {
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceControl")).FullName;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("DESCRIPTION: sc create|start|stop|delete|query <service> [option= value ...]");
                return 87;
            }
            string name = args[1];
            string registration = Path.Combine(Folder, name + ".service"), lockFile = Path.Combine(Folder, name + ".lock");
            if (args[0] != "create" && !File.Exists(registration))
            {
                Console.WriteLine("[SC] OpenService FAILED 1060:\n\nThe specified service does not exist as an installed service.");
                return 1060;
            }
            int pid = Running(lockFile);
            switch (args[0])
            {
                case "create":
                    if (File.Exists(registration))
                    {
                        Console.WriteLine("[SC] CreateService FAILED 1073:\n\nThe specified service already exists.");
                        return 1073;
                    }
                    // Options come as "name=" "value" pairs, as Windows' sc takes them.
                    Dictionary<string, string> options = Enumerable.Range(0, (args.Length - 2) / 2).ToDictionary(i => args[2 + 2 * i].TrimEnd('=').ToLowerInvariant(), i => args[3 + 2 * i]);
                    File.WriteAllLines(registration, new[] { options["binpath"], options.ContainsKey("displayname") ? options["displayname"] : name });
                    Console.WriteLine("[SC] CreateService SUCCESS");
                    return 0;
                case "start":
                    if (pid > 0)
                    {
                        Console.WriteLine("[SC] StartService FAILED 1056:\n\nAn instance of the service is already running.");
                        return 1056;
                    }
                    string program = File.ReadAllLines(registration)[0];
                    using (Process monoService = Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + Path.GetDirectoryName(program) + " " + program) { UseShellExecute = false }))
                    {
                        monoService.WaitForExit();
                    }
                    for (int i = 0; i < 100 && Running(lockFile) == 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                    return Query(name, lockFile);
                case "stop":
                    if (pid == 0)
                    {
                        Console.WriteLine("[SC] ControlService FAILED 1062:\n\nThe service has not been started.");
                        return 1062;
                    }
                    // mono-service stops the service (OnStop) on SIGTERM.
                    Process.Start("kill", pid.ToString()).WaitForExit();
                    for (int i = 0; i < 150 && Running(lockFile) > 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                    File.Delete(lockFile);
                    return Query(name, lockFile);
                case "delete":
                    File.Delete(registration);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;
                case "query":
                    return Query(name, lockFile);
                default:
                    Console.WriteLine("[SC] Unknown command " + args[0]);
                    return 87;
            }
        }

        private static int Query(string name, string lockFile)
        {
            Console.WriteLine("\nSERVICE_NAME: " + name + "\n        TYPE               : 10  WIN32_OWN_PROCESS\n        STATE              : " + (Running(lockFile) > 0 ? "4  RUNNING" : "1  STOPPED"));
            return 0;
        }

        /// <summary>The process id in the lock file while that process runs, else 0.</summary>
        private static int Running(string lockFile)
        {
            int pid;
            return File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid) ? pid : 0;
        }
    }
}
