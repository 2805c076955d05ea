using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Evernote.Common.Logging
{
    /// <summary>
    /// Receives every formatted log line; the program installs one with Logger.SetLogger.
    /// </summary>
    public interface ILogger
    {
        void Log(string str);
    }

    /// <summary>
    /// An object whose state is written out with a critical error report.
    /// </summary>
    public interface IDumpable
    {
        string DataKey { get; }
        string Dump();
    }

    /// <summary>
    /// The program's log. Lines go to the installed ILogger, or to Trace until one is installed.
    /// </summary>
    public class Logger
    {
        private static readonly Logger _instance = new Logger();
        private readonly object _sync = new object();
        private readonly List<IDumpable> _dumpables = new List<IDumpable>();
        private readonly Dictionary<Type, Action<Exception>> _exceptionHandlers = new Dictionary<Type, Action<Exception>>();
        private ILogger _logger;

        public static Logger Instance
        {
            get { return _instance; }
        }

        public static string OSVersion
        {
            get { return "OS: " + Environment.OSVersion; }
        }

        public bool IsDebugEnabled
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The handler runs when an exception of that type (or a subtype) is logged as an error.
        /// </summary>
        public void AddExceptionHandler(Type exceptionType, Action<Exception> handler)
        {
            lock (_sync)
                _exceptionHandlers[exceptionType] = handler;
        }

        public void AddDumpableItem(IDumpable item)
        {
            lock (_sync)
                if (!_dumpables.Contains(item))
                    _dumpables.Add(item);
        }

        public void RemoveDumpableItem(IDumpable item)
        {
            lock (_sync)
                _dumpables.Remove(item);
        }

        public void Error(Exception ex)
        {
            Write("ERROR", ex == null ? "null exception" : ex.ToString());
            HandleException(ex);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Debug(string message)
        {
            if (IsDebugEnabled)
                Write("DEBUG", message);
        }

        /// <summary>
        /// Logs an unhandled exception with the state of every dumpable item; recipient and
        /// subject say where the crash report is meant to go.
        /// </summary>
        public void Critical(Exception ex, string recipient, string subject)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("{0} (report to {1}: {2})", ex, recipient, subject));
            sb.AppendLine(GetVersionString());
            sb.AppendLine(OSVersion);
            sb.AppendLine(GetMemoryUsageString());
            lock (_sync)
            {
                foreach (var item in _dumpables)
                {
                    try
                    {
                        sb.AppendLine(item.DataKey + ": " + item.Dump());
                    }
                    catch (Exception dumpEx)
                    {
                        sb.AppendLine(item.DataKey + ": " + dumpEx.Message);
                    }
                }
            }
            Write("CRITICAL", sb.ToString());
            HandleException(ex);
        }

        public string GetVersionString()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return "Version: " + assembly.GetName().Version;
        }

        public string GetMemoryUsageString()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return string.Format("Memory: working set {0} KB, private {1} KB, managed {2} KB",
                    process.WorkingSet64 / 1024, process.PrivateMemorySize64 / 1024, GC.GetTotalMemory(false) / 1024);
            }
        }

        public string GetMemoryUsageStringAndNewLine()
        {
            return GetMemoryUsageString() + Environment.NewLine;
        }

        private void HandleException(Exception ex)
        {
            if (ex == null)
                return;
            Action<Exception> handler = null;
            lock (_sync)
            {
                foreach (var pair in _exceptionHandlers)
                {
                    if (pair.Key.IsInstanceOfType(ex))
                    {
                        handler = pair.Value;
                        break;
                    }
                }
            }
            if (handler != null)
                handler(ex);
        }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now,
                System.Threading.Thread.CurrentThread.ManagedThreadId, level, message);
            var logger = _logger;
            try
            {
                if (logger != null)
                    logger.Log(line);
                else
                    Trace.WriteLine(line);
            }
            catch (Exception)
            {
                // The native log may be missing (no engine yet); the line then goes to Trace.
                Trace.WriteLine(line);
            }
        }
    }
}
