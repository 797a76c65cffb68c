// Stand-in for the Unity engine's Debug and its logger: messages go to standard output, errors to standard error.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Sends every message to the console through ConsoleLogHandler, which ignores the context
    /// object; unlike the engine, ILogger and Logger carry only the log handler, with none of the
    /// engine logger's filtering or logging members.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }

    public interface ILogger
    {
        ILogHandler logHandler { get; set; }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) => this.logHandler = logHandler;

        public ILogHandler logHandler { get; set; }
    }

    // Writes to the console: logs and warnings to standard output, errors, asserts and exceptions to standard error.
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            if (logType == LogType.Log)
                Console.Out.WriteLine(text);
            else if (logType == LogType.Warning)
                Console.Out.WriteLine("Warning: " + text);
            else
                Console.Error.WriteLine(logType + ": " + text);
        }

        public void LogException(Exception exception, Object context) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());

        /// <summary>
        /// Fixed at false, where the engine gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        static void Write(LogType type, object message, Object context) =>
            unityLogger.logHandler.LogFormat(type, context, "{0}", message?.ToString() ?? "Null");

        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void Log(object message, Object context) => Write(LogType.Log, message, context);

        public static void LogFormat(string format, params object[] args) => unityLogger.logHandler.LogFormat(LogType.Log, null, format, args);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);

        public static void LogWarningFormat(string format, params object[] args) =>
            unityLogger.logHandler.LogFormat(LogType.Warning, null, format, args);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

        public static void LogErrorFormat(string format, params object[] args) =>
            unityLogger.logHandler.LogFormat(LogType.Error, null, format, args);

        public static void LogException(Exception exception) => unityLogger.logHandler.LogException(exception, null);

        public static void LogException(Exception exception, Object context) => unityLogger.logHandler.LogException(exception, context);
    }
}
