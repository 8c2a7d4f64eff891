using System;
using NLog;

namespace Tallerel
{
    /// <summary>
    /// Writes log events through NLog. The message text is passed on unchanged (the UserFile target
    /// reads the mailbox address out of it); the event, its data and the exception travel as event
    /// properties and the NLog exception. The logger is named after the event class.
    /// </summary>
    public static class Log
    {
        public static void Info(LogEventType eventType, string message)
        {
            Write(LogLevel.Info, eventType, message, null, null);
        }

        public static void Info(LogEventType eventType, string message, object data)
        {
            Write(LogLevel.Info, eventType, message, data, null);
        }

        public static void Error(LogEventType eventType, string message)
        {
            Write(LogLevel.Error, eventType, message, null, null);
        }

        public static void Error(LogEventType eventType, string message, Exception exception)
        {
            Write(LogLevel.Error, eventType, message, null, exception);
        }

        public static void Error(LogEventType eventType, string message, object data)
        {
            Write(LogLevel.Error, eventType, message, data, null);
        }

        public static void Error(LogEventType eventType, string message, object data, Exception exception)
        {
            Write(LogLevel.Error, eventType, message, data, exception);
        }

        private static void Write(LogLevel level, LogEventType eventType, string message, object data, Exception exception)
        {
            var logger = LogManager.GetLogger("Tallerel." + (eventType.Category ?? "Log"));
            if (!logger.IsEnabled(level))
            {
                return;
            }

            var logEvent = new LogEventInfo(level, logger.Name, null, message, null, exception);
            logEvent.Properties["EventId"] = eventType.Id;
            logEvent.Properties["EventName"] = eventType.Name;
            if (data != null)
            {
                logEvent.Properties["Data"] = data;
            }
            logger.Log(typeof(Log), logEvent);
        }
    }
}
