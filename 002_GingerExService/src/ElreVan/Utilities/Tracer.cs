/*
 * Wraps one shared log4net logger for the whole service. InitializeTracer loads the configuration
 * and writes a start line. The get and set methods read or change the root logger's level and
 * file. The message helpers turn their arguments into strings with ArgumentSeperator and join them
 * with " | ", writing ordinary traces at Info and critical lines and exceptions at Error. Each
 * writer catches its own failure and passes it to LogException, so a logging problem does not
 * surface in the calling code.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElreVan.Utilities
{
    public static class Tracer
    {
        /// <summary>
        /// Every writer here goes through this one logger, which follows the root level unless the
        /// configuration gives it a level of its own.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(typeof(Tracer));

        /// <summary>Status texts that scheduled tasks record for a finished and a disabled run.</summary>
        public const string LogSuccess = "Success";
        public const string LogDisabled = "Disabled";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeTracer()
        {
            try
            {
                // Reads the log4net settings from the application's configuration file; a failure
                // is ignored and leaves log4net unconfigured.
                log4net.Config.XmlConfigurator.Configure();
            }
            catch { }

            // Written at Error so the start line and entry assembly version still appear when the
            // root level is raised to Error.
            try { log.Error("Ginger Service - Start: " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString()); } catch (Exception) { } //Not critical!
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static log4net.Core.Level GetLogLevel()
        {
            log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            return h.Root.Level;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLogPath()
        {
            log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            // Only appenders attached directly to the root are searched, and the first file
            // appender wins; rolling file appenders count because they derive from FileAppender.
            var fileAppender = h.Root.Appenders.OfType<log4net.Appender.FileAppender>().FirstOrDefault();
            if (fileAppender == null)
            {
                return string.Empty;
            }
            return fileAppender.File;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLogLevel(log4net.Core.Level level)
        {
            log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            // Loggers without a level of their own, including log, pick up this root level on
            // their next call.
            h.Root.Level = level;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogException(Exception ex)
        {
            try
            {
                log.Error("Error Occurred:", ex);
            }
            catch (Exception ex2)
            {
                LogException(ex2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogException(Exception ex, params object[] arguments)
        {
            try
            {
                log.Error("Error Occurred:", ex);
                // The extra arguments go out as a separate Error line right after the exception.
                LogCriticalInfo(arguments);
            }
            catch (Exception ex2)
            {
                LogException(ex2);
            }
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogEntrace(params object[] arguments)
        {
            try
            {
                string[] sArgs = ArgumentSeperator(arguments);
                // StackFrame(1) skips this method's own frame, so the trace names the method that
                // called LogEntrace; NoInlining keeps that frame count stable.
                Tracer.Log(new StackTrace(new StackFrame(1)), "Enter " + string.Join(" | ", sArgs));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogExit(params object[] arguments)
        {
            try
            {
                string[] sArgs = ArgumentSeperator(arguments);
                Tracer.Log(new StackTrace(new StackFrame(1)), "  Exit " + string.Join(" | ", sArgs));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(StackTrace st, string msg)
        {
            try
            {
                // Builds "  PID=[id] | [" followed by the method signature and the message, e.g. "
                // PID=[4120] | [Void Run(System.String)Enter a | b"; a null trace leaves the
                // method part empty.
                log.Info(string.Concat("  PID=[",
                    System.Diagnostics.Process.GetCurrentProcess().Id, "] | [", st != null ? st.GetFrame(0).GetMethod().ToString() : null, msg));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(params object[] arguments)
        {
            try
            {
                string[] sArgs = ArgumentSeperator(arguments);
                log.Info(string.Join(" | ", sArgs));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogCriticalInfo(params object[] arguments)
        {
            try
            {
                string[] sArgs = ArgumentSeperator(arguments);
                log.Error(string.Join(" | ", sArgs));
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] ArgumentSeperator(params object[] arguments)
        {
            // Non-null arguments are packed to the front and nulls leave empty slots at the end,
            // e.g. ("a", null, "b") gives ["a", "b", null], which string.Join renders as "a | b |
            // ".
            string[] sArgs = new string[arguments.Length];
            int index = 0;
            foreach (var arg in arguments)
            {
                if (arg != null)
                {
                    sArgs[index++] = arg.ToString();
                }
            }
            return sArgs;
        }
    }
}
