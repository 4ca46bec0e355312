// Stand-in for the Enterprise Library Logging Application Block, which no reachable registry
// serves. It holds only the members that Opus.Logging.Logger calls: log sources filtered by
// SourceLevels, a text formatter and a flat-file trace listener.
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// One entry as it is handed to the listeners.
    /// </summary>
    public class LogEntry
    {
        public string Message { get; set; }
        public int EventId { get; set; }
        public TraceEventType Severity { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// A named source: its listeners get the entries whose severity its levels let pass.
    /// </summary>
    public class LogSourceData
    {
        internal readonly List<TraceListener> Listeners = new List<TraceListener>();
        internal readonly EventTypeFilter Filter;
        internal readonly bool AutoFlush;

        internal LogSourceData(SourceLevels levels, bool autoFlush)
        {
            Filter = new EventTypeFilter(levels);
            AutoFlush = autoFlush;
        }

        public void AddTraceListener(TraceListener listener)
        {
            Listeners.Add(listener);
        }

        /// <summary>
        /// The entries are written at once, on the caller's thread, so they stay in order.
        /// </summary>
        public void AddAsynchronousTraceListener(TraceListener listener)
        {
            Listeners.Add(listener);
        }
    }

    public class LoggingConfiguration
    {
        internal readonly Dictionary<string, LogSourceData> Sources = new Dictionary<string, LogSourceData>();

        public LogSourceData AddLogSource(string name, SourceLevels sourceLevels, bool autoFlush)
        {
            var source = new LogSourceData(sourceLevels, autoFlush);
            Sources.Add(name, source);
            return source;
        }
    }

    public class LogWriter : IDisposable
    {
        private readonly LoggingConfiguration configuration;
        private bool disposed;

        public LogWriter(LoggingConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public bool IsLoggingEnabled()
        {
            return !disposed;
        }

        /// <summary>
        /// Hands the entry to the source named by its category; other categories are dropped.
        /// </summary>
        public void Write(object message, string category, int priority, int eventId, TraceEventType severity)
        {
            if (!configuration.Sources.TryGetValue(category, out LogSourceData source)
                || !source.Filter.ShouldTrace(null, category, severity, eventId, null, null, null, null))
            {
                return;
            }
            var entry = new LogEntry { Message = message.ToString(), EventId = eventId, Severity = severity, TimeStamp = DateTime.UtcNow };
            foreach (var listener in source.Listeners)
            {
                listener.TraceData(null, category, severity, eventId, entry);
                if (source.AutoFlush)
                {
                    listener.Flush();
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
            foreach (var listener in configuration.Sources.Values.SelectMany(s => s.Listeners))
            {
                listener.Dispose();
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    /// <summary>
    /// Fills {timestamp(local)}, {eventid}, {severity} and {message} in its template.
    /// </summary>
    public class TextFormatter
    {
        private readonly string template;

        public TextFormatter(string template)
        {
            this.template = template;
        }

        public string Format(LogEntry entry)
        {
            return template.Replace("{timestamp(local)}", entry.TimeStamp.ToLocalTime().ToString())
                .Replace("{eventid}", entry.EventId.ToString())
                .Replace("{severity}", entry.Severity.ToString())
                .Replace("{message}", entry.Message);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// Appends one formatted line per entry to its file, between the header and footer when they
    /// are given. One entry is written whole before another starts.
    /// </summary>
    public class FlatFileTraceListener : TraceListener
    {
        private readonly string header;
        private readonly string footer;
        private readonly TextFormatter formatter;
        private StreamWriter writer;

        public FlatFileTraceListener(string fileName, string header, string footer, TextFormatter formatter)
        {
            this.header = header;
            this.footer = footer;
            this.formatter = formatter;
            writer = new StreamWriter(fileName, append: true);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            var entry = data as LogEntry;
            lock (this)
            {
                if (header != null) { WriteLine(header); }
                WriteLine(entry != null ? formatter.Format(entry) : data.ToString());
                if (footer != null) { WriteLine(footer); }
            }
        }

        public override void Write(string message)
        {
            lock (this) { writer?.Write(message); }
        }

        public override void WriteLine(string message)
        {
            lock (this) { writer?.WriteLine(message); }
        }

        public override void Flush()
        {
            lock (this) { writer?.Flush(); }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                writer?.Dispose();
                writer = null;
            }
            base.Dispose(disposing);
        }
    }
}
