// Stand-in for the maker's Common library: the application base class with its startup events and crash-log helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.Logging.Classes;

namespace Common
{
    public class AshApplication : Application
    {
        /// <summary>A false return cancels the start and shuts the application down.</summary>
        public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

        /// <summary>Raised before the normal WPF start (Startup event, StartupUri).</summary>
        public event AshStartupEventHandler BeforeStartup;

        /// <summary>Raised after the Startup event, before the StartupUri window is created.</summary>
        public event AshStartupEventHandler AfterStartup;

        public AshApplication()
        {
            // An unhandled exception leaves a crash log that the next start finds through HasCrashLogs.
            DispatcherUnhandledException += (sender, e) => writeCrashLog(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => writeCrashLog(e.ExceptionObject);
        }

        /// <summary>The folder of the language files: "lang" next to the program.</summary>
        public string LanguagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"); }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (!raise(BeforeStartup, e))
            {
                cancelStartup();
                return;
            }
            base.OnStartup(e);
            if (!raise(AfterStartup, e))
            {
                cancelStartup();
            }
        }

        /// <summary>Processes the pending dispatcher work down to background priority, then returns.</summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>A new crash log file name in the log folder for a crash inside the named library.</summary>
        public string CreateCrashlogFilenameForLibrary(string dllName)
        {
            return Path.Combine(LogfileManager.Instance.LogFolder,
                "crash_" + Path.GetFileNameWithoutExtension(dllName) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
        }

        public bool HasCrashLogs()
        {
            return crashLogs().Length > 0;
        }

        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return Directory.GetFiles(LogfileManager.Instance.LogFolder, "log_*.log").Concat(crashLogs()).ToArray();
        }

        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            var files = new List<string>();
            if (File.Exists(LogfileManager.Instance.CurrentLogFile))
            {
                files.Add(LogfileManager.Instance.CurrentLogFile);
            }
            files.AddRange(crashLogs());
            return files.ToArray();
        }

        /// <summary>Deletes the crash logs once they have been dealt with.</summary>
        public void CleanupLastCrashes()
        {
            foreach (string file in crashLogs())
            {
                File.Delete(file);
            }
        }

        private bool raise(AshStartupEventHandler handlers, StartupEventArgs e)
        {
            if (handlers == null)
            {
                return true;
            }
            foreach (AshStartupEventHandler handler in handlers.GetInvocationList())
            {
                if (!handler(this, e))
                {
                    return false;
                }
            }
            return true;
        }

        private void cancelStartup()
        {
            // WPF loads the StartupUri window after OnStartup even when shutting down; cancelling that navigation
            // keeps the window from being created.
            Navigating += (sender, e) => e.Cancel = true;
            Shutdown();
        }

        private string[] crashLogs()
        {
            return Directory.GetFiles(LogfileManager.Instance.LogFolder, "crash_*.log");
        }

        private void writeCrashLog(object exception)
        {
            File.WriteAllText(CreateCrashlogFilenameForLibrary(GetType().Assembly.GetName().Name), exception.ToString());
        }
    }
}
