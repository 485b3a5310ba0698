/*
 * Runs the GingerEx Web API as a Windows service. OnStart brings up the OWIN web host at the
 * configured base address and then starts the report scheduler and the scheduled tasks. OnStop
 * hands shutdown to a background thread that ends the whole process after a short pause.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Owin.Hosting;
using ElreVan.Utilities;
using System.Runtime.CompilerServices;
using System.Configuration;
using GingerExService.Scheduler;
using System.Threading;
using GingerEx.Utilities;
using GingerExService.Startup;
using Newtonsoft.Json;
using GingerExLib.Scheduler;
using GingerEx;
using GExService.Scheduler;

namespace GingerExService
{
    internal class GExService : ServiceBase
    {
        private IContainer components;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GExService()
        {
            InitializeComponent();                        
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStart(string[] args)
        {
            StartWebApiService();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStop()
        {
            try
            {
                // OnStop returns at once; the new thread waits three seconds and then calls
                // Environment.Exit, ending the process with code 0 whatever the web host or
                // schedulers are still doing.
                Thread thread = new Thread(new ThreadStart(StopService));
                thread.Start();                
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartWebApiService()
        {
            try
            {
                LicenseUtil.IsPlannerModule = true;

                //The start up service partametres are located at - App.config
                string baseAddress = ConfigurationManager.AppSettings["baseAddress"];

                // Start OWIN host 
                WebApp.Start<GingerExService.Startup.Startup>(url: baseAddress);
                
                // Call SchedulerHelper.Start() to activate to start the Schdulerl
                SchedulerHelper.Start();
                
                //Call ScheduleHelper.Start() to activate to start the weekly Scheduler
                ScheduleTaskHelper.StartAllTasks();
                // Reached only after the host and both schedulers have started; any failure skips
                // these lines and is logged by the catch, and OnStart still returns normally.
                Tracer.LogCriticalInfo(baseAddress);
                
                Tracer.LogCriticalInfo("GingerEx Webapi Service successfully started.");
            }

            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopService()
        {
            try
            {
                Thread.Sleep(3000);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }                        
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The component container is released only on an explicit Dispose, not during
            // finalization.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is the name by which the service control manager identifies this service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "GExService";
        }
    }
}
