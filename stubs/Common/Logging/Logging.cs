// Stand-in for the maker's Common library: class loggers writing one log file per run into the log folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Logging.Interfaces;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Debug(string message);
        void Exception(System.Exception exception);
    }
}

namespace Common.Logging.Classes
{
    public class LogfileManager
    {
        private const int KeptLogFiles = 10;
        private static readonly object s_lock = new object();
        private string m_currentLogFile;

        public static LogfileManager Instance { get; } = new LogfileManager();

        /// <summary>
        /// %LOCALAPPDATA%\&lt;process name&gt;\Logs. It holds the run logs (log_*.log) and the crash logs (crash_*.log).
        /// </summary>
        internal string LogFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Process.GetCurrentProcess().ProcessName, "Logs");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The log file of this run; it exists once something has been logged.</summary>
        internal string CurrentLogFile
        {
            get
            {
                lock (s_lock)
                {
                    if (m_currentLogFile == null)
                    {
                        // Older run logs beyond the newest few are removed when a new run starts its log.
                        foreach (string old in Directory.GetFiles(LogFolder, "log_*.log").OrderByDescending(f => f).Skip(KeptLogFiles - 1))
                        {
                            File.Delete(old);
                        }
                        m_currentLogFile = Path.Combine(LogFolder,
                            "log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Process.GetCurrentProcess().Id + ".log");
                    }
                    return m_currentLogFile;
                }
            }
        }

        /// <summary>A logger named after the class whose code calls this (usually its static field initializer).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod().DeclaringType;
            return new Logger(this, caller.FullName);
        }

        internal void Write(string level, string name, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + name + ": " + message + Environment.NewLine;
            lock (s_lock)
            {
                File.AppendAllText(CurrentLogFile, line);
            }
        }

        private class Logger : ILog
        {
            private readonly LogfileManager m_manager;
            private readonly string m_name;

            public Logger(LogfileManager manager, string name)
            {
                m_manager = manager;
                m_name = name;
            }

            public void Info(string message)
            {
                m_manager.Write("INFO", m_name, message);
            }

            public void Warning(string message)
            {
                m_manager.Write("WARN", m_name, message);
            }

            public void Error(string message)
            {
                m_manager.Write("ERROR", m_name, message);
            }

            public void Debug(string message)
            {
                m_manager.Write("DEBUG", m_name, message);
            }

            public void Exception(System.Exception exception)
            {
                m_manager.Write("EXCEPTION", m_name, exception.ToString());
            }
        }
    }
}
