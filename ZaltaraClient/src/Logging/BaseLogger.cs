using System;
using System.Text;

namespace Zaltara.Client.Logging
{
    /// <summary>
    /// The options live in static fields, so every logger instance shares one level and one output
    /// format.
    /// </summary>
    internal abstract class BaseLogger : ILogger
    {
        protected readonly Type origin;

        // Options defaults: set by the base class because shared among all subclasses.
        // The idea is that these features apply to all platform-specific implementations.
        private static LogLevel level = LogLevel.INFO;
        private static bool showOrigin = true;
        private static bool showDateTime = true;
        private static string dateTimeFormat = "HH:mm:ss.fff";

        internal BaseLogger(Type origin)
        {
            this.origin = origin;
        }

        /// <summary>
        /// An instance property backed by a static field: setting it on one logger changes the
        /// threshold for all loggers.
        /// </summary>
        public LogLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        public bool ShowOrigin
        {
            get { return showOrigin; }
            set { showOrigin = value; }
        }

        public bool ShowDateTime
        {
            get { return showDateTime; }
            set { showDateTime = value; }
        }

        public string DateTimeFormat
        {
            get { return dateTimeFormat; }
            set { dateTimeFormat = value; }
        }

        public void Debug(string message, params object[] parameters)
        {
            Log(LogLevel.DEBUG, message, parameters);
        }

        public void Info(string message, params object[] parameters)
        {
            Log(LogLevel.INFO, message, parameters);
        }

        public void Warn(string message, params object[] parameters)
        {
            Log(LogLevel.WARN, message, parameters);
        }

        public void Error(string message, params object[] parameters)
        {
            Log(LogLevel.ERROR, message, parameters);
        }

        public void Exception(LogLevel level, Exception exception)
        {
            Exception(level, "", exception);
        }

        public void Exception(LogLevel level, string message, Exception exception)
        {
            // A newline separates the caller's text from the exception, and an empty message adds
            // none. A null message throws here.
            if (message.Length > 0) message += "\n";
            // Braces are doubled so the later String.Format treats them as literals; for example
            // "{x}" in a stack trace prints as "{x}".
            message += exception.ToString().Replace("{", "{{").Replace("}", "}}");

            Log(level, message);
        }

        public bool IsDebugEnabled
        {
            // Levels are compared by their numeric enum values, so this is true for DEBUG and
            // anything ordered below it.
            get { return level <= LogLevel.DEBUG; }
        }

        /// <summary>
        /// Every message goes through String.Format even with no parameters, so literal braces must
        /// be doubled or formatting throws FormatException.
        /// </summary>
        private void Log(LogLevel level, string message, params object[] parameters)
        {
            // The parameter shadows the static field, so the shared threshold is read through
            // Level. Dropped messages skip all formatting work.
            if (level < Level)
            {
                return;
            }

            // We're not using C#'s built-in formatting,
            // stick to the classic format by passing placeholders to the methods
            Print(level, GetOutputString(level, String.Format(message, parameters)));
        }

        /// <summary>
        /// With the defaults the output looks like "14:05:09.123 [SOLLAVO INFO] ElneRen -- Connected".
        /// </summary>
        private string GetOutputString(LogLevel logLevel, string message)
        {
            StringBuilder s = new StringBuilder();

            if (showDateTime)
                s.AppendFormat("{0} ", DateTime.Now.ToString(dateTimeFormat));

            s.AppendFormat("[SOLLAVO {0}] ", logLevel.ToString().ToUpper());
            // A null origin only omits the origin part; the rest of the line is unchanged.
            if (showOrigin && origin != null)
                s.AppendFormat("{0} -- ", origin.Name);

            s.Append(message);

            return s.ToString();
        }

        /// <summary>
        /// Print function. Platform-dependent implementation.
        /// The message should be already formatted at this point.
        /// </summary>
        /// <param name="level">The desired log level.</param>
        /// <param name="message">The message to print.</param>
        protected abstract void Print(LogLevel level, string message);
    }
}
