// Stand-in for UnityEngine.Debug (Unity engine): logging to standard output (through EngineHost.LogSink); drawing calls do nothing.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public void Log(LogType logType, object message) { if (logEnabled) Debug.Write(logType, Debug.ToText(message)); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag + ": " + Debug.ToText(message)); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag + ": " + Debug.ToText(message)); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { Log(logType, string.Format(format, args)); }
        public void LogException(Exception exception, Object context) { Debug.LogException(exception, context); }
    }

    public static class Debug
    {
        sealed class DefaultHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args) { Write(logType, string.Format(format, args)); }
            public void LogException(Exception exception, Object context) { Debug.LogException(exception, context); }
        }

        static readonly ILogger s_Logger = new Logger(new DefaultHandler());

        internal static string ToText(object message)
        {
            if (message == null) return "Null";
            Object o = message as Object;
            if ((object)o != null && o == null) return "null";
            return message.ToString();
        }

        internal static void Write(LogType type, string text)
        {
            EngineHost.WriteLog(type, text, null);
        }

        public static void Log(object message) { Write(LogType.Log, ToText(message)); }
        public static void Log(object message, Object context) { Write(LogType.Log, ToText(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) { Write(logType, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, ToText(message)); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, ToText(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, ToText(message)); }
        public static void LogError(object message, Object context) { Write(LogType.Error, ToText(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            EngineHost.WriteLog(LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message, exception);
        }
        public static void LogAssertion(object message) { Write(LogType.Assert, ToText(message)); }
        public static void LogAssertion(object message, Object context) { Write(LogType.Assert, ToText(message)); }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, ToText(message)); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, Object context) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, ToText(message)); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    // Unity's assertions: a failed one logs an assertion (raiseExceptions is false by default in players).
    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }

        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        public static void IsNull<T>(T value, string message) where T : class
        {
            Object o = value as Object;
            bool isNull = (object)o != null ? o == null : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }
        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            Object o = value as Object;
            bool isNull = (object)o != null ? o == null : value == null;
            if (isNull) Fail("Value was Null", message);
        }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected))
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected))
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
    }
}
