// Stand-in for Unity's UnityEngine.Debug, Application and inspector attributes (engine not available here).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();
        static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogFormat(string format, params object[] args) => Console.Out.WriteLine(Format(format, args));
        /// <summary>
        /// Warnings and errors go to standard output behind a text prefix, unlike Unity, which
        /// records them in its console under their log type.
        /// </summary>
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + Text(message));
        public static void LogWarningFormat(string format, params object[] args) => Console.Out.WriteLine("[Warning] " + Format(format, args));
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + Text(message));
        public static void LogErrorFormat(string format, params object[] args) => Console.Out.WriteLine("[Error] " + Format(format, args));
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isEditor => false;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
