using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using System;
using System.Diagnostics;
using System.Threading;

namespace Opus.Logging
{
    /// <summary>
    /// Logger object intended to wrap the Logging Application Block to provide access that reduces user code for log everything.
    /// </summary>
    public class Logger : IDisposable
    {
        private const string INFO_CATEGORY = "Info";
        private const string DEBUG_CATEGORY = "Debug";
        private const int DEFAULT_PRIORITY = -1;

        private static Logger logInstance;
        private static readonly object instanceLock = new object();
        private int eventId;

        private readonly TraceListener infoListener;
        private readonly TraceListener debugListener;
        private readonly LogWriter defaultWriter;

        private static Logger LogInstance
        {
            get
            {
                lock (instanceLock)
                {
                    if (logInstance == null)
                    {
                        // A first log call before any InitializeLogger builds a default instance
                        // with an empty prefix, so its files are named like
                        // "_20240101_120000_Short.log". The lock lets only one thread build it.
                        logInstance = new Logger(string.Empty);
                    }
                    return logInstance;
                }
            }
        }

        /// <summary>
        /// Write out a critical message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogCritical(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Critical, true, msg, args);
        }

        /// <summary>
        /// Write out an error message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogError(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Error, true, msg, args);
        }

        /// <summary>
        /// Write out a warning message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogWarning(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Warning, true, msg, args);
        }

        /// <summary>
        /// Write out a informatory message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogInfo(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Information, true, msg, args);
        }

        /// <summary>
        /// Write out a debug message, not including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogDebug(string msg, params object[] args)
        {
            // Same level as LogVerbose but kept off the console; the entry still goes to the
            // complete log.
            LogInstance.Log(TraceEventType.Verbose, false, msg, args);
        }

        /// <summary>
        /// Write out a verbose message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogVerbose(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Verbose, true, msg, args);
        }

        /// <summary>
        /// Write out a start message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogStart(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Start, true, msg, args);
        }

        /// <summary>
        /// Write out a Stop message, including the error to the console
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="args">Optional args for replacement in the msg</param>
        public static void LogStop(string msg, params object[] args)
        {
            LogInstance.Log(TraceEventType.Stop, true, msg, args);
        }

        #region Initialize Methods
        /// <summary>
        /// Initialize the logger with the given prefix appended with a time stamp.
        /// </summary>
        /// <param name="prefix">filename prefix to be appended by a date time stamp for _Short.log and _Complete.log</param>
        /// <returns>An initialized instance of a logger</returns>
        public static Logger InitializeLogger(string prefix)
        {
            // Null, empty or whitespace-only prefixes fall back to "Log".
            if (string.IsNullOrWhiteSpace(prefix)) 
            { 
                prefix = "Log"; 
            }
            // The previous instance is disposed before the new one is built, so its files are
            // closed and flushed before new files are opened.
            if (logInstance != null) 
            { 
                logInstance.Dispose(); 
                logInstance = null; 
            }
            logInstance = new Logger(prefix);
            return LogInstance;
        }

        /// <summary>
        /// Initialize the logger with the given log file names
        /// </summary>
        /// <returns>An instantiated logger</returns>
        public static Logger InitializeLogger(string shortLogFileName, string completeLogFileName)
        {
            return InitializeLogger(shortLogFileName, completeLogFileName, false);
        }

        /// <summary>
        /// Initialize the logger with the given log file names, and option to use asynchronous listeners
        /// </summary>
        /// <returns>An instantiated logger</returns>
        public static Logger InitializeLogger(string shortLogFileName, string completeLogFileName, bool useAsynchronousListeners)
        {
            if (logInstance != null) 
            { 
                logInstance.Dispose(); 
                logInstance = null; 
            }
            logInstance = new Logger(shortLogFileName, completeLogFileName, useAsynchronousListeners);
            return LogInstance;
        }

        #endregion Initialize Methods

        /// <summary>
        /// Dispose of the logger to properly close the logs.
        /// </summary>
        public static void DisposeLogger()
        {
            // Call this at shutdown so buffered and asynchronous entries are written out before
            // the process ends. A later log call builds a fresh default instance.
            if (logInstance != null) 
            { 
                logInstance.Dispose(); 
                logInstance = null; 
            }
        }

        #region Private Methods
        /// <summary>
        /// DateTime.Now is read separately for each name, so the two stamps can differ by a second
        /// if a boundary falls between the reads.
        /// </summary>
        private Logger(string prefix) : this(string.Format("{0}_{1:yyyyMMdd_HHmmss}_Short.log", prefix, DateTime.Now), string.Format("{0}_{1:yyyyMMdd_HHmmss}_Complete.log", prefix, DateTime.Now), false) { }

        private Logger(string shortLogFileName, string completeLogFileName) : this(shortLogFileName, completeLogFileName, false) { }

        /// <summary>
        /// Each listener owns its file for this instance's lifetime; both are released in Dispose.
        /// </summary>
        private Logger(string shortLogFileName, string completeLogFileName, bool useAsynchronousListeners)
        {
            var formatter = new TextFormatter("{timestamp(local)} #{eventid} [{severity}] {message}");
            infoListener = new FlatFileTraceListener(shortLogFileName, null, null, formatter);
            debugListener = new FlatFileTraceListener(completeLogFileName, null, null, formatter);

            LoggingConfiguration config = new LoggingConfiguration();
            // Information-level source: Critical, Error, Warning and Information entries reach it,
            // so the short file never holds Verbose, Start or Stop entries.
            LogSourceData infoLog = config.AddLogSource(INFO_CATEGORY, SourceLevels.Information, true);
            // All-level source for everything routed to the Debug category, which only writes to
            // the complete log.
            LogSourceData debugLog = config.AddLogSource(DEBUG_CATEGORY, SourceLevels.All, true);
            if (useAsynchronousListeners)
            {
                infoLog.AddAsynchronousTraceListener(infoListener);
                // The complete log listens on both sources, so every entry, whatever its category,
                // also lands in the complete file.
                infoLog.AddAsynchronousTraceListener(debugListener);
                debugLog.AddAsynchronousTraceListener(debugListener);
            }
            else
            {
                infoLog.AddTraceListener(infoListener);
                infoLog.AddTraceListener(debugListener);
                debugLog.AddTraceListener(debugListener);
            }
            defaultWriter = new LogWriter(config);
        }

        private void Log(TraceEventType traceEventType, bool writeToConsole, string msg, params object[] args)
        {
            // When logging is disabled the message is never formatted, so format errors in msg do
            // not surface then.
            if (defaultWriter.IsLoggingEnabled())
            {
                // Braces in msg are format placeholders, so a literal brace in a message must be
                // doubled, or string.Format throws.
                string message = string.Format(msg, args);
                // Only these four severities go to the Info category and so to the short file;
                // Verbose, Start and Stop go only to the complete file.
                string category = traceEventType == TraceEventType.Critical ||
                    traceEventType == TraceEventType.Error ||
                    traceEventType == TraceEventType.Warning ||
                    traceEventType == TraceEventType.Information
                        ? INFO_CATEGORY
                        : DEBUG_CATEGORY;
                // Interlocked keeps entry numbers unique when several threads log at once; the
                // first entry written gets number 1.
                defaultWriter.Write(message, category, DEFAULT_PRIORITY, Interlocked.Increment(ref eventId), traceEventType);

                if (writeToConsole)
                {
                    // Problems go to standard error so they can be redirected separately from
                    // ordinary output.
                    if (traceEventType == TraceEventType.Critical || traceEventType == TraceEventType.Error || traceEventType == TraceEventType.Warning)
                    {
                        Console.Error.WriteLine(message);
                    }
                    else
                    {
                        Console.WriteLine(message);
                    }
                }
            }

        }
        #endregion Private Methods

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Guarded by disposedValue, so a second call does nothing. The writer is disposed first,
        /// so that it drains its asynchronous queues into the listeners before they close.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    defaultWriter.Dispose();
                    infoListener.Dispose();
                    debugListener.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Ensure logger has properly finished writing to file before closing
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Support
    }
}
