// Stand-in for UnityEngine.Debug (Unity engine): logging to standard output (through EngineHost.LogSink).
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

    public static class Debug
    {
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
        public static void LogWarning(object message) { Write(LogType.Warning, ToText(message)); }
        public static void LogError(object message) { Write(LogType.Error, ToText(message)); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            // The context argument is ignored here, while Unity uses it to point at that object in
            // the editor.
            EngineHost.WriteLog(LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message, exception);
        }
        public static void LogAssertion(object message) { Write(LogType.Assert, ToText(message)); }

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

        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        /// <summary>
        /// These checks have no Conditional attribute here, so they always run, while Unity removes
        /// calls to them unless UNITY_ASSERTIONS is defined.
        /// </summary>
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
    }
}
