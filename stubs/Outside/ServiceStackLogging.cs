// Stand-in for ServiceStack.Logging (ServiceStack.Interfaces), which no registry here serves:
// only the members the SDK calls. Each logger hands on to log4net.
using System;

namespace ServiceStack.Logging
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
    }

    public static class LogManager
    {
        /// <summary>
        /// Unlike ServiceStack's LogManager, which asks its settable LogFactory (a null logger
        /// unless one is set), this stub has no LogFactory. It always wraps a log4net logger, so
        /// output follows log4net's configuration.
        /// </summary>
        public static ILog GetLogger(Type type) => new Log4NetLogger(log4net.LogManager.GetLogger(type));

        public static ILog GetLogger(string typeName) => new Log4NetLogger(log4net.LogManager.GetLogger(typeof(LogManager).Assembly, typeName));

        private sealed class Log4NetLogger : ILog
        {
            private readonly log4net.ILog _log;

            public Log4NetLogger(log4net.ILog log) => _log = log;

            public bool IsDebugEnabled => _log.IsDebugEnabled;
            public void Debug(object message) => _log.Debug(message);
            public void Debug(object message, Exception exception) => _log.Debug(message, exception);
            public void DebugFormat(string format, params object[] args) => _log.DebugFormat(format, args);
            public void Info(object message) => _log.Info(message);
            public void Info(object message, Exception exception) => _log.Info(message, exception);
            public void InfoFormat(string format, params object[] args) => _log.InfoFormat(format, args);
            public void Warn(object message) => _log.Warn(message);
            public void Warn(object message, Exception exception) => _log.Warn(message, exception);
            public void Error(object message) => _log.Error(message);
            public void Error(object message, Exception exception) => _log.Error(message, exception);
        }
    }
}
