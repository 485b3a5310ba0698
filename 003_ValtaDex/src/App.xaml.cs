/*
 * Wires up crash handling and startup for the WPF application. Before anything else, it subscribes
 * handlers for unhandled exceptions on the UI dispatcher and on the whole AppDomain. It then
 * initializes tracing and copies the SQLite interop, and picks a startup mode from the
 * command-line arguments. Any exception thrown during startup shows a detailed message box,
 * attempts to log, and shuts the application down. Each handler shows the message first and then
 * logs the exception and its inner exception, swallowing any failure of the logging itself.
 */
using ElreVanUtil = ElreVan.Utilities;
using System;
using System.Windows;
using System.Linq;
using GingerExLib.Utilities;
using GingerEx.Utilities;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region //Startup
        /// <summary>
        /// Set while the AppDomain handler's message box is open, so a second call arriving during
        /// that time is skipped; it is cleared once the box closes, before logging.
        /// </summary>
        bool IsHandled = false;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Registered before the try block, so UI-thread exceptions raised after startup
            // finishes still reach a handler.
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            //Register to catch unhandled exception - shows message and prevent from crash if possible
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            try
            {
                ElreVanUtil.Tracer.InitializeTracer();

                //Copying SQLLite component to bin
                EnvironmentUtil.CopySQLiteInteropIfX86();

                // Enumerable.Count guards e.Args[0] against an empty argument array; with no
                // arguments, both tests fail and a plain main window opens.
                if (Enumerable.Count(e.Args) > 0 && e.Args[0].StartsWith("--sssservice_"))
                {
                    // The run as an administrator that SchedulerApi.CheckUAC starts does its
                    // service action (install, start or remove) and ends.
                    Planner.PlannerHomeNew.StartRunAsAdminAction(e.Args[0]);
                    // Shutdown ends the process once the service action returns, so no window
                    // opens in this mode.
                    Shutdown();
                }
                else if (Enumerable.Count(e.Args) > 0 && StringResolver.IsSupportedUtilityFeature(e.Args))
                {
                    // The arguments reach MainWindow only when StringResolver accepts them as a
                    // supported utility feature.
                    MainWindow mainWindow = new MainWindow(e.Args);
                    mainWindow.Show();
                }
                else
                {
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                }
                
            }
            catch (Exception ex)
            {
                // The message box comes before logging so the user still sees the error when the
                // tracer itself failed to initialize.
                MessageBox.Show(Common.GetDetailedMsg(ex), "Ginger Crash Exception", MessageBoxButton.OK, MessageBoxImage.Error);

                //Try to log the error 
                try
                {
                    ElreVanUtil.Tracer.LogCriticalInfo("Ginger Crash Exception");
                    ElreVanUtil.Tracer.LogException(ex);
                    ElreVanUtil.Tracer.LogException(ex.InnerException);
                }
                catch { }

                // No main window was shown, so the application is ended explicitly.
                this.Shutdown();
            }
        }
        #endregion //Startup

        #region Error Handlers
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            //Dispatcher thread AKA UI thread exception handler
            MessageBox.Show(string.Format("Unhandled Exception!\n\n{0}", Common.GetDetailedMsg(e.Exception)), "Ginger Crash Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of terminating it.
            e.Handled = true;

            //Try to log the error 
            try
            {
                ElreVanUtil.Tracer.LogCriticalInfo("Unhandled UI Thread Exception!");
                Exception ex = e.Exception;
                ElreVanUtil.Tracer.LogException(ex);
                ElreVanUtil.Tracer.LogException(ex.InnerException);
            }
            catch { }
        }


        //Global catching not handler exception
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!IsHandled)
            {
                IsHandled = true;

                // ExceptionObject is typed as object; the 'as' cast yields null when a
                // non-Exception object was thrown.
                Exception ex = e.ExceptionObject as Exception;
                MessageBox.Show(string.Format("Unhandled Exception!\n\n{0}", Common.GetDetailedMsg(ex)), "Ginger Crash Exception", MessageBoxButton.OK, MessageBoxImage.Error);

                IsHandled = false;

                //Try to log the error 
                try
                {
                    ElreVanUtil.Tracer.LogCriticalInfo("Unhandled Exception!");
                    ElreVanUtil.Tracer.LogException(ex);
                    ElreVanUtil.Tracer.LogException(ex.InnerException);
                }
                catch { }
            }
        }
        #endregion // Error Handlers

    }
}
