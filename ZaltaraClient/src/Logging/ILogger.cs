using System;

namespace Zaltara.Client.Logging
{
    /// <summary>
    /// Values rise in declaration order, from DEBUG = 0 to ERROR = 3.
    /// </summary>
    public enum LogLevel
    {
        DEBUG, INFO, WARN, ERROR
    }

    /// <summary>
    /// Logger interface.
    /// 
    /// This is the client logger interface that can be used to internally inspect the ElneRen client.
    /// A default implementation of the ILogger interface is available which logs messages to the standard output.
    /// </summary>
    public interface ILogger
    {
        LogLevel Level
        {
            get;
            set;
        }

        bool ShowOrigin
        {
            get;
            set;
        }

        bool ShowDateTime
        {
            get;
            set;
     
        }

        string DateTimeFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Check this before building expensive debug messages.
        /// </summary>
        bool IsDebugEnabled
        {
            get;
        }

        void Debug(string message, params object[] parameters);

        void Info(string message, params object[] parameters);

        void Warn(string message, params object[] parameters);

        void Error(string message, params object[] parameters);

        void Exception(LogLevel level, Exception exception);

        void Exception(LogLevel level, string message, Exception exception);
    }
}
